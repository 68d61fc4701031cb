/*
 * Builds the solar-system model objects from ObjectsDB. Planets and moons are paired with fixed
 * IBodyMath instances by id, while asteroids, dwarfs and comets get orbit math computed from their
 * EllipticalObject data. A few ids get extra hard-coded orbits combined in a MultiEllipseBodyMath.
 * Every elliptical object is parented to one lazily created sun held in the static baseSun field.
 * The Reset methods rebuild the math with the same builders and hand it to the existing object's
 * baseObject, so the SolarObject itself is kept.
 */
using System.Collections.Generic;
using Evrerel.Astronomy;
using Evrerel.Astronomy.Planets.Celestia;
using Evrerel.Astronomy.Planets.Celestia.Rotation;
using Evrerel.MathLib;

namespace Evrerel.Sky
{
	public static class SolarConstructor
	{
		/// <summary>
		/// Planets and moons are taken in ObjectsDB order and each gets the IBodyMath registered
		/// under its id; an id missing from the dictionary makes the indexer throw
		/// KeyNotFoundException.
		/// </summary>
		public static List<PlanetSolarObject> CreateSolar()
		{
			// Keys are n for planet n and n*10+k for its k-th listed moon, e.g. 3 is Earth and 31
			// its moon; 9, 91 and 92 form the Pluto group.
			Dictionary<int, IBodyMath> dictionary = new Dictionary<int, IBodyMath> {
				{0, PrimaryPlanets.sun},
				{1, PrimaryPlanets.mercury},
				{2, PrimaryPlanets.venus},
				{3, PrimaryPlanets.earth},
				{31, PrimaryPlanets.moon},

				{4, PrimaryPlanets.mars},
				{41, MarsMoons.phobos},
				{42, MarsMoons.deimos},

				{5, PrimaryPlanets.jupiter},
				{51, JupiterMoons.callisto},
				{52, JupiterMoons.ganymede},
				{53, JupiterMoons.europa},
				{54, JupiterMoons.io},

				{6, PrimaryPlanets.saturn},
				{61, SaturnMoons.hyperion},
				{62, SaturnMoons.iapetus},
				{63, SaturnMoons.titan},
				{64, SaturnMoons.rhea},
				{65, SaturnMoons.dione},
				{66, SaturnMoons.tethys},
				{67, SaturnMoons.enceladus},
				{68, SaturnMoons.mimas},

				{7, PrimaryPlanets.uranus},
				{71, UranusMoons.oberon},
				{72, UranusMoons.titania},
				{73, UranusMoons.umbriel},
				{74, UranusMoons.ariel},
				{75, UranusMoons.miranda},

				{8, PrimaryPlanets.neptune},
				{81, NeptuneMoons.triton},
				{82, NeptuneMoons.larissa},
				{83, NeptuneMoons.proteus},
				{84, NeptuneMoons.nereid},

				{9, PrimaryPlanets.pluto},
				{91, PlutoSystem.pluto},
				{92, PlutoSystem.charon},
			};

			List<PlanetObject> planetObjects = new List<PlanetObject>(ObjectsDB.PlanetObject());
			List<PlanetSolarObject> solar = new List<PlanetSolarObject>();
			foreach (PlanetObject po in planetObjects)
			{
				SolarObject parent = null;
				bool isSatellite = false;
				// An object whose parentID equals its own id is a root: parent stays null and
				// isSatellite stays false.
				if (po.parentID != po.id)
				{
					// E.g. an object with parentID 0 is not a satellite, while one with id 31 and
					// parentID 3 is.
					isSatellite = po.parentID != 0 && po.id != 91; // Pluto in system in Sun
					// Only objects already added to solar can be found, so the DB must list each
					// parent before its children or parent stays null; with duplicate ids the last
					// match wins because the loop does not break.
					foreach (PlanetSolarObject psx in solar)
					{
						if (po.parentID == psx.id)
						{
							parent = psx;
						}
					}
				}
				PlanetSolarObject p = new PlanetSolarObject(po, parent, dictionary[po.id], isSatellite);
				solar.Add(p);
			}
			return solar;
		}

		/// <summary>
		/// The base orbit uses AstroConstants.Pericenter of semi-major axis and eccentricity, with
		/// the stored period scaled by 365.25. Three ids put a hard-coded EllipticalOrbit before
		/// this one in a MultiEllipseBodyMath in the ecliptic frame; every other object gets a
		/// single-orbit BodyMath in the equator frame with the default rotation.
		/// </summary>
		static IBodyMath CreateBodyMathFromElliptical(EllipticalObject ellipticalObject)
		{
			EllipticalOrbit orbit = new EllipticalOrbit(AstroConstants.Pericenter(ellipticalObject.semiMajorAxis, ellipticalObject.eccentricity),
			                                            ellipticalObject.eccentricity, ellipticalObject.inclination, ellipticalObject.ascendingNode,
			                                            ellipticalObject.argOfPericenter, ellipticalObject.meanAnomaly, 
			                                            ellipticalObject.period * 365.25,
			                                            ellipticalObject.epoch,
			                                            false);
			if (ellipticalObject.id == 2000001) 
			{
				EllipticalOrbit e2 = new EllipticalOrbit(3.8266323537451243e8, 0.07581673040284169, 10.59270599939947,
				                                         80.32846623963485, 72.60667491408508, 124.5844925649829, 1681.89261661599,
				                                         2457134.5, false);
				
				List<EllipticalOrbit> e2s = new List<EllipticalOrbit> {e2, orbit};
				return new MultiEllipseBodyMath(e2s, new UniformRotationModel(10, 0, ellipticalObject.epoch, 0, 0), BodyMath.EclipticFrame, PrimaryPlanets.sun);
			}
			else if (ellipticalObject.id == 2000004) 
			{
				EllipticalOrbit h2 = new EllipticalOrbit(3.224220031394858e8, 0.08798156701192557, 7.135690033800059, 103.8677317434124, 150.4877658013714, 156.5532124337778, 1326.911299807337,
				                                         2456171.55, false);
				List<EllipticalOrbit> h2s = new List<EllipticalOrbit> {h2, orbit};
				return new MultiEllipseBodyMath(h2s, new UniformRotationModel(10, 0, ellipticalObject.epoch, 0, 0), BodyMath.EclipticFrame, PrimaryPlanets.sun);
			}
			else if (ellipticalObject.id == 2000433) 
			{
				EllipticalOrbit e =
					new EllipticalOrbit(1.6952464016061214e8, 0.2229067465537275, 10.82944361711009, 304.4106443916103, 178.6275233355673, 
					                    294.7487730651244, 643.2056457887136, 2451968.5, false);
				
				// Only this id gets a dedicated rotation model, referenced to PrimaryPlanets.J2000
				// instead of the object's epoch.
				var rotationPeriod = 0.21958333333333332;
				var meridian = 89;
				var eq0 = 120;
				var n = 90; /// dec
				
				return new MultiEllipseBodyMath( 
					new List<EllipticalOrbit>{e, orbit}, /// ellipse
					new UniformRotationModel(rotationPeriod, eq0, PrimaryPlanets.J2000, meridian, n),
					BodyMath.EclipticFrame, PrimaryPlanets.sun );
			}

			return new BodyMath(orbit, new UniformRotationModel(10, 0, ellipticalObject.epoch, 0, 0), BodyMath.EquatorFrame, PrimaryPlanets.sun);
		}

		/// <summary>
		/// Same as CreateAsteroid without the AsteroidSolarObject wrapper; regularOrbit comes from
		/// OrbitBuilder.IsRegular on the eccentricity, whereas dwarfs and comets always pass false.
		/// </summary>
		public static BaseSolarObject CreateBaseSolarObject(EllipticalObject ellipticalObject)
		{
			var sun = CreateBaseSun();
            var bodyMath = CreateBodyMathFromElliptical(ellipticalObject);
            bool regularOrbit = OrbitBuilder.IsRegular(ellipticalObject.eccentricity);
			return new BaseSolarObject(ellipticalObject.name, bodyMath, sun, ellipticalObject.radius, regularOrbit);
		}
		
		static AsteroidSolarObject CreateAsteroid(EllipticalObject ellipticalObject)
		{
			var sun = CreateBaseSun();
            var bodyMath = CreateBodyMathFromElliptical(ellipticalObject);
            bool regularOrbit = OrbitBuilder.IsRegular(ellipticalObject.eccentricity);
			var baseObject = new BaseSolarObject(ellipticalObject.name, bodyMath, sun, ellipticalObject.radius, regularOrbit);
			return new AsteroidSolarObject(ellipticalObject, baseObject);
		}
		
		/// <summary>
		/// Keeps the existing SolarObject and passes freshly built math to its
		/// baseObject.ChangeBody instead of creating a new object.
		/// </summary>
		static void ResetAsteroid(SolarObject solarObject, EllipticalObject ellipticalObject)
		{
			var sun = CreateBaseSun();
			var bodyMath = CreateBodyMathFromElliptical(ellipticalObject);
			solarObject.baseObject.ChangeBody(bodyMath);
		}
		
		static DwarfSolarObject CreateDwarf(EllipticalObject ellipticalObject)
		{
			var sun = CreateBaseSun();
			var bodyMath = CreateBodyMathFromElliptical(ellipticalObject);
			var baseObject = new BaseSolarObject(ellipticalObject.name, bodyMath, sun, ellipticalObject.radius, false);
			return new DwarfSolarObject(ellipticalObject, baseObject);
		}
		
		static void ResetDwarf(SolarObject solarObject, EllipticalObject ellipticalObject)
		{
			var sun = CreateBaseSun();
			var bodyMath = CreateBodyMathFromElliptical(ellipticalObject);
			solarObject.baseObject.ChangeBody(bodyMath);
		}
		
		/// <summary>
		/// Only ids 1000012 and 1000093 get dedicated values; every other comet shares period 10
		/// with zero inclination and ascending node. The 1000093 case overrides only the period.
		/// </summary>
		static UniformRotationModel CometRotationModel(EllipticalObject ellipticalObject)
		{
			double period = 10; // Это середина диапазона, мы не знаем вращение достоверно
			double inclination = 0;
			double ascendingNode = 0;

			switch (ellipticalObject.id)
			{
				case 1000012: //"1P/Halley")
					period = 0.5168458333333333;
					inclination = 64.1;
					ascendingNode = 69.3;
					break;
				case 1000093: //"9P/Tempel 1")
					period = 1.6958333333333335;
					break;
			}
			
			return new UniformRotationModel(period, 0, PrimaryPlanets.J2000, inclination, ascendingNode);
		}

		static void CompareParameters(double par, double limit, string str, string name)
		{
		}

		/// <summary>
		/// For the four listed ids, hard-coded orbits come first and the orbit from current data
		/// last in a MultiEllipseBodyMath; 1000012 is the only one with two. Any other comet gets
		/// one CometOrbit built from time of pericenter and mean motion.
		/// </summary>
		static IBodyMath CreateCometBodyMath(EllipticalObject ellipticalObject)
		{
			EllipticalOrbit oldOrbit1 = null, oldOrbit2 = null;
			switch (ellipticalObject.id)
			{
			case 1000012: //"1P/Halley")
				oldOrbit1 = new EllipticalOrbit(1.8598710482368719e8, 0.640970211757909, 7.040145567143806, 50.14179725824022, 12.78597258816099,
				                                320.9853606573006, 2353.633492137019, 2456992.5, false);
				 oldOrbit2 = new EllipticalOrbit(1.856742430669844e8, 0.6417476346311201, 7.050224070678124, 50.05796297778836, 12.84179600855396,
				                                63.37759587037365, 2355.343224570705, 2457662.5, false);
				break;
			
			case 1000036: //"2P/Encke"
				oldOrbit1 = new EllipticalOrbit(8.782950784249678e7, 0.9672764976925259, 162.24219548452, 58.86006100921164, 111.8656491416239,
				                                0.3701613148154018, 27757.56173051132, 2446499.5, false);
				break;
			
			case 1000041: //"6P/d'Arrest")
				oldOrbit1 = new EllipticalOrbit(1.5837451350394937e8, 0.6949782670695595, 13.61958421358713, 219.7590602529513, 181.2076743024577,
				                                1.179046041282909, 2361.794317541797, 2455505.5, false);
				break;
			
			case 1000093: //"9P/Tempel 1")
				oldOrbit1 = new EllipticalOrbit(2.253191926609392e8, 0.5174933697366059, 10.53015966426524, 68.93812226904139, 178.8380158577531,
				                              359.8544425172207, 2014.432224951298, 2453556.0, false);
				break;
			}
			
			// Both old orbits stay null for unlisted ids, so this test alone selects the
			// multi-ellipse path.
			if (oldOrbit1 != null)
			{
				// Here pericenterDistance is multiplied by 1.495978707E8; the CometOrbit below
				// receives it unscaled.
				var midplanet = new EllipticalOrbit(ellipticalObject.pericenterDistance * 1.495978707E8, ellipticalObject.eccentricity, ellipticalObject.inclination, ellipticalObject.ascendingNode, 
				                                    ellipticalObject.argOfPericenter, ellipticalObject.meanAnomaly, ellipticalObject.period * 365.25,
				                                    ellipticalObject.epoch, false);
				if (oldOrbit2 == null)
				{
					return new MultiEllipseBodyMath(new List<EllipticalOrbit> {oldOrbit1, midplanet}, CometRotationModel(ellipticalObject), BodyMath.EclipticFrame, PrimaryPlanets.sun);
				}
				return new MultiEllipseBodyMath(new List<EllipticalOrbit> {oldOrbit1, oldOrbit2, midplanet}, CometRotationModel(ellipticalObject), BodyMath.EclipticFrame, PrimaryPlanets.sun);
			}
			Orbit orbit = new CometOrbit(ellipticalObject.pericenterDistance, ellipticalObject.eccentricity, ellipticalObject.inclination, ellipticalObject.ascendingNode, 
			                             ellipticalObject.argOfPericenter, ellipticalObject.timeOfPericenter, ellipticalObject.meanMotion);
			
			return new BodyMath(orbit, CometRotationModel(ellipticalObject), BodyMath.EclipticFrame, PrimaryPlanets.sun);
		}
		
		static CometSolarObject CreateComet(EllipticalObject ellipticalObject)
		{
			var sun = CreateBaseSun();
			var bodyMath = CreateCometBodyMath(ellipticalObject);
			var baseObject = new BaseSolarObject(ellipticalObject.name, bodyMath, sun, ellipticalObject.radius, false);
			return new CometSolarObject(ellipticalObject, baseObject);
		}
		
		static void ResetComet(SolarObject solarObject, EllipticalObject ellipticalObject)
		{
			var bodyMath = CreateCometBodyMath(ellipticalObject);
			solarObject.baseObject.ChangeBody(bodyMath);
		}

		/// <summary>
		/// Any type other than Asteroid, Dwarf or Comet yields null, which CreateEllipticals drops.
		/// </summary>
		public static SolarObject CreateEllipticalObject(EllipticalObject ellipticalObject) 
		{
			switch (ellipticalObject.type)
			{
			case SkyObjectType.Asteroid: return CreateAsteroid(ellipticalObject);
			case SkyObjectType.Dwarf: return CreateDwarf(ellipticalObject);
			case SkyObjectType.Comet: return CreateComet(ellipticalObject);
			default: return null;
			}
		}

		/// <summary>
		/// In-place counterpart of CreateEllipticalObject; other types leave solarObject untouched.
		/// ellipticalObject must carry the type the object was created with, or a different builder
		/// rebuilds its math.
		/// </summary>
		public static void ResetEllipticalObject(SolarObject solarObject, EllipticalObject ellipticalObject)
		{
			switch (ellipticalObject.type)
			{
				case SkyObjectType.Asteroid:
					ResetAsteroid(solarObject, ellipticalObject);
					break;
				case SkyObjectType.Dwarf:
					ResetDwarf(solarObject, ellipticalObject);
					break;
				case SkyObjectType.Comet:
					ResetComet(solarObject, ellipticalObject);
					break;
			}
		}

		/// <summary>
		/// Returns the created objects in DB order; an empty source gives an empty list.
		/// </summary>
		public static List<SolarObject> CreateEllipticals()
		{
			List<SolarObject> q = new List<SolarObject>();
			List<EllipticalObject> ellipticalObjects = new List<EllipticalObject>(ObjectsDB.EllipticalObjects());
			if (ellipticalObjects.Count == 0) 
			{
				return q;
			}
			foreach (EllipticalObject ellipticalObject in ellipticalObjects) 
			{
                SolarObject solarObject = CreateEllipticalObject(ellipticalObject);
				if (solarObject != null)
                {
				    q.Add(solarObject);
                }
            }
			return q;
		}

		/// <summary>
		/// Missions are appended as orbit, then landing, then passing, each created with the same
		/// parent.
		/// </summary>
		public static List<MissionSolarObject> CreateMissions(SolarObject parent)
		{
			var missions = new List<MissionSolarObject>();
			
			var orbitMissions = ObjectsDB.OrbitMissionObjectsByPlanet(parent);
			foreach (var orbitMission in orbitMissions)
			{
				missions.Add(MissionSolarObject.Create(orbitMission, parent));
			}

			var landingMissions = ObjectsDB.LandingMissionObjectsByPlanet(parent);
			foreach (var landingMission in landingMissions)
			{
				missions.Add(MissionSolarObject.Create(landingMission, parent));
			}

			var passingMissions = ObjectsDB.PassingMissionObjectsByPlanet(parent);
			foreach (var passingMission in passingMissions)
			{
				missions.Add(MissionSolarObject.Create(passingMission, parent));
			}

			return missions;
		}

		/// <summary>
		/// Public, so assigning it changes what CreateBaseSun returns, and resetting it to null
		/// makes the next call build a new sun.
		/// </summary>
		public static BaseSolarObject baseSun = null;

		/// <summary>
		/// Creates the sun once; later calls return the same instance, so all elliptical objects
		/// built afterwards share one parent.
		/// </summary>
		static BaseSolarObject CreateBaseSun() 
		{
            if (baseSun == null) 
            {
                baseSun = new BaseSolarObject("Sun", PrimaryPlanets.sun, null, 696300.0, false);
            }
			return baseSun;
		}
	}
}
