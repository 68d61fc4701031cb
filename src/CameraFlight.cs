/*
 * Queues camera flight segments and plays them one at a time, each driven by one animated value
 * that runs over the segment's duration. SetAnimation turns one object-to-object move into one to
 * three segments. Update advances the head segment each frame and starts the next one when it
 * finishes. The Look properties blend the head's start and end values for the camera to read.
 * Start distance and rotations are captured on first read, normally once a segment reaches the
 * head, so they reflect the camera at that point rather than when the segment was queued.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Evrerel.MathLib;
using Sky = Evrerel.Sky;
using SolarWalk = Evrerel.SolarWalk;

public class CameraFlight
{
    public Action flightUpdated;
    /// <summary>
    /// Its Current value is the blend factor for the head segment. All four Look properties read
    /// it, and Update passes it to UpdateGlobalMultiplier.
    /// </summary>
    AnimatedFloat _flightAnimation = new AnimatedFloat();
	private double rotatedAngle;
    delegate double GetDistance();
    delegate Vector3D GetPoint();
	private delegate float GetTime ();
	public delegate QuaternionD GetRotation();

	private const double RubberStepDistance = 0.2;
	private const double RubberStepRotation = 0.05;
	
    /// <summary>
    /// One queued segment. The delegates return its start and end point, distance, rotation and
    /// extra rotation, and the nullable fields cache lazily read values.
    /// </summary>
    class FlightData
    {
		//Transition
		public GetPoint PointA;
		public GetPoint PointB;
		public GetDistance DistanceA;
		public GetDistance DistanceB;
		public GetRotation RotationA;
		public GetRotation RotationB;
		public GetRotation ExtRotationA;
		public GetRotation ExtRotationB;
		public GetTime FlightTime;
		public float initialTime;
		public float? time;

        public double? startDistance, endDistance;
		public QuaternionD? startQuaternion, endQuaternion;
		public QuaternionD? startExtQuaternion, endExtQuaternion;

        public Sky.SkyObject A;
        public Sky.SkyObject B;
        public Action OnFlightOver;
    }

    /// <summary>
    /// Index 0 is the segment that plays. SetAnimationSimple appends segments and Update removes
    /// them from the front.
    /// </summary>
    List<FlightData> flights = new List<FlightData>();

    FlightData currentFlight
    {
        get
        {
            if (flights.Count > 0)
                return flights[0];
            else
                return null;
        }
    }

    public Vector3D LookPoint
    {
        get
        {
            var t = _flightAnimation.Current;
            // Smoothstep easing keeps 0.5 at 0.5 but turns 0.25 into 0.15625, so position and
            // distance start and end slowly. The rotations below use the raw value.
            t = 3 * t * t - 2 * t * t * t;
		    return currentFlight.PointB() * t + currentFlight.PointA() * (1 - t);
        }
    }

    public double LookDistance
    {
        get
        {
            var t = _flightAnimation.Current;
            t = 3 * t * t - 2 * t * t * t;
		    return currentFlight.DistanceB() * t + currentFlight.DistanceA() * (1 - t);
        }
    }

    public QuaternionD LookRotation
    {
        get
        {
			return QuaternionD.Slerp (currentFlight.RotationA (), currentFlight.RotationB (), _flightAnimation.Current);
        }
    }
	public QuaternionD LookExtRotation
	{
		get
		{
			var q = QuaternionD.Slerp(currentFlight.ExtRotationA(), currentFlight.ExtRotationB(), _flightAnimation.Current);
			return q;
		}
	}

    /// <summary>
    /// Ends the chain at once. The info state is set to the first segment's origin and the last
    /// segment's target, as if every segment had completed, and no OnFlightOver action runs.
    /// </summary>
    public void StopAnimation()
    {
        if (flights.Count > 0)
        {
            Sky.InfoState.prevSkyObject = flights[0].A;
            Sky.InfoState.skyObject = flights[flights.Count - 1].B;
        }
        flights.Clear();
        _flightAnimation.StopAnimation();
        // A pending finish signal would otherwise make Update remove the head of a queue that is
        // now empty or newly filled.
        nextAnimation = false;
    }

    public void SetAnimation(Sky.SkyObject prevObject, Sky.SkyObject obj, double targetDistance, GetRotation getTargetQuaternion, float time = 3) 
    {
        // With no previous object, two 5-second segments are queued at the target. The first goes
        // to a fixed overview distance (5000 in orrery mode, otherwise 5000000) with a fixed tilt,
        // and the second goes to targetDistance with a fixed view. The passed rotation is ignored.
        if (prevObject == null)
        {
            time = 5;
            SetAnimationSimple(prevObject, obj, SolarWalk.States.isOrreryMode ? 5000 : 5000000, () =>
            {                
                return QuaternionD.AngleAxis(10 * Math.PI / 180, Vector3D.right) * QuaternionD.AngleAxis(0, Vector3D.up);
            }, time);
            SetAnimationSimple(prevObject, obj, targetDistance, () =>
            {
                return QuaternionD.AngleAxis(-Math.PI / 2, Vector3D.up) * QuaternionD.AngleAxis(Math.PI / 4, Vector3D.right);
            }, time);
            return;
        }
        // Leaving a star first queues a segment that stays on it and moves to distance 1, with its
        // end rotation worked out lazily and its length capped at 0.5 seconds.
        if (prevObject != null && prevObject.type == Sky.SkyObjectType.Star)
        {
            var obj_parent = SolarWalk.SkyObjectExtensions.GetParent(obj, Sky.TimeManager.Instance.JD);            
            Debug.Log("Obj = " + obj.Title + ", Obj.Parent = " + (obj_parent == null ? "null" : obj_parent.Title) + ", Prev = " + prevObject.Title);
            SetAnimationSimple(prevObject, prevObject, 1, null, 0.5f);
        }
        // Flying to a star reaches distance 1 first, then pulls back to targetDistance in a
        // segment capped at 0.5 seconds.
        if (obj != null && obj.type == Sky.SkyObjectType.Star)
        {
            SetAnimationSimple(prevObject, obj, 1, getTargetQuaternion, time);
            SetAnimationSimple(obj, obj, targetDistance, null, 0.5f);
        }
        else
        {
            SetAnimationSimple(prevObject, obj, targetDistance, getTargetQuaternion, time);
        }
    }

    /// <summary>
    /// Acts on the last queued segment, so call it after SetAnimation. On an empty queue the index
    /// is -1 and the list throws.
    /// </summary>
    public void SetAnimationEndAction(Action action)
    {
        Debug.Log("CameraFlight.SetAnimationEndAction");
        flights[flights.Count - 1].OnFlightOver = action;
    }
    /// <summary>
    /// Replaces the identity default for the last segment's extra end rotation. For a segment that
    /// stays on one object, the duration is cached on first read, so set this before that.
    /// </summary>
    public void SetFinalExtRotation(QuaternionD extTarget)
    {
        flights[flights.Count - 1].endExtQuaternion = extTarget;
    }

    /// <summary>
    /// Reading this evaluates a lazily computed end rotation, which fixes it and the start distance
    /// at this moment.
    /// </summary>
    public QuaternionD LastRotation
    {
        get
        {
            return flights[flights.Count - 1].RotationB();
        }
    }

	private void SetAnimationSimple(Sky.SkyObject prevObject, Sky.SkyObject obj, double targetDistance, GetRotation getTargetQuaternion, float time)
	{
        FlightData fd = new FlightData();
        fd.A = prevObject;
        fd.B = obj;
        // With no previous object the segment starts at the target's position, so only distance
        // and rotation change.
        fd.PointA = () => { return prevObject == null ? obj.position : prevObject.position; };
        fd.PointB = () => {return obj.position;};
        // Captured on first call rather than here, so a queued segment starts from wherever the
        // previous one left the camera.
        fd.DistanceA = () => 
        {
            if (!fd.startDistance.HasValue)
                fd.startDistance = SolarWalk.SkyCore.skyViewer.cameraManager.CameraDistance;
            return fd.startDistance.Value;
        };
		fd.DistanceB = () => { return targetDistance; };
        fd.RotationA = () =>
        {
            if (!fd.startQuaternion.HasValue)
                fd.startQuaternion = SolarWalk.SkyCore.skyViewer.Rotation;
            return fd.startQuaternion.Value;
        };

        if (getTargetQuaternion != null)
		{
            fd.RotationB = getTargetQuaternion;
		}
		else
		{
			fd.RotationB = () =>
            {
                if (!fd.endQuaternion.HasValue)
                {
					//LAZY INITIALIZE
					if (fd.DistanceB () > fd.DistanceA ())
                        fd.endQuaternion = SolarWalk.SkyCore.skyViewer.Rotation;
                    else
					{
						Vector3D viewer = Sky.SkyCoreBase.Viewer.Position;
						Vector3D v = (obj.position - viewer).normalized;
						var q = QuaternionD.LookRotation(v, SolarWalk.SkyCore.skyViewer.Up);					
                        fd.endQuaternion = q;
					}
                }
                return fd.endQuaternion.Value;
            };
		}
        fd.ExtRotationA = () =>
        {
            if (!fd.startExtQuaternion.HasValue)
                fd.startExtQuaternion = SolarWalk.SkyCore.skyViewer.ExtRotation;
            return fd.startExtQuaternion.Value;
        };        
        fd.ExtRotationB = () =>
        {
            if (!fd.endExtQuaternion.HasValue)
                fd.endExtQuaternion = QuaternionD.identity;
            return fd.endExtQuaternion.Value;
        };
        // Because the computed time is clamped to initialTime, NoAnimation makes every segment
        // last 0.
        fd.initialTime = SolarWalk.SkyCore.skyViewer.cameraManager.NoAnimation ? 0 : time;
        fd.FlightTime = () =>
        {
			if (!fd.time.HasValue)
			{
				//Lazy init!
				if (fd.A == fd.B)
				{
					double alpha1 = QuaternionD.Angle (fd.ExtRotationA (), fd.ExtRotationB ());
					double f1 = Math.Abs (2 * alpha1 / Math.PI) * 10;
					double alpha2 = QuaternionD.Angle (fd.RotationA (), fd.RotationB ());
					double f2 = Math.Abs (2 * alpha2 / Math.PI);
					double dRel = fd.DistanceB () / fd.DistanceA ();
					// Inverting makes zooming in and out by the same factor cost the same, so 8 to
					// 1 also gives 3.
					if (dRel < 1) dRel = 1 / dRel;
					double f3 = Math.Log (dRel, 2);
					fd.time = (float)MathEx.clamp (Math.Max (Math.Max (f1, f2), f3), 0, fd.initialTime);
				}
				else
					fd.time = fd.initialTime;
			}
            return fd.time.Value;
        };
        flights.Add(fd);
	}

    bool nextAnimation = false;
    public void Start()
    {
        // When the animation finishes, this runs the head's end action and flags Update to drop
        // the head.
        _flightAnimation.OnFinish = () =>
        {
            if (currentFlight != null && currentFlight.OnFlightOver != null)
                currentFlight.OnFlightOver();
            nextAnimation = true;
        };
        // Requires a non-empty queue, and Update only calls it when one exists.
        Sky.InfoState.prevSkyObject = currentFlight.A;
        Sky.InfoState.skyObject = currentFlight.B;
        // Animates from 0 to 1 (the target comes first), the value passed to UpdateGlobalMultiplier
        // during motion.
        _flightAnimation.StartAnimation(1, 0, Curve.NonLinear, currentFlight.FlightTime ());
        Sky.Objects.Instance.ResetGlobalMultiplier (SolarWalk.States.isOrreryMode);
    }

    public float Progress
    {
        get
        {
            return _flightAnimation.Progress;
        }
    }

    public void Update()
    {
        // Each pass notifies flightUpdated and removes one finished head. The loop repeats if
        // starting a zero-length head sets nextAnimation again.
        while (nextAnimation)
        {
            nextAnimation = false;
            if (flightUpdated != null)
                flightUpdated ();
            flights.RemoveAt(0);
            if (flights.Count > 0 && flights[0].FlightTime() == 0)
                Start();
        }

        if (_flightAnimation.Processing)
        {
			_flightAnimation.Update (Time.deltaTime);
			// Each solar object receives the raw, unsmoothed Current on every frame of the flight.
			foreach (var o in Sky.Objects.Instance.solarObjects) o.UpdateGlobalMultiplier (_flightAnimation.Current);
        }
        else
            if (flights.Count > 0)
            Start ();
    }

    public bool IsFlying
    {
        get
        {
            // A lone zero-length segment counts as flying even when the animation is not
            // processing.
            return (_flightAnimation.Processing)
             || (flights.Count > 1)
             || (flights.Count == 1 && flights[0].FlightTime() == 0);
        }
    }

    public Sky.SkyObject ToObject
    {
        get
        {            
            // Zooming in or holding distance reports the target, while FromObject reports the
            // origin when zooming out or holding. With equal distances, both return an object.
            if (IsFlying && flights[0].DistanceA() >= flights[0].DistanceB())            
                return flights[0].B;
            else 
                return null;
        }
    }

    public Sky.SkyObject FromObject
    {
        get
        {
            if (IsFlying && flights[0].DistanceA() <= flights[0].DistanceB())
                return flights[0].A;
            else
                return null;
        }
    }
}
