// Part of the stand-in for the Android platform (Mono.Android): Java.Lang.Object, the base of bound Java objects.
// There is no Java peer: Handle stands for one and becomes zero once the object is disposed.
using System;
using System.Threading;

namespace Java.Lang
{
	public class Object : IDisposable
	{
		static long lastHandle;

		IntPtr handle = new IntPtr(Interlocked.Increment(ref lastHandle));

		public IntPtr Handle
		{
			get { return handle; }
		}

		public void Dispose()
		{
			Dispose(true);
			handle = IntPtr.Zero;
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
		}
	}
}
