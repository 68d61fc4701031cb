/*
 * Wraps a BaseSolarObject as a sky object: position queries go to the base object, while
 * direction, tag, title and search terms are cached, and magnitude, field of view, clipping range
 * and info-panel values are computed from them. Orrery scaling works in two steps.
 * ResetGlobalMultiplier picks a source and a target global scale. FakeSizeProgress, or
 * UpdateGlobalMultiplier called directly, then blends between them and pushes the result into the
 * base object's orbit multipliers and the viewer's trajectory scale. Values that depend on time
 * read TimeManager.Instance.JD, and the selected object and the viewer come from SkyCoreBase.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Evrerel.Sky
{
    public class SolarObject : SkyObject, IInfoObject
    {
        public delegate float ExternalAlphaDelegate(SolarObject obj);

        public delegate bool IsPointCustomizedDelegate();

        private const double AstronomicalUnit = 23481.065876628472;

        /// <summary>
        /// Shared target global scale for every non-moon planet when the orrery is switched on;
        /// read only in ResetGlobalMultiplier.
        /// </summary>
        public static float MainFakeGlobalScale = 1;

        public BaseSolarObject baseObject;

        /// <summary>
        /// Last applied progress, kept in the range 0..1 by the FakeSizeProgress setter.
        /// </summary>
        protected float _fakeSizeProgress;

        /// <summary>
        /// When set, this one static function supplies ExternalAlpha for every instance instead of
        /// InfoState.AnimationAlpha.
        /// </summary>
        public static ExternalAlphaDelegate ExternalAlphaFunction;

        /// <summary>
        /// Per-instance override for IsPoint; when it is non-null, its result is returned before
        /// any pixel-size or mission checks.
        /// </summary>
        public IsPointCustomizedDelegate IsPointCustom;

        /// <summary>
        /// Keyed by the viewer and Time.frameCount; its factory calls GetDirection with the
        /// viewer's position.
        /// </summary>
        private Evrerel.MathLib.CacheEx<IViewer, int, Evrerel.MathLib.Vector3D> directionCached;

        protected SkyObjectType _type;

        protected string _tag;

        protected float _fakeRadiusScale = 1;

        protected float _fakeOrbitScale = 1;

        protected float _fakeGlobalScale = 1;

        /// <summary>
        /// Endpoints of the global-scale blend, set by ResetGlobalMultiplier and interpolated in
        /// UpdateGlobalMultiplier.
        /// </summary>
        protected float _sourceFakeGlobalScale = 1;

        protected float _targetFakeGlobalScale = 1;

        /// <summary>
        /// Radius and orbit scales at the current progress, recomputed whenever FakeSizeProgress is
        /// assigned.
        /// </summary>
        public float currentRadiusScale = 1f;

        public float currentOrbitScale = 1f;

        public bool canBeShown = true;

        public SolarObject(int id, SkyObjectType type, string name, BaseSolarObject baseObject, bool isMoon)
        {
            this.id = id;
            _type = type;
            this.baseObject = baseObject;
            this.name = name;
            IsMoon = isMoon;
            HasMissions = false;
            IsSelectable = true;
            Albedo = 0d;
            // Cached string forms; objString joins the numeric type and the id, so type 2 with id
            // 10 gives "2-10".
            idString = id.ToString();
            typeString = ((int)type).ToString();
            objString = typeString + "-" + idString;
            TrajectoryObject = new SolarTrajectoryObject(this);
            // Pixel size at or below which IsPoint treats the object as a point.
            MinAllowablePixelSize = 4 * Utils.NotRoundedPixelScale(1);
            directionCached = new Evrerel.MathLib.CacheEx<IViewer, int, Evrerel.MathLib.Vector3D>((x, f) => GetDirection(x.Position));
        }

        public string idString { get; set; }

        public string typeString { get; set; }

        /// <summary>
        /// Внутренний идентификатор объекта.
        /// </summary>
        public string objString { get; set; }

        /// <summary>
        /// Данный объект возможно выделить
        /// (относится к спутникам, у которых есть подпись и к таким объектам
        /// как, например, Луна, MilkyWay, DeepSky).
        /// </summary>
        public bool IsSelectable { get; protected set; }

        /// <summary>
        /// У данного объекта есть привязанные космические миссии
        /// (если таковые присутствуют, то на небоскат можно перейти из Список миссий).
        /// </summary>
        public bool HasMissions { get; protected set; }

        /// <summary>
        /// Тип 3Д модели для данного объекта.
        /// </summary>
        public ModelType ObjectModelType { get; protected set; }

        public float FakeGlobalScale { get { return _fakeGlobalScale; } }

        public float FakeOrbitScale { get { return _fakeOrbitScale; } }

        /// <summary>
        /// Setting true zeroes all three fake scales and false resets them to 1. Reassigning the
        /// current progress then recomputes the current scales and multipliers, so at progress 1 a
        /// hidden object gets radius and orbit scale 0.
        /// </summary>
        public bool HideInOrrery { set { _fakeRadiusScale = value ? 0 : 1; _fakeOrbitScale = value ? 0 : 1; _fakeGlobalScale = value ? 0 : 1; FakeSizeProgress = _fakeSizeProgress; } }

        public float FakeSizeProgress
        {
            get { return _fakeSizeProgress; }
            set
            {
                // Inputs outside 0..1 are clamped first. Example: _fakeRadiusScale 3 at progress
                // 0.5 gives currentRadiusScale 1 + 2 * 0.5 = 2, and progress 0 always gives 1, the
                // unscaled size.
                _fakeSizeProgress = Mathf.Clamp01(value);
                currentRadiusScale = 1f + (_fakeRadiusScale - 1) * _fakeSizeProgress;
                currentOrbitScale = 1f + (_fakeOrbitScale - 1) * _fakeSizeProgress;
                baseObject.OrbitLocalMultiplier = currentOrbitScale;
                UpdateGlobalMultiplier(_fakeSizeProgress);
            }
        }

        /// <summary>
        /// Sets only the blend endpoints and applies nothing itself. With the orrery on, the blend
        /// starts at the current global multiplier and ends at a per-type target. With it off,
        /// progress 0 gives 1 and progress 1 keeps the current multiplier.
        /// </summary>
        public void ResetGlobalMultiplier(bool orreryOn)
        {
            if (orreryOn)
            {
                _sourceFakeGlobalScale = (float)baseObject.OrbitGlobalMultiplier;
                if (type != SkyObjectType.Planet)
                {
                    _targetFakeGlobalScale = 1;
                }
                else
                {
                    if (!IsMoon)
                    {
                        _targetFakeGlobalScale = MainFakeGlobalScale;
                    }
                    else
                    {
                        // A moon keeps target 1 when the selected object is a moon with the same
                        // parent at the current JD, or when it is this moon's parent planet; ids
                        // 91 and 92 are matched as a special pair in both branches. Any other
                        // selection, or none, gives target 0.
                        SolarObject selected = SkyCoreBase.SelectedObject as SolarObject;
                        if (selected != null)
                        {
                            if (selected.IsMoon && (baseObject.Parent(TimeManager.Instance.JD) == selected.baseObject.Parent(TimeManager.Instance.JD) || (selected.id == 92 && id == 91)))
                            {
                                _targetFakeGlobalScale = 1;
                            }
                            else if (!selected.IsMoon && selected.type == SkyObjectType.Planet
                                && (baseObject.Parent(TimeManager.Instance.JD) == selected.baseObject || (selected.id == 91 && id == 92)))
                            {
                                _targetFakeGlobalScale = 1;
                            }
                            else
                            {
                                _targetFakeGlobalScale = 0;
                            }
                        }
                        else
                        {
                            _targetFakeGlobalScale = 0;
                        }
                    }
                }
            }
            else
            {
                _targetFakeGlobalScale = (float)baseObject.OrbitGlobalMultiplier;
                _sourceFakeGlobalScale = 1;
            }
        }

        public void UpdateGlobalMultiplier(float progress)
        {
            // Example: source 1, target 0 and progress 0.25 give a global multiplier of 0.75. The
            // viewer's trajectory, if one exists, is scaled by the product of the global and local
            // multipliers so the drawn orbit matches the body.
            baseObject.OrbitGlobalMultiplier = Mathf.Lerp(_sourceFakeGlobalScale, _targetFakeGlobalScale, progress);
            if (SkyCoreBase.Viewer != null)
            {
                var trajectory = TrajectoryManager.Instance.GetTrajectory(TrajectoryObject, SkyCoreBase.Viewer);
                if (trajectory != null)
                    trajectory.TransformScale = (float)baseObject.OrbitGlobalMultiplier * baseObject.OrbitLocalMultiplier;
            }
        }

        public float ExternalAlpha
        {
            get { return ExternalAlphaFunction != null ? ExternalAlphaFunction(this) : InfoState.AnimationAlpha(this); }
        }

        protected double Albedo { get; set; }

        public virtual bool IsStationaryMission => false;

        public bool IsPoint
        {
            get
            {
                // Checks run in order and the first match wins: the custom delegate, then not
                // selectable or too small on screen, then any object that is not a mission is not
                // a point.
                if (IsPointCustom != null)
                {
                    return IsPointCustom();
                }

                if (!IsSelectable || SkyCoreBase.Viewer.PixelSize(this) <= MinAllowablePixelSize)
                {
                    return true;
                }

                if ((this as MissionSolarObject) == null)
                {
                    return false;
                }

                // For missions, the orbit active at the current JD decides. Satellite orbits are
                // never points. Launch orbits, stationary missions on a non-stationary orbit and
                // two tag-specific orbit kinds are points.
                var orb = baseObject.OrbitByJD(TimeManager.Instance.JD);
                if (orb.bodyMath is Evrerel.Astronomy.SatelliteBodyMath)
                {
                    return false;
                }
                if ((!(orb.bodyMath is Evrerel.Astronomy.StationaryBodyMath) && IsStationaryMission)
                    || orb.bodyMath is Evrerel.Astronomy.LaunchBodyMath
                    || tag == "200400601" && orb.bodyMath is Evrerel.Astronomy.TwoPointSplineBodyMath
                    || tag == "199600801" && orb.bodyMath is Evrerel.Astronomy.StationaryBodyMath)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Falls back to 1 when the base radius is zero or negative, which keeps the frame size in
        /// TargetFov positive.
        /// </summary>
        public double SurfaceRadiusAtMaximalZoom => (baseObject.Radius > 0 ? baseObject.Radius : 1);

        public float MinAllowablePixelSize { get; protected set; }

        public static double MaxCometTailDistance => AstronomicalUnit;

        /// <summary>
        /// У данного объекта имеется космическая миссия, нацеленная
        /// на него (т.е. развертывается над ним и
        /// исполняет по отношению к нему свои функции).
        /// </summary>
        /// <param name="skyObject">Проверяемая миссия.</param>
        /// <returns>true, если указанный объект является миссией
        /// стационарного типа и эта миссия принадлежит данному объекту.</returns>
        public bool HasLandingMission(SkyObject skyObject)
        {
            MissionSolarObject obj = skyObject as MissionSolarObject;

            // Both the parent and the orbit type are read at the current JD, so the answer can
            // change as time moves.
            return obj != null && baseObject == obj.baseObject.Parent(TimeManager.Instance.JD) && obj.baseObject.OrbitByJD(TimeManager.Instance.JD).orbitType == SolarOrbit.OrbitType.Stationary;
        }

        /// <summary>
        /// Это спутник планеты (луна)
        /// </summary>
        public bool IsMoon { get; set; }

        public virtual string TypeIdentifier => null;

        /// <summary>
        /// Computes the near distance and the span from near to far for this object. Without
        /// neighbors, far is the viewer's surface radius for the object. With neighbors, the range
        /// widens to take in close ancestors and the object's motion over a short time step.
        /// </summary>
        public void GetLocalNearFar(double JD, IViewer viewer, out double near, out double farmnear, bool withNeighbors = true)
        {
            Evrerel.MathLib.Vector3D observerPosition = viewer.ZeroPoint + viewer.Position;

            Evrerel.MathLib.Vector3D pos = GetPosition(JD, observerPosition);
            double cLocalDist = pos.magnitude;
            double far = viewer.SurfaceRadius(this);

            if (withNeighbors)
            {
                // The starting far distance grows with the radius but is capped: radius 1 gives
                // 59, and radius 20 gives min(1180, 560) = 560.
                far = Math.Min(59 * baseObject.Radius, 560);
                BaseSolarObject o = baseObject;
                while (o != null)
                {
                    BaseSolarObject o1 = o.Parent(JD);
                    // Climbs the parent chain but stops before the top of it, where a parent has
                    // no parent of its own. It also stops when the parent is more than 560 from
                    // the object, or more than ten times farther from the observer than the
                    // object.
                    if (o1 == null || o1.Parent(JD) == null)
                    {
                        break;
                    }

                    Evrerel.MathLib.Vector3D pos1 = o1.GetPosition(JD, observerPosition);
                    double dist = Evrerel.MathLib.Vector3D.Distance(pos1, pos);
                    if (dist > 560)
                    {
                        break;
                    }
                    if (pos1.magnitude > 10 * cLocalDist)
                    {
                        break;
                    }
                    o = o1;
                }

                if (o != baseObject)
                {
                    Evrerel.MathLib.Vector3D oPos = o.GetPosition(JD, observerPosition);
                    // Once an ancestor is reached, the range is measured from that ancestor and
                    // must stretch back to the object.
                    far = Math.Max(Evrerel.MathLib.Vector3D.Distance(oPos, pos), Math.Min(59 * o.Radius, 560));
                    cLocalDist = oPos.magnitude;
                }

                // Samples the position one small step later; the step is the trajectory period
                // divided by 100000 but never below 0.001, so a period of 36525 gives 0.36525. A
                // smaller angular shift makes far larger. Sin is clamped at 0.01, so a body that
                // barely moves gets a bounded far instead of a division by zero.
                double dif = Math.Max(0.001, TrajectoryObject.TrajectoryPeriod(JD) / 100000);
                Evrerel.MathLib.Vector3D nextPos = GetPosition(JD + dif, observerPosition);
                double dangle = Math.Abs(Evrerel.MathLib.Vector3D.Angle(pos, nextPos));
                far = Math.Max(far, viewer.UniversalTan * cLocalDist / Math.Max(0.01, Math.Sin(dangle)));
            }

            // furthest uses the unscaled distance; only the near side is scaled by UniversalCos
            // and kept at no less than viewer.Near.
            double furthest = cLocalDist + far;
            cLocalDist *= viewer.UniversalCos;
            near = Math.Max(viewer.Near, cLocalDist - far);
            // distance from far to near clipping planes
            farmnear = furthest - near;
        }

        /// <summary>
        /// Angular radius of the "spheroid" - object's sphere. Works for all objects on plane.
        /// </summary>
        public double SpheroidAngularSize
        {
            get
            {
                // The angle subtended by the base radius as seen from the navigator position, in
                // radians.
                double dist = Evrerel.MathLib.Vector3D.Distance(baseObject.GetPosition(TimeManager.Instance.JD, SkyCoreBase.NavigatorCenter), SkyCoreBase.NavigatorPosition);
                return Math.Atan2(baseObject.Radius, dist);
            }
        }

        public virtual double AngularSize => SpheroidAngularSize;

        public override Evrerel.MathLib.Vector3D GetPosition(double JD, Evrerel.MathLib.Vector3D zeroPoint) => baseObject.GetPosition(JD, zeroPoint);

        public override Evrerel.MathLib.Vector3D GetDirection(IViewer viewer) => directionCached.CachedData(viewer, Time.frameCount);

        /// <summary>
        /// Rise and set times are corrected by half of the spheroid's angular radius.
        /// </summary>
        protected override double RiseSetCorrection => SpheroidAngularSize / 2;

        public override SkyObjectType type => _type;

        public override double TargetFov(Evrerel.MathLib.Vector3D from, double JD)
        {
            // Moons frame their parent's radius rather than their own.
            double fov_size = IsMoon ? baseObject.Parent(JD).Radius // for moons fov is parent's radius
                : SurfaceRadiusAtMaximalZoom; // for planets fov is theyr radius plus some additional frame

            // Example: a 1920x1080 screen gives 1.5 * 1920 / 1080 ≈ 2.67 times the radius. The
            // result is the full angle, converted to degrees.
            double aspectRatio = 1.5 * Math.Max(Screen.width, Screen.height) / Math.Min(Screen.width, Screen.height); // the additional frame

            return 2 * Math.Atan2(aspectRatio * fov_size, Evrerel.MathLib.Vector3D.Distance(position, from)) * (180 / Math.PI);
        }

        public override float GetMagnitude(SkyObject sun, double JD, INavigator navigator)
        {
            Evrerel.MathLib.Vector3D currentPosition = navigator.Position(JD) + navigator.Center(JD);
            // Both distances are squared and expressed in AstronomicalUnit units, as the
            // inverse-square terms below require.
            double dEarth = (currentPosition - realPosition).sqrMagnitude / AstronomicalUnit / AstronomicalUnit;
            double dSun = realPosition.sqrMagnitude / AstronomicalUnit / AstronomicalUnit;
            double phaseAngle = UnsignedPhaseAngle(sun);
            double cos = Math.Cos(phaseAngle);
            // Lambert sphere phase function: 1 at a phase angle of zero and 1/π ≈ 0.318 at a right
            // angle; the square root gives the absolute sine of the angle.
            double phase = (1 - phaseAngle / Math.PI) * cos + Math.Sqrt(1 - cos * cos) / Math.PI;
            double radKm = baseObject.Radius / AstronomicalUnit;
            // With the default Albedo of 0, Od is 0 and Log10 gives negative infinity, so the
            // magnitude is positive infinity; VISUAL_MAGNITUDE displays that as "-".
            double Od = 2d * Albedo * radKm * radKm * phase / (3 * dSun * dEarth);
            return (float)(-26.73 - 2.5 * Math.Log10(Od));
        }

        public override string tag
        {
            get
            {
                // Built once and then cached. For asteroids, comets and dwarf planets, slashes
                // become underscores and the ʻ character is dropped, so "C/1995 O1" becomes
                // "C_1995 O1".
                if (_tag == null)
                {
                    if (type == SkyObjectType.Asteroid ||
                        type == SkyObjectType.Comet || type == SkyObjectType.Dwarf)
                    {
                        _tag = name.Replace("/", "_");
                        _tag = _tag.Replace("ʻ", string.Empty);
                    }
                    else
                    {
                        _tag = name;
                    }
                }
                return _tag;
            }
        }

        public override string Title
        {
            get
            {
                if (title == null)
                {
                    // When the lookup returns the key unchanged, it is treated as untranslated and
                    // the base object's name is used; either result is cached in title.
                    string key = "name_" + tag;
                    string tt = Localization.Localize(key, "name");
                    title = (key == tt) ? baseObject.Name : tt;
                }
                return title;
            }
        }

        public override IList<string> Search
        {
            get
            {
                // Built on first access from Title and, when present, Comment; later changes to
                // either are not reflected.
                if (search == null)
                {
                    search = new List<string>();
                    search.Add(Title);
                    string t = Comment;
                    if (t != null)
                    {
                        search.Add(t);
                    }
                }
                return search;
            }
        }

        public virtual string galleryTag => tag;

        #region InformationPanel specific

        public bool Allowed3D => true;

        public string[] GetFactsIdentifiers() => new[] { tag, TypeIdentifier };

        public virtual string GetFiguresKind() => null;

        public virtual string GetInfographicsKind() => tag;

        public virtual string GetValueForKey(string key, double JD, SkyObject sun, INavigator navigator)
        {
            // A localized entry named key + "_TAG_VALUE_" + tag overrides any computed value. Only
            // when the lookup returns the key itself does the code fall through to the built-in
            // keys, and an unknown key returns null.
            string key_tag = key + "_TAG_VALUE_" + tag;
            string loc = Localization.Localize(key_tag, "info");
            if (key_tag != loc)
            {
                return loc;
            }

            if (key == "RA")
                return FormatUtils.HourToString(GetRa(navigator.Position(JD) + navigator.Center(JD)));
            if (key == "DEC")
                return FormatUtils.DegreeToString(GetDec(navigator.Position(JD) + navigator.Center(JD)), true);
            if (key == "AZM")
                return FormatUtils.DegreeToString(GetAzimuth(JD, navigator), true);
            if (key == "ALT")
                return FormatUtils.DegreeToString(GetAltitude(JD, navigator), true);
            if (key == "RISE")
                return FormatUtils.FormatTime(GetRiseTime(JD, navigator), true);
            if (key == "SET")
                return FormatUtils.FormatTime(GetSetTime(JD, navigator, 0d), true);
            if (key == "DISTANCE_FROM_SUN")
                return name == "Sun" ? "-" : FormatUtils.FormatDistanceAU(Evrerel.MathLib.Vector3D.Distance(realPosition, sun.realPosition) / AstronomicalUnit);
            if (key == "DISTANCE_FROM_EARTH")
            {
                double dist = Evrerel.MathLib.Vector3D.Distance(realPosition, navigator.Center(JD) + navigator.Position(JD)) / AstronomicalUnit;
                return FormatUtils.FormatDistanceAU(dist);
            }
            if (key == "VISUAL_MAGNITUDE")
            {
                float magn = GetMagnitude(sun, JD, navigator);
                return float.IsInfinity(magn) ? "-" : FormatUtils.FormatValue(magn);
            }

            if (key == "APPARENT_DIAMETER")
            {
                // AngularSize is a radius, so it is doubled and converted to degrees; values below
                // 1e-7 radians show as "-".
                return AngularSize < 1e-7 ? "-" : FormatUtils.DegreeToString(2 * AngularSize * Mathf.Rad2Deg, false);
            }
            // A zero albedo, a zero radius and a period above 1e20 are all treated as unknown and
            // shown as "-".
            if (key == "ALBEDO")
            {
                return Albedo == 0 ? "-" : FormatUtils.FormatValue(Albedo);
            }

            if (key == "RADIUS")
            {
                return baseObject.Radius == 0 ? "-" : FormatUtils.FormatKM(baseObject.Radius * 6371d);
            }

            if (key == "PERIOD")
            {
                // The period is divided by 365.25 before it is formatted as years.
                return baseObject.Period(JD) > 1e+20 ? "-" : FormatUtils.FormatYears(baseObject.Period(JD) / 365.25);
            }

            return null;
        }

        public virtual bool AtlasAvailability => false;

        #endregion

        public List<string> Missions
        {
            get
            {
                // Returns null rather than an empty list when HasMissions is false; otherwise
                // every call returns a fresh copy of the mission tags.
                if (!HasMissions)
                {
                    return null;
                }

                var missions = new List<string>(ObjectsDB.MissionsTags(this));
                return missions;
            }
        }
    }
}
