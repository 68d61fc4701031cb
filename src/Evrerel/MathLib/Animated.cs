using System;

namespace Evrerel.MathLib
{
	/// <summary>
	/// A value that runs from a start to a target over a duration, shaped by a curve, driven by
	/// Update(deltaTime). The base of AnimatedFloat, AnimatedQuaternion and AnimatedVector4D.
	/// </summary>
	public abstract class Animated<T>
	{
		T _from;
		T _to;
		T _current;
		Func<float, float> _curve = Curve.Linear;
		float _duration;
		float _time;

		/// <summary>
		/// Called once when a running animation reaches its target (not on StopAnimation).
		/// </summary>
		public Action OnFinish { get; set; }

		public bool Processing { get; private set; }

		/// <summary>
		/// The value at the last Update (or StartAnimation).
		/// </summary>
		public T Current { get { return _current; } }

		/// <summary>
		/// Elapsed time over duration, 0..1, before the curve is applied.
		/// </summary>
		public float Progress { get { return _duration > 0 ? Math.Min(1f, _time / _duration) : 1f; } }

		/// <summary>
		/// Setting the target of a running animation runs on from the current value to the new
		/// target over the same duration; when idle the value jumps to it.
		/// </summary>
		public T target
		{
			get { return _to; }
			set
			{
				_to = value;
				if (Processing)
				{
					_from = _current;
					_time = 0;
				}
				else
				{
					_current = value;
				}
			}
		}

		/// <summary>
		/// Without a duration the value holds at start until the next StartAnimation.
		/// </summary>
		public void StartAnimation(T target, T start, Func<float, float> curve, float duration = float.PositiveInfinity)
		{
			_from = start;
			_to = target;
			_curve = curve;
			_duration = duration;
			_time = 0;
			Processing = true;
			_current = Interpolate(_from, _to, _curve(Progress));
		}

		public void StopAnimation()
		{
			Processing = false;
		}

		public T Update(float deltaTime)
		{
			if (Processing)
			{
				_time += deltaTime;
				_current = Interpolate(_from, _to, _curve(Progress));
				if (Progress >= 1f)
				{
					Processing = false;
					if (OnFinish != null)
						OnFinish();
				}
			}
			return _current;
		}

		protected abstract T Interpolate(T from, T to, float t);
	}
}
