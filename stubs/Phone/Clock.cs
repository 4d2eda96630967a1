// Stand-in for the phone (Xamarin.Forms platform side): the virtual clock behind Device.StartTimer.
// Time stands still until it is advanced (screen loop: wait <seconds>); timers due by then fire in
// order, each on the UI queue.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Phone
{
    public static class Clock
    {
        sealed class Timer
        {
            public TimeSpan Due;
            public TimeSpan Interval;
            public Func<bool> Callback;
            public long Order;
        }

        static readonly List<Timer> timers = new List<Timer>();
        static long order;

        /// <summary>Virtual time since the phone started.</summary>
        public static TimeSpan Now { get; private set; }

        public static void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            if (callback == null)
            {
                return;
            }
            if (interval < TimeSpan.FromMilliseconds(1))
            {
                interval = TimeSpan.FromMilliseconds(1);
            }
            lock (timers)
            {
                timers.Add(new Timer { Due = Now + interval, Interval = interval, Callback = callback, Order = order++ });
            }
        }

        internal static void Reset()
        {
            lock (timers)
            {
                timers.Clear();
                Now = TimeSpan.Zero;
            }
        }

        /// <summary>Moves the clock on, firing the timers that fall due on the UI, then drains.</summary>
        public static void Advance(TimeSpan by)
        {
            var target = Now + by;
            int fired = 0;
            while (true)
            {
                Timer next;
                lock (timers)
                {
                    next = timers.Where(t => t.Due <= target).OrderBy(t => t.Due).ThenBy(t => t.Order).FirstOrDefault();
                    if (next == null)
                    {
                        break;
                    }
                    timers.Remove(next);
                    if (next.Due > Now)
                    {
                        Now = next.Due;
                    }
                }
                bool again = false;
                UiQueue.Invoke(() => again = next.Callback());
                UiQueue.Drain(5, 0);
                if (again)
                {
                    lock (timers)
                    {
                        next.Due += next.Interval;
                        next.Order = order++;
                        timers.Add(next);
                    }
                }
                if (++fired > 1000000)
                {
                    throw new PhoneException("the timers keep firing");
                }
            }
            lock (timers)
            {
                if (target > Now)
                {
                    Now = target;
                }
            }
            UiQueue.Drain();
        }
    }
}
