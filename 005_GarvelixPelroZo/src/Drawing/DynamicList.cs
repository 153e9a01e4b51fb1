using System;

namespace Garvelix.PelroZo.Drawing
{
	/// <summary>
	/// A list that keeps its array between uses, so points can be gathered again and again without
	/// allocating, and handed on as a span of the items added.
	/// </summary>
	internal class DynamicList<T>
	{
		private T[] items;
		private int count;

		public DynamicList() : this(16)
		{
		}

		public DynamicList(int capacity)
		{
			items = new T[Math.Max(capacity, 1)];
		}

		public int Count
		{
			get { return count; }
		}

		public T this[int index]
		{
			get
			{
				if (index < 0 || index >= count)
					throw new ArgumentOutOfRangeException("index");
				return items[index];
			}
			set
			{
				if (index < 0 || index >= count)
					throw new ArgumentOutOfRangeException("index");
				items[index] = value;
			}
		}

		/// <summary>
		/// Adds the item, doubling the array when it is full.
		/// </summary>
		public void Add(T item)
		{
			if (count == items.Length)
				Array.Resize(ref items, items.Length * 2);
			items[count++] = item;
		}

		/// <summary>
		/// Empties the list, keeping its array.
		/// </summary>
		public void Clear()
		{
			count = 0;
		}

		/// <summary>
		/// The items added, in place: valid until the list is next changed.
		/// </summary>
		public Span<T> AsSpan()
		{
			return new Span<T>(items, 0, count);
		}
	}
}
