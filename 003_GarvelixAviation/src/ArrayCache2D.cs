using System;
using System.Collections.Generic;

namespace Garvelix.Aviation
{
	/// <summary>Thread-safe object-only memory caching strategy based on a size limit.</summary>
	public class ArrayCache2D<T>
	{
		/// <summary>A collection of arrays available to lease. All arrays in this collection are of the same <see cref="width"/> and <see cref="height"/>.</summary>
		private List<T[,]> arrays = new List<T[,]>();

		/// <summary>The width of the arrays stored in this container.</summary>
		private int width;

		/// <summary>The height of the arrays stored in this container.</summary>
		private int height;

		/// <summary>Object used to synchronise threads.</summary>
		private object sync = new object();

		/// <summary>Empty the cache entirely.</summary>
		private void Clear()
		{
			arrays.Clear();
		}

		/// <summary>Return an unused array to the pool to be re-used later.</summary>
		public void ReturnToPool(T[,] array)
		{
			lock(sync)
			{
				// The first array returned sets the accepted dimensions when none are set yet.
				if(width == 0) width = array.GetLength(0);
				if(height == 0) height = array.GetLength(1);

				// Arrays of other dimensions are dropped, so every pooled array fits
				// GetOrCreateArray.
				if(array.GetLength(0) == width && array.GetLength(1) == height)
				{
					arrays.Add(array);
				}
				else
				{
					//ignore
				}
			}
		}

		/// <summary>Retrieve an array of up to the given size.</summary>
		public T[,] GetOrCreateArray(int width, int height, bool eraseIfCached)
		{
			lock(sync)
			{
				// A size change throws away all pooled arrays, since none of them would fit the
				// new dimensions.
				if(width != this.width || height != this.height) //dimension of array has changed (e.g., due to change in display size)
				{
					Clear();
					this.width = width;
					this.height = height;
				}

				T[,] result;

				if(arrays.Count != 0) //we have a leased array, so use that
				{
					result = arrays[arrays.Count - 1];
					arrays.RemoveAt(arrays.Count - 1);

					// New arrays are already zeroed, so clearing is only needed for reused ones.
					if(eraseIfCached) Array.Clear(result, 0, result.Length); //erase previous contents
				}
				else //create a new leased array to send back to the caller
				{
					result = new T[width, height];
				}

				return result;
			}
		}
	}
}
