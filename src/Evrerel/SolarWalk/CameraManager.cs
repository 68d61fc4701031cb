/*
 * Moves the main camera around a followed sky object in double precision, either from user input
 * or along a scripted CameraFlight. On each Unity frame, Update reads the CameraControl input and
 * turns its zoom factor into a distance that is rubber-banded between MinDistance and MaxDistance.
 * It turns the camera's unit offset from the object, writes position and rotation into
 * SkyCore.skyViewer, then sets the near plane and a custom projection. When the followed or
 * selected object changes, ChangeCameraOnUpdateFollowObject recomputes the distance range, queues
 * flight legs through OnFocusChanged or OnZoomChanged, and TuneFlightFinalizer starts them.
 * relativePosition and _targetCameraDistance are shared by Update, the flight callback and
 * FixCamera, and while a flight runs its look values replace manual control.
 */
using System;
using UnityEngine;
using System.Linq;
using Evrerel.MathLib;
using Evrerel.Sky;
using Object = UnityEngine.Object;

namespace Evrerel.SolarWalk
{
    /// <summary>
    /// Unity component: Awake hooks it to the flight and info-mode events, and Update places the
    /// camera once per frame.
    /// </summary>
    public class CameraManager : MonoBehaviour
    {
        /// <summary>
        /// Allowed camera-distance range for the followed object, in the units of SurfaceRadius and
        /// OrbitRadius; UpdateCameraDistances rewrites both every frame, and the rubber band in
        /// Update may briefly overshoot them.
        /// </summary>
        public double MinDistance;
        public double MaxDistance;

        /// <summary>
        /// Distance from the followed object to the camera; Update, flights and FixCamera write it
        /// through CameraDistance, whose setter stores only a changed value.
        /// </summary>
        public double _cameraDistance;
        public double CameraDistance
        {
            get { return _cameraDistance; }
            set
            {
                if (_cameraDistance != value)
                {
                    _cameraDistance = value;
                }
            }
        }

        /// <summary>
        /// MainCamera gets the custom projection; GalaCamera is optional and only mirrors rotation
        /// and field of view, so every use of it is null-checked.
        /// </summary>
        public Camera MainCamera;
        public Camera GalaCamera;

        public Transform MainCameraTransform
        {
            get; private set;
        }

        /// <summary>
        /// While true, Update takes the camera pose from the flight instead of from CameraControl
        /// input.
        /// </summary>
        public bool Flying
        {
            get
            {
                return flight.IsFlying;
            }
        }

        public float Tangent
        {
            get;
            private set;
        }

        /// <summary>
        /// Reciprocal of Tangent, set with it in UpdateFOV; a 60 degree field of view gives Tangent
        /// about 0.577 and InverseTangent about 1.732.
        /// </summary>
        public float InverseTangent
        {
            get;
            private set;
        }

        /// <summary>
        /// Passed straight through from the flight animation.
        /// </summary>
        public float FlyProgress
        {
            get
            {
                return flight.Progress;
            }
        }

        /// <summary>
        /// Input source created in Awake; Update reads MainRotation, ExtRotation,
        /// CurrentDistanceCoef, Busy and touched from it.
        /// </summary>
        private CameraControl cameraControl;

        /// <summary>
        /// Z-координата, для которых попадают в рассмотрение (см. Camera.nearClipPlane)
        /// </summary>
        public float ZNear;

        /// <summary>
        /// Simulation times from TimeManager.Instance.JD; deltaJD is the time step since the
        /// previous frame and drives the orbit-following rotation, so prevJD is reset at the end of
        /// Update and in FixCamera.
        /// </summary>
        private double prevJD;
        private double curJD;
        private double deltaJD;

        /// <summary>
        /// Set when the control is busy outside a flight and cleared when the follow object
        /// changes; stage switching in Update only happens after a touch, not during a distance
        /// that is only settling.
        /// </summary>
        private bool screenTouched;

        /// <summary>
        /// Must run again after MainCamera.fieldOfView changes, because SetFieldOfView leaves
        /// Tangent as it was; it resets ZNear to 0.1, and the next Update replaces that with a
        /// distance-based value.
        /// </summary>
        public void UpdateFOV()
        {
            // Tangent is tan(fov/2), and SetZNear and the viewer's pixel maths both use it.
            var fov = Mathf.Deg2Rad * MainCamera.fieldOfView;
            // Half the field of view in radians: 60 degrees gives 1.047 rad, so coeff is 0.524.
            var coeff = 0.5f * fov;

            Tangent = Mathf.Tan(coeff);
            InverseTangent = 1.0f / Tangent;
            // Starting near plane only; the projection matrix built by SetZNear depends on this
            // value until Update sets a new one.
            ZNear = 0.1f;
            SetZNear();
        }

        /// <summary>
        /// Distance the zoom is heading toward: user input scales it in Update, and flights,
        /// FixCamera and the orrery handler set it directly.
        /// </summary>
        private double _targetCameraDistance;
        /// <summary>
        /// Per-frame working value: starts as CameraDistance, is blended toward the rubber-limited
        /// target, then written back to CameraDistance.
        /// </summary>
        private double _realCameraDistance;

        public bool ApplyHorizont;
        public bool ApplyHorizont2;
        public bool ApplyHorizont3;

        /// <summary>
        /// One flight object for the whole camera; OnFocusChanged and OnZoomChanged may call
        /// SetAnimation several times before TuneFlightFinalizer calls Start.
        /// </summary>
        readonly CameraFlight flight = new CameraFlight();

        /// <summary>
        /// False by default; only gates the Debug logging of flight legs.
        /// </summary>
        private bool logFlight;

        /// <summary>
        /// Order matters: the flight event is subscribed first, MainCameraTransform and UpdateFOV
        /// need MainCamera, and the control gets a lambda so it always reads the live
        /// CameraDistance rather than a copy.
        /// </summary>
        void Awake()
        {
            flight.flightUpdated += OnFlightUpdated;

            MainCameraTransform = MainCamera.transform;

            UpdateFOV();

            cameraControl = CameraControl.Init();
            cameraControl.CameraDistanceFunc = () => CameraDistance;

            // Reacts only to info-mode changes about the currently selected object, and only the
            // "Interior" mode starts a flight.
            InfoProvider.OnInfoModeChanged += (infoMode, infoObject) =>
                                              {
                                                  // Casting both sides to object forces a reference
                                                  // comparison, bypassing any == overload on the
                                                  // object types.
                                                  if (infoObject == null || (object) infoObject != (object) SkyCore.selection.SelectedObject)
                                                  {
                                                      return;
                                                  }
                                                  bool rotate = false;
                                                  if (infoMode == "Interior")
                                                  {
                                                      rotate = true;
                                                  }

                                                  if (rotate)
                                                  {
                                                      var followObject = SkyCore.skyViewer.FollowObject;
                                                      var selectedObject = SkyCore.selection.SelectedObject;
                                                      // The follow object is saved before the stack reset
                                                      // so the flight starts from it, and the distance
                                                      // range is recomputed for the follow target that
                                                      // remains after the reset.
                                                      SkyCore.skyViewer.ResetFollowStack();
                                                      UpdateCameraDistances(SkyCore.skyViewer.FollowTaggedObject);

                                                      var trackedObject = selectedObject;
                                                      var localRotation = SkyObjectExtensions.GetLocalRotation(trackedObject, TimeManager.Instance.JD);
                                                      bool interiorMode = infoMode == "Interior";
                                                      // Interior view: the object's local rotation is
                                                      // turned 20 degrees about its local up and -40
                                                      // degrees about its local right; 20*PI/180 is about
                                                      // 0.349 rad.
                                                      QuaternionD resQuaternion =
                                                          interiorMode
                                                              ? (QuaternionD.AngleAxis(20 * Math.PI / 180, localRotation*Vector3D.up) * QuaternionD.AngleAxis(-40*Math.PI / 180, localRotation * Vector3D.right)) * localRotation
                                                              : SkyCoreBase.Viewer.Rotation;

                                                      // Objects tagged "Santa" get their own framing: -90
                                                      // degrees about local left and 180 degrees about
                                                      // local up, and interiorMode is forced on.
                                                      if (trackedObject.tag == "Santa")
                                                      {
                                                          resQuaternion = (QuaternionD.AngleAxis(-Math.PI / 2, localRotation * Vector3D.left) *
                                                                          QuaternionD.AngleAxis(Math.PI, localRotation * Vector3D.up)) * localRotation;
                                                          interiorMode = true;
                                                      }

                                                      // The distance below reduces to radius/(0.7*tan),
                                                      // because height cancels: radius 1 and tan 0.577
                                                      // give about 2.48.
                                                      double tan = SkyCoreBase.Viewer.Tan;
                                                      float height = SkyCoreBase.Viewer.UniversalHeight;
                                                      float heightCoef = 0.7f*SkyCoreBase.Viewer.UniversalHeight;
                                                      float heightCoefMax = maxOrbitSizeCoef*SkyCoreBase.Viewer.UniversalHeight;
                                                      double radius = SkyCore.skyViewer.SurfaceRadius(trackedObject);
                                                      _targetCameraDistance = radius*height/(tan*heightCoef);
                                                      // A single flight leg with duration 1 to the
                                                      // selected object; TuneFlightFinalizer(false) then
                                                      // starts it without switching trajectories.
                                                      flight.SetAnimation(followObject, trackedObject, _targetCameraDistance, () => resQuaternion, 1F);
                                                      TuneFlightFinalizer(false);
                                                  }
                                              };
        }


    /// <summary>
    /// CalculateMinDistance and CalculateMaxDistance return this fixed pair when the followed
    /// object's tag is "star".
    /// </summary>
    public static double DISTANCE_SUN_STAR_MIN = 2e9;
    public static double DISTANCE_SUN_STAR_MAX = 1e11;
    public static double DISTANCE_SUN_BASE_MIN = 214.67;
    public static double DISTANCE_SUN_BASE_MAX_ORRERY = 47430.698;
    public static double DISTANCE_SUN_BASE_MAX_TTS = 10375464.43;

    /// <summary>
    /// Soft clamp: values inside [min, max] pass through, and values outside are pulled back so the
    /// overshoot grows ever more slowly. For positive inputs, val 300 with max 100 gives ratio 2,
    /// coeff 2/3 and 166.7, approaching at most 2*max; val 50 with min 100 gives ratio -0.5, coeff
    /// 1/3 and 66.7, approaching 0.5*min. The result is then hard-clamped to [min2, max2].
    /// </summary>
    public static double ClampRubber(double val, double min, double max, double min2,
                                       double max2)
        {
            double clamped = MathEx.clamp(val, min, max);
            if (val == clamped)
            {
                return val;
            }


            // Relative overshoot past the nearer bound; the bound must be non-zero for this
            // division.
            double diffClampRatio = val / clamped - 1.0;
            double coeff = Math.Abs(diffClampRatio);
            coeff = coeff / (1 + coeff);
            double d = (clamped * (1 + Math.Sign(diffClampRatio) * coeff));
            return MathEx.clamp(d, min2, max2);
        }

        /// <summary>
        /// Hard clamp used by Update to pull the target distance back into range.
        /// </summary>
        public static double Clamp(double val, double min, double max)
        {
            return MathEx.clamp(val, min, max);
        }

        /// <summary>
        /// Рассчитать минимально возможную дистанцию камеры
        /// </summary>
        private double CalculateMinDistance(SkyViewerScript.TaggedSkyObject obj)
        {
            // Stage 0 frames the object's own surface radius. Higher stages return fixed values
            // for the "solar" and "star" tags, and otherwise use the orbit radius of the object at
            // the next lower stage, falling back to surface radius. Every formula has the form
            // radius*height/(tan*coef*height), that is radius/(coef*tan), so a larger coefficient
            // gives a closer camera.
            double tan = Evrerel.Sky.SkyCoreBase.Viewer.Tan;
            float height = Evrerel.Sky.SkyCoreBase.Viewer.UniversalHeight;
            int stage = SkyCore.skyViewer.ZoomStage(obj);

            if (stage == 0)
            {
                // The `is` check comes first so the cast cannot yield null before
                // IsStationaryMission is read.
                var isStationarMission = obj.GetObj() is SolarObject && (obj.GetObj() as SolarObject).IsStationaryMission;

                // Coefficient 1.5 by default, 1.2 for stationary missions and 1.9 for planets;
                // with radius 1 and tan 0.577 the minimum distances are about 1.15, 1.44 and 0.91.
                var maxCoef = maxObjectSizeCoefForStage0;

                if (isStationarMission)
                {
                    maxCoef = maxObjectSizeCoef;
                }
                else if (obj.GetObj().type == SkyObjectType.Planet)
                {
                    maxCoef = maxObjectSizeCoefForPlanetStage0;
                }

                float heightCoefMax = maxCoef * SkyCoreBase.Viewer.UniversalHeight;
                return SkyCore.skyViewer.SurfaceRadius(obj.GetObj())*height/(tan*heightCoefMax);
            }

            // The object at the next lower zoom stage; its tag is not used, but its id and orbit
            // radius are.
            var parentObj = SkyCore.skyViewer.GetObjectForStage(stage-1);
            
            var tag = obj.GetTag();
            // Fixed minimum for "solar": 5000 or 9000 in orrery mode and 5e6 or 9e6 otherwise,
            // with the larger value when the lower-stage object's id is 91.
            if (tag == "solar")
            {
                if (States.isOrreryMode)
                {
                    if (parentObj.GetObj().id == 91)
                    {
                        return 9000.0;
                    }

                    return 5000.0f;
                }
                //HACK
                else if (parentObj.GetObj().id == 91)
                {
                    return 9e6;
                }
                return 5e6f;
            }

            if (tag == "star")
            {
                return DISTANCE_SUN_STAR_MIN;
            }

            // Combined coefficient 1.3*0.8 = 1.04: orbit radius 100 with tan 0.577 gives a minimum
            // of about 166.6.
            double orbitRadius = SkyCore.skyViewer.OrbitRadius(parentObj.GetObj());

            if (orbitRadius != 0)
            {
                float heightCoefMax = 1.3F * maxOrbitSizeCoef * SkyCoreBase.Viewer.UniversalHeight;
                return orbitRadius * height / (tan * heightCoefMax);
            }
            else
            {
                // With no orbit radius, the object's own surface is framed with coefficient
                // 0.7*1.2 = 0.84.
                float heightCoef = 0.7f * maxObjectSizeCoef * SkyCoreBase.Viewer.UniversalHeight;
                return SkyCore.skyViewer.SurfaceRadius(obj.GetObj())* height / (tan * heightCoef);
            }
        }

        /// <summary>
        /// Screen-size coefficients shared by the min and max calculations; "max" ones give the
        /// closest distance and "min" ones the farthest.
        /// </summary>
        private float maxObjectSizeCoefForPlanetStage0 = 1.9F;
        private float maxObjectSizeCoefForStage0 = 1.5F;
        private float minObjectSizeCoefForStage0 = 0.1F;
        private float minObjectSizeCoefForStage0Stationar = 0.3F;

        private float maxObjectSizeCoef = 1.2f;

        private float minObjectSizeCoef = 0.15f;
        
        /// <summary>
        /// Orbit coefficients: minOrbitSizeCoef frames the widest moon orbit at stage 0, and
        /// maxOrbitSizeCoef, scaled by 1.3 or 0.7, sets the range from an orbit radius.
        /// </summary>
        private float maxOrbitSizeCoef = 0.8f;
        private float minOrbitSizeCoef = 0.5f;

        /// <summary>
        /// Рассчитать максимально возможную дистанцию камеры
        /// </summary>
        private double CalculateMaxDistance(SkyViewerScript.TaggedSkyObject obj)
        {
            // Mirrors CalculateMinDistance with smaller coefficients, so the result is the far
            // bound. At stage 0 it first tries to fit the widest moon orbit into view.
            double tan = Evrerel.Sky.SkyCoreBase.Viewer.Tan;
            float height = Evrerel.Sky.SkyCoreBase.Viewer.UniversalHeight;
            int stage = SkyCore.skyViewer.ZoomStage(obj);
            var assosiatedObject = obj.GetObj();
            if (stage == 0)
            {
                // GetMoons gets the object cast with `as`, so a non-SolarObject is passed as null;
                // a null or empty result skips to the surface-based cases.
                var moons = SkyCore.solar.GetMoons(assosiatedObject as SolarObject);

                if (moons != null && moons.Count != 0)
                {
                    double max = 0;
                    // Only moons whose type is Planet count, and infinite orbit radii are ignored;
                    // if none qualify, max stays 0 and the code falls through.
                    foreach (SolarObject moon in moons)
                    {
                        if (moon.type != SkyObjectType.Planet)
                        {
                            continue;
                        }
                        var moonOrbitRadius = SkyCore.skyViewer.OrbitRadius(moon);
                        if (max < moonOrbitRadius && !double.IsInfinity(moonOrbitRadius))
                        {
                            max = moonOrbitRadius;
                        }
                    }
                    // Widest orbit with coefficient 0.5: an orbit of 10 with tan 0.577 gives a
                    // maximum of about 34.6.
                    if (max != 0)
                    {
                        float heightCoefMin = minOrbitSizeCoef * SkyCoreBase.Viewer.UniversalHeight;
                        return max * height / (tan * heightCoefMin);
                    }
                }
                // == HACK ==

                if (assosiatedObject.type == SkyObjectType.Planet)
                {

                    // Only id 91 has its own case here, with eight surface radii at coefficient
                    // 0.1, that is 80*radius/tan; id 92 falls through to the generic block.
                    if (assosiatedObject.id == 91 || assosiatedObject.id == 92)
                    {
                            if (assosiatedObject.id == 91)
                            {
                                float heightCoefMin = minObjectSizeCoefForStage0 * SkyCoreBase.Viewer.UniversalHeight;
                                return 8*SkyCore.skyViewer.SurfaceRadius(assosiatedObject) * height / (tan * heightCoefMin);
                            }
                    }
                }

                {
                    // Generic stage-0 far bound: 0.3 for stationary missions, 0.15 for other
                    // missions and 0.1 for everything else; radius 1 and tan 0.577 give about 5.8,
                    // 11.5 and 17.3.
                    bool isMission = (obj.GetObj() as MissionSolarObject) != null;
                    bool isStationaryMission = isMission && (obj.GetObj() as MissionSolarObject).IsStationaryMission;
                    float coef = isMission
                                     ? isStationaryMission
                                           ? minObjectSizeCoefForStage0Stationar
                                           : minObjectSizeCoef
                                     : minObjectSizeCoefForStage0;
                    float heightCoefMin = coef*SkyCoreBase.Viewer.UniversalHeight;
                    return SkyCore.skyViewer.SurfaceRadius(assosiatedObject)* height / (tan * heightCoefMin);
                }
            }

            // Same lower-stage lookup as in CalculateMinDistance.
            var parentObj = SkyCore.skyViewer.GetObjectForStage(stage - 1);

            var tag = obj.GetTag();

            // Fixed far bounds: 20000 or 2e7 for "solar", depending on orrery mode, and the star
            // constant for "star".
            if (tag == "solar")
            {
                if (States.isOrreryMode)
                {
                    return 20000.0f;
                }
                return 2e7f;
            }

            if (tag == "star")
            {
                return DISTANCE_SUN_STAR_MAX;
            }

            double orbitRadius = SkyCore.skyViewer.OrbitRadius(parentObj.GetObj());

            if (orbitRadius != 0)
            {
                // Coefficient 0.7*0.8 = 0.56 against 1.04 for the minimum, so max is about 1.86
                // times min: orbit 100 with tan 0.577 gives the range 166.6 to 309.4.
                float heightCoefMin = 0.7F * maxOrbitSizeCoef * SkyCoreBase.Viewer.UniversalHeight;
                return orbitRadius * height / (tan * heightCoefMin);
            }

            {
                // Coefficient 0.3*1.2 = 0.36 against 0.84 on the minimum side.
                float heightCoefMin = 0.3f * maxObjectSizeCoef * SkyCoreBase.Viewer.UniversalHeight;
                return SkyCore.skyViewer.SurfaceRadius(assosiatedObject) * height / (tan * heightCoefMin);
            }
        }

        /// <summary>
        /// With obj given, the range is recomputed from the calculations; with no obj, as Update
        /// calls it, the current range stays and only the mission override below can change it.
        /// </summary>
        private void UpdateCameraDistances(SkyViewerScript.TaggedSkyObject obj = null, bool withRecalc = true)
        {
            if (obj != null)
            {
                MinDistance = CalculateMinDistance(obj);
                MaxDistance = CalculateMaxDistance(obj);
            }
            else
            {
                obj = SkyCore.skyViewer.FollowTaggedObject;
            }

            // The mission override applies only when the selection is a Mission and obj is a
            // non-solar, non-star object above stage 0.
            if (SkyCore.selection.SelectedObject.type != SkyObjectType.Mission ||
                obj.GetTag() == "solar" || obj.GetTag() == "star" ||
                SkyCore.skyViewer.ZoomStage(obj) == 0)
            {
                return;
            }

            // The range then frames the selected mission's own orbit instead of the followed
            // object.
            double orbitRadius = SkyCore.skyViewer.OrbitRadius(SkyCore.selection.SelectedObject);

            double tan = Evrerel.Sky.SkyCoreBase.Viewer.Tan;
            float height = Evrerel.Sky.SkyCoreBase.Viewer.UniversalHeight;

            //for some reason height * universal height needs to be multiplied by 1.3 or 0.7
            float heightCoefMin = 1.3F * maxOrbitSizeCoef * SkyCoreBase.Viewer.UniversalHeight;
            // Same coefficients as the orbit-radius branches of the two calculation methods.
            double minCameraDistance = orbitRadius * height / (tan * heightCoefMin);
            float heightCoefMax = 0.7F * maxOrbitSizeCoef * SkyCoreBase.Viewer.UniversalHeight;
            double maxCameraDistance = orbitRadius * height / (tan * heightCoefMax);

            // With withRecalc, the current and target distances are carried from the old range
            // into the new one, so the view does not jump when the range changes.
            if (withRecalc)
            {
                var initialCameraDistance = CameraDistance;

                // Inside the old range the distance is remapped into the new range; outside it is
                // scaled by its ratio to the nearer old bound.
                if (CameraDistance >= MinDistance && CameraDistance <= MaxDistance)
                {
                    CameraDistance = MathEx.RemapToRange(CameraDistance, MinDistance, MaxDistance, minCameraDistance,
                                                         maxCameraDistance);
                }
                else if (CameraDistance > MaxDistance)
                {
                    // Example: distance 300 with old max 200 and new max 30 becomes 45, keeping
                    // the 1.5 times overshoot.
                    CameraDistance = maxCameraDistance * (CameraDistance / MaxDistance);
                }
                else if (CameraDistance < MinDistance)
                {
                    CameraDistance = minCameraDistance * (CameraDistance / MinDistance);
                }

                // The same carry-over for the target, so the rubber band in Update does not pull
                // toward a value from the old range.
                if (_targetCameraDistance >= MinDistance && _targetCameraDistance <= MaxDistance)
                {
                    _targetCameraDistance = MathEx.RemapToRange(_targetCameraDistance, MinDistance, MaxDistance, minCameraDistance,
                                                                maxCameraDistance);
                }
                else if (_targetCameraDistance > MaxDistance)
                {
                    _targetCameraDistance = maxCameraDistance * (_targetCameraDistance / MaxDistance);
                }
                else if (_targetCameraDistance < MinDistance)
                {
                    _targetCameraDistance = minCameraDistance * (_targetCameraDistance / MinDistance);
                }
            }

            // Written last because the remapping above reads the old bounds.
            MinDistance = minCameraDistance;
            MaxDistance = maxCameraDistance;
        }

        /// <summary>
        /// Stops the flight only if one is running.
        /// </summary>
        public void StopFlight()
        {
            if (flight.IsFlying)
            {
                flight.StopAnimation();
            }
        }

        /// <summary>
        /// Keeps the camera's relative place in the distance range while the range changes: the
        /// fraction t is taken from the old range, the range is recomputed, then t is applied to
        /// the new range. Old range [100,300] at 200 gives t 0.5, which maps to 1500 in
        /// [1000,2000].
        /// </summary>
        public void ChangeCameraOnOrreryProgress(SkyViewerScript.TaggedSkyObject obj, double prevSurfaceRadius)
        {
            if (flight.IsFlying)
            {
                flight.StopAnimation();
            }

            // Holds the distance before any change; it is passed to PixelSizeByRadius below
            // together with the previous radius.
            var initialRelativeId = CameraDistance;

            var followObject = obj.GetObj();
            var solarObject = followObject as SolarObject;

            double relativeId = MathEx.clamp01((this.CameraDistance - MinDistance) / (this.MaxDistance - this.MinDistance));

            UpdateCameraDistances(obj);

            // Applies the saved fraction to the freshly computed range.
            CameraDistance = CameraDistance = MinDistance + relativeId * (MaxDistance - MinDistance);

            // At stage 0, a solar object instead keeps its on-screen size: the old radius and
            // distance give a pixel size, and the formula below turns it back into a distance for
            // the new radius.
            if (solarObject != null && SkyCore.skyViewer.ZoomStage(obj) == 0)
            {
                var surfaceRadius = SkyCore.skyViewer.GetSurfaceRadius(solarObject);
                double height = SkyCore.skyViewer.Height;
                double tan = SkyCore.skyViewer.Tan;
                float pixelSize = SkyUtils.PixelSizeByRadius(height, tan,
                                                             prevSurfaceRadius, initialRelativeId);
                CameraDistance = (surfaceRadius * height) /
                                 (tan * pixelSize);
            }

            // The result is clamped and the target is synced to it, so Update's rubber band does
            // not move it afterward.
            CameraDistance = MathEx.clamp(CameraDistance, MinDistance, MaxDistance);

            _targetCameraDistance = CameraDistance;

            // relativePosition is a unit vector, so the camera is placed exactly CameraDistance
            // from the followed object.
            var newPosition = SkyCore.skyViewer.FollowObject.position + relativePosition * CameraDistance;

            SkyCore.skyViewer.Position = newPosition;
        }

        /// <summary>
        /// Called when the follow target changes. The range is recomputed without carry-over, the
        /// unit offset is taken from the current pose, and then either a fit-to-object flight (on
        /// selection) or a zoom-stage flight is queued before TuneFlightFinalizer starts it.
        /// </summary>
        public void ChangeCameraOnUpdateFollowObject(SkyViewerScript.TaggedSkyObject prevObj, SkyViewerScript.TaggedSkyObject obj, bool onSelection = false)
        {
            // Stage switching in Update needs a fresh touch after each follow change.
            screenTouched = false;

            var followObject = obj == null ? null : obj.GetObj();

            UpdateCameraDistances(obj, false);

            // obj is dereferenced here through followObject, so a null obj throws a
            // NullReferenceException.
            relativePosition = SkyCoreBase.Viewer.Position - followObject.position;
            double relativeLenghtSqr = relativePosition.magnitude;
            // Dividing by the length leaves a unit vector.
            relativePosition /= relativeLenghtSqr;

            if (onSelection)
            {
                double tan = Evrerel.Sky.SkyCoreBase.Viewer.Tan;
                float height = Evrerel.Sky.SkyCoreBase.Viewer.UniversalHeight;
                // Coefficient 0.5 for stationary objects and 0.7 otherwise: radius 1 with tan
                // 0.577 gives about 3.46 and 2.47.
                float heightCoef = (SkyObjectExtensions.IsStationarSolarObject(followObject, TimeManager.Instance.JD) ? 0.5F : 0.7f) * SkyCoreBase.Viewer.UniversalHeight;
                double radius = SkyCore.skyViewer.SurfaceRadius(followObject);

                _targetCameraDistance = radius * height / (tan * heightCoef);

                // With no previous follow object there is no source for the flight, so a single
                // leg with duration value 3 runs from null.
                if (prevObj == null)
                {
                    flight.SetAnimation(null, followObject, _targetCameraDistance, null, 3);
                }
                else
                {
                    OnFocusChanged(prevObj, obj);
                }
            }
            else
            {
                OnZoomChanged(prevObj, obj);
            }

            // The flight starts in both branches; trajectories are switched only on selection.
            TuneFlightFinalizer(onSelection);
        }

        /// <summary>
        /// Read-only access to the flight's current endpoints.
        /// </summary>
        public SkyObject FlyToObject
        {
            get
            {
                return flight.ToObject;
            }
        }

        public SkyObject FlyFromObject
        {
            get
            {
                return flight.FromObject;
            }
        }

        /// <summary>
        /// Start runs last, after the caller has queued every leg with SetAnimation.
        /// </summary>
        private void TuneFlightFinalizer(bool onSelection)
        {
            SkyCore.Instance.UpdateSpeedForCurrentView(false);

            if (onSelection)
            {
                TrajectorySwitch(SkyCore.selection.PreviousSelectedObject, SkyCore.selection.SelectedObject);
            }

            flight.Start();
        }

        /// <summary>
        /// Shows the new object's trajectory and hides the previous one, except a planet's
        /// trajectory while orbit mode is on.
        /// </summary>
        private void TrajectorySwitch(SkyObject prevObj, SkyObject obj)
        {
            if (obj != null)
            {
                TrajectoryControlles.ShowObjectTrajectory(obj);
            }

            if (prevObj != null)
            {
                // In orbit mode a previous Planet keeps its trajectory visible.
                if (!States.isOrbits || prevObj.type != SkyObjectType.Planet)
                {
                    TrajectoryManager.Instance.HideTrajectory(prevObj.TrajectoryObject, SkyCore.skyViewer);
                }
            }
        }

        /// <summary>
        /// Places the camera from the flight's look values as the flying branch of Update does.
        /// relativePosition is refreshed so manual control resumes from where the flight leaves the
        /// camera.
        /// </summary>
        private void OnFlightUpdated()
        {
            var currentObject = SkyCore.skyViewer.FollowObject;

            CameraDistance = flight.LookDistance;
            // The camera sits CameraDistance back from LookPoint along LookRotation's forward,
            // corrected by the inverse of the ext rotation.
            SkyCore.skyViewer.Position = flight.LookPoint - QuaternionD.Inverse(flight.LookExtRotation) * flight.LookRotation * Vector3D.forward * CameraDistance;
            SkyCore.skyViewer.Rotation = flight.LookRotation;
            SkyCore.skyViewer.ExtRotation = flight.LookExtRotation;
            relativePosition = -((currentObject.position - SkyCore.skyViewer.Position).normalized);
        }

        /// <summary>
        /// Snaps the camera. An optional rotation and an optional distance are applied; if either
        /// is given, or stopAnimation is set, the flight stops and the camera is placed straight
        /// back from the followed object along the viewer's forward.
        /// </summary>
        public void FixCamera(double? fixDistance, QuaternionD? fixRotation, bool stopAnimation = false)
        {
            // Trajectories switch only if the selection actually changed.
            if (SkyCore.selection.SelectedObject != SkyCore.selection.PreviousSelectedObject)
            {
                TrajectorySwitch(SkyCore.selection.PreviousSelectedObject, SkyCore.selection.SelectedObject);
            }

            var currentObject = SkyCore.skyViewer.FollowObject;

            if (fixRotation.HasValue)
            {
                SkyCore.skyViewer.Rotation = fixRotation.Value;
            }
            if (fixDistance.HasValue)
            {
                CameraDistance = fixDistance.Value;
                _targetCameraDistance = fixDistance.Value;
            }
            else
            {
                _targetCameraDistance = CameraDistance;
            }

            // Without a fix or stopAnimation, the flight keeps running and the position is left as
            // it is.
            if (fixRotation.HasValue || fixDistance.HasValue || stopAnimation)
            {

                flight.StopAnimation();

                SkyCore.skyViewer.Position = currentObject.position - SkyCore.skyViewer.Rotation*Vector3D.forward *
                                             CameraDistance;
            }
            // Assumes the camera looks straight at the followed object, and sets the offset to the
            // reverse of the forward direction.
            relativePosition = -(SkyCore.skyViewer.Rotation * Vector3D.forward);
            // Resetting prevJD makes the next frame's deltaJD count only time after the snap.
            prevJD = TimeManager.Instance.JD;
            UpdateCameraDistances(SkyCore.skyViewer.FollowTaggedObject, false);
        }

        public bool NoAnimation = true;
        /// <summary>
        /// Unit vector from the followed object toward the camera; Update rotates it and scales it
        /// by CameraDistance, and it stays zero until a follow change, flight update or FixCamera
        /// sets it.
        /// </summary>
        public Vector3D relativePosition = Vector3D.zero;

        public string FollowedObjectNameForEditor = string.Empty;
        public string SelectedObjectNameForEditor = string.Empty;
        public string CurrentObjectNameForEditor = string.Empty;

        /// <summary>
        /// Combined with the flight state each frame to enable mouse control.
        /// </summary>
        public bool mouseEnabled = true;

        #region Rubber band

        /// <summary>
        /// Per-frame blend factors: the real distance moves 60% of the way to its limit, the target
        /// 40% back into range and the angle 90% to its limit. Real 100 toward limit 200 becomes
        /// 160, 184, then 193.6.
        /// </summary>
        public double _realDistanceRubberStep = 0.6;
        public double _targetDistanceRubberStep = 0.4;
        public double _angleRubberStep = 0.9;

        /// <summary>
        /// Stage changes are allowed only while the distance rests at the matching bound; Update
        /// recomputes both flags once the distance settles.
        /// </summary>
        public bool stageUpAvailable = true;
        public bool stageDownAvailable = true;

        #endregion

        /// <summary>
        /// Per-frame order: refresh the range, rubber-band the distance, build the orbit-following
        /// rotation, place the camera (from the flight or from input), auto-rotate, set the near
        /// plane, then advance the flight.
        /// </summary>
        public void Update()
        {
            var flying = flight.IsFlying;

            // Mouse input is accepted when no flight runs, or during SkyCore's initial flight, and
            // only if mouseEnabled.
            cameraControl.MouseControl = (!flying || SkyCore.Instance.InitialFlight) && mouseEnabled;

            // A busy control outside a flight counts as a touch for stage switching.
            if (cameraControl.Busy && !flying)
            {
                screenTouched = true;
            }

            var selectedObject = SkyCore.selection.SelectedObject;
            var followedObject = SkyCore.skyViewer.FollowObject;

            // Called without obj, so only the mission override and the carry-over can change the
            // range here.
            UpdateCameraDistances();
            curJD = TimeManager.Instance.JD;
            deltaJD = curJD - prevJD;

            _realCameraDistance = CameraDistance;

            // Reset every frame; set below to +1 or -1 when the user has pushed past a bound.
            SkyCore.skyViewer.followStageDelta = 0;

            if (!flying)
            {
                // The control's zoom coefficient scales the target multiplicatively, so zoom speed
                // is proportional to the current distance.
                _targetCameraDistance = _targetCameraDistance * cameraControl.CurrentDistanceCoef;

                //limit zoom change for real distance
                var limitValue = ClampRubber(_targetCameraDistance, MinDistance, MaxDistance, MinDistance * 0.7,
                                             MaxDistance * 2);

                // ClampRubber bounds the limit to [0.7*min, 2*max], and the real distance eases
                // 60% toward that limit each frame.
                _realCameraDistance = _realCameraDistance * (1 - _realDistanceRubberStep) +
                                         limitValue * _realDistanceRubberStep;

                if (!cameraControl.Busy)
                {
                    if (screenTouched)
                    {
                        // Stage up above 1.5*max and stage down below 0.9*min. Both lie inside the
                        // rubber range, so a strong push can reach them: with min 100, a target of
                        // 50 gives a limit of 66.7, below 90.
                        if (_realCameraDistance > (1 + 0.5) * MaxDistance && stageUpAvailable)
                        {
                            SkyCore.skyViewer.followStageDelta = 1;
                        }
                        else if (_realCameraDistance < (1 - 0.1f) *MinDistance && stageDownAvailable)
                        {
                            SkyCore.skyViewer.followStageDelta = -1;
                        }
                    }

                    // Once released, the target eases 40% per frame back into range: 300 with max
                    // 200 becomes 260, then 236.
                    _targetCameraDistance = _targetCameraDistance * (1 - _targetDistanceRubberStep) +
                                            Clamp(_targetCameraDistance, MinDistance, MaxDistance) *
                                            _targetDistanceRubberStep;

                    // When real and target agree within 1%, each flag stays true only if the
                    // distance is within 1% of that bound. A push from mid-range therefore springs
                    // back before it can switch stage.
                    if (Math.Abs(_realCameraDistance - _targetCameraDistance)/_targetCameraDistance < 0.01)
                    {
                        stageUpAvailable = Math.Abs(_realCameraDistance - MaxDistance)/MaxDistance < 0.01;
                        stageDownAvailable = Math.Abs(_realCameraDistance - MinDistance)/MinDistance < 0.01;
                    }
                }
                CameraDistance = _realCameraDistance;
            }

            // Rotation that carries the camera along with the followed object's own motion over
            // deltaJD; it stays identity for objects without a trajectory period, and during
            // flights.
            QuaternionD autoROt = QuaternionD.identity;
            var followedObjectPeriod = followedObject.TrajectoryObject == null
                                    ? 0 : followedObject.TrajectoryObject.TrajectoryPeriod(curJD);

            if (!flying && followedObjectPeriod != 0)
            {
                // Missions and satellites follow the spin of their base object, taken as its
                // change in local rotation between prevJD and curJD.
                if (followedObject.type == SkyObjectType.Mission || followedObject.type == SkyObjectType.Satellite)
                {
                    var mObject = followedObject as SolarObject;
                    var oldParentRot = mObject.baseObject.GetLocalRotation(prevJD);
                    var newParentRot = mObject.baseObject.GetLocalRotation(curJD);
                    autoROt = newParentRot * QuaternionD.Inverse(oldParentRot);
                }
                else
                {
                    // Other objects get the orbit normal from their position now and one
                    // thousandth of a period later; the camera then turns 2*PI*deltaJD/period
                    // about it. A period of 365 with deltaJD 1 gives about 0.0172 rad.
                    var oldPos = followedObject.TrajectoryObject.TrajectoryPosition(curJD, false);
                    var newPos = followedObject.TrajectoryObject.TrajectoryPosition(curJD + followedObjectPeriod / 1000.0, false);
                    var axis = Vector3D.Cross(oldPos, (newPos - oldPos)).normalized;
                    var s = -axis;

                    var angle = followedObjectPeriod == 0 ? 0 : (double)(2 * Math.PI) * deltaJD / followedObjectPeriod;
                    autoROt = QuaternionD.AngleAxis(-angle, s);
                }
            }


            // Same placement as OnFlightUpdated, so a flight's pose is applied even in frames
            // where its event does not fire.
            if (flying)
            {
                CameraDistance = flight.LookDistance;
                SkyCore.skyViewer.Position = flight.LookPoint - QuaternionD.Inverse(flight.LookExtRotation) * flight.LookRotation * Vector3D.forward * CameraDistance;
                SkyCore.skyViewer.Rotation = flight.LookRotation;
                SkyCore.skyViewer.ExtRotation = flight.LookExtRotation;
                relativePosition = -((followedObject.position - SkyCore.skyViewer.Position).normalized);
            }
            else
            {
                var position = followedObject.position;
                // Combines the user's rotation with the orbit-following rotation.
                var rotation = cameraControl.MainRotation * autoROt;

                var relPosCurrent = relativePosition;
                // The offset is renormalized after rotating so its length stays 1 over many
                // frames.
                relativePosition = rotation * relativePosition;
                relativePosition = relativePosition.normalized;

                // Stationary and launching objects get an up direction, so the camera's elevation
                // above their local horizon can be limited.
                var isStationary = SkyObjectExtensions.IsStationarSolarObject(followedObject, TimeManager.Instance.JD);
                var isAtLaunch = SkyObjectExtensions.IsSolarObjectAtLaunch(followedObject, TimeManager.Instance.JD);

                if (isStationary || isAtLaunch)
                {
                    Vector3D up = (SkyObjectExtensions.GetLocalRotation(followedObject, TimeManager.Instance.JD) * Vector3D.up).normalized;

                    if (isAtLaunch) // for rockets only
                    {
                        // If the rocket's forward lies within about 37 degrees of the direction
                        // away from its parent (dot above 0.8), that radial direction becomes up.
                        var skyObject = SkyObjectExtensions.GetParent(followedObject, TimeManager.Instance.JD);
                        if (skyObject != null)
                        {
                            var attractionRotation = SkyObjectExtensions.GetLocalRotation(followedObject, TimeManager.Instance.JD);
                            var attractionVelocity = (attractionRotation * Vector3D.forward).normalized;
                            var direction =
                                (followedObject.position - skyObject.position).normalized; // planet-sat direction
                            if (Vector3D.Dot(attractionVelocity, direction) > 0.8)
                            {
                                up = direction;
                            }
                        }
                    }

                    // For stationary objects the offset is rebuilt from the orbit rotation alone,
                    // and the user rotation is then split into a tilt about an axis perpendicular
                    // to up and offset, followed by a turn about up.
                    if (isStationary)
                    {
                        relativePosition = autoROt * relPosCurrent;

                        var currentRelativePosision = relativePosition;
                        

                        // Where the offset would go under the full user rotation; both steps below
                        // move toward its projection.
                        var destinationRelativePosition = cameraControl.MainRotation * relativePosition;

                        var appliedRotation = QuaternionD.identity;
                        var appliedRotation2 = QuaternionD.identity;

                        {
                            // Each step projects the current and destination offsets onto the
                            // plane perpendicular to its axis; this axis is zero when the offset
                            // is parallel to up.
                            var axis = Vector3D.Cross(up, currentRelativePosision).normalized;

                            var currentProj = (currentRelativePosision - Vector3D.Dot(currentRelativePosision, axis)*axis).normalized;
                            var destinationProj = (destinationRelativePosition - Vector3D.Dot(destinationRelativePosition, axis) * axis).normalized;

                            appliedRotation = QuaternionD.FromToRotation(currentProj, destinationProj);
                            relativePosition = (appliedRotation* relativePosition).normalized;
                        }


                        {
                            // Second step: the turn about the up axis.
                            var axis = up;

                            var currentProj = (currentRelativePosision - Vector3D.Dot(currentRelativePosision, axis) * axis).normalized;
                            var destinationProj = (destinationRelativePosition - Vector3D.Dot(destinationRelativePosition, axis) * axis).normalized;

                            appliedRotation2 = QuaternionD.FromToRotation(currentProj, destinationProj);
                            relativePosition = (appliedRotation2* relativePosition).normalized;
                        }

                        // rotation is rebuilt from the two steps, so the viewer turns exactly as
                        // much as the offset did.
                        rotation = appliedRotation2*appliedRotation*autoROt;
                    }

                    var relPos = relativePosition;
                    var upRelative = up;

                    // Angle between the offset and up: 0 means straight above the object.
                    var relRot = QuaternionD.FromToRotation(relPos, upRelative);
                    Vector3D axis2;
                    double relRotAngle;
                    relRot.GetAxisAngleAbs(out axis2, out relRotAngle);

                    // Allowed range from up is 0.15*PI to 0.43*PI, about 27 to 77.4 degrees, that
                    // is about 12.6 to 63 degrees of elevation.
                    double maxAngle = Math.PI*0.43;
                    double minAngle = Math.PI*0.15;

                    // && binds tighter than ||, so at launch only the upper limit applies.
                    if (relRotAngle > maxAngle || relRotAngle < minAngle && !isAtLaunch)
                    {
                        var prevRelRotAngle = relRotAngle;

                        // Soft limit in [0.7*min, 1.15*max], reached 90% per frame, or at once
                        // while the control is busy. Angle 1.5 with max 1.351 gives a limit of
                        // about 1.485 and a blend of about 1.4865.
                        var limitedRelRotAngle = ClampRubber(prevRelRotAngle, minAngle, maxAngle, minAngle*0.7f, maxAngle*1.15f);

                        relRotAngle = prevRelRotAngle * (1 - _angleRubberStep) + limitedRelRotAngle * _angleRubberStep;
                        if (cameraControl.Busy)
                        {
                            relRotAngle = limitedRelRotAngle;
                        }

                        // The new offset is up turned by the limited angle; deltaQ turns the
                        // camera orientation by the same amount as the offset.
                        var relRotApply = QuaternionD.AngleAxis(-relRotAngle, axis2).normalized;
                        var relativePosCopy = relativePosition;
                        relativePosition = (relRotApply*upRelative).normalized;
                        var deltaQ = QuaternionD.FromToRotation(relativePosCopy, relativePosition);
                        rotation = deltaQ*rotation;
                    }
                }

                // Final position: followed object plus the unit offset times the distance.
                SkyCore.skyViewer.Position = position + relativePosition * CameraDistance;
                // rotation is a frame-to-frame change applied on top of the viewer's current
                // rotation.
                SkyCore.skyViewer.Rotation = rotation*SkyCore.skyViewer.Rotation;
            }

            // Screen-centering auto-rotation would fight the flight's own rotation, so it runs
            // only in manual mode.
            if (!flying)
            {
                AutoRotation(followedObject);
            }

            // The double-precision position is narrowed to float for the Unity transform.
            MainCameraTransform.localPosition = (Vector3)SkyCore.skyViewer.Position;

            // Stored only after the time step has been used above.
            prevJD = curJD;

            // Near plane is a tenth of the closer of two surface distances: the followed object's,
            // or the tracked object's when the camera is inside the followed radius, and the
            // selected object's. Distance 50 with radius 20 gives 30; selected at 40 gives min 30,
            // so zNear is 3.
            double maxSurfaceDistance = CameraDistance - SkyCore.skyViewer.SurfaceRadius(followedObject);

            if (maxSurfaceDistance < 0)
            {
                maxSurfaceDistance = CameraDistance - SkyCore.skyViewer.SurfaceRadius(SkyCore.skyViewer.TrackedObject);
            }

            var distanceToSelected = Math.Abs((SkyCore.skyViewer.Position - selectedObject.position).magnitude - SkyCore.skyViewer.SurfaceRadius(selectedObject));
            // Clamped to [1e-6, 10] so the projection stays finite and the near plane never grows
            // large.
            float zNear2 = (float)Math.Min(maxSurfaceDistance, distanceToSelected)/10f;

            zNear2 = Mathf.Clamp(zNear2, 0.000001f, 10f);

            ZNear = zNear2;

            SetZNear();

            // The flight advances only after this frame's pose has been written.
            flight.Update();
        }

        /// <summary>
        /// Keeps the followed object near the screen centre. Its centred screen point, minus half
        /// its pixel size, is measured from an inner box of a quarter screen toward the edge; res4
        /// is 0 inside that box and 1 at the edge.
        /// </summary>
        private void AutoRotation(SkyObject currentObject)
        {
            // The control's ext rotation is applied before projecting, so the test uses the
            // rotation the user is steering toward.
            QuaternionD edited = cameraControl.ExtRotation * SkyCore.skyViewer.Rotation;

            Vector3D objectPoint = currentObject.GetDirection(SkyCore.skyViewer);

            Vector3D worldPoint = MathEx.WorldToScreenCenteredPoint(objectPoint, edited, SkyCore.skyViewer.Tan);

            // The object's pixel size; subtracting half of it lets large objects count as centred
            // while their edge is still inside the box.
            double bb = SkyCore.skyViewer.PixelSize(currentObject);
            Vector3D half = new Vector3D(Screen.width, Screen.height, 0.0) / 2.0;
            Vector3D res = half / 2.0;

            // Example on a 1920-wide screen: half.x is 960 and res.x 480, so x at 800 with size
            // 100 gives 750 and x1 (750-480)/480 = 0.5625.
            Vector3D res2 = new Vector3D(Math.Max(Math.Abs(worldPoint.x) - bb/2.0, 0), Math.Max(Math.Abs(worldPoint.y) - bb/2.0, 0.0), 0.0);
            double x1 = MathEx.clamp01((res2.x - res.x) / (half.x - res.x));
            double y1 = MathEx.clamp01((res2.y - res.y) / (half.y - res.y));
            double res4 = Math.Max(x1, y1);

            // When untouched and res4 is above 0.3, the view slerps toward the object by
            // max(0.001, 0.02*(res4-0.3)); res4 0.5625 gives a step of about 0.00525.
            if ( !cameraControl.touched && res4 > 0.3) 
            {
                QuaternionD targetQuaternion = QuaternionD.LookRotation((currentObject.position - SkyCore.skyViewer.Position).normalized, SkyCore.skyViewer.Up);

                SkyCore.skyViewer.Rotation = QuaternionD.Slerp(edited, targetQuaternion, Math.Max(0.001f, 0.02f * (res4 - 0.3f)));
            }
            else
            {
                // Otherwise the control's ext rotation passes through in proportion 1-res4, so
                // rotation fades out as the object nears the edge.
                QuaternionD autoRot = QuaternionD.Slerp(QuaternionD.identity, cameraControl.ExtRotation, 1.0-res4);
                SkyCore.skyViewer.Rotation = autoRot * SkyCore.skyViewer.Rotation;
            }

            // ExtRotation is the offset between the direction to the followed object and where the
            // viewer looks.
            SkyCore.skyViewer.ExtRotation = QuaternionD.FromToRotation((SkyCore.skyViewer.FollowObject.position - SkyCore.skyViewer.Position).normalized, SkyCore.skyViewer.Forward);

            // Roll correction for stationary objects. The ext rotation is removed, the camera's up
            // is turned toward the object's up projected onto the screen plane, and a 5 degree
            // tilt is added.
            if (SkyObjectExtensions.IsStationar(currentObject))
            {
                var up = (SkyObjectExtensions.GetLocalRotation(currentObject, Evrerel.Sky.TimeManager.Instance.JD) * Evrerel.MathLib.Vector3D.up).normalized;

                var tmp = SkyCore.skyViewer.Rotation;
                SkyCore.skyViewer.Rotation = QuaternionD.Inverse(SkyCore.skyViewer.ExtRotation) * SkyCore.skyViewer.Rotation;

                var forward = SkyCore.skyViewer.Forward;
                var upCamera = SkyCore.skyViewer.Up;
                // Object up with its forward component removed, i.e. projected onto the screen
                // plane.
                var projected = (up - forward*Vector3D.Dot(forward, up)).normalized;

                var qRot = QuaternionD.FromToRotation(upCamera, projected);

                Vector3D curRotAxis;
                double curRotAngle;

                qRot.GetAxisAngleAbs(out curRotAxis, out curRotAngle);

                // Only turns of more than 0.02 rad, about 1.15 degrees, are applied; otherwise the
                // saved rotation is restored, so small residues do not jitter.
                if (curRotAngle > 0.02)
                {
                    var rot = (qRot * SkyCore.skyViewer.Rotation).normalized;
                    // 5 degrees about the camera's right axis; the ext rotation is then recomputed
                    // for the new orientation.
                    var rot2 = QuaternionD.AngleAxis(-5 / 180.0 * Math.PI, rot * Vector3D.right);
                    SkyCore.skyViewer.Rotation = rot2 * rot;
                    SkyCore.skyViewer.ExtRotation = QuaternionD.FromToRotation((SkyCore.skyViewer.FollowObject.position - SkyCore.skyViewer.Position).normalized, SkyCore.skyViewer.Forward);
                }
                else
                {
                    SkyCore.skyViewer.Rotation = tmp;
                }
            }
        }

        /// <summary>
        /// Builds a symmetric frustum from Tangent and the aspect ratio. zNear 1 and Tangent 0.577
        /// on 1920x1080 give half-height 0.577 and half-width 1.026, and full sizes go to the
        /// matrix.
        /// </summary>
        public void SetZNear(float zNear)
        {
            // Far plane 1e14 for near planes above 0.01 and 1e10 for smaller ones.
            float far = zNear > 0.01f ? 1e14f : 10000000000.0f;

            // Half-height and half-width at the near plane.
            float height = Tangent*zNear;
            float width = Tangent*zNear*((float) MainCamera.pixelWidth/MainCamera.pixelHeight);

            // The matrix has no far plane, so the far value only sets Camera.farClipPlane.
            Matrix4x4 matrix = GetInfiniteMatrix(width*2, height*2, zNear);

            UpdateCameraView(MainCamera, matrix, zNear, far);

            ZNear = zNear;
        }

        public void SetZNear()
        {
            SetZNear(ZNear);
        }

        /// <summary>
        /// The optional second camera is kept pointing the same way.
        /// </summary>
        public void SetCamerasRotation(Quaternion q)
        {
            MainCameraTransform.rotation = q;
            if (GalaCamera != null)
            {
                GalaCamera.transform.rotation = q;
            }
        }

        /// <summary>
        /// Tangent is not updated here; UpdateFOV reads the new field of view.
        /// </summary>
        public void SetFieldOfView(float fov)
        {
            MainCamera.fieldOfView = fov;
            if (GalaCamera != null)
            {
                GalaCamera.fieldOfView = fov;
            }
        }

        /// <summary>
        /// In Unity, assigning projectionMatrix makes the camera use it instead of one built from
        /// fieldOfView and the clip planes, which are still set for other readers.
        /// </summary>
        public static void UpdateCameraView(Camera camera, Matrix4x4 matrixMain, float zNear, float zFar)
        {
            camera.projectionMatrix = matrixMain;
            camera.nearClipPlane = zNear;
            camera.farClipPlane = zFar;
        }

        /// <summary>
        /// Perspective projection with the far plane moved to infinity. Rows are 2n/w, 2n/h,
        /// [0,0,-1,-2n] and [0,0,-1,0], where w and h are the full near-plane sizes, so 2n/w equals
        /// 1/(Tangent*aspect).
        /// </summary>
        public static Matrix4x4 GetInfiniteMatrix(float width, float height, float near)
        {
            var matrix = new Matrix4x4();
            matrix[0, 0] = (2 * near) / width;
            matrix[1, 1] = (2 * near) / height;
            matrix[2, 2] = -1;
            matrix[3, 2] = -1;
            matrix[2, 3] = -2 * near;
            matrix[3, 3] = 0;

            matrix[0, 1] = 0;
            matrix[0, 2] = 0;
            matrix[0, 3] = 0;

            matrix[1, 0] = 0;
            matrix[1, 2] = 0;
            matrix[1, 3] = 0;

            matrix[2, 0] = 0;
            matrix[2, 1] = 0;

            matrix[3, 0] = 0;
            matrix[3, 1] = 0;



            return matrix;
        }

        /// <summary>
        /// Queues the flight legs for a selection change. The source may first rise to its parent,
        /// and the target may be approached through its parent. The route goes through the common
        /// parent of the two or, when there is none, through the sun or the previous object. Each
        /// leg starts where the previous one ended, tracked through fromObject.
        /// </summary>
        private void OnFocusChanged(SkyViewerScript.TaggedSkyObject prevObj, SkyViewerScript.TaggedSkyObject obj)
        {
            SkyObject prevObject = prevObj == null ? null : prevObj.GetObj();
            SkyObject skyObj = obj == null ? null : obj.GetObj();
            double currentJD = TimeManager.Instance.JD;
            // Positions and rotations of the target are evaluated at the time it will be selected,
            // if a select time is pending.
            double targetJD = SkyCore.selection.targetSelectTime.HasValue
                                  ? SkyCore.selection.targetSelectTime.Value.TargetJD(skyObj)
                                  : currentJD;
            Debug.Log("OnfocusChanged: " + currentJD + " -> " + targetJD);

            float height = SkyCoreBase.Viewer.UniversalHeight;
            double tan = SkyCoreBase.Viewer.Tan;
            // Coefficient 0.5 for the parent stops: radius 1 with tan 0.577 gives about 3.46.
            float heightCoef = 0.5f * SkyCoreBase.Viewer.UniversalHeight;

            SkyObject fromObject = prevObject;
            SkyObject toObject = skyObj;
            double toDistance = _targetCameraDistance;
            QuaternionD? flyToQuaternion = null;

            // A click counts as in view; otherwise the object must be really visible and project
            // in front of the camera within the screen bounds.
            bool objectInView = SkyCore.selection.SelectedByClick;
            if (!objectInView && SkyCore.skyViewer.GetRealVisibility(skyObj))
            {
                Vector3D viewDirection = skyObj.position - SkyCoreBase.Viewer.Position;
                QuaternionD viewerRotation = SkyCoreBase.Viewer.Rotation;
                Vector3D screenPoint = CaptionsScript.FastWorldToScreenPoint(ref viewDirection, ref viewerRotation, tan);
                // z > 0 means in front of the camera; x and y must lie within half a screen of the
                // centre.
                if (screenPoint.z > 0 &&
                    Math.Abs(screenPoint.x - Screen.width / 2) < Screen.width / 2 &&
                    Math.Abs(screenPoint.y - Screen.height / 2) < Screen.height / 2)
                {
                    objectInView = true;
                }
            }

            // Source preflight: rise to the source's parent and look down along the source's local
            // down.
            if (SkyObjectExtensions.PreflightRequired(fromObject, currentJD, objectInView) && fromObject != toObject)
            {
                Vector3D down = -(SkyObjectExtensions.GetLocalRotation(fromObject, currentJD) * Vector3D.up);
                Vector3D cameraForward = SkyCore.skyViewer.Rotation * Vector3D.forward;
                Vector3D cameraUp = SkyCore.skyViewer.Rotation * Vector3D.up;
                Vector3D lookDirection = down;
                Vector3D lookUp = Vector3D.up;
                // lookUp is kept in the camera's forward-up plane and given the same component
                // along the look direction as world up.
                if (Vector3D.Dot(cameraForward, cameraUp) != 0)
                {
                    double k = (Vector3D.Dot(lookUp, lookDirection) - Vector3D.Dot(cameraUp, lookDirection)) / Vector3D.Dot(cameraForward, lookDirection);
                    lookUp = k * cameraForward + cameraUp;
                }
                else
                {
                    double k = (Vector3D.Dot(lookUp, lookDirection) - Vector3D.Dot(cameraForward, lookDirection)) / Vector3D.Dot(cameraUp, lookDirection);
                    lookUp = cameraForward + k * cameraUp;
                }

                // Rotation for the rise leg: looking down, with the up chosen above.
                var targetMiddleQuaternion = QuaternionD.LookRotation(lookDirection, lookUp).normalized;
                SkyObject fromParent = SkyObjectExtensions.GetParent(fromObject, currentJD);
                double fromParentRadius = SkyCore.skyViewer.SurfaceRadius(fromParent);
                // Parent framed with the 0.5 coefficient.
                double fromParentDistance = fromParentRadius * height / (tan * heightCoef);
                if (logFlight)
                {
                    Debug.LogError("FlightAnimation 1");
                }
                flight.SetAnimation(fromObject, fromParent, fromParentDistance, () => targetMiddleQuaternion, 3f);
                // The next leg starts at the parent.
                fromObject = fromParent;
            }

            // Target preflight: the flight aims at the target's parent, looking down with the
            // target's forward as up.
            if (SkyObjectExtensions.PreflightRequired(toObject, targetJD, false) && fromObject != toObject)
            {
                QuaternionD toRotation = SkyObjectExtensions.GetLocalRotation(toObject, targetJD);
                Vector3D toDown = -(SkyObjectExtensions.GetLocalRotation(toObject, targetJD) * Vector3D.up);
                if (logFlight)
                {
                    Debug.LogError("Calculate rotation for to-preflight");
                }
                // The final rotation for the parent stop, looking along the target's down.
                flyToQuaternion = QuaternionD.LookRotation(toDown, toRotation * Vector3D.forward).normalized;
                toObject = SkyObjectExtensions.GetParent(toObject, targetJD);
                double toParentRadius = SkyCore.skyViewer.SurfaceRadius(toObject);
                toDistance = toParentRadius * height / (tan * heightCoef);
            }

            // An object in view counts as its own common parent, so the flight does not first pull
            // out.
            SkyObject commonParent = objectInView
                                         ? fromObject
                                         : SkyObjectExtensions.GetCommonParentWithDifferentJD(fromObject, toObject, currentJD, targetJD);
            if (commonParent != null)
            {
                // Source and target are the same after the preflight steps.
                if (fromObject == toObject)
                {
                    if (logFlight)
                    {
                        Debug.LogError("Same object flight");
                    }
                    if (SkyObjectExtensions.PreflightRequired(toObject, targetJD, false))
                    {
                        if (logFlight)
                        {
                            Debug.LogError("Same object flight with preflight");
                        }
                        Vector3D objForward = SkyObjectExtensions.GetLocalRotation(skyObj, targetJD) * Vector3D.forward;
                        Vector3D objUp = SkyObjectExtensions.GetLocalRotation(skyObj, targetJD) * Vector3D.up;
                        // Looks mostly along the object's forward, tipped about 14 degrees (atan
                        // 0.25) below it.
                        flyToQuaternion = QuaternionD.LookRotation((objForward * 0.8 - objUp * 0.2).normalized, objUp);
                    }
                    // The leg is added only when the object is out of view or the flight still
                    // starts at skyObj.
                    if (!objectInView || fromObject == skyObj)
                    {
                        if (logFlight)
                        {
                            Debug.LogError("FlightAnimation 2");
                        }
                        if (flyToQuaternion.HasValue)
                        {
                            flight.SetAnimation(fromObject, toObject, toDistance, () => flyToQuaternion.Value, 3f);
                        }
                        else
                        {
                            flight.SetAnimation(fromObject, toObject, toDistance, null, 3f);
                        }
                    }
                }
                else
                {
                    // The common parent is framed to show the larger of the two orbits, with
                    // coefficient 0.8.
                    double orbitSize = Math.Max((fromObject.position - commonParent.position).magnitude,
                                                (toObject.position - commonParent.position).magnitude);
                    float orbitHeightCoef = maxOrbitSizeCoef * SkyCoreBase.Viewer.UniversalHeight;
                    double parentDistance = orbitSize * height / (tan * orbitHeightCoef);
                    QuaternionD parentRotation = SkyObjectExtensions.GetLocalRotation(commonParent, targetJD);
                    Vector3D parentDown = -(parentRotation * Vector3D.up).normalized;
                    // parentUp bisects the directions from the parent to target and to source;
                    // opposite directions make it zero.
                    Vector3D parentUp = (skyObj.position - commonParent.position).normalized + (fromObject.position - commonParent.position).normalized;
                    parentUp = parentUp.normalized;
                    var targetParentQuaternion = QuaternionD.LookRotation(parentDown, parentUp).normalized;
                    if (!objectInView)
                    {
                        if (logFlight)
                        {
                            Debug.LogError("FlightAnimation 3");
                        }
                        // Pull-out leg to the common parent; the lambda below selects skyObj at
                        // the pending time and clears that time.
                        flight.SetAnimation(fromObject, commonParent, parentDistance, () => targetParentQuaternion, 3f);
                        flight.SetAnimationEndAction(() =>
                                                     {
                                                         if (SkyCore.selection.targetSelectTime.HasValue)
                                                         {
                                                             SkyCore.selection.targetSelectTime.Value.Select(skyObj);
                                                             SkyCore.selection.targetSelectTime = null;
                                                             Debug.Log("SET SELECTED TIME");
                                                         }
                                                     });
                        // Later legs start at the common parent.
                        fromObject = commonParent;
                    }

                    if (flyToQuaternion.HasValue)
                    {
                        if (!objectInView)
                        {
                            if (logFlight)
                            {
                                Debug.LogError("FlightAnimation 4");
                            }
                            flight.SetAnimation(fromObject, toObject, toDistance, () => flyToQuaternion.Value, 3f);
                            fromObject = toObject;
                        }
                    }
                    else
                    {
                        // Without a preset rotation the camera looks along the direction of
                        // travel.
                        Vector3D flightDirection;
                        if (toObject == fromObject)
                        {
                            // When source and target coincide, the direction runs from the target
                            // back toward the previous object.
                            flightDirection = -(toObject.position - prevObject.position).normalized;
                        }
                        else
                        {
                            flightDirection = (toObject.position - fromObject.position).normalized;
                        }
                        var targetQuaternion = QuaternionD.LookRotation(flightDirection, -parentDown).normalized;
                        if (logFlight)
                        {
                            Debug.LogError("FlightAnimation 5");
                        }
                        flight.SetAnimation(fromObject, toObject, toDistance, () => targetQuaternion, 3f);
                        fromObject = toObject;
                    }
                }

                // Final leg to the object itself, unless the chain already ends there.
                if (fromObject != skyObj)
                {
                    bool applyRotation = true;
                    // Rotation is skipped when the object is in view, a rotation was already set
                    // and no preflight is needed in view.
                    if (objectInView && flyToQuaternion.HasValue && !SkyObjectExtensions.PreflightRequired(skyObj, targetJD, objectInView))
                    {
                        if (logFlight)
                        {
                            Debug.LogError("Set target quaternion to NULL, flyTo = " + skyObj.name);
                        }
                        applyRotation = false;
                    }

                    QuaternionD targetQuaternion = QuaternionD.identity;
                    if (applyRotation)
                    {
                        QuaternionD objRotation = SkyObjectExtensions.GetLocalRotation(skyObj, targetJD);
                        Vector3D objForward = objRotation * Vector3D.forward;
                        Vector3D objUp = objRotation * Vector3D.up;
                        targetQuaternion = QuaternionD.LookRotation((objForward * 0.8 - objUp * 0.2).normalized, objUp);
                        // For launching objects, if forward points within about 37 degrees of away
                        // from the parent, forward and up are flipped and the look is rebuilt from
                        // them.
                        if (SkyObjectExtensions.IsSolarObjectAtLaunch(skyObj, targetJD))
                        {
                            SkyObject launchParent = SkyObjectExtensions.GetParent(skyObj, targetJD);
                            if (launchParent != null)
                            {
                                Vector3D fromLaunchParent = (skyObj.position - launchParent.position).normalized;
                                if (Vector3D.Dot(objForward, fromLaunchParent) > 0.8)
                                {
                                    objForward = -objForward;
                                    objUp = -objUp;
                                }
                                targetQuaternion = QuaternionD.LookRotation(objForward.normalized, objUp.normalized);
                            }
                        }
                    }

                    if (logFlight)
                    {
                        Debug.LogError("FlightAnimation 6");
                    }

                    // Stationary objects get an extra 5 degree tilt about the final right axis,
                    // passed to SetFinalExtRotation as well.
                    if (SkyObjectExtensions.IsStationar(skyObj))
                    {
                        QuaternionD finalRotation = targetQuaternion;
                        QuaternionD extrot = QuaternionD.AngleAxis(-5 / 180.0 * Math.PI, finalRotation * Vector3D.right);
                        flight.SetAnimation(fromObject, skyObj, _targetCameraDistance, () => extrot * finalRotation, 3f);
                        flight.SetFinalExtRotation(extrot);
                    }
                    else if (applyRotation)
                    {
                        flight.SetAnimation(fromObject, skyObj, _targetCameraDistance, () => targetQuaternion, 3f);
                    }
                    else
                    {
                        flight.SetAnimation(fromObject, skyObj, _targetCameraDistance, null, 3f);
                    }
                }
            }
            else
            {
                // No common parent. Between star and non-star the route goes through the sun at
                // 2e7 with duration 1; otherwise through the previous object at 10000 with
                // duration 0.5.
                double middleDistance;
                SkyObject middleObject;
                bool fromStar = prevObject is Star;
                bool toStar = skyObj is Star;
                float duration = 1f;
                if (toStar && !fromStar || fromStar && !toStar)
                {
                    middleObject = Objects.sun;
                    middleDistance = 2e7;
                }
                else
                {
                    middleObject = prevObject;
                    middleDistance = 10000.0;
                    duration = 0.5f;
                }

                // Star to star gets no middle leg.
                if (!fromStar || !toStar)
                {
                    if (logFlight)
                    {
                        Debug.Log("flight not between stars " + prevObject.Title + " -> " + middleObject.Title);
                    }
                    flight.SetAnimation(prevObject, middleObject, middleDistance, null, duration);
                }

                if (toStar)
                {
                    if (logFlight)
                    {
                        Debug.Log("flight from " + middleObject.Title + " to " + skyObj.Title);
                    }
                    Vector3D toStarDirection = (skyObj.position - SkyCore.skyViewer.Position).normalized;
                    var lookAtStar = QuaternionD.LookRotation(toStarDirection, Vector3D.up);
                    // Turn duration is |turnAngle/PI| but not below 0.5; a turnAngle of PI gives
                    // 1.
                    double turnAngle = QuaternionD.Angle(SkyCore.skyViewer.Rotation, lookAtStar);
                    if (logFlight)
                    {
                        Debug.Log("flight zoom to " + skyObj.Title);
                    }
                    // Final leg looking from the camera toward the star.
                    flight.SetAnimation(middleObject, skyObj, _targetCameraDistance, () => lookAtStar,
                                        Math.Max(0.5f, (float)Math.Abs(turnAngle / Math.PI)));
                }
                else
                {
                    // Non-star target: a preflight through its parent when needed, otherwise one
                    // direct leg without rotation.
                    flyToQuaternion = null;
                    SkyObject skyObjParent = SkyObjectExtensions.GetParent(skyObj, targetJD);
                    QuaternionD? targetQuaternion = null;
                    // The parent stop looks down the radial at launch, or else along the object's
                    // down.
                    if (SkyObjectExtensions.PreflightRequired(skyObj, targetJD, false))
                    {
                        Vector3D objDown = -(SkyObjectExtensions.GetLocalRotation(skyObj, targetJD) * Vector3D.up);
                        if (SkyObjectExtensions.IsSolarObjectAtLaunch(skyObj, targetJD))
                        {
                            SkyObject launchParent = SkyObjectExtensions.GetParent(skyObj, targetJD);
                            if (launchParent != null)
                            {
                                Vector3D fromLaunchParent = (skyObj.position - launchParent.position).normalized;
                                objDown = -fromLaunchParent;
                            }
                        }
                        flyToQuaternion = QuaternionD.LookRotation(objDown, Vector3D.up).normalized;
                        double parentRadius = SkyCore.skyViewer.SurfaceRadius(skyObjParent);
                        toDistance = parentRadius * height / (tan * heightCoef);
                        flight.SetAnimation(middleObject, skyObjParent, toDistance, () => flyToQuaternion.Value, 3f);

                        Vector3D objForward = SkyObjectExtensions.GetLocalRotation(skyObj, targetJD) * Vector3D.forward;
                        Vector3D objUp = SkyObjectExtensions.GetLocalRotation(skyObj, targetJD) * Vector3D.up;
                        targetQuaternion = QuaternionD.LookRotation((objForward * 0.8 - objUp * 0.2).normalized, objUp);
                        if (SkyObjectExtensions.IsSolarObjectAtLaunch(skyObj, targetJD))
                        {
                            SkyObject launchParent = SkyObjectExtensions.GetParent(skyObj, targetJD);
                            if (launchParent != null)
                            {
                                Vector3D fromLaunchParent = (skyObj.position - launchParent.position).normalized;
                                if (Vector3D.Dot(objForward, fromLaunchParent) > 0.8)
                                {
                                    objForward = -objForward;
                                    objUp = -objUp;
                                }
                                targetQuaternion = QuaternionD.LookRotation(objForward.normalized, objUp.normalized);
                            }
                        }

                        if (SkyObjectExtensions.IsStationar(skyObj))
                        {
                            QuaternionD finalRotation = targetQuaternion.HasValue ? targetQuaternion.Value : QuaternionD.identity;
                            QuaternionD extrot = QuaternionD.AngleAxis(-5 / 180.0 * Math.PI, finalRotation * Vector3D.right);
                            flight.SetAnimation(skyObjParent, skyObj, _targetCameraDistance, () => extrot * finalRotation, duration);
                            flight.SetFinalExtRotation(extrot);
                        }
                        else if (targetQuaternion.HasValue)
                        {
                            flight.SetAnimation(skyObjParent, skyObj, _targetCameraDistance, () => targetQuaternion.Value, duration);
                        }
                        else
                        {
                            flight.SetAnimation(skyObjParent, skyObj, _targetCameraDistance, null, duration);
                        }
                    }
                    else
                    {
                        flight.SetAnimation(middleObject, skyObj, _targetCameraDistance, null, 3f);
                    }
                }
            }
        }

        /// <summary>
        /// Queues flights for a zoom-stage change. Moving to a lower stage, which the log calls a
        /// child, arrives at the new MaxDistance; moving up arrives at MinDistance, so each arrival
        /// starts at the matching end of the new range.
        /// </summary>
        private void OnZoomChanged(SkyViewerScript.TaggedSkyObject prevObj, SkyViewerScript.TaggedSkyObject obj)
        {
            SkyObject prevObject = prevObj == null ? null : prevObj.GetObj();
            SkyObject skyObj = obj == null ? null : obj.GetObj();
            int stage = SkyCore.skyViewer.ZoomStage(obj);
            int prevStage = SkyCore.skyViewer.ZoomStage(prevObj);
            QuaternionD? targetQuaternion = null;

            if (logFlight)
            {
                Debug.Log("Fly on zoom from " + prevObject.name + " (" + prevStage + ") to " + skyObj.name + " (" + stage +
                          ") , flight to " + (prevStage > stage || prevStage == -1 ? "child" : "parent"));
            }

            float duration = 2f;
            // prevStage -1 means there was no previous stage, which is treated like flying to a
            // child.
            if (prevStage == -1 || prevStage > stage)
            {
                _targetCameraDistance = MaxDistance;
                SkyObject child = skyObj;
                // With a preflight, the camera first turns in place at prevObject at the current
                // distance, for |angle/PI|, then flies to the object.
                if (SkyObjectExtensions.PreflightRequired(skyObj, TimeManager.Instance.JD, false))
                {
                    if (logFlight)
                    {
                        Debug.Log("Fly to child with preFlight");
                    }
                    Vector3D down = -(SkyObjectExtensions.GetLocalRotation(child, TimeManager.Instance.JD) * Vector3D.up);
                    if (SkyObjectExtensions.IsSolarObjectAtLaunch(skyObj, TimeManager.Instance.JD))
                    {
                        SkyObject launchParent = SkyObjectExtensions.GetParent(skyObj, TimeManager.Instance.JD);
                        if (launchParent != null)
                        {
                            Vector3D fromLaunchParent = (skyObj.position - launchParent.position).normalized;
                            down = -fromLaunchParent;
                        }
                    }

                    var flyToQuaternion = QuaternionD.LookRotation(down, Vector3D.up).normalized;
                    double turnAngle = QuaternionD.Angle(SkyCore.skyViewer.Rotation, flyToQuaternion);
                    // from and to are both prevObject, so this leg only rotates.
                    flight.SetAnimation(prevObject, prevObject, CameraDistance, () => flyToQuaternion, (float)Math.Abs(turnAngle / Math.PI));

                    Vector3D objForward = SkyObjectExtensions.GetLocalRotation(skyObj, TimeManager.Instance.JD) * Vector3D.forward;
                    Vector3D objUp = SkyObjectExtensions.GetLocalRotation(skyObj, TimeManager.Instance.JD) * Vector3D.up;
                    targetQuaternion = QuaternionD.LookRotation((objForward * 0.8 - objUp * 0.2).normalized, objUp);
                    if (SkyObjectExtensions.IsSolarObjectAtLaunch(skyObj, TimeManager.Instance.JD))
                    {
                        SkyObject launchParent = SkyObjectExtensions.GetParent(skyObj, TimeManager.Instance.JD);
                        if (launchParent != null)
                        {
                            Vector3D fromLaunchParent = (skyObj.position - launchParent.position).normalized;
                            if (Vector3D.Dot(objForward, fromLaunchParent) > 0.8)
                            {
                                objForward = -objForward;
                                objUp = -objUp;
                            }
                            targetQuaternion = QuaternionD.LookRotation(objForward.normalized, objUp.normalized);
                        }
                    }

                    if (SkyObjectExtensions.IsStationar(skyObj))
                    {
                        QuaternionD finalRotation = targetQuaternion.HasValue ? targetQuaternion.Value : QuaternionD.identity;
                        QuaternionD extrot = QuaternionD.AngleAxis(-5 / 180.0 * Math.PI, finalRotation * Vector3D.right);
                        flight.SetAnimation(prevObject, skyObj, _targetCameraDistance, () => extrot * finalRotation, duration);
                        flight.SetFinalExtRotation(extrot);
                    }
                    else if (targetQuaternion.HasValue)
                    {
                        flight.SetAnimation(prevObject, skyObj, _targetCameraDistance, () => targetQuaternion.Value, duration);
                    }
                    else
                    {
                        flight.SetAnimation(prevObject, skyObj, _targetCameraDistance, null, duration);
                    }
                }
                else
                {
                    if (logFlight)
                    {
                        Debug.Log("Fly to child directly");
                    }

                    // A different object gets a rotation; the same object gets a rotation-free leg
                    // of duration 1.
                    if (skyObj != prevObject)
                    {
                        // For a selected mission at stage 1, the camera looks down at skyObj, with
                        // up perpendicular to down and to the direction toward the selection.
                        if (SkyCore.selection.SelectedObject is MissionSolarObject && stage == 1)
                        {
                            QuaternionD objRotation = SkyObjectExtensions.GetLocalRotation(skyObj, TimeManager.Instance.JD);
                            Vector3D objDown = -(objRotation * Vector3D.up).normalized;
                            Vector3D toSelected = -(skyObj.position - SkyCore.selection.SelectedObject.position).normalized;
                            Vector3D lookUp = Vector3D.Cross(objDown, toSelected);
                            targetQuaternion = QuaternionD.LookRotation(objDown, lookUp).normalized;
                        }
                        else
                        {
                            // Otherwise it looks along the flight direction, with the previous
                            // object's up.
                            QuaternionD prevRotation = SkyObjectExtensions.GetLocalRotation(prevObject, TimeManager.Instance.JD);
                            Vector3D prevUp = (prevRotation * Vector3D.up).normalized;
                            Vector3D flightDirection = (skyObj.position - prevObject.position).normalized;
                            targetQuaternion = QuaternionD.LookRotation(flightDirection, prevUp).normalized;
                        }
                    }
                    else
                    {
                        targetQuaternion = null;
                        duration = 1f;
                    }

                    if (targetQuaternion.HasValue)
                    {
                        flight.SetAnimation(prevObject, skyObj, _targetCameraDistance, () => targetQuaternion.Value, duration);
                    }
                    else
                    {
                        flight.SetAnimation(prevObject, skyObj, _targetCameraDistance, null, duration);
                    }
                }
            }
            else
            {
                // Zooming out: arrive at the parent's MinDistance, starting from the previous
                // object.
                _targetCameraDistance = MinDistance;
                SkyObject child = prevObject;
                // With a preflight, a single leg looks down from the previous object's local down.
                if (SkyObjectExtensions.PreflightRequired(child, TimeManager.Instance.JD, false))
                {
                    Vector3D down = -(SkyObjectExtensions.GetLocalRotation(child, TimeManager.Instance.JD) * Vector3D.up);
                    if (SkyObjectExtensions.IsSolarObjectAtLaunch(child, TimeManager.Instance.JD))
                    {
                        SkyObject launchParent = SkyObjectExtensions.GetParent(child, TimeManager.Instance.JD);
                        if (launchParent != null)
                        {
                            Vector3D fromLaunchParent = (child.position - launchParent.position).normalized;
                            // At launch the radial direction replaces down only if they differ by
                            // more than 60 degrees (|dot| below 0.5).
                            if (Math.Abs(Vector3D.Dot(down, fromLaunchParent)) < 0.5)
                            {
                                down = -fromLaunchParent;
                            }
                        }
                    }

                    var targetMiddleQuaternion = QuaternionD.LookRotation(down, Vector3D.up).normalized;
                    flight.SetAnimation(child, skyObj, _targetCameraDistance, () => targetMiddleQuaternion, duration);
                }
                else
                {
                    QuaternionD objRotation = SkyObjectExtensions.GetLocalRotation(skyObj, TimeManager.Instance.JD);
                    if (skyObj != prevObject)
                    {
                        if (skyObj == Objects.sun && prevObject.type == SkyObjectType.Star && logFlight)
                        {
                            Debug.Log("Flight on zoom from star to sun occurs here");
                        }
                        Vector3D objDown = -(objRotation * Vector3D.up).normalized;
                        // Direction from skyObj toward the previous object; lookUp is
                        // perpendicular to it and to down, and zero when they are parallel.
                        Vector3D toChild = -(skyObj.position - child.position).normalized;
                        Vector3D lookUp = Vector3D.Cross(objDown, toChild);
                        targetQuaternion = QuaternionD.LookRotation(objDown, lookUp).normalized;
                    }
                    else
                    {
                        targetQuaternion = null;
                        duration = 1f;
                    }

                    if (targetQuaternion.HasValue)
                    {
                        flight.SetAnimation(child, skyObj, _targetCameraDistance, () => targetQuaternion.Value, duration);
                    }
                    else
                    {
                        flight.SetAnimation(child, skyObj, _targetCameraDistance, null, duration);
                    }
                }
            }
        }
    }
}
