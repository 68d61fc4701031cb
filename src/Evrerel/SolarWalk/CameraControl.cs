/*
 * Turns touch, mouse and wheel input on a full-screen control into camera rotations and a distance
 * factor that other code reads. The input handlers only record state. A one-finger drag becomes a
 * main rotation, worked out by projecting the drag onto a sphere of ColliderRadius at
 * CameraDistance. OnMoveRight calls and parallel two-finger moves become an extra rotation.
 * Pinches, the wheel, and vertical drags started with a strong horizontal axis value scale
 * TotalDistanceCoef, and a two-finger twist adds to the main rotation. Each Update releases a
 * rubberStep share of the pending rotations as MainRotation and ExtRotation, keeping the rest, and
 * moves the distance factor into CurrentDistanceCoef.
 */
using System;
using UnityEngine;
using Evrerel.MathLib;
using Evrerel.Sky;

namespace Evrerel.SolarWalk
{
    public class CameraControl : Evrerel.Interface.Control
    {
        /// <summary>
        /// If this returns true, the current touch cannot become a click.
        /// </summary>
        public Func<bool> CameraOnBegin;
        public Action<Vector2> CameraOnClick;

        public Func<double> CameraDistanceFunc;
        private double CameraDistance
        {
            get
            {
                // The distance is 0 when no function is set.
                return CameraDistanceFunc != null ? CameraDistanceFunc() : 0;
            }
        }
        /// <summary>
        /// Zoom factor gathered since the last Update. Update copies it to CurrentDistanceCoef and
        /// resets it to 1.
        /// </summary>
        public double TotalDistanceCoef = 1;
        public double CurrentDistanceCoef = 1;

        public bool touched = false;

        private bool movedMain = false;
        private bool movedExt = false;
        /// <summary>
        /// Share of the pending rotation released per frame at 50 fps or more. Longer frames
        /// release more.
        /// </summary>
        private const double RubberStep = 0.1;
        public double baseSpeed = 0;

        public bool rotateAvailable = false;



        private double Tan
        {
            get
            {
                return Math.Tan(SkyCore.skyViewer.FieldOfView / 2.0f * MathEx.Deg2Rad); // Величина тангенса половины угла вертикальной проекции
            }
        }

        /////////////////////////////////////
        private QuaternionD _changeRotationMain = Quaternion.identity;
        /// <summary>
        /// Rotation still waiting to be applied. Each Update moves part of it into
        /// _changeRotationMain, which MainRotation returns.
        /// </summary>
        private QuaternionD _deltaRotationMain = QuaternionD.identity;
        public QuaternionD MainRotation
        {
            get
            {
                return _changeRotationMain;
            }
        }

        /// <summary>
        /// The extra rotation, handled the same way as the main pair above.
        /// </summary>
        private QuaternionD _changeRotationExt = Quaternion.identity;
        private QuaternionD _deltaRotationExt = QuaternionD.identity;
        public QuaternionD ExtRotation
        {
            get
            {
                return _changeRotationExt;
            }
        }


        /// <summary>
        /// Scale applied to screen offsets in the hit tests. It is 1 when the touch starts on the
        /// sphere, and otherwise tan(asin(r/d)) / (Tan * aspect). For example, r/d = 0.5 with Tan
        /// 0.5 on a 16:9 landscape screen gives 0.577 / 0.889 ≈ 0.65.
        /// </summary>
        double mouseCoef = 1;
        Vector3D mousePosMain = Vector3D.zero;
        Vector3D mouseDeltaMain = Vector3D.zero;
        /// <summary>
        /// Finger positions at the first two-finger move of a gesture, used as the reference for
        /// detecting a twist. Both are reset in OnBegin.
        /// </summary>
        Vector3D? pos1;
        Vector3D? pos2;
        Vector3D mousePosExt = Vector3D.zero;
        Vector3D mouseDeltaExt = Vector3D.zero;
        public double speedDecrease = 0.9;

        /// <summary>
        /// Radius of the sphere used for drag hit tests. Update refreshes it from the followed
        /// object.
        /// </summary>
        public double ColliderRadius = 1;


        /// <summary>
        /// Adds the control under InterfaceScript at local z 10, then hooks closing the interface
        /// to a gesture start and forwards clicks.
        /// </summary>
        public static CameraControl Init()
        {

            GameObject gObj = new GameObject();
            InterfaceScript iScript = InterfaceScript.Instance;
            
            gObj.transform.parent = iScript.transform;
            gObj.transform.localPosition = new Vector3(0, 0, 10);

            CameraControl cc = gObj.AddComponent<CameraControl>();
            cc.CameraOnBegin += iScript.CloseAll;
            cc.CameraOnClick += iScript.OnClick;
            return cc;
        }

        public override void Awake()
        {
            base.Awake();
            // Stretches the control over both axes so it receives input on the whole screen.
            Anchor = new anchor[] { anchor.BOTH_SIDE, anchor.BOTH_SIDE };
            gameObject.name = "CameraControl";
            MouseControl = true;
            MoveSensitivity = 10;
        }

        private bool _canClick = true;

        public override void OnBegin(Vector2 pos)
        {
            var rr = Vector2.zero;

            // Axis values are read only while touches exist. Otherwise rr stays zero and zoom by
            // drag is off.
            if (Input.touchCount > 0)
            {
                rr.x = Input.GetAxisRaw("Horizontal");
                rr.y = Input.GetAxisRaw("Vertical");
            }

            // A horizontal axis magnitude above 0.8 lets the first move decide between zoom and
            // move. Otherwise the gesture counts as a move from the start, because zoomByMove
            // stays null.
            zoomAllowed = Math.Abs(rr.x) > 0.8;
            zoomOrMoveDefined = !zoomAllowed;

            _canClick = true;
            // A touch that interrupts the initial flight never counts as a click.
            if (SkyCore.Instance.InitialFlight)
            {
                _canClick = false;
            }
            SkyCore.Instance.BreakInitialFlight();
            pos1 = null;
            pos2 = null;
            rotateAvailable = false;

            touched = true;
            mouseCoef = 1;
            mousePosMain = pos;
            mouseDeltaMain = Vector3D.zero;

            Vector3D mapedFrom;
            // When the touch misses the sphere, offsets are rescaled by mouseCoef for the rest of
            // the gesture.
            if (!HitTestOnSphere(pos, out mapedFrom, mouseCoef))
            {
                var alfa = Math.Asin(MathEx.clamp01(ColliderRadius / CameraDistance));
                var coef = Math.Tan(alfa) / (Tan * Math.Max(Screen.width, Screen.height) / Screen.height);
                mouseCoef = coef;
            }
            // The && short-circuits, so CameraOnBegin is not called when the initial flight has
            // already ruled out a click.
            _canClick = _canClick && (CameraOnBegin == null || !CameraOnBegin());
        }

        public override void OnEnd()
        {
            touched = false;
            movedMain = false;
            movedExt = false;
            zoomOrMoveDefined = false;
            // Clears the zoom or move decision so the next gesture classifies itself again.
            zoomByMove = null;
        }
        bool zoomAllowed;
        bool zoomOrMoveDefined;
        bool? zoomByMove;

        public override void OnMove(Vector2 pos, Vector2 deltaPos)
        {
            // The delta is flipped when there are no touches and neither the left nor the right
            // mouse button is held.
            var inverse = Input.touchCount == 0 && !Input.GetMouseButton(0) && !Input.GetMouseButton(1);
            if (inverse)
            {
                deltaPos *= (-1.0f);
            }


            var deltaPosXabs = Mathf.Abs(deltaPos.x);
            var deltaPosYabs = Mathf.Abs(deltaPos.y);

            // Snaps near-axis moves. For example, a delta of (10, 3) has slope 0.3, so y is
            // dropped. A delta of (2, 10) has slope 5, so x is dropped.
            float tanXY = 0;
            if (deltaPosXabs != 0)
            {
                tanXY = deltaPosYabs / deltaPosXabs;
                if (tanXY < 0.5)
                {
                    deltaPos.y = 0;
                }
                else if (tanXY > 2)
                {
                    deltaPos.x = 0;
                }
            }


            if (!zoomOrMoveDefined)
            {
                // Steep or purely vertical moves choose zoom, and shallow ones choose move. Slopes
                // between 0.5 and 2 leave the choice to a later move.
                if (tanXY > 2 || deltaPosXabs == 0)
                {
                    zoomOrMoveDefined = true;
                    zoomByMove = true;
                }
                else if (tanXY < 0.5)
                {
                    zoomOrMoveDefined = true;
                    zoomByMove = false;
                }
            }

            if (zoomOrMoveDefined)
            {
                if (zoomByMove.HasValue && zoomByMove.Value)
                {
                    // Scaled so that a drag over 1/8 of the screen height counts as one wheel
                    // step. For example, 135 pixels on a 1080-pixel screen halves
                    // TotalDistanceCoef.
                    OnWheel(8 * deltaPos.y / Screen.height);
                }
                else
                {
                    movedMain = true;
                    mousePosMain = new Vector3D(pos.x, pos.y, 1);
                    mouseDeltaMain = deltaPos;
                }
            }
        }

        public override void OnMoveRight(Vector2 pos, Vector2 deltaPos)
        {
            movedExt = true;
            mousePosExt = new Vector3D(pos.x, pos.y, 1);
            mouseDeltaExt = deltaPos;
        }

        public override void OnMove2(Vector2[] pos, Vector2[] deltaPos)
        {
            // Captured once per gesture and never updated while the fingers move.
            if (!pos1.HasValue) pos1 = (Vector3D)pos[0];
            if (!pos2.HasValue) pos2 = (Vector3D)pos[1];

            if (!rotateAvailable && pos1.HasValue && pos2.HasValue)
            {
                var dir1 = (pos1.Value - pos2.Value).normalized;
                var dir2 = ((Vector3D)pos[0] - (Vector3D)pos[1]).normalized;
                var dot = Vector3D.Dot(dir1, dir2);
                // A twist is unlocked once the line between the fingers turns more than about 18
                // degrees (acos 0.95) from its start, and it stays on for the rest of the gesture.
                if (dot < 0.95)
                {
                    rotateAvailable = true;
                }
            }

            var tan = Tan;
            // Pinch zoom is the squared ratio of the previous finger angle to the current one. For
            // example, spreading from 20 to 40 degrees multiplies TotalDistanceCoef by 0.25.
            var deltaAngle = Vector3D.Angle(MathEx.ScreenToWorldPoint((Vector3D)(pos[0] - deltaPos[0]), QuaternionD.identity, tan), MathEx.ScreenToWorldPoint((Vector3D)(pos[1] - deltaPos[1]), QuaternionD.identity, tan));
            var angl = Vector3D.Angle(MathEx.ScreenToWorldPoint((Vector3D)pos[0], QuaternionD.identity, tan), MathEx.ScreenToWorldPoint((Vector3D)pos[1], QuaternionD.identity, tan));
            if (angl > 0)
            {
                var mul = deltaAngle / angl;
                mul *= mul;
                TotalDistanceCoef *= mul;
            }


            if (rotateAvailable)
            {
                // Twist rotates from the current finger axis toward the previous one, expressed in
                // world space through the viewer rotation, and adds to the pending main rotation.
                var rotationAxis = ((Vector3D)(pos[0] - pos[1])).normalized;
                var deltaRot = (((Vector3D)pos[0] - (Vector3D)deltaPos[0]) - ((Vector3D)pos[1] - (Vector3D)deltaPos[1])).normalized;
                var deltaRotMove = QuaternionD.FromToRotation(SkyCore.skyViewer.Rotation * rotationAxis, SkyCore.skyViewer.Rotation * deltaRot);

                _deltaRotationMain = deltaRotMove * _deltaRotationMain;
            }

            // Fingers moving within 10 degrees of each other also pan, using their midpoint and
            // average delta.
            if (Mathf.Abs(Vector2.Angle(deltaPos[0], deltaPos[1])) < 10)
            {
                OnMoveRight((pos[0] + pos[1]) / 2, (deltaPos[0] + deltaPos[1]) / 2);
            }
        }

        bool _onWheel;

        public override void OnWheel(float wheel)
        {
            // Each wheel unit halves the factor for positive values and doubles it for negative
            // values.
            TotalDistanceCoef = TotalDistanceCoef * Mathf.Pow(2, -wheel);
            _onWheel = true;
        }

        public override void OnClick(Vector2 pos)
        {
            // Clicks are forwarded only when OnBegin allowed them.
            if (_canClick)
                CameraOnClick(pos);
        }

        /////////////////////////////////////
        #region Tools

        #region Calculation

        QuaternionD CalculateMainRotation()
        {
            // Maps the latest drag onto the sphere: the hit under the current point is v1 and the
            // hit under the previous point is v2. The delta is then cleared so each delta is used
            // once.
            QuaternionD result;

            if (movedMain && mouseDeltaMain != Vector3D.zero)
            {
                var v1 = Vector3D.back;
                var v2 = Vector3D.back;
                ScreenMoveToSphere(mousePosMain, mouseDeltaMain, ref v1, ref v2);
                result = QuaternionD.FromToRotation(SkyCore.skyViewer.Rotation * v1, SkyCore.skyViewer.Rotation * v2);
                mouseDeltaMain = Vector3D.zero;
            }
            else
            {
                result = Quaternion.identity;
            }

            return result;
        }

        /// <summary>
        /// Uses plain view directions instead of sphere hits and returns the inverse rotation. The
        /// delta is cleared, so later frames give identity until the next move.
        /// </summary>
        QuaternionD CalculateExtRotation()
        {
            QuaternionD result;
            if (movedExt)
            {
                var v1 = (MathEx.ScreenToWorldPoint(mousePosExt - mouseDeltaExt, QuaternionD.identity, Tan)).normalized;
                var v2 = (MathEx.ScreenToWorldPoint(mousePosExt, QuaternionD.identity, Tan)).normalized;
                result = QuaternionD.FromToRotation(SkyCore.skyViewer.Rotation * v1, SkyCore.skyViewer.Rotation * v2);
                mouseDeltaExt = Vector3D.zero;
            }
            else
            {
                result = Quaternion.identity;
            }

            return QuaternionD.Inverse(result);
        }

        Vector3D _mainAxis = Vector3D.up;
        Vector3D _extAxis = Vector3D.up;

        double _mainAngle;
        double _extAngle;

        #endregion

        void UpdateMainRotation(double rubberStep)
        {
            var tempDeltaRotation = CalculateMainRotation();
            _deltaRotationMain = tempDeltaRotation * _deltaRotationMain;
            // The threshold is π/2000. Above it, a rubberStep share of the pending angle is
            // released and the rest is kept. For example, a pending angle of 1.0 with a step of
            // 0.1 releases 0.1 and keeps 0.9. Below it, the remainder is released at once and the
            // pending rotation becomes identity.
            _deltaRotationMain.GetAxisAngleAbs(out _mainAxis, out _mainAngle);

            if (_mainAngle > 0.0015707963267948967)
            {
                _changeRotationMain = QuaternionD.AngleAxis(_mainAngle * rubberStep, _mainAxis);
                _deltaRotationMain = QuaternionD.AngleAxis(_mainAngle * (1 - rubberStep), _mainAxis);
            }
            else
            {
                _changeRotationMain = _deltaRotationMain;
                _deltaRotationMain = QuaternionD.identity;
            }
        }

        void UpdateExtRotation(double rubberStep)
        {
            var tempDeltaRotation = CalculateExtRotation();
            _deltaRotationExt = tempDeltaRotation * _deltaRotationExt;
            _deltaRotationExt.GetAxisAngleAbs(out _extAxis, out _extAngle);

            if (_extAngle > 0.0015707963267948967)
            {
                _changeRotationExt = QuaternionD.AngleAxis(_extAngle * rubberStep, _extAxis);
                _deltaRotationExt = QuaternionD.AngleAxis(_extAngle * (1 - rubberStep), _extAxis);
            }
            else
            {
                _changeRotationExt = _deltaRotationExt;
                _deltaRotationExt = QuaternionD.identity;
            }
        }

        /// <summary>
        /// The whole accumulated factor is handed over, so CurrentDistanceCoef holds one frame's
        /// zoom.
        /// </summary>
        void UpdateDistance(double rubberStep)
        {
            CurrentDistanceCoef = TotalDistanceCoef;
            TotalDistanceCoef = 1;
        }

        #endregion

        public bool Busy
        {
            get
            {
                // True while a touch is active, and for the one Update that follows a wheel event.
                return touched || isWheelFrame;
            }
        }

        bool isWheelFrame;

        public void Update()
        {
            // A wheel event marks exactly the next Update as a wheel frame.
            if (_onWheel)
            {
                isWheelFrame = true;
                _onWheel = false;
            }
            else
            {
                isWheelFrame = false;
            }

            // With no followed object, ColliderRadius keeps its last value.
            if (SkyCore.skyViewer.FollowObject != null)
            {
                var obj = SkyCore.skyViewer.FollowObject as SolarObject;
                if (obj != null)
                {
                    ColliderRadius = obj.SurfaceRadiusAtMaximalZoom;
                }
                else
                {
                    ColliderRadius = SkyCore.skyViewer.SurfaceRadius(SkyCore.skyViewer.FollowObject);
                }
            }

            // For example, 60 fps keeps the step at 0.1, 30 fps gives about 0.167, and frames of
            // 0.2 s or longer release everything.
            var rubberStep = Math.Min(1, RubberStep * Math.Max(1, Time.deltaTime * 50));
            UpdateMainRotation(rubberStep);
            UpdateExtRotation(rubberStep);
            UpdateDistance(rubberStep);
        }

        /// <summary>
        /// Intersects the view ray through a centred, scaled screen point with a sphere of
        /// ColliderRadius centred at depth CameraDistance, taking the near root. For example, with
        /// d = 10, r = 1 and a centre ray, the discriminant is 100 and the scale is 0.9, so the hit
        /// lies at depth 9. A negative discriminant means a miss, and then ret is the ray point at
        /// depth d.
        /// </summary>
        bool HitTestOnSphere(Vector3D pos, out Vector3D ret, double scaleCoef)
        {
            pos = (pos - new Vector3D(Screen.width / 2.0, Screen.height / 2.0, 0)) * scaleCoef;
            double tan = Tan;
            var pos0 = MathEx.ScreenCenteredToWorldPoint(pos, QuaternionD.identity, tan);
            pos0 *= CameraDistance / pos0.z;

            var a = pos0.x * pos0.x + pos0.y * pos0.y;
            var r = ColliderRadius;
            var c1 = r * r;

            var cDistance = CameraDistance;
            var c2 = cDistance * cDistance;
            var c1c2div = c1 * (c2 + a) - a * c2;

            if (c1c2div >= 0)
            {
                var scale = (c2 - Math.Sqrt(c1c2div)) / (c2 + a);
                ret = pos0 * scale;
                return true;
            }
            else
            {
                ret = pos0;
                return false;
            }
        }

        /// <summary>
        /// Moves the point onto the line through the screen centre along the drag direction,
        /// keeping its distance from the centre.
        /// </summary>
        bool ScreenMoveToSphere(Vector3D pos, Vector3D delta, ref Vector3D v1, ref Vector3D v2)
        {
            var screenCenter = new Vector3D(Screen.width / 2.0, Screen.height / 2.0, 0);
            var dir = delta.normalized;
            var dot = Vector3D.Dot(dir, pos - screenCenter);
            var vdot = dir * dot;
            var vml = vdot.normalized;
            var ml = Vector3D.Distance(pos, screenCenter);
            pos = screenCenter + vml * ml;

            var zero = Vector3D.forward * CameraDistance;

            var hit1 = Vector3D.back;
            var hit2 = Vector3D.back;

            if (
				HitTestOnSphere(pos, out hit1, mouseCoef) &&
				HitTestOnSphere(pos - delta, out hit2, mouseCoef)
				)
            {
                // Directions from the sphere centre to each hit.
                v1 = (hit1 - zero).normalized;
                v2 = (hit2 - zero).normalized;

                return true;
            }
            else
            {
                // If the first scale misses, it retries with the silhouette scale from OnBegin. If
                // both fail, v1 and v2 are left as the caller passed them.
                var alfa = Math.Asin(MathEx.clamp01(ColliderRadius / CameraDistance));
                var coef = Math.Tan(alfa) / (Tan * Math.Max(Screen.width, Screen.height) / Screen.height);

                if (
					HitTestOnSphere(pos, out hit1, coef) &&
					HitTestOnSphere(pos - delta, out hit2, coef)
					)
                {
                    v1 = (hit1 - zero).normalized;
                    v2 = (hit2 - zero).normalized;
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
    }
}
