using System;
using System.Collections.Generic;

namespace Evrerel.MathLib
{
	/// <summary>
	/// Keeps one value per first argument, valid while the second argument (a stamp such as the
	/// frame count) stays the same.
	/// </summary>
	public class CacheEx<T1, T2, T3>
	{
		readonly Func<T1, T2, T3> _func;
		readonly Dictionary<T1, KeyValuePair<T2, T3>> _values = new Dictionary<T1, KeyValuePair<T2, T3>>();

		public CacheEx(Func<T1, T2, T3> func)
		{
			_func = func;
		}

		public T3 CachedData(T1 key, T2 stamp)
		{
			KeyValuePair<T2, T3> entry;
			if (!_values.TryGetValue(key, out entry) || !EqualityComparer<T2>.Default.Equals(entry.Key, stamp))
			{
				entry = new KeyValuePair<T2, T3>(stamp, _func(key, stamp));
				_values[key] = entry;
			}
			return entry.Value;
		}

		public void Invalidate()
		{
			_values.Clear();
		}
	}
}
