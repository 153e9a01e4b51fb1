// Part of the stand-in for the Android platform (Mono.Android): Android.OS.Looper and Handler. The main
// looper is the launcher's UI thread: what is posted runs there, in order, through its message loop.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Android.OS
{
	public sealed class Looper : Java.Lang.Object
	{
		static Looper mainLooper = new Looper();

		SynchronizationContext context;
		Thread thread;
		readonly HashSet<Timer> timers = new HashSet<Timer>();

		Looper()
		{
		}

		public static Looper MainLooper { get { return mainLooper; } }

		public static Looper MyLooper()
		{
			return mainLooper.thread == Thread.CurrentThread ? mainLooper : null;
		}

		/// <summary>Makes the calling thread (the launcher's UI thread, whose SynchronizationContext is
		/// its message loop) the main looper.</summary>
		public static void PrepareMainLooper()
		{
			mainLooper.context = SynchronizationContext.Current;
			mainLooper.thread = Thread.CurrentThread;
		}

		public Thread Thread { get { return thread; } }

		internal bool IsCurrentThread { get { return thread == Thread.CurrentThread; } }

		internal void Post(Action action, long delayMillis)
		{
			if (delayMillis <= 0)
			{
				Send(action);
				return;
			}
			Timer timer = null;
			timer = new Timer(_ =>
			{
				lock (timers)
					timers.Remove(timer);
				timer.Dispose();
				Send(action);
			});
			lock (timers)
				timers.Add(timer);
			timer.Change(delayMillis, Timeout.Infinite);
		}

		void Send(Action action)
		{
			if (context != null)
				context.Post(_ => action(), null);
			else
				ThreadPool.QueueUserWorkItem(_ => action());
		}
	}

	public class Handler : Java.Lang.Object
	{
		internal static readonly Handler Main = new Handler(Looper.MainLooper);

		readonly Looper looper;

		public Handler() : this(Looper.MyLooper() ?? Looper.MainLooper)
		{
		}

		public Handler(Looper looper)
		{
			this.looper = looper;
		}

		public Looper Looper { get { return looper; } }

		public bool Post(Action action)
		{
			looper.Post(action, 0);
			return true;
		}

		public bool Post(Java.Lang.IRunnable r)
		{
			looper.Post(r.Run, 0);
			return true;
		}

		public bool PostDelayed(Action action, long delayMillis)
		{
			looper.Post(action, delayMillis);
			return true;
		}

		public bool PostDelayed(Java.Lang.IRunnable r, long delayMillis)
		{
			looper.Post(r.Run, delayMillis);
			return true;
		}
	}
}
