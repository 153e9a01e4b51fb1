using System;
using System.Collections.Generic;

namespace Garvelix.Aviation
{
	/// <summary>Thread-safe object-only memory caching strategy based on a size limit.</summary>
	public class ArrayCache<T>
	{
		/// <summary>Arrays available for rental</summary>
		private List<T[]> availablePool;

		/// <summary>Object used to synchronise threads.</summary>
		private object sync = new object();

		public ArrayCache()
		{
			availablePool = new List<T[]>();
		}

		/// <summary>Return an array to the pool.</summary>
		public void Return(T[] array)
		{
			lock(sync)
			{
				availablePool.Add(array);
			}
		}

		/// <summary>Rent an array that should be at least the requested size.</summary>
		public T[] Rent(int size)
		{
			lock(sync)
			{
				for(var i=availablePool.Count-1; i>=0; i--)
				{
					// Pool entries are scanned from newest to oldest, and the first one large
					// enough is taken.
					if(availablePool[i].Length >= size)
					{
						var temp = availablePool[i];
						availablePool.RemoveAt(i);
						return temp;
					}
				}

				if(availablePool.Count != 0)
				{
					// When no pooled array is large enough, one pooled array is thrown away so the
					// pool does not keep filling with arrays that are too small.
					availablePool.RemoveAt(availablePool.Count-1);
					return new T[size];
				}
				else
				{
					// Arrays are only created here and never cleared, so a reused array may still
					// hold old contents.
					return new T[size];
				}
			}
		}
	}
}
