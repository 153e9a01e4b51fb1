using System;
using System.Collections.Concurrent;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using Android.OS;

namespace GarvelixPelroZo.Tests.Planning
{
    // A UI thread for tests of the running program, as the launcher's window gives it one: the main
    // looper, timers and awaits post onto it, and run there one at a time, as on Android. Without it
    // they run on the thread pool, beside the test, and the route is changed from two threads at once.
    sealed class UiThread : SynchronizationContext, IDisposable
    {
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        readonly Thread thread;
        Exception failure;

        public UiThread()
        {
            thread = new Thread(Loop) { IsBackground = true, Name = "UI" };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            Invoke(Looper.PrepareMainLooper);
        }

        void Loop()
        {
            SetSynchronizationContext(this);
            foreach (Action action in queue.GetConsumingEnumerable())
                Run(action);
        }

        void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                // What the program posted failed: the next Invoke reports it.
                if (failure == null)
                    failure = ex;
            }
        }

        /// <summary>
        /// Runs what was posted meanwhile, from a loop of the program's own on this thread (a modal
        /// screen's), which WinForms would otherwise leave to its first UI thread.
        /// </summary>
        public void RunPosted()
        {
            Action action;
            while (queue.TryTake(out action))
                Run(action);
        }

        public override void Post(SendOrPostCallback callback, object state)
        {
            try
            {
                queue.Add(() => callback(state));
            }
            catch (InvalidOperationException)
            {
                // Closed: the test is over.
            }
        }

        public override void Send(SendOrPostCallback callback, object state)
        {
            Invoke(() => callback(state));
        }

        /// <summary>Runs the function on the UI thread and waits (at most a minute) for its result.</summary>
        public T Invoke<T>(Func<T> function)
        {
            T result = default(T);
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(_ =>
                {
                    try { result = function(); }
                    catch (Exception ex) { error = ex; }
                    finally { done.Set(); }
                }, null);
                if (!done.Wait(TimeSpan.FromMinutes(1)))
                    throw new TimeoutException("The UI thread did not answer.");
            }
            if (error == null)
                error = Interlocked.Exchange(ref failure, null);
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
            return result;
        }

        public void Invoke(Action action)
        {
            Invoke<object>(() => { action(); return null; });
        }

        /// <summary>Gives the main looper back as the tests found it (no UI thread) and ends the thread.</summary>
        public void Dispose()
        {
            try
            {
                Invoke(() =>
                {
                    foreach (string field in new[] { "context", "thread" })
                        typeof(Looper).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Looper.MainLooper, null);
                });
            }
            finally
            {
                queue.CompleteAdding();
                thread.Join(TimeSpan.FromSeconds(10));
            }
        }
    }
}
