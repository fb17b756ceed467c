// Stand-in for the Android main thread (its looper): the one thread that runs the app's UI work.
// Work posted from any thread and timers run here; async void methods started here are counted, so
// the screen can wait until the app is idle.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace Xamarin.Forms.Platform.Android
{
    internal sealed class MainLoop
    {
        private readonly object gate = new object();
        private readonly Queue<Action> queue = new Queue<Action>();
        private readonly List<LoopTimer> timers = new List<LoopTimer>();
        private readonly AutoResetEvent signal = new AutoResetEvent(false);
        private int asyncOperations;

        private MainLoop()
        {
            ThreadId = Environment.CurrentManagedThreadId;
            Context = new LoopSynchronizationContext(this);
        }

        /// <summary>The app's main loop, null before it was started.</summary>
        public static MainLoop Current { get; private set; }

        public int ThreadId { get; private set; }

        public SynchronizationContext Context { get; }

        public bool IsMainThread => Environment.CurrentManagedThreadId == ThreadId;

        /// <summary>Async void methods started on the main thread and not finished yet.</summary>
        public int AsyncOperations => Volatile.Read(ref asyncOperations);

        /// <summary>Makes the calling thread the app's main thread (once; later calls move it there).</summary>
        public static MainLoop StartOnCurrentThread()
        {
            Current ??= new MainLoop();
            Current.ThreadId = Environment.CurrentManagedThreadId;
            SynchronizationContext.SetSynchronizationContext(Current.Context);
            return Current;
        }

        public void Post(Action action)
        {
            lock (gate)
            {
                queue.Enqueue(action);
            }
            signal.Set();
        }

        /// <summary>Calls back on the main thread after each interval while the callback returns true.</summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            lock (gate)
            {
                timers.Add(new LoopTimer { Interval = interval, Callback = callback, Due = Stopwatch.GetTimestamp() + Ticks(interval) });
            }
            signal.Set();
        }

        /// <summary>Runs what is queued and what timers are due; the number of items run.</summary>
        public int RunPending()
        {
            int count = 0;
            while (true)
            {
                Action action = null;
                lock (gate)
                {
                    if (queue.Count > 0)
                    {
                        action = queue.Dequeue();
                    }
                    else
                    {
                        long now = Stopwatch.GetTimestamp();
                        var timer = timers.Find(t => t.Due <= now);
                        if (timer != null)
                        {
                            timers.Remove(timer);
                            action = () =>
                            {
                                if (timer.Callback())
                                {
                                    timer.Due = Stopwatch.GetTimestamp() + Ticks(timer.Interval);
                                    lock (gate) timers.Add(timer);
                                }
                            };
                        }
                    }
                }
                if (action == null)
                {
                    break;
                }
                count++;
                // An exception escaping work on the main thread crashes the app: it reaches the caller.
                action();
            }
            return count;
        }

        /// <summary>Waits for posted work or the next timer, at most maxWait.</summary>
        public void WaitForWork(TimeSpan maxWait)
        {
            long wait = Ticks(maxWait);
            lock (gate)
            {
                if (queue.Count > 0)
                {
                    return;
                }
                long now = Stopwatch.GetTimestamp();
                foreach (var timer in timers)
                {
                    wait = Math.Min(wait, timer.Due - now);
                }
            }
            if (wait > 0)
            {
                signal.WaitOne(TimeSpan.FromSeconds((double)wait / Stopwatch.Frequency));
            }
        }

        /// <summary>Runs the loop for the given time.</summary>
        public void RunFor(TimeSpan time)
        {
            long end = Stopwatch.GetTimestamp() + Ticks(time);
            while (true)
            {
                RunPending();
                long left = end - Stopwatch.GetTimestamp();
                if (left <= 0)
                {
                    return;
                }
                WaitForWork(TimeSpan.FromSeconds((double)left / Stopwatch.Frequency));
            }
        }

        /// <summary>
        /// Runs the loop until nothing is queued, no async void method runs (or the app waits for
        /// the rider) and isBusy says no, for a short quiet moment; at most maxTime. False if the
        /// app was still busy then.
        /// </summary>
        public bool RunUntilIdle(TimeSpan maxTime, Func<bool> isBusy, Func<bool> isWaitingForRider)
        {
            long end = Stopwatch.GetTimestamp() + Ticks(maxTime);
            long quiet = Ticks(TimeSpan.FromMilliseconds(30));
            long? quietSince = null;
            while (true)
            {
                int ran = RunPending();
                bool busy = isBusy() || (AsyncOperations > 0 && !isWaitingForRider());
                long now = Stopwatch.GetTimestamp();
                if (ran > 0 || busy)
                {
                    quietSince = null;
                }
                else
                {
                    quietSince ??= now;
                    if (now - quietSince.Value >= quiet)
                    {
                        return true;
                    }
                }
                if (now >= end)
                {
                    return false;
                }
                WaitForWork(TimeSpan.FromMilliseconds(10));
            }
        }

        private static long Ticks(TimeSpan time) => (long)(time.TotalSeconds * Stopwatch.Frequency);

        private sealed class LoopTimer
        {
            public TimeSpan Interval;
            public Func<bool> Callback;
            public long Due;
        }

        private sealed class LoopSynchronizationContext : SynchronizationContext
        {
            private readonly MainLoop loop;

            public LoopSynchronizationContext(MainLoop loop) => this.loop = loop;

            public override void Post(SendOrPostCallback d, object state) => loop.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (loop.IsMainThread)
                {
                    d(state);
                    return;
                }
                using var done = new ManualResetEventSlim();
                ExceptionDispatchInfo error = null;
                loop.Post(() =>
                {
                    try
                    {
                        d(state);
                    }
                    catch (Exception e)
                    {
                        error = ExceptionDispatchInfo.Capture(e);
                    }
                    finally
                    {
                        done.Set();
                    }
                });
                done.Wait();
                error?.Throw();
            }

            public override void OperationStarted() => Interlocked.Increment(ref loop.asyncOperations);

            public override void OperationCompleted() => Interlocked.Decrement(ref loop.asyncOperations);

            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
