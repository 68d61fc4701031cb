/*
 * Gives sky objects extra queries about parentage, rotation, locking and preflight rules, and
 * builds and drives the scene objects for solar bodies, missions and satellites. Init depends on
 * Awake having created _missionsForEarth, because the satellite filling reached from
 * PrepareGameObjects adds to it. Init builds the game objects, then wires up elliptical-object
 * updates and info-mode changes. From then on, RefreshEllipticals and UpdateSatellites add to,
 * replace or remove entries in _gameObjects. Update walks that list every frame to match each
 * object's active state to the viewer's visibility test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Evrerel.Astronomy;
using Evrerel.Astronomy.Planets.Celestia;
using Evrerel.MathLib;
using Evrerel.Sky;

namespace Evrerel.SolarWalk
{
    /// <summary>
    /// Extension methods on SkyObject; most give a SolarObject special handling and fall back to a
    /// plain answer for stars and other objects.
    /// </summary>
    public static class SkyObjectExtensions
    {
        /// <summary>
        /// Rotation model used by GetLocalRotation for any object that is not a SolarObject.
        /// </summary>
        public static RotationModel starRotation = new SimpleRotationModel(0, 90, 25.05f, true);
        /// <summary>
        /// Reusable buffers for the ancestor chains built in GetCommonParent and
        /// GetCommonParentWithDifferentJD; each call clears and refills both, so their contents
        /// only mean something during one call.
        /// </summary>
        private static List<SkyObject> parents1 = new List<SkyObject>();
        private static List<SkyObject> parents2 = new List<SkyObject>();

        /// <summary>
        /// True only for a SolarObject whose orbit at jd is of the Stationary type; any other
        /// object gives false.
        /// </summary>
        public static bool IsStationarSolarObject(this SkyObject obj, double jd)
        {
            SolarObject solObj = obj as SolarObject;
            return solObj != null && solObj.baseObject.OrbitByJD(jd).orbitType == SolarOrbit.OrbitType.Stationary;
        }

        /// <summary>
        /// True when the trajectory orbit in force at jd uses LaunchBodyMath; objects that are not
        /// SolarObjects give false.
        /// </summary>
        public static bool IsSolarObjectAtLaunch(this SkyObject obj, double jd)
        {
            SolarObject sObj = obj as SolarObject;
            if (sObj == null)
                return false;
            TrajectoryOrbit trOrb = sObj.TrajectoryObject.TrajectoryOrbit(jd);
            return trOrb.bodyMath is LaunchBodyMath;
        }


        /// <summary>
        /// For a non-solar object, the spin and equator orientation from starRotation are
        /// multiplied, conjugated and passed through Rh2Lh2; solar objects ask their base object
        /// instead.
        /// </summary>
        public static QuaternionD GetLocalRotation(this SkyObject obj, double jd)
        {
            SolarObject sObj = obj as SolarObject;
            if (sObj == null)
            {
                QuaternionD q1 = starRotation.ComputeEquatorOrientation(jd);
                QuaternionD q2 = starRotation.ComputeSpin(jd);
                return QuaternionD.Rh2Lh2(QuaternionD.Conjugate(q2 * q1));
            }
            return sObj.baseObject.GetLocalRotation(jd);
        }

        /// <summary>
        /// Missions may take an icon from MissionDataProvider; a null or empty result falls back to
        /// the object's own IconName, as every other object does.
        /// </summary>
        public static string GetIconName(this SkyObject obj)
        {
            if (obj is MissionSolarObject)
            {
                string icon = MissionDataProvider.Instance.GetIcon(obj);
                if (string.IsNullOrEmpty(icon))
                    return obj.IconName;
                return icon;
            }
            return obj.IconName;
        }

        /// <summary>
        /// Uses the current TimeManager JD rather than a given one, and returns null for objects
        /// that are not SolarObjects.
        /// </summary>
        public static IBodyMath GetBodyMath(this SkyObject obj)
        {
            if (obj is SolarObject)
                return (obj.TrajectoryObject.TrajectoryOrbit(TimeManager.Instance.JD).bodyMath);
            else
                return null;
        }

        /// <summary>
        /// The cast filters out stars and other objects, which get null, so ancestor walks end at
        /// them.
        /// </summary>
        public static SkyObject GetParent(this SkyObject obj, double jd)
        {
            SkyObject firstParent = obj as SolarObject;
            if (firstParent == null)
                return null;
            return SkyCore.solar.GetParentSolarObject(firstParent as SolarObject, jd);
        }

        /// <summary>
        /// Non-solar objects return realPosition unchanged; solar objects ask their base object for
        /// a heliocentric ecliptic position at jd.
        /// </summary>
        public static Vector3D GetScaledRealPosition(this SkyObject obj, double jd)
        {
            SolarObject sObj = obj as SolarObject;
            if (sObj == null)
            {
                return obj.realPosition;
            }
            return sObj.baseObject.GetHeliocentricEclipticPosition(jd, true);
        }

        /// <summary>
        /// Stars use realPosition; every other type uses position.
        /// </summary>
        public static Vector3D GetPositionForZeroPoint(this SkyObject obj)
        {
            if (obj.type != SkyObjectType.Star)
                return obj.position;
            else
                return obj.realPosition;
        }

        /// <summary>
        /// Gives the literal text "null" for a null object, so it can be used in log lines without
        /// a check.
        /// </summary>
        public static string Log(this SkyObject obj)
        {
            return obj == null ? "null" : obj.Title;
        }

        /// <summary>
        /// Builds each object's chain, the object itself first, by following GetParent at that
        /// object's own JD, then returns the first entry of obj1's chain that also appears in
        /// obj2's. For chains [A, Earth, Sun] and [Mars, Sun] the result is Sun; if obj2 descends
        /// from obj1, obj1 itself is returned; with no shared entry the result is null.
        /// </summary>
        public static SkyObject GetCommonParentWithDifferentJD(this SkyObject obj1, SkyObject obj2, double JD1, double JD2)
        {
            parents1.Clear();
            SkyObject parent = obj1;
            do
            {
                parents1.Add(parent);
                parent = parent.GetParent(JD1);
            } while (parent != null);

            parents2.Clear();
            parent = obj2;
            do
            {
                parents2.Add(parent);
                parent = parent.GetParent(JD2);
            } while (parent != null);

            SkyObject commonParent = null;
            for (int i = 0; i < parents1.Count; i++)
            {
                if (parents2.Contains(parents1[i]))
                {
                    commonParent = parents1[i];
                    break;
                }
            }
            return commonParent;
        }

        /// <summary>
        /// Same search as GetCommonParentWithDifferentJD, but both chains are built at the current
        /// TimeManager JD.
        /// </summary>
        public static SkyObject GetCommonParent(this SkyObject obj1, SkyObject obj2)
        {
            parents1.Clear();
            SkyObject parent = obj1;
            do
            {
                parents1.Add(parent);
                parent = parent.GetParent(TimeManager.Instance.JD);
            } while (parent != null);

            parents2.Clear();
            parent = obj2;
            do
            {
                parents2.Add(parent);
                parent = parent.GetParent(TimeManager.Instance.JD);
            } while (parent != null);

            SkyObject commonParent = null;
            for (int i = 0; i < parents1.Count; i++)
            {
                if (parents2.Contains(parents1[i]))
                {
                    commonParent = parents1[i];
                    break;
                }
            }
            return commonParent;
        }

        /// <summary>
        /// Stationary check at the current TimeManager JD.
        /// </summary>
        public static bool IsStationar(this SkyObject obj)
        {
            return obj.IsStationarSolarObject(TimeManager.Instance.JD);
        }

        /// <summary>
        /// The order matters: a stationary or launching object needs a preflight even when
        /// directFlight is set, and only after those checks does directFlight skip the type rules.
        /// Satellites then always need one, and missions need one when their trajectory orbit at
        /// the current TimeManager JD, not the JD argument, uses BodyMath.
        /// </summary>
        public static bool PreflightRequired(this SkyObject obj, double JD, bool directFlight = false)
        {
            if (obj.IsStationarSolarObject(JD))
                return true;
            if (obj.IsSolarObjectAtLaunch(JD))
                return true;
            
            if (directFlight)
                return false;

            if (obj.type == SkyObjectType.Satellite)
                return true;
            if (obj.type == SkyObjectType.Mission)
            {
                TrajectoryOrbit trOrb = ((SolarObject)obj).TrajectoryObject.TrajectoryOrbit(TimeManager.Instance.JD);
                if (trOrb.bodyMath is BodyMath)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Nothing is locked when PremiumAccessEnabled is unset or returns true; otherwise the
        /// listed types and the object named "Charon" are locked.
        /// </summary>
        public static bool IsLocked(this SkyObject obj)
        {
            if (Unlocker.PremiumAccessEnabled == null || Unlocker.PremiumAccessEnabled())
                return false;
            switch (obj.type)
            {
                case SkyObjectType.Satellite:
                case SkyObjectType.Asteroid:
                case SkyObjectType.Dwarf:
                case SkyObjectType.Comet:
                case SkyObjectType.Mission:
                    return true;
            }
            if (obj.name == "Charon")
                return true;

            return false;
        }

        /// <summary>
        /// Every listed non-planet type is left out of the orrery, and among planets only id 10 is;
        /// any other type is shown.
        /// </summary>
        public static bool IsEnabledInOrrery(this SkyObject obj)
        {
            switch (obj.type)
            {
                case SkyObjectType.Satellite:
                case SkyObjectType.Asteroid:
                case SkyObjectType.Dwarf:
                case SkyObjectType.Comet:
                case SkyObjectType.Mission:
                    return false;
                case SkyObjectType.Planet:
                    return (obj.id == 10) ? false : true;
                default:
                    return true;
            }
        }
    }

    /// <summary>
    /// Pairs a mission with the object it is linked to and the time selection that goes with that
    /// link; values are set once in the constructor.
    /// </summary>
    public class LinkedMission
    {
        public LinkedMission(MissionSolarObject mission, SolarObject linkedObject, SelectTime selectTime)
        {
            Mission = mission;
            LinkedObject = linkedObject;
            SelectTime = selectTime;
        }

        public MissionSolarObject Mission { get; private set; }
        public SolarObject LinkedObject { get; private set; }
        public SelectTime SelectTime { get; private set; }
    }


    public class SolarScript : MonoBehaviour
    {
        /// <summary>
        /// Category name looked up in SatellitesCollection when satellites are first filled.
        /// </summary>
        public static string MainCategoryName { get { return "SLW2_v7"; } }


        /// <summary>
        /// Instantiated once per object by CreateSolarGameObject, which expects it to carry a
        /// SolarGameObject component.
        /// </summary>
        public GameObject prefab;

        /// <summary>
        /// Scene parents under which CreateSolarGameObject places the created objects, chosen by
        /// type.
        /// </summary>
        public GameObject planets;

        public GameObject missions;

        public GameObject moons;

        public GameObject satellites;

        public GameObject ellipticals;

        public GameObject asteroids;

        public GameObject dwarfs;

        public GameObject comets;

        /// <summary>
        /// Order matters: SunAndPlanets yields objects in this order, and Planets skips the first
        /// entry, so "Sun" must stay first.
        /// </summary>
        private static readonly string[] _planetTags = new string[]
        {
            "Sun",
            "Mercury",
            "Venus",
            "Earth",
            "Mars",
            "Jupiter",
            "Saturn",
            "Uranus",
            "Neptune",
            "Ninth"
        };

        /// <summary>
        /// Every created scene object; Update walks it each frame, and removals and satellite
        /// replacements go through it.
        /// </summary>
        private List<SolarGameObject> _gameObjects;

        private IViewer skyViewer;
        private ISelection selection;

        /// <summary>
        /// Built in PrepareGameObjects; while it is null, GetMoons returns the empty list.
        /// </summary>
        private Dictionary<SolarObject, List<SolarObject>> _moonsForObject = null;
        /// <summary>
        /// Holds satellites added by AddSatellite; GetMissions reads it for Earth, and
        /// UpdateSatellites replaces entries in it by id.
        /// </summary>
        private List<MissionSolarObject> _missionsForEarth = null;

        /// <summary>
        /// Lazily filled cache for GetSolarObjectFromBase.
        /// </summary>
        public Dictionary<BaseSolarObject, SolarObject> BaseSolarToSolar = new Dictionary<BaseSolarObject, SolarObject>();

        /// <summary>
        /// Shared empty result that GetMoons returns.
        /// </summary>
        private List<SolarObject> emptyList = new List<SolarObject>();

        /// <summary>
        /// The list is created here because both Init's satellite filling and the RefreshNeeded
        /// handler write to it.
        /// </summary>
        private void Awake()
        {
            _missionsForEarth = new List<MissionSolarObject>();
            SatellitesCollection.RefreshNeeded += RefreshCaterogy;
        }

        /// <summary>
        /// Game objects must exist before UpdateEllipticals, because the elliptical callback adds
        /// to and removes from _gameObjects.
        /// </summary>
        public void Init()
        {
            skyViewer = SkyCoreBase.Viewer;
            PrepareGameObjects();
            UpdateEllipticals();
            UpdateHideInOrrery();
            InfoProvider.OnInfoModeChanged += InfoModeChanged;
        }

        /// <summary>
        /// Builds the surface mode name by appending "Mode", so "Temperature" becomes
        /// "TemperatureMode", and a null mode sets an empty string; non-solar objects and those
        /// with no game object are ignored.
        /// </summary>
        private void InfoModeChanged(string infoMode, IInfoObject infoObject)
        {
            SolarObject sObj = infoObject as SolarObject;
            if (sObj == null)
                return;

            SolarGameObject sGObj = GetSolarGameObject(sObj);
            if (null == sGObj)
                return;
            string mode = infoMode == null ? String.Empty : infoMode + "Mode";
            sGObj.BodyObject.SurfaceMode = mode;
        }

        /// <summary>
        /// First game object whose solar object's tag matches, or null.
        /// </summary>
        public SolarGameObject FindObjectByTag(string tag)
        {
            return _gameObjects.Find((SolarGameObject x) => x.solarObject.tag == tag);
        }

        private void UpdateHideInOrrery()
        {
            foreach (SolarObject smoObj in Objects.Instance.map[SkyObjectType.Mission])
            {
                smoObj.HideInOrrery = true;
            }
            foreach (SolarObject satObj in Objects.Instance.map[SkyObjectType.Satellite])
            {
                satObj.HideInOrrery = true;
            }
        }

        /// <summary>
        /// The callback is registered before the request, so the results of this request reach
        /// RefreshEllipticals.
        /// </summary>
        private void UpdateEllipticals()
        {
            ObjectsDB.OnUpdateEllipticals = RefreshEllipticals;
            Objects.Instance.RequestUpdates(null);
        }

        /// <summary>
        /// Handles removals, then updates, then insertions, matching entries by both id and type.
        /// It then hides every asteroid, dwarf and comet from the orrery, including new ones, and
        /// finally calls OnSolarObjectsUpdate.
        /// </summary>
        private void RefreshEllipticals(List<EllipticalObject> inserted, List<EllipticalObject> updated, List<EllipticalObject> removed)
        {
            foreach (EllipticalObject eo in removed)
            {
                SolarObject sObj = Objects.Instance.solarObjects.Find((SolarObject obj) => obj.id == eo.id && obj.type == eo.type);
                Objects.Instance.RemoveEllipticalSolarObject(sObj);
				// A removed object leaves the Objects registry and _gameObjects, and then its
				// scene object is destroyed.
				SolarGameObject sGameObj = _gameObjects.Find((SolarGameObject obj) => obj.solarObject == sObj);
                _gameObjects.Remove(sGameObj);
                Destroy(sGameObj.gameObject);
            }

            foreach (EllipticalObject uEllipticalObject in updated)
            {
                SolarObject uSolarObject = Objects.Instance.solarObjects.Find((SolarObject obj) => obj.id == uEllipticalObject.id && obj.type == uEllipticalObject.type);
                // Updated entries with no matching solar object are skipped.
                if (uSolarObject != null)
                    SolarConstructor.ResetEllipticalObject(uSolarObject, uEllipticalObject);
            }

            // Stores the date and the inserted count plus 3 only when something was inserted; five
            // inserted objects store "8" under SSBCount.
            if (inserted.Count > 0)
            {
                PlayerPrefs.SetString("SSBDate", DateTime.Now.ToShortDateString());
                PlayerPrefs.SetString("SSBCount", (inserted.Count + 3).ToString());
            }
            foreach (EllipticalObject eo in inserted)
            {
                SolarObject sObj = SolarConstructor.CreateEllipticalObject(eo);
                // A new object takes the current fake-size progress so that it matches objects
                // that already exist.
                sObj.FakeSizeProgress = Objects.Instance.FakeSizeProgress;
                Objects.Instance.AddEllipticalSolarObject(sObj);
                SolarGameObject go = CreateSolarGameObject(sObj);
                _gameObjects.Add(go);
            }

            foreach (SolarObject ast in Objects.Instance.map[SkyObjectType.Asteroid])
            {
                ast.HideInOrrery = true;
            }
            foreach (SolarObject dwarf in Objects.Instance.map[SkyObjectType.Dwarf])
            {
                dwarf.HideInOrrery = true;
            }
            foreach (SolarObject com in Objects.Instance.map[SkyObjectType.Comet])
            {
                com.HideInOrrery = true;
            }

            Objects.Instance.OnSolarObjectsUpdate();
        }

        /// <summary>
        /// Takes satellites only from the MainCategoryName category; if that category is missing,
        /// nothing is added.
        /// </summary>
        private void FillSatelliteObjects()
        {
            SatellitesCategory sCategory = SatellitesCollection.FindCategory(MainCategoryName);
            if (sCategory != null)
            {
                sCategory.satellites.ForEach((SatelliteSolarObject sat) =>
                {
                    AddSatellite(sat);
                });
            }
        }

        /// <summary>
        /// Skips a satellite whose id is already in _missionsForEarth or that MissionDataProvider
        /// does not know; otherwise it is recorded and given a game object.
        /// </summary>
        public void AddSatellite(SatelliteSolarObject satellite)
        {
            if (SatelliteExists(satellite))
                return;
            if (!MissionDataProvider.Instance.SatelliteExists(satellite.id))
                return;

            _missionsForEarth.Add(satellite);
            _gameObjects.Add(CreateSolarGameObject(satellite));
        }

        /// <summary>
        /// Solar objects with id 9 get no game object, but they still take part in the moon map
        /// built over all solar objects at the end.
        /// </summary>
        private void PrepareGameObjects()
        {
            _gameObjects = new List<SolarGameObject>();
            List<SolarObject> solarObjects = Objects.Instance.solarObjects;
            List<MissionSolarObject> missionObjects = Objects.Instance.missionObjects;
            foreach (SolarObject obj in solarObjects)
            {
                if (obj.id != 9)
                    _gameObjects.Add(CreateSolarGameObject(obj));
            }
            foreach (MissionSolarObject obj in missionObjects)
            {
                _gameObjects.Add(CreateSolarGameObject(obj));
            }

            FillSatelliteObjects();

            _moonsForObject = solarObjects.ToDictionary((SolarObject x) => x, (SolarObject x) => FindChildren(solarObjects, x));
        }

        /// <summary>
        /// Matches every object whose base object lists parent's base object among AllParents, so
        /// all descendants, not only direct ones, are returned; id 10 is always left out.
        /// </summary>
        private List<T> FindChildren<T>(List<T> objects, SolarObject parent) where T : SolarObject
        {
            return objects.Where((T x) => x.baseObject.AllParents.Contains(parent.baseObject) && x.id != 10).ToList();
        }

        /// <summary>
        /// The viewer's answer is compared with activeSelf so that SetActive is only called when
        /// the state changes; the count is read once, before the loop.
        /// </summary>
        private void Update()
        {
            for (int i = 0, c = _gameObjects.Count; i != c; i++)
            {
                SolarGameObject gObj = _gameObjects[i];
                bool condition = skyViewer.IsVisible(gObj.solarObject);
                if (condition != gObj.gameObject.activeSelf)
                    gObj.gameObject.SetActive(condition);
            }
        }

        public SolarGameObject CreateSolarGameObject(SolarObject solarObject)
        {
            // Instantiates the prefab and calls Create. It then parents the result by type,
            // placing planets under moons or planets according to IsMoon. Missions and satellites
            // get their name appended, and any other type goes under this component's own object.
            SolarGameObject sgo = Instantiate(prefab).GetComponent<SolarGameObject>();

            TransparentSorter ts = SkyCore.skyViewer.cameraManager.MainCamera.gameObject.GetComponent<TransparentSorter>();
            sgo.Create(solarObject);

            if (solarObject.type == SkyObjectType.Planet)
            {
                if (solarObject.IsMoon)
                {
                    sgo.transform.parent = moons.transform;
                }
                else
                {
                    sgo.transform.parent = planets.transform;
                }
            } else if (solarObject.type == SkyObjectType.Mission)
            {
                sgo.transform.parent = missions.transform;
                // Appends the object's name, so "Prefab(Clone)" becomes "Prefab(Clone)(Apollo)".
                sgo.name = sgo.name + "(" + solarObject.name + ")";
            } else if (solarObject.type == SkyObjectType.Satellite)
            {
                sgo.transform.parent = satellites.transform;
                sgo.name = sgo.name + "(" + solarObject.name + ")";
            } else if (solarObject.type  == SkyObjectType.Asteroid)
            {
                sgo.transform.parent = asteroids.transform;
            } else if (solarObject.type == SkyObjectType.Dwarf)
            {
                sgo.transform.parent = dwarfs.transform;
            } else if (solarObject.type == SkyObjectType.Comet)
            {
                sgo.transform.parent = comets.transform;
            }
            else
            {
                sgo.transform.parent = gameObject.transform;
            }
            return sgo;
        }

        /// <summary>
        /// Looks up by tag; returns null when no object has that tag.
        /// </summary>
        public BaseSolarObject GetBaseSolarObject(string name)
        {
            SolarObject solarObject = Objects.Instance.SolarObjectByTag(name);
            return solarObject == null ? null : solarObject.baseObject;
        }

        /// <summary>
        /// Satellites always get Objects.earth, whatever the time. A jd of -1 means the current
        /// TimeManager JD, so a real date of exactly -1 cannot be asked for.
        /// </summary>
        public SolarObject GetParentSolarObject(SolarObject obj, double jd = -1)
        {
            if (obj == null)
                return null;

            if (obj.type == SkyObjectType.Satellite)
                return Objects.earth;
            
            BaseSolarObject parent;
            if (jd != -1)
                parent = obj.baseObject.Parent(jd);
            else
                parent = obj.baseObject.Parent(TimeManager.Instance.JD);

            return GetSolarObjectFromBase(parent);
        }

        /// <summary>
        /// The first lookup scans solarObjects and caches a hit; a miss is not cached, so the scan
        /// is repeated on the next call.
        /// </summary>
        public SolarObject GetSolarObjectFromBase(BaseSolarObject bso)
        {
            if (bso == null)
                return null;

            if (!BaseSolarToSolar.ContainsKey(bso))
            {
                SolarObject obj = null;
                foreach (SolarObject item in Objects.Instance.solarObjects)
                {
                    if (item.baseObject == bso)
                    {
                        BaseSolarToSolar.Add(bso, item);
                        obj = item;
                        break;
                    }
                }
                return obj;
            }
            return BaseSolarToSolar[bso];
        }
        
        /// <summary>
        /// Linear search over _gameObjects; null when none matches.
        /// </summary>
        public SolarGameObject GetSolarGameObject(SolarObject sObj)
        {
            return _gameObjects.Find((x) => { return x.solarObject == sObj; });
        }

        /// <summary>
        /// Missions are sorted by ascending id. Satellite-type entries are skipped here, since
        /// Earth's satellites are added from _missionsForEarth at the end. A stationary orbit
        /// around obj takes priority over tag links.
        /// </summary>
        public List<LinkedMission> GetMissions(SolarObject obj)
        {
            List<MissionData> missions = MissionDataProvider.Instance.GetMissionsForObject(obj);
            List<LinkedMission> linkedMissions = new List<LinkedMission>();

            missions.Sort((MissionData x, MissionData y) => { return x.id.CompareTo(y.id); });

            for (int i = 0; i != missions.Count; i++)
            {
                MissionData missionData = missions[i];

                if (missionData.type == "Satellite")
                    continue;

                MissionSolarObject mission = Objects.Instance.FindMissionById(missionData.id);
                if (mission == null)
                    continue;
                if (mission.StationaryOrbit != null && mission.StationaryOrbit.parent == obj.baseObject)
                {
                    SelectTime selTime = SelectTime.ExactOrNothing(mission.StationaryOrbit.startJD, mission.StationaryOrbit.finishJD);
                    linkedMissions.Add(new LinkedMission(mission, obj, selTime));
                    continue;
                }
                // The tag link is matched by comparing its objID with obj's objString.
                ObjectLink linkedObject = missionData.tagLinks.FirstOrDefault<ObjectLink>((ObjectLink x) => { return x.objID == obj.objString; });

                if (mission != null && linkedObject != null)
                {
                    SelectTime selTime;
                    // An endJD of exactly 1e7 keeps the whole range; any other link is pinned to
                    // its midpoint, so a start of 2450000 and an end of 2450010 give
                    // Exact(2450005).
                    if (linkedObject.endJD == 1e7)
                        selTime = SelectTime.ExactOrNothing(linkedObject.startJD, linkedObject.endJD);
                    else
                        selTime = SelectTime.Exact((linkedObject.startJD + linkedObject.endJD) / 2);
                    linkedMissions.Add(new LinkedMission(mission, obj, selTime));
                }
            }

            // Earth also gets every recorded satellite, timed by its orbit that uses
            // SatelliteBodyMath, or SelectTime.Nothing when there is no such orbit.
            if (obj.name == "Earth")
            {
                foreach (MissionSolarObject missionSO in _missionsForEarth)
                {
                    SolarOrbit orbit = null;
                    // The loop does not break, so the last matching orbit wins.
                    for (int i = 0; i != missionSO.baseObject.orbits.Count; i++)
                    {
                        var x = missionSO.baseObject.orbits[i];
                        if (x.bodyMath is SatelliteBodyMath)
                            orbit = x;
                    }
                    linkedMissions.Add(new LinkedMission(missionSO, obj, orbit == null ? SelectTime.Nothing : SelectTime.ExactOrNothing(orbit.startJD, orbit.finishJD)));
                }
            }

            return linkedMissions;
        }

        /// <summary>
        /// Returns a read-only view of all descendants; a null or unknown object, or a call before
        /// preparation, gets the shared empty list.
        /// </summary>
        public IList<SolarObject> GetMoons(SolarObject obj)
        {
            if (_moonsForObject == null)
                return emptyList;
            
            if (obj != null && _moonsForObject.ContainsKey(obj))
                return _moonsForObject[obj].AsReadOnly();

            return emptyList;
        }

        /// <summary>
        /// Evaluated lazily on each enumeration, and skips the first tag, "Sun".
        /// </summary>
        public IEnumerable<SolarObject> Planets
        {
            get { return SunAndPlanets.Skip(1); }
        }

        public IEnumerable<SolarObject> SunAndPlanets
        {
            get { return _planetTags.Select((string x) => Objects.Instance.SolarObjectByTag(x)); }
        }

        /// <summary>
        /// Looks the category up by name and merges its satellites into the current set.
        /// </summary>
        void RefreshCaterogy(string name)
        {
            SatellitesCategory sCaterogy = SatellitesCollection.FindCategory(name);
            UpdateSatellites(sCaterogy.satellites);
        }

        /// <summary>
        /// Each incoming satellite replaces the entry with the same id; if none exists, it goes
        /// through AddSatellite, which still checks MissionDataProvider.
        /// </summary>
        void UpdateSatellites(List<SatelliteSolarObject> newSatellites)
        {
            newSatellites.ForEach((SatelliteSolarObject newSat) =>
            {
                bool newAdded = true;
                for (int i = 0; i != _missionsForEarth.Count; i++)
                {
                    if (_missionsForEarth[i].id == newSat.id)
                    {
                        // An existing satellite with the same id is replaced in place, and its
                        // game object is pointed at the new data, so the game object is kept
                        // rather than rebuilt. A selected satellite is selected anew.
                        if (ReferenceEquals(SkyCore.selection.SelectedObject, _missionsForEarth[i]))
                            SkyCore.selection.SelectedObject = newSat;
                        _missionsForEarth[i] = newSat;
                        foreach (var gObj in _gameObjects)
                        {
                            if (gObj.solarObject.id == newSat.id)
                            {
                                // Only the first game object with this id is repointed.
                                gObj.solarObject = _missionsForEarth[i];
                                break;
                            }
                        }
                        newAdded = false;
                        break;
                    }
                }
                if (newAdded)
                    AddSatellite(newSat);
            });
        }

        /// <summary>
        /// Index of the satellite with this id in _missionsForEarth, or -1.
        /// </summary>
        int GetSatelliteIndex(int noradID)
        {
            return _missionsForEarth.FindIndex((MissionSolarObject x) => x.id == noradID);
        }

        /// <summary>
        /// Existence is judged by id alone.
        /// </summary>
        bool SatelliteExists(SatelliteSolarObject satellite)
        {
            int index = GetSatelliteIndex(satellite.id);
            return index != -1;
        }
    }
}
