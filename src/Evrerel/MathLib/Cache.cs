using System;
using System.Collections.Generic;

namespace Evrerel.MathLib
{
	/// <summary>
	/// Keeps the one value last computed by the function, for the last pair of arguments.
	/// </summary>
	public class Cache<T1, T2, T3>
	{
		readonly Func<T1, T2, T3> _func;
		bool _hasValue;
		T1 _key1;
		T2 _key2;
		T3 _value;

		public Cache(Func<T1, T2, T3> func)
		{
			_func = func;
		}

		public T3 CachedData(T1 key1, T2 key2)
		{
			if (!_hasValue || !EqualityComparer<T1>.Default.Equals(_key1, key1) || !EqualityComparer<T2>.Default.Equals(_key2, key2))
				Store(key1, key2, _func(key1, key2));
			return _value;
		}

		/// <summary>
		/// Computes the value afresh; true when it differs from the cached one (or the arguments
		/// changed, or nothing was cached), which then becomes the cached value.
		/// </summary>
		public bool IsNew(T1 key1, T2 key2)
		{
			T3 value = _func(key1, key2);
			bool isNew = !_hasValue || !EqualityComparer<T1>.Default.Equals(_key1, key1) || !EqualityComparer<T2>.Default.Equals(_key2, key2)
				|| !EqualityComparer<T3>.Default.Equals(_value, value);
			Store(key1, key2, value);
			return isNew;
		}

		void Store(T1 key1, T2 key2, T3 value)
		{
			_hasValue = true;
			_key1 = key1;
			_key2 = key2;
			_value = value;
		}
	}
}
