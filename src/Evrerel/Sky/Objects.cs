/*
 * Holds one shared catalogue of sky objects: a typed list for each kind, plus map, which groups
 * objects by SkyObjectType so that tag lookups and type listings can search across kinds. Fill
 * loads constellations, deep-space objects, meteor showers, named stars, solar bodies, satellites
 * and the seasonal sleigh in that order. Later calls such as UpdateSolarObjects,
 * FillMissionsFromProvider and UpdateSatellites rebuild a typed list and its map entry together,
 * so the two stay in step. For each Julian date, UpdateRealPositions computes heliocentric
 * positions and UpdatePositions shifts them by a zero point; artificial objects reuse the real
 * position from the first call. RequestUpdates downloads orbit elements and object info, joins
 * them by id and passes the resulting ellipticals to ObjectsDB.
 */
using Evrerel.MathLib;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using UnityEngine;
using ICSharpCode.SharpZipLib.Zip;
using MiniJSON;
using Evrerel.Network;
using Evrerel.Astro.DL;

namespace Evrerel.Sky
{
    public class Objects
    {
        public List<Constellation> constellations;
        public List<DeepSpaceObject> deepSpaceObjects;
        public List<Meteor> meteorShowers;
        public List<Star> stars;

        public List<SolarObject> solarObjects;// natural solar objects
        public List<MissionSolarObject> missionObjects; // asrtonavitc missions objects

        public List<int> satellitesID;
        public List<SatelliteSolarObject> satellitesObj;

        /// <summary>
        /// Lists grouped by kind, holding the same objects as the typed lists. Solar kinds keep
        /// only selectable bodies, and the star list is replaced by a sorted copy.
        /// </summary>
        public Dictionary<SkyObjectType, List<SkyObject>> map;
        public List<SkyObject> planets;

        /// <summary>
        /// Static, so they are shared across instances; they are set by FillSolarObjects when
        /// bodies with ids 31, 0 and 3 are found.
        /// </summary>
        public static SolarObject moon;
        public static SolarObject sun;
        public static SolarObject earth;

        public Santa santa;

        /// <summary>
        /// Only map and missionObjects exist after construction. The solar, satellite and other
        /// lists are created by the Fill methods, so FakeSizeProgress, ResetGlobalMultiplier and
        /// the position updates need Fill to have run first.
        /// </summary>
        public Objects()
        {
            map = new Dictionary<SkyObjectType, List<SkyObject>>();
            missionObjects = new List<MissionSolarObject>();
        }

        #region SINGLETON
        private static Objects _instance;

        /// <summary>
        /// Creates the instance on first access and returns that same object on every later access.
        /// </summary>
        public static Objects Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new Objects();
                }
                return _instance;
            }
        }
        #endregion

        // filling database initial
        public void Fill()
        {
            FillConstellations();
            FillDeepSpaceObjects();
            FillMeteors();
            FillStars();
            FillSolarObjects();
            FillSatellites();
            FillSanta();
        }

        private float _fakeSizeProgress;
        public float FakeSizeProgress {
            get { return _fakeSizeProgress; }
            // Stores the value and pushes it to every solar, mission and satellite object, so a
            // later read returns the last value set.
            set {
                _fakeSizeProgress = value;
                foreach (var so in solarObjects)
                    so.FakeSizeProgress = _fakeSizeProgress;
                foreach (var so in missionObjects)
                    so.FakeSizeProgress = _fakeSizeProgress;
                foreach (var so in satellitesObj)
                    so.FakeSizeProgress = _fakeSizeProgress;
            }
        }

        /// <summary>
        /// Passes the flag unchanged to each object in the same three lists that FakeSizeProgress
        /// updates.
        /// </summary>
        public void ResetGlobalMultiplier(bool orreryOn)
        {
            foreach (var so in solarObjects)
                so.ResetGlobalMultiplier(orreryOn);
            foreach (var so in missionObjects)
                so.ResetGlobalMultiplier(orreryOn);
            foreach (var so in satellitesObj)
                so.ResetGlobalMultiplier(orreryOn);
        }

        public SkyObject ObjectByType(SkyObjectType type)
        {
            return null;
        }

        #region FILLING CONSTELLATIONS AND STARS

        public void FillConstellations()
        {
            // Sorted with the culture-sensitive String.Compare on Title. The map list is a
            // separate list that keeps this order.
            constellations = new List<Constellation>(ObjectsDB.ConstellationObjects());
            constellations.Sort((Constellation x, Constellation y) => {
                return String.Compare(x.Title, y.Title);
            });

            List<SkyObject> list = new List<SkyObject>();

            foreach (Constellation c in constellations)
                list.Add(c);

            map[SkyObjectType.Constellation] = list;
        }

        public void FillDeepSpaceObjects()
        {
            deepSpaceObjects = new List<DeepSpaceObject>(ObjectsDB.DeepSpaceObjects());
            List<SkyObject> list = new List<SkyObject>();

            foreach (DeepSpaceObject ds in deepSpaceObjects)
                list.Add(ds);

            map[SkyObjectType.DeepSpace] = list;
        }

        public void FillMeteors()
        {
            meteorShowers = new List<Meteor>(ObjectsDB.MeteorObjects());
            List<SkyObject> list = new List<SkyObject>();

            foreach (Meteor meteor in meteorShowers)
                list.Add(meteor);

            map[SkyObjectType.MeteorShower] = list;
        }

        // sort in background
        public void FillStars()
        {
            // Runs before the star list is built from ObjectsDB.
            Localization.GetTranslations("name");

            IEnumerable<Star> starObjs = ObjectsDB.StarNamedObjects();
            
            stars = new List<Star>(starObjs);
            List<SkyObject> list = new List<SkyObject>();

            foreach (Star star in stars)
                list.Add(star);

            map[SkyObjectType.Star] = list;

            // The sort runs on a copy, and the finished list replaces the map entry in one
            // reference swap. Fill waits for the thread, so the map is never written from two
            // threads at once. The stars field keeps the unsorted order.
            Thread thr = new Thread(() => {

                List<SkyObject> stars = new List<SkyObject>(map[SkyObjectType.Star]);
                stars.Sort((SkyObject x, SkyObject y) => {
                    return Star.Compare(x as Star, y as Star);
                });
                map[SkyObjectType.Star] = stars;
                return;
            });

            thr.Start();
            thr.Join();
        }

        #endregion

        #region FILLING SOLAR SYSTEM OBJECTS (PLANETS AND SO ON)

        public void FillSolarObjects()
        {
            // SolarConstructor.CreateSolar supplies the base bodies. Ellipticals are appended only
            // after sun is known, because baseSun is set from it.
            solarObjects = new List<SolarObject>();
            solarObjects.AddRange(SolarConstructor.CreateSolar().Select(x => x));

            // search special including objects
            int searching = 0;
            // The counter ends the scan once all three reference bodies are found. If no body has
            // id 0, sun stays null and the baseSun assignment throws.
            foreach (SolarObject so in solarObjects)
            {
                if (so.id == 31)
                {
                    moon = so;
                    ++searching;
                }
                else if (so.id == 0)
                {
                    sun = so;
                    ++searching;
                }
                else if (so.id == 3)
                {
                    earth = so;
                    ++searching;
                }

                if (searching == 3)
                {
                    break;
                }
            }

            SolarConstructor.baseSun = sun.baseObject;

            // ellipticals
            solarObjects.AddRange(SolarConstructor.CreateEllipticals());

            // These four map entries are created fresh here. UpdateSolarObjects later clears the
            // asteroid, dwarf and comet lists, so it depends on this call having run.
            planets = new List<SkyObject>();
            map[SkyObjectType.Planet] = planets;
            map[SkyObjectType.Asteroid] = new List<SkyObject>();
            map[SkyObjectType.Dwarf] = new List<SkyObject>();
            map[SkyObjectType.Comet] = new List<SkyObject>();

           
            // Non-selectable bodies are skipped. A selectable body whose type is not one of the
            // four keys created above would throw KeyNotFoundException.
            foreach (SolarObject so in solarObjects)
            {
                if (!so.IsSelectable)
                    continue;

                map[so.type].Add(so);
            }

            return;
        }

        public bool FillSanta()
        {
            // Uses local time. The sleigh exists only in month 12 on days 16 to 26 inclusive;
            // otherwise santa keeps its previous value and false is returned.
            var curDate = DateTime.Now;
            if (curDate.Month != 12)
                return false;
            if (curDate.Day < 16 || curDate.Day > 26)
                return false;
            santa = new Santa();

            return true;
        }

        public bool FillNinth()
        {
            // Builds orbit elements for a body with id 10 and the sun (id 0) as its parent. The
            // orbit math is taken at JD 0.0 and handed to the planet object.
            var el = new EllipticalObject{
                id = 10,
                type = SkyObjectType.Planet,
                name = "Ninth",
                radius = 20000.0f,
                epoch = 2452000.5,
                period = 18520.0,
                semiMajorAxis = 700.0,
                eccentricity = 0.6,
                inclination = 30.0,
                ascendingNode = 113.0,
                argOfPericenter = 138.0,
                meanAnomaly = 180.0
            };
            var bseIns = SolarConstructor.CreateBaseSolarObject(el);
            var pinfo = new PlanetObject {
                id = 10,
                name = "Ninth",
                parentID = 0,
                selectable = true,
                radius = 20000.0f
            };
            SolarObject parent = null;
            // Takes the first solar object with id 0. If there is none, parent stays null when the
            // planet is constructed.
            foreach (var obj in solarObjects){
                if (obj.id == 0) {
                    parent = obj;
                    break;
                }
            }
            PlanetSolarObject ninth = new PlanetSolarObject(pinfo, parent, bseIns.OrbitByJD(0.0).bodyMath, false);
            // Hidden in orrery mode, but added to both solarObjects and the Planet map list, so it
            // can be found by tag.
            ninth.HideInOrrery = true;
            solarObjects.Add(ninth);

            // Creates the Planet list if FillSolarObjects has not run yet.
            if (!map.ContainsKey(SkyObjectType.Planet)) {
                planets = new List<SkyObject>();
                map[SkyObjectType.Planet] = planets;
            }
            map[SkyObjectType.Planet].Add(ninth);

            return true;
        }

        public void AddEllipticalSolarObject(SolarObject solarObject)
        {
            if (!solarObject.IsElliptical)
            {
                Debug.LogError("Objects.AddEllipticalSolarObject error: Can't add non-elliptcal object as Elliptical");
            }
            solarObjects.Add(solarObject);
            map[solarObject.type].Add(solarObject);
        }

        public void RemoveEllipticalSolarObject(SolarObject solarObject)
        {
            if (!solarObject.IsElliptical)
            {
                Debug.LogError("Objects.RemoveEllipticalSolarObject error: Can't remove non-elliptcal object as Elliptical");
            }
            solarObjects.Remove(solarObject);
            map[solarObject.type].Remove(solarObject);
        }

        public void UpdateSolarObjects(bool canBeShown)
        {
            // Drops every elliptical and rebuilds the set from SolarConstructor. Non-elliptical
            // bodies keep their place at the front of the list.
            solarObjects.RemoveAll(obj => obj.IsElliptical);
            solarObjects.AddRange(SolarConstructor.CreateEllipticals());

            // maps
            map[SkyObjectType.Asteroid].Clear();
            map[SkyObjectType.Dwarf].Clear();
            map[SkyObjectType.Comet].Clear();

            // Only the rebuilt ellipticals are added back to map, and each receives the canBeShown
            // flag. Subscribers are then notified through SolarObjectsUpdate.
            foreach (SolarObject so in solarObjects)
            {
                if (!so.IsElliptical)
                    continue;

                map[so.type].Add(so);
                so.canBeShown = canBeShown;
            }

            OnSolarObjectsUpdate();
        }

        public SkyObject SkyObjectByTag(string tag)
        {
            // Scans each map list in the order the dictionary yields them and returns the first
            // object whose tag matches. If nothing matches, it returns null.
            SkyObject obj = null;

            foreach (List<SkyObject> list in map.Values)
            {
                obj = list.Find(x => x.tag == tag);
                if (obj != null)
                    return obj;
            }

            return null;
        }

        public event Action<object> SolarObjectsUpdate;
        /// <summary>
        /// Raises SolarObjectsUpdate with this instance as the argument, and does nothing when no
        /// handler is attached.
        /// </summary>
        public virtual void OnSolarObjectsUpdate()
        {
            if (SolarObjectsUpdate != null)
            {
                SolarObjectsUpdate(this);
            }
        }

        /// <summary>
        /// Writes realPosition using false as the second argument. UpdatePositions reads these
        /// values for missions and satellites, so this call must come first for them.
        /// </summary>
        public void UpdateRealPositions(double JD, bool withArtificialObjects = true)
        {
            // solar objects
            for (int i = 0, len = solarObjects.Count; i < len; ++i)
            {
                SolarObject so = solarObjects[i];
                so.realPosition = so.baseObject.GetHeliocentricEclipticPosition(JD, false);
            }

            if (!withArtificialObjects)
                return;

            // missions
            for (int i = 0, len = missionObjects.Count; i < len; ++i)
            {
                MissionSolarObject msobj = missionObjects[i];
                float alpha = msobj.ExternalAlpha;

                // Objects whose ExternalAlpha is exactly 0 are skipped and keep their previous
                // realPosition.
                if (alpha == 0)
                    continue;

                msobj.realPosition = msobj.baseObject.GetHeliocentricEclipticPosition(JD, false);
            }

            // satellites
            for (int i = 0, len = satellitesObj.Count; i < len; ++i)
            {
                SatelliteSolarObject satobj = satellitesObj[i];
                float alpha = satobj.ExternalAlpha;

                if (alpha == 0)
                    continue;

                satobj.realPosition = satobj.baseObject.GetHeliocentricEclipticPosition(JD, false);
            }
        }

        /// <summary>
        /// Solar bodies are recomputed with true as the second argument and then offset, so a body
        /// at (5,0,0) with zeroPoint (1,0,0) ends up at (4,0,0).
        /// </summary>
        public void UpdatePositions(Vector3D zeroPoint, double JD = 0, bool withArtificialObjects = true)
        {
            for (int i = 0, len = solarObjects.Count; i < len; ++i)
            {
                SolarObject so = solarObjects[i];
                so.position = so.baseObject.GetHeliocentricEclipticPosition(JD, true) - zeroPoint;
            }

            if (!withArtificialObjects)
                return;

            for (int i = 0, len = missionObjects.Count; i < len; ++i)
            {
                MissionSolarObject msobj = missionObjects[i];
                float alpha = msobj.ExternalAlpha;

                if (alpha == 0)
                    continue;

                // Reuses realPosition from UpdateRealPositions rather than recomputing it for JD,
                // so a stale realPosition gives a stale position.
                msobj.position = msobj.realPosition - zeroPoint;
            }
            // satellites
            for (int i = 0, len = satellitesObj.Count; i < len; ++i)
            {
                SatelliteSolarObject msobj = satellitesObj[i];
                float alpha = msobj.ExternalAlpha;

                if (alpha == 0)
                    continue;

                msobj.position = msobj.realPosition - zeroPoint;
            }
        }

        public MissionSolarObject FindMissionById(int id) { return missionObjects.Find(x => x.id == id); }
        public SolarObject FindSolarObjectById(int id) { return solarObjects.Find(x => x.id == id); }

        /// <summary>
        /// Clears once, then appends the missions that SolarConstructor creates for each solar
        /// object in list order.
        /// </summary>
        public void FillAllMissionObjects()
        {
            ClearMissionObjects(null);
            foreach (SolarObject so in solarObjects)
            {
                FillMissionObjectsImpl(so);
            }
        }

        public void FillMissionsFromProvider(MissionDataProvider provider)
        {
            ClearMissionObjects(null);
            // Missions without OrbitData are left out. A mission that fails to build is logged and
            // skipped, and the rest are still added.
            // Mission 0 is the sleigh FillSanta made, left out outside its season.
            var usable = provider.AllMissions.Where(x => x.OrbitData != null && (x.id != 0 || santa != null));
            foreach (MissionData md in usable)
            {
                try
                {
                    MissionSolarObject mso = md.id == 0 ? santa : MissionSolarObject.CreateFromMissionData(md);
                    missionObjects.Add(mso);
                    // The Mission map entry is guaranteed to exist here because
                    // ClearMissionObjects creates it when missing.
                    map[SkyObjectType.Mission].Add(mso);
                }
                catch (Exception e)
                {
                    Debug.LogError("Can't create mission " + md.name + ", exception: " + e.Message);
                }
            }

            LogCalendarEventsForMissions();
        }

        public void LogCalendarEventsForMissions()
        {
        }

        /// <summary>
        /// Clears all missions, not only those of parent, and then adds missions for parent alone.
        /// </summary>
        public void FillMissionObjects(SolarObject parent)
        {
            ClearMissionObjects(parent);
            FillMissionObjectsImpl(parent);
        }

        /// <summary>
        /// The parent argument is not read. Both the typed list and the Mission map list are
        /// emptied, and the map entry is created on first use.
        /// </summary>
        public void ClearMissionObjects(SolarObject parent)
        {
            missionObjects.Clear();
            if (!map.ContainsKey(SkyObjectType.Mission))
            {
                map[SkyObjectType.Mission] = new List<SkyObject>();
            }
            map[SkyObjectType.Mission].Clear();
        }

        /// <summary>
        /// Returns the first match in list order, or null when no object has this tag.
        /// </summary>
        public SolarObject SolarObjectByTag(string tag)
        {
            return solarObjects.Find(x => x.tag == tag);
        }

        public MissionSolarObject MissionByName(string name)
        {
            return missionObjects.Find(x => x.name == name);
        }

        public Star StarById(int id)
        {
            return stars.Find(x => x.id == id);
        }
        #endregion

        #region FILLING & RESORTING SATELLITES
        public void FillSatellitesEmpty()
        {
            satellitesID = new List<int>();
            satellitesObj = new List<SatelliteSolarObject>();
            map[SkyObjectType.Satellite] = new List<SkyObject>();
        }

        /// <summary>
        /// Starts from empty lists, then loads each priority category through SatellitesCollection.
        /// </summary>
        public void FillSatellites()
        {
            FillSatellitesEmpty();

            foreach (string c in SatellitesCollection.priorityCategories)
                SatellitesCollection.LoadCategory(c, false, false);
        }

        public void RequestSatellites()
        {
            foreach (string c in SatellitesCollection.priorityCategories)
                SatellitesCollection.SendCategoryRequest(c);
        }

        /// <summary>
        /// Replaces the Satellite map entry with a new list copied from satellitesObj, so lists
        /// taken from the map earlier keep the old contents.
        /// </summary>
        public void UpdateSatellites()
        {
            List<SkyObject> so = new List<SkyObject>(satellitesObj.Count);
            foreach (SatelliteSolarObject s in satellitesObj)
                so.Add(s);

            map[SkyObjectType.Satellite] = so;
        }
        #endregion

        #region REQUEST UPDATES BY ONLINE
        public void RequestUpdates(Action updateCompleted)
        {
            // The first query is keyed by the floor of the current Julian date; a NowJD of 100.7
            // gives the key 100. The info request is sent only after the elements download
            // completes.
            var url = String.Format("{0}/evrerel-horizons/_design/ephemeris/_view/by_jd?start_key=[{1}]&end_key=[{1},{{}}]", Paths.CouchServerURL, (int)Math.Floor(TimeManager.Instance.NowJD));
            var elementsPath = Path.Combine(Application.temporaryCachePath, "server_objects_elements");
            DownloadFile.Load(new Uri(url), elementsPath, (status) => {
                if (status != DownloadFile.DownloadStatus.Complete)
                    return;

                var infoURL = String.Format("{0}/evrerel-horizons/_design/objects/_view/by_name", Paths.CouchServerURL);
                var infoPath = Path.Combine(Application.temporaryCachePath, "server_objects_info");

                DownloadFile.Load(new Uri(infoURL), infoPath, (s2) => {
                    if (s2 != DownloadFile.DownloadStatus.Complete)
                        return;
                    try {
                        var elements = Utils.ReadAllText(elementsPath);
                        var info = Utils.ReadAllText(infoPath);

                        // updateCompleted runs only when parsing succeeds. Exceptions from reading
                        // files, parsing or the callback itself are caught and logged, and nothing
                        // else happens.
                        if (ParseObjects(elements, info)) {
                            if (updateCompleted != null)
                                updateCompleted();
                        }
                    } catch {
                        Debug.Log("Can't read server objects");
                    }
                }, false);
            }, false);
        }
        #endregion

        #region DEBUG
        private void PrintObjectsOfType(SkyObjectType t, List<String> l)
        {
            // Each line is the short title, the numeric type and the id, separated by commas.
            // PrintObjects overwrites Objects.txt in Application.dataPath with these lines.
            foreach (SkyObject o in map[t])
                l.Add(o.ShortTitle + "," + System.Convert.ToInt32(o.type) + "," + o.id);
        }
        public void PrintObjects()
        {
            var l = new List<String>();
            PrintObjectsOfType(SkyObjectType.Asteroid, l);
            PrintObjectsOfType(SkyObjectType.Dwarf, l);
            PrintObjectsOfType(SkyObjectType.Comet, l);
            PrintObjectsOfType(SkyObjectType.Satellite, l);
            PrintObjectsOfType(SkyObjectType.Mission, l);
            File.WriteAllLines(Application.dataPath + "/Objects.txt", l.ToArray());
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Returns false when either payload lacks a rows list or when any required field is
        /// missing or badly formed. In those cases ObjectsDB receives nothing from this call.
        /// </summary>
        private bool ParseObjects(string elements, string info)
        {
            try {
                var orbitElements = ParseValues(elements);
                if (orbitElements == null)
                    return false;

                var orbitInfo = ParseValues(info);
                if (orbitInfo == null)
                    return false;
             
                var ellipticals = new List<EllipticalObject>();

                // Info rows drive the join. An info row with no element row under the same _id is
                // logged and skipped.
                foreach (var kvp in orbitInfo) {
                    Dictionary<string, object> pEl;
                    if (!orbitElements.TryGetValue(kvp.Key, out pEl)) {
                        Debug.LogWarning("No orbit elements for " + kvp.Value["name"]);
                        continue;
                    }

                    var e = new EllipticalObject();
                    e.id = Convert.ToInt32(kvp.Value["spk_id"]);

                    var subtypeString = (string)kvp.Value["subtype"];
                    // Only the asteroid and comet subtypes are kept; other subtypes are skipped
                    // without a log entry.
                    switch (subtypeString) {
                        case "asteroid":
                            e.type = SkyObjectType.Asteroid;
                            break;
                        case "comet":
                            e.type = SkyObjectType.Comet;
                            break;
                        default:
                            continue;
                    }
                    
                    e.name = (string)kvp.Value["name"];
                    e.info = (string)kvp.Value["info"];
                    // Turns literal backslash-t and backslash-n pairs from the payload into real
                    // tab and newline characters.
                    e.info = e.info.Replace("\\t", "\t").Replace("\\n", "\n");
                    e.descriptionURL = (string)kvp.Value["info_url"];

                    // Radius and albedo are optional. The other fields are read directly, and a
                    // missing one throws, which aborts the whole parse.
                    if (kvp.Value.ContainsKey("radius"))
                        e.radius = (float)Convert.ToDouble(kvp.Value["radius"]);
                    
                    if (kvp.Value.ContainsKey("albedo"))
                        e.albedo = (float)Convert.ToDouble(kvp.Value["albedo"]);

                    var par = pEl["elements"] as Dictionary<string, object>;
                    if (par == null)
                        continue;

                    e.epoch = Convert.ToDouble(par["JD"]);
                    // PR is divided by 365.25, so a PR of 730.5 gives a period of 2.0.
                    e.period = Convert.ToDouble(par["PR"]) / 365.25;
                    e.semiMajorAxis = Convert.ToDouble(par["A"]);
                    e.eccentricity = Convert.ToDouble(par["EC"]);
                    e.inclination = Convert.ToDouble(par["IN"]);
                    e.ascendingNode = Convert.ToDouble(par["OM"]);
                    e.argOfPericenter = Convert.ToDouble(par["W"]);
                    e.meanAnomaly = Convert.ToDouble(par["MA"]);

                    e.pericenterDistance = Convert.ToDouble(par["QR"]);
                    e.timeOfPericenter = Convert.ToDouble(par["Tp"]);
                    e.meanMotion = Convert.ToDouble(par["N"]);
                    e.trueAnomaly = Convert.ToDouble(par["TA"]);
                    e.apocenterDistance = Convert.ToDouble(par["AD"]);

                    e.hasModel = (e.id == 1000036) ? 1 : 0;
                    e.hasTexture = (e.id == 1000036);

                    e.fromServer = true;

                    ellipticals.Add(e);
                }                

                // The whole list is handed over in one call, after every row has been processed.
                ObjectsDB.UpdateEllipticalsFromServer(ellipticals);
            }
            catch { Debug.Log("Can't parse server objects"); return false; }

            return true;
        }

        private void FillMissionObjectsImpl(SolarObject parent)
        {
            var missions = SolarConstructor.CreateMissions(parent);
            AddMissions(missions);
        }

        private void AddMissions(IList<MissionSolarObject> missions)
        {
            missionObjects.AddRange(missions);
            foreach (var mission in missions) {
                map[SkyObjectType.Mission].Add(mission);
            }
        }

        /// <summary>
        /// Expects a top-level object with a rows array. Each row's value object is indexed by its
        /// _id, and a later duplicate id replaces an earlier one.
        /// </summary>
        private Dictionary<string, Dictionary<string, object>> ParseValues(string json)
        {
            var dict = Json.Deserialize(json) as Dictionary<string, object>;
            var rows = dict["rows"] as IList;
            // If the payload is not an object, dict is null and the lookup throws; ParseObjects
            // catches that and returns false.
            if (rows == null)
                return null;
            var res = new Dictionary<string, Dictionary<string, object>>();

            for (int i = 0; i != rows.Count; ++i) {
                var row = rows[i] as Dictionary<string, object>;
                // Rows that are not objects are skipped. A row missing value or _id throws
                // instead.
                if (row == null)
                    continue;
                
                var value = row["value"] as Dictionary<string, object>;
                
                var key = value["_id"] as string;
                
                res[key] = value;
            }
            return res;
        }
        #endregion
    }
}
