using System;

namespace Evrerel.MathLib
{
	/// <summary>
	/// A double-ended queue whose items keep their index while items are added or removed at
	/// either end: the items are this[FirstIndex] .. this[FirstIndex + Count - 1].
	/// </summary>
	public class IndexedDeque<T>
	{
		T[] _items = new T[16];
		int _head;

		public int FirstIndex { get; private set; }

		public int Count { get; private set; }

		public T this[int index]
		{
			get
			{
				if (index < FirstIndex || index >= FirstIndex + Count)
					throw new ArgumentOutOfRangeException("index");
				return _items[(_head + index - FirstIndex) % _items.Length];
			}
		}

		/// <summary>
		/// Empties the deque; the next item added gets index firstIndex.
		/// </summary>
		public void Clear(int firstIndex)
		{
			Array.Clear(_items, 0, _items.Length);
			_head = 0;
			Count = 0;
			FirstIndex = firstIndex;
		}

		/// <summary>
		/// Adds an item with index FirstIndex + Count.
		/// </summary>
		public void AddLast(T item)
		{
			Grow();
			_items[(_head + Count) % _items.Length] = item;
			Count++;
		}

		/// <summary>
		/// Adds an item with index FirstIndex - 1.
		/// </summary>
		public void AddFirst(T item)
		{
			Grow();
			_head = (_head + _items.Length - 1) % _items.Length;
			_items[_head] = item;
			Count++;
			FirstIndex--;
		}

		public void RemoveLast()
		{
			if (Count == 0)
				throw new InvalidOperationException("empty");
			Count--;
			_items[(_head + Count) % _items.Length] = default(T);
		}

		public void RemoveFirst()
		{
			if (Count == 0)
				throw new InvalidOperationException("empty");
			_items[_head] = default(T);
			_head = (_head + 1) % _items.Length;
			Count--;
			FirstIndex++;
		}

		void Grow()
		{
			if (Count < _items.Length)
				return;
			T[] items = new T[_items.Length * 2];
			for (int i = 0; i < Count; i++)
				items[i] = _items[(_head + i) % _items.Length];
			_items = items;
			_head = 0;
		}
	}
}
