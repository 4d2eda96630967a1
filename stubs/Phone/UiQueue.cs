// Stand-in for the phone (Xamarin.Forms platform side): the main thread. UI actions and their
// await continuations wait in one queue; Drain runs them on the calling thread with the UI
// SynchronizationContext installed only while an action runs, and waits (bounded) for HTTP
// answers and continuations that arrive from the thread pool.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.Tracing;
using System.Threading;

namespace Phone
{
    public static class UiQueue
    {
        static readonly ConcurrentQueue<Action> queue = new ConcurrentQueue<Action>();
        static readonly SemaphoreSlim signal = new SemaphoreSlim(0);
        static readonly object drainGate = new object();
        static int uiThread = -1;
        static HttpWatch httpWatch;

        public static readonly UiSynchronizationContext Context = new UiSynchronizationContext();

        /// <summary>How long the queue must stay empty (no HTTP call in flight) before a drain ends.</summary>
        public static int QuietMilliseconds { get; } = 100;

        /// <summary>How long to wait instead while an async void handler started on the UI is still running and no dialog waits.</summary>
        public static int PatienceMilliseconds { get; } = 1200;

        /// <summary>The longest one drain may take.</summary>
        public static double TimeoutSeconds { get; } = 20;

        /// <summary>Exceptions thrown by the app's code while it ran on the UI.</summary>
        public static event Action<Exception> Error;

        /// <summary>Called after each action (the screen follows page changes there).</summary>
        internal static Action AfterAction;

        /// <summary>Called when the queue is empty, before waiting (realizes list rows).</summary>
        internal static Action WhenIdle;

        internal static Func<bool> DialogPending = () => false;

        public static bool IsUiThread => Volatile.Read(ref uiThread) == Environment.CurrentManagedThreadId;

        /// <summary>HTTP requests of this process that have started and not yet finished.</summary>
        public static int HttpInFlight => Volatile.Read(ref HttpWatch.InFlight);

        internal static void Init()
        {
            if (httpWatch == null)
            {
                httpWatch = new HttpWatch();
            }
        }

        public static void Post(Action action)
        {
            if (action == null)
            {
                return;
            }
            queue.Enqueue(action);
            signal.Release();
        }

        /// <summary>Throws queued actions away (a new start of the app).</summary>
        public static void Clear()
        {
            while (queue.TryDequeue(out _))
            {
            }
            Interlocked.Exchange(ref Context.Outstanding, 0);
        }

        /// <summary>Runs an action now as the UI (context installed, IsInvokeRequired false). App exceptions go to Error, and are returned.</summary>
        public static Exception Invoke(Action action)
        {
            int previousThread = Volatile.Read(ref uiThread);
            bool took = previousThread != Environment.CurrentManagedThreadId;
            if (took)
            {
                Monitor.Enter(drainGate);
                previousThread = Interlocked.Exchange(ref uiThread, Environment.CurrentManagedThreadId);
            }
            var previous = SynchronizationContext.Current;
            Exception error = null;
            try
            {
                SynchronizationContext.SetSynchronizationContext(Context);
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Report(e);
                    error = e;
                }
                try
                {
                    AfterAction?.Invoke();
                }
                catch (Exception e)
                {
                    Report(e);
                }
                return error;
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
                if (took)
                {
                    Volatile.Write(ref uiThread, previousThread);
                    Monitor.Exit(drainGate);
                }
            }
        }

        static void Report(Exception e)
        {
            if (e is System.Reflection.TargetInvocationException tie && tie.InnerException != null)
            {
                e = tie.InnerException;
            }
            if (e is PhoneException)
            {
                return;
            }
            try
            {
                Error?.Invoke(e);
            }
            catch
            {
            }
        }

        /// <summary>Runs queued actions until the app is idle: the queue stayed empty for the quiet time,
        /// no HTTP call is in flight, or the timeout passed.</summary>
        public static void Drain() => Drain(QuietMilliseconds, PatienceMilliseconds);

        public static void Drain(int quietMilliseconds, int patienceMilliseconds)
        {
            lock (drainGate)
            {
                int previousThread = Interlocked.Exchange(ref uiThread, Environment.CurrentManagedThreadId);
                try
                {
                    var total = Stopwatch.StartNew();
                    var idle = Stopwatch.StartNew();
                    var timeout = TimeSpan.FromSeconds(TimeoutSeconds);
                    bool idleDone = false;
                    while (true)
                    {
                        bool ran = false;
                        while (total.Elapsed < timeout && queue.TryDequeue(out var action))
                        {
                            Invoke(action);
                            ran = true;
                        }
                        if (total.Elapsed >= timeout)
                        {
                            break;
                        }
                        if (ran)
                        {
                            idle.Restart();
                            idleDone = false;
                            continue;
                        }
                        if (WhenIdle != null && !idleDone)
                        {
                            idleDone = true;
                            Invoke(WhenIdle);
                            if (!queue.IsEmpty)
                            {
                                continue;
                            }
                        }
                        int wait;
                        if (HttpInFlight > 0)
                        {
                            idle.Restart();
                            wait = 20;
                        }
                        else
                        {
                            int limit = quietMilliseconds;
                            if (Volatile.Read(ref Context.Outstanding) > 0 && !DialogPending())
                            {
                                limit = Math.Max(limit, patienceMilliseconds);
                            }
                            long left = limit - idle.ElapsedMilliseconds;
                            if (left <= 0)
                            {
                                break;
                            }
                            wait = (int)Math.Min(left, 20);
                        }
                        signal.Wait(wait);
                    }
                }
                finally
                {
                    Volatile.Write(ref uiThread, previousThread);
                }
            }
        }

        /// <summary>Counts this process's HTTP requests in flight (System.Net.Http telemetry).</summary>
        sealed class HttpWatch : EventListener
        {
            public static int InFlight;

            protected override void OnEventSourceCreated(EventSource eventSource)
            {
                if (eventSource.Name == "System.Net.Http")
                {
                    EnableEvents(eventSource, EventLevel.Informational);
                }
            }

            protected override void OnEventWritten(EventWrittenEventArgs eventData)
            {
                if (eventData.EventName == "RequestStart")
                {
                    Interlocked.Increment(ref InFlight);
                }
                else if (eventData.EventName == "RequestStop")
                {
                    if (Interlocked.Decrement(ref InFlight) < 0)
                    {
                        Interlocked.Exchange(ref InFlight, 0);
                    }
                }
            }
        }
    }

    /// <summary>The UI SynchronizationContext: posts go to the queue; counts async void handlers in progress.</summary>
    public sealed class UiSynchronizationContext : SynchronizationContext
    {
        public int Outstanding;

        public override void Post(SendOrPostCallback d, object state) => UiQueue.Post(() => d(state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (UiQueue.IsUiThread)
            {
                d(state);
                return;
            }
            using (var done = new ManualResetEventSlim())
            {
                Exception error = null;
                UiQueue.Post(() =>
                {
                    try
                    {
                        d(state);
                    }
                    catch (Exception e)
                    {
                        error = e;
                    }
                    finally
                    {
                        done.Set();
                    }
                });
                done.Wait(TimeSpan.FromSeconds(UiQueue.TimeoutSeconds));
                if (error != null)
                {
                    throw error;
                }
            }
        }

        public override SynchronizationContext CreateCopy() => this;

        public override void OperationStarted() => Interlocked.Increment(ref Outstanding);

        public override void OperationCompleted()
        {
            if (Interlocked.Decrement(ref Outstanding) < 0)
            {
                Interlocked.Exchange(ref Outstanding, 0);
            }
        }
    }

    /// <summary>An input the phone cannot carry out (no such element, nothing to tap ...).</summary>
    public sealed class PhoneException : InvalidOperationException
    {
        public PhoneException(string message) : base(message)
        {
        }
    }
}
