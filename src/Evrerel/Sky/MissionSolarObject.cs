/*
 * Turns mission records into sky objects whose orbit list is a time-ordered chain of segments.
 * MissionObject and its three subclasses are SQLite-mapped rows. Create converts each row into a
 * single elliptical, surface-fixed or passing orbit, and the full constructor then puts a launch
 * segment and a merge segment in front of it. CreateFromMissionData instead picks an OrbitBuilder
 * by OrbitData.Kind and lets it fill the still-empty orbit list. Only after that does it clamp the
 * launch and stop dates, which read the first and last segments. The rest supplies tags, icons,
 * localized values and search strings, and AkatsukiOrbitBuilder shows one builder chaining launch,
 * transfer arcs, spline and ellipses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;
using UnityEngine;
using Evrerel.MathLib;
using Evrerel.Sky;
using Evrerel.Astronomy;
using Evrerel.Astronomy.Planets.Celestia;
using Object = UnityEngine.Object;
using Ellipse = Evrerel.Astronomy.Planets.Celestia.EllipticalOrbit;
using Circle = Evrerel.Astronomy.Planets.Celestia.CircularOrbit;
using Hyperbola = Evrerel.Astronomy.Planets.Celestia.HyperbolicOrbit;

namespace Evrerel.Sky {
    /// <summary>
    /// Common columns of a mission row; Create branches on which subclass a row actually is.
    /// </summary>
    public class MissionObject {
        #region DB

        [PrimaryKey]
        public int id { get; set; }

        [PrimaryKey]
        public int parent { get; set; }

        public string name { get; set; }
        public string modelTag { get; set; }
        public int launchSiteID { get; set; }
        public double launchTime { get; set; }

        #endregion
    }

    /// <summary>
    /// Keplerian elements that Create feeds into an Ellipse around the parent body.
    /// </summary>
    public class OrbitMissionObject : MissionObject {
        #region DB

        public double epoch { get; set; }
        public double period { get; set; }
        public double semiMajorAxis { get; set; }
        public double eccentricity { get; set; }
        public double inclination { get; set; }
        public double ascendingNode { get; set; }
        public double argOfPericenter { get; set; }
        public double meanAnomaly { get; set; }

        #endregion

    }

    /// <summary>
    /// Fixed surface point that Create places at the parent radius times
    /// OrbitBuilder.MagicStationaryLift.
    /// </summary>
    public class LandingMissionObject : MissionObject {
        #region DB

        public double latitude { get; set; }
        public double longitude { get; set; }

        #endregion
    }

    /// <summary>
    /// Surface point plus orbit, a multiple of the parent radius used as the distance of a Passing
    /// segment.
    /// </summary>
    public class PassingMissionObject : MissionObject {
        #region DB

        public double latitude { get; set; }
        public double longitude { get; set; }
        public double orbit { get; set; }

        #endregion
    }



    /// <summary>
    /// A mission's position comes from baseObject.orbits, a list of segments whose order is relied
    /// on: LaunchJD reads the first one and StopJD the last one.
    /// </summary>
    public class MissionSolarObject : SolarObject {
        public int LaunchSiteID;
        public double LaunchTimeJD;
        public SolarOrbit StationaryOrbit {
            get;
            private set;
        }

        /// <summary>
        /// Skips all launch-segment setup and never reads the bool, so it accepts a base object
        /// whose orbit list is still empty, as CreateFromMissionData needs.
        /// </summary>
        public MissionSolarObject(int id, string name, BaseSolarObject baseObject, bool unused) : base(id, SkyObjectType.Mission, name, baseObject, false) {
            MinAllowablePixelSize = 8 * Utils.PixelScale(1);
        }
        /// <summary>
        /// Forwards the launch site and launch time carried by the ILaunched value to the full
        /// constructor.
        /// </summary>
        public MissionSolarObject(int id, string name, BaseSolarObject obj, ILaunched launched) : this (id, name, obj, launched.launchSiteID, launched.launchTime) {
        }

        /// <summary>
        /// Needs at least one orbit already in the list, because it reads orbits[0] and later
        /// prepends two segments built around it.
        /// </summary>
        public MissionSolarObject(int id, string name, BaseSolarObject obj, int launchSiteID = -1, double launchTimeJD = 0) : base(id, SkyObjectType.Mission, name, obj, false) {
            MinAllowablePixelSize = 8 * Utils.PixelScale(1);
            LaunchTimeJD = launchTimeJD;
            LaunchSiteID = launchSiteID;

            var launchSite = LaunchSitesProvider.Instance.GetLaunchSite(this);
            // When no launch site is found for this object, the start point falls back to the
            // fixed lon/lat pair; the third component is 1.
            Vector3D start = new Vector3D(launchSite != null ? launchSite.lon : -80.5, launchSite != null ? launchSite.lat : 28.5, 1);

            BaseSolarObject earth = Objects.earth.baseObject;

            const double launchDuration = 7e-3; //10 minutes
            SolarOrbit firstOrbit = baseObject.orbits[0];
            // launchDuration is in days. For example, a launch at JD 2451545.0 ends at
            // 2451545.007.
            double endOfLaunch = LaunchTimeJD + launchDuration;
            // The first real orbit begins one day after the launch ends, or at its own
            // MinValidDate if that is later, and its startJD is overwritten to match.
            double validStartTime = Math.Max(endOfLaunch + 1, firstOrbit.bodyMath.MinValidDate);
            firstOrbit.startJD = validStartTime;

            double OffsetAngle = launchSiteID == 1 ? 56.1 : 0;

            LaunchBodyMath lobm = new LaunchBodyMath(earth.orbits[0].bodyMath, null, LaunchTimeJD, endOfLaunch, start, OffsetAngle);
            SolarOrbit launchOrbit = new SolarOrbit(name + " launch", earth, SolarOrbit.OrbitType.Orbiting, lobm);
            launchOrbit.startJD = LaunchTimeJD;
            launchOrbit.finishJD = endOfLaunch;

            // Bridges the launch path into firstOrbit's math over the gap from the end of the
            // launch to validStartTime, and keeps firstOrbit's regularOrbit value.
            MergeEllipseBodyMath launchMerge = new MergeEllipseBodyMath(earth.orbits[0].bodyMath, lobm, firstOrbit.bodyMath, endOfLaunch, validStartTime);
            SolarOrbit launchMergeOrbit = new SolarOrbit(name + " merge", earth, SolarOrbit.OrbitType.Orbiting, launchMerge, firstOrbit.regularOrbit);
            launchMergeOrbit.startJD = endOfLaunch;
            launchMergeOrbit.finishJD = validStartTime;

            // The merge segment is inserted first and the launch segment second, so the final
            // order is launch, merge, then the original orbits.
            baseObject.orbits.Insert(0, launchMergeOrbit);
            baseObject.orbits.Insert(0, launchOrbit);
        }

        /// <summary>
        /// True when CreateFromMissionData found a Stationary segment, except for the single
        /// excluded tag.
        /// </summary>
        public override bool IsStationaryMission {
            get {
                return StationaryOrbit != null && tag != "199600801"; //не очень хорошо массы засчитывать, пусть в плавучем доке стоит
            }
        }

        /// <summary>
        /// The order matters here. The object is built on an empty orbit list, the builder then
        /// fills it, and only afterwards are LaunchJD and StopJD applied, because both index into
        /// that list.
        /// </summary>
        public static MissionSolarObject CreateFromMissionData(MissionData missionData) {
            double minPixelSize = 10;

            SolarObject parent = Objects.Instance.FindSolarObjectById(missionData.OrbitData.ParentID);
            // These four mission IDs override the default minimum pixel size of 10.
            if (missionData.id == 200400601) {
                minPixelSize = 0.5;
            } else if (missionData.id == 200400603) {
                minPixelSize = 0.09;
            } else if (missionData.id == 201605501) {
                minPixelSize = 0.45;
            } else if (missionData.id == 199600801) {
                minPixelSize = 0.5;
            }
            
            var ret = new BaseSolarObject(missionData.name, new List<SolarOrbit>(), minPixelSize);
            var solarObject = new MissionSolarObject(missionData.id, missionData.name, ret, true);

            OrbitBuilder orbitBuilder = GetOrbitBuilder(missionData);
            // Unknown kinds get a DefaultOrbitBuilder; this is logged as an error, but that
            // builder's orbits are still used.
            if (orbitBuilder is DefaultOrbitBuilder) {
                Debug.LogError("No orbit builder for " + missionData.name);
            }

            ret.orbits = orbitBuilder.CreateOrbits(solarObject, missionData, parent);

            // Picks the first Stationary segment, or null if there is none; IsStationaryMission
            // depends on it.
            solarObject.StationaryOrbit = ret.orbits.FirstOrDefault(x => x.orbitType == SolarOrbit.OrbitType.Stationary);

            solarObject.LaunchJD = missionData.launchJD;
            // The data's stop date is applied only when the last segment is open-ended, which
            // means both its finishJD and its MaxValidDate are infinite; otherwise the existing
            // end is kept.
            if (double.IsInfinity(solarObject.StopJD)) {
                solarObject.StopJD = missionData.stopJD;
            }

            return solarObject;
        }

        /// <summary>
        /// Maps each OrbitKind to a new builder instance; any value not listed falls through to
        /// DefaultOrbitBuilder.
        /// </summary>
        static OrbitBuilder GetOrbitBuilder(MissionData missionData) {
            switch (missionData.OrbitData.Kind) {
                case OrbitKind.Santa: return new SantaOrbitBuilder();
                case OrbitKind.Sputnik: return new SputnikOrbitBuilder();
                case OrbitKind.Vostok: return new VostokOrbitBuilder();
                case OrbitKind.Geocentric: return new GeocentricOrbitBuilder();
                case OrbitKind.LRO: return new LroOrbitBuilder();
                case OrbitKind.Apollo: return new ApolloOrbitBuilder();
                case OrbitKind.MoonLander: return new MoonLanderOrbitBuilder();
                case OrbitKind.Artemis: return new ArtemisOrbitBuilder();
                case OrbitKind.VenusExpress: return new VenusExpressOrbitBuilder();
                case OrbitKind.VenusPassing: return new VenusPassingOrbitBuilder();
                case OrbitKind.VenusOrbiter: return new VenusOrbiterOrbitBuilder();
                case OrbitKind.Vega: return new VegaOrbitBuilder();
                case OrbitKind.Probe: return new ProbeOrbitBuilder();
                case OrbitKind.Akatsuki: return new AkatsukiOrbitBuilder();
                case OrbitKind.Viking: return new VikingOrbitBuilder();
                case OrbitKind.MarsOrbiter: return new MarsOrbiterOrbitBuilder();
                case OrbitKind.MarsLander: return new MarsLanderOrbitBuilder();
                case OrbitKind.Mangalyaan: return new MangalyaanOrbitBuilder();
                case OrbitKind.Pathfinder: return new PathfinderOrbitBuilder();
                case OrbitKind.PlanetExpress: return new PlanetExpressOrbitBuilder();
                case OrbitKind.PlanetOrbiter: return new PlanetOrbiterOrbitBuilder();
                case OrbitKind.PlanetLander: return new PlanetLanderOrbitBuilder();
                case OrbitKind.Far: return new FarOrbitBuilder();
                case OrbitKind.Mariner: return new MarinerOrbitBuilder();
                case OrbitKind.Ulysses: return new UlyssesOrbitBuilder();
                case OrbitKind.Cassini: return new CassiniOrbitBuilder();
                case OrbitKind.SplineLander: return new SplineLanderOrbitBuilder();
                case OrbitKind.Galileo: return new GalileoOrbitBuilder();
                case OrbitKind.Heliocentric: return new HeliocentricOrbitBuilder();
                case OrbitKind.Lagrange: return new LagrangeOrbitBuilder();
                case OrbitKind.ICE: return new ICEOrbitBuilder();
                case OrbitKind.Genesis: return new GenesisOrbitBuilder();
                case OrbitKind.Dawn: return new DawnOrbitBuilder();
                case OrbitKind.Rosetta: return new RosettaOrbitBuilder();
                case OrbitKind.Philae: return new PhilaeOrbitBuilder();
                case OrbitKind.Hayabusa: return new HayabusaOrbitBuilder();
                case OrbitKind.Osiris: return new OsirisOrbitBuilder();
                case OrbitKind.Shoemaker: return new ShoemakerOrbitBuilder();
                case OrbitKind.Orbiting: return new OrbitingOrbitBuilder();
                case OrbitKind.Passing: return new PassingOrbitBuilder();
                case OrbitKind.Stationary: return new StationaryOrbitBuilder();
                default: return new DefaultOrbitBuilder();
            }
        }


        /// <summary>
        /// Adds a clock time to a date counted in days. For example, h=6, m=0, sec=0 gives
        /// 21600/86400, which adds 0.25 to from.
        /// </summary>
        private double hms(double from, int h, int m, double sec) {
            return from + (h * 3600 + m * 60 + sec) / (24 * 60 * 60);
        }

        /// <summary>
        /// Builds a single-orbit base object from a DB row, then passes it to the full constructor,
        /// which adds the launch and merge segments.
        /// </summary>
        public static MissionSolarObject Create(MissionObject mission, SolarObject parent) {
            var orbitMission = mission as OrbitMissionObject;
            var launchMission = mission as LandingMissionObject;
            var passMission = mission as PassingMissionObject;

            BaseSolarObject baseObj = null;
            if (orbitMission != null) {
                // The pericenter is derived from the semi-major axis and eccentricity. The ellipse
                // uses the equator frame, and its center is the parent's orbit math taken at JD 0.
                var math = new BodyMath(new Ellipse(AstroConstants.Pericenter(orbitMission.semiMajorAxis, orbitMission.eccentricity), orbitMission.eccentricity, orbitMission.inclination, orbitMission.ascendingNode, orbitMission.argOfPericenter, orbitMission.meanAnomaly, orbitMission.period, orbitMission.epoch),
                    null,
                    BodyMath.EquatorFrame,
                    parent.baseObject.OrbitByJD(0).bodyMath);

                baseObj = new BaseSolarObject(mission.name, math, parent.baseObject, 10);
            }
            else if (launchMission != null) {
                var bodyMath = new StationaryBodyMath(parent.baseObject.OrbitByJD(0).bodyMath, launchMission.latitude, launchMission.longitude, parent.baseObject.Radius * OrbitBuilder.MagicStationaryLift);
                // The surface point becomes a regular Stationary segment with objectType 1.
                baseObj = new BaseSolarObject(mission.name, new SolarOrbit(mission.name, parent.baseObject, SolarOrbit.OrbitType.Stationary, bodyMath, isRegular: true, objectType: 1), 10);
            }
            else if (passMission != null) {
                // Uses the same math as a landing, but the distance is the parent radius times the
                // row's orbit value, and the segment type is Passing.
                var bodyMath = new StationaryBodyMath(parent.baseObject.OrbitByJD(0).bodyMath, passMission.latitude, passMission.longitude, parent.baseObject.Radius * passMission.orbit);
                baseObj = new BaseSolarObject(mission.name, new SolarOrbit(mission.name, parent.baseObject, SolarOrbit.OrbitType.Passing, bodyMath, objectType: 1), 10);
            }

            MissionSolarObject ret = new MissionSolarObject(mission.id, mission.name, baseObj, mission.launchSiteID, mission.launchTime);
            return ret;
        }

        

        public override string GetFiguresKind() {
            return "mission";
        }

        public override string GetValueForKey(string key, double JD, SkyObject sun, INavigator navigator) {
            // A localized entry under key_TAG_VALUE_tag replaces any computed value. Localize
            // returning the key itself unchanged is taken to mean there is no override.
            string fullTag = key + "_TAG_VALUE_" + tag;
            var fullTagString = Localization.Localize(fullTag, "info");
            if (fullTag != fullTagString) {
                return fullTagString;
            }

            switch (key) {
                case "LAT":
                    var a = baseObject.OrbitByJD(JD);
                    // Latitude and longitude are only reported while the segment active at JD is
                    // Stationary; otherwise the result is null.
                    if (a != null && a.orbitType == SolarOrbit.OrbitType.Stationary) {
                        var jd = a.bodyMath as Evrerel.Astronomy.StationaryBodyMath;
                        return FormatUtils.FormatLonLat(jd.latitude, "N", "S", 3);
                    } else {
                        return null;
                    }
                case "LON":
                    var a2 = baseObject.OrbitByJD(JD);
                    if (a2 != null && a2.orbitType == SolarOrbit.OrbitType.Stationary) {
                        var jd = a2.bodyMath as Evrerel.Astronomy.StationaryBodyMath;
                        return FormatUtils.FormatLonLat(jd.longitude, "E", "W", 3);
                    } else {
                        return null;
                    }
                case "PERIOD":
                    return FormatUtils.FormatPeriod(baseObject.Period(JD));
                case "ELEV":
                    // Elevation is the distance from the ecliptic-position vector's magnitude
                    // minus the radius of the parent at JD, divided by the fixed constant before
                    // formatting as km.
                    return FormatUtils.FormatKM((baseObject.GetEclipticPosition(JD).magnitude - baseObject.Parent(JD).Radius) / 0.0001569612305760477);
            }
            return null;
        }

        public override Texture Icon {
            get {
                // On screens with a pixel scale of 2 or more, the texture name gets the @2x
                // suffix.
                var scale = Utils.PixelScale(1) >= 2 ? "@2x" : String.Empty;
                return Resources.Load<Texture>("Textures/Interface/Search/Missions/" + name + scale);
            }
        }

        public override string tag {
            get {
                // The tag is computed once and cached in _tag. It is the id string, except that id
                // 0 becomes Santa.
                if (_tag == null) {
                    _tag = idString;
                    if (_tag == "0") _tag = "Santa";
                }
                return _tag;
            }
        }

        public override string IconName {
            get {
                // The model tag is looked up for the segment active at the current time, so the
                // icon can change between segments; it falls back to tag.
                var modelTag = ObjectsDB.MissionModelTag(id, baseObject.OrbitByJD(TimeManager.Instance.JD));
                if (String.IsNullOrEmpty(modelTag)) modelTag = tag;
                return "Missions/" + modelTag;

            }
        }

        public override string Comment {
            get {
                return Localization.Localize("MISSION_TYPE_TAG_VALUE_" + tag, "info");
            }
        }

        /// <summary>
        /// The launch date is never earlier than the first segment's MinValidDate.
        /// </summary>
        public double LaunchJD {
            get {
                var firstOrbit = baseObject.orbits[0];
                return Math.Max(firstOrbit.startJD, firstOrbit.bodyMath.MinValidDate);
            }
            set {
                var firstOrbit = baseObject.orbits[0];
                // The setter can only move the start later. With a startJD of 100, a value of 90
                // leaves it at 100, while a value of 110 sets it to 110.
                firstOrbit.startJD = Math.Max(firstOrbit.startJD, value);
            }
        }

        /// <summary>
        /// Mirrors LaunchJD on the last segment: the getter caps the value at MaxValidDate, and the
        /// setter can only move finishJD earlier.
        /// </summary>
        public double StopJD {
            get {
                var lastOrbit = baseObject.orbits[baseObject.orbits.Count - 1];
                return Math.Min(lastOrbit.finishJD, lastOrbit.bodyMath.MaxValidDate);
            }
            set {
                var lastOrbit = baseObject.orbits[baseObject.orbits.Count - 1];
                lastOrbit.finishJD = Math.Min(lastOrbit.finishJD, value);
            }
        }

        public override IList<string> Search {
            get {
                // The search list is built once: title, then the short title only if it differs,
                // then the comment, skipping any that are null.
                if (search == null) {
                    search = new List<string>();

                    var shortTitle = ShortTitle;
                    var title = Title;
                    var cmt = Comment;

                    if (title != null) {
                        search.Add(title);
                    }
                    if (shortTitle != null && shortTitle != title) {
                        search.Add(shortTitle);
                    }
                    if (cmt != null) {
                        search.Add(cmt);
                    }
                }
                return search;
            }
        }
    }

    /// <summary>
    /// Segments in time order: launch near Earth, a transfer arc to the Venus flyby, a second arc
    /// from the flyby to the spline start, the heliocentric spline from file, and the element-based
    /// ellipses around Venus.
    /// </summary>
    public class AkatsukiOrbitBuilder : OrbitBuilder {
        public override List<SolarOrbit> CreateOrbits(SolarObject obj, MissionData missionData, SolarObject parent) {
            var earth = Objects.earth.baseObject;
            var sun = Objects.sun.baseObject;
            var venus = parent.baseObject;

            var launchTime = missionData.launchJD;
            var splineStartTime = launchTime + 43e-3;

            // The launch runs from the launch date until splineStartTime, 43e-3 days later, which
            // is also where the first transfer arc begins.
            LaunchBodyMath launch = new LaunchBodyMath(earth.orbits[0].bodyMath, null, missionData.launchJD, splineStartTime, OrbitBuilder.LaunchLonLatAlt(missionData), offsetAngle: 0);

            launch.SetAxisCorrection(venus.orbits[0].bodyMath);
            var launchOrbit = new SolarOrbit(obj.name + " launch", earth, SolarOrbit.OrbitType.Orbiting, launch);
            launchOrbit.startJD = missionData.launchJD;
            launchOrbit.finishJD = splineStartTime;

            var spline = new SplineBodyMath("MissionOrbits/" + obj.name);
            var splineOrbit = new SolarOrbit(obj.name + " spline", sun, SolarOrbit.OrbitType.Passing, spline);
            splineOrbit.startJD = spline.FirstJD;
            splineOrbit.finishJD = spline.LastJD;

            double venusFlybyJD = 2455537.492361111;
            double newRad = venus.Radius + 0.08632867681682624; //Height abow venus

            #region From Launch to Ven

            Vector3D launchBodyMathP, launchBodyMathV;
            // These end states are sampled in the sun's frame. Each arc's start and end positions
            // and velocities therefore match the neighboring segments.
            TwoPointSplineBodyMath.SetStartXS(sun.orbits[0].bodyMath, launch, splineStartTime, out launchBodyMathP, out launchBodyMathV);

            Vector3D venusBodyMathP, venusBodyMathV;
            TwoPointSplineBodyMath.SetFinishXS(sun.orbits[0].bodyMath, venus.orbits[0].bodyMath, venusFlybyJD, out venusBodyMathP, out venusBodyMathV);
            // Shortens the flyby point by newRad along its own direction, and scales the arrival
            // velocity by 0.99.
            venusBodyMathP -= venusBodyMathP.normalized * newRad;
            venusBodyMathV *= 0.99;

            Vector3D sunBodyMathP, sunBodyMathV;
            TwoPointSplineBodyMath.SetStartXS(sun.orbits[0].bodyMath, spline, spline.FirstJD, out sunBodyMathP, out sunBodyMathV);


            // Each two-point arc joins its endpoint positions and velocities between its two
            // dates. Together the arcs cover the span from splineStartTime to the first date of
            // the spline.
            TwoPointCircleBodyMath fromLaunch2p = new TwoPointCircleBodyMath(launchBodyMathP, venusBodyMathP, launchBodyMathV, venusBodyMathV, splineStartTime, venusFlybyJD);
            TwoPointCircleBodyMath fromVen2p = new TwoPointCircleBodyMath(venusBodyMathP, sunBodyMathP, venusBodyMathV, sunBodyMathV, venusFlybyJD, spline.FirstJD);

            SolarOrbit fromLaunch2 = new SolarOrbit(obj.name + " circle1", sun, SolarOrbit.OrbitType.Orbiting, fromLaunch2p);
            SolarOrbit fromVen2 = new SolarOrbit(obj.name + " circle2", sun, SolarOrbit.OrbitType.Orbiting, fromVen2p);


            fromLaunch2.startJD = splineStartTime;
            fromLaunch2.finishJD = venusFlybyJD;
            fromVen2.startJD = venusFlybyJD;
            fromVen2.finishJD = spline.FirstJD;

            #endregion


            MultiEllipseBodyMath elements = new MultiEllipseBodyMath("MissionOrbits/" + obj.name + "Elements");
            // The ellipse segment is regular only if IsRegular accepts the largest eccentricity in
            // the element file. It starts where the spline ends and runs 365 days past the last
            // element date.
            SolarOrbit regularOrbit = new SolarOrbit(obj.name + " ellipses", venus, SolarOrbit.OrbitType.Orbiting, elements, isRegular: IsRegular(elements.MaxEccentricity));
            regularOrbit.startJD = spline.LastJD;
            regularOrbit.finishJD = elements.LastJD + 365;

            // Adjusts the spline's end against the element set at spline.LastJD, with 0.1 passed
            // as is.
            spline.FinishCorrection(elements, spline.LastJD, 0.1);


            return new List<SolarOrbit> { launchOrbit, fromLaunch2, fromVen2, splineOrbit, regularOrbit };
        }
    }
}
