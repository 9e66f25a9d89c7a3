// Stand-in for Eto.Forms application services (headless): written from the callers in src/, not Eto's code.
// Application.Instance needs no set-up; Invoke/AsyncInvoke run the action at once; UITimer ticks from RunIteration.
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Eto.Forms
{
    public class Application
    {
        static readonly Application s_instance = new Application();

        public static Application Instance => s_instance;

        public Keys CommonModifier => Keys.Control;

        public void Invoke(Action action) => action?.Invoke();

        public void AsyncInvoke(Action action) => action?.Invoke();

        // host side: one pass of the UI loop; raises Elapsed on every started timer whose interval has passed
        public void RunIteration() => UITimer.RunDue();
    }

    public class UITimer
    {
        static readonly List<UITimer> s_started = new List<UITimer>();
        long _last;
        bool _started;

        // seconds
        public double Interval { get; set; } = 1.0;

        public event EventHandler<EventArgs> Elapsed;

        public void Start()
        {
            _last = Stopwatch.GetTimestamp();
            _started = true;
            lock (s_started) { if (!s_started.Contains(this)) s_started.Add(this); }
        }

        public void Stop()
        {
            _started = false;
            lock (s_started) s_started.Remove(this);
        }

        public void Dispose() => Stop();

        internal static void RunDue()
        {
            UITimer[] timers;
            lock (s_started) timers = s_started.ToArray();
            foreach (var t in timers)
            {
                if (!t._started) continue;
                long now = Stopwatch.GetTimestamp();
                if ((now - t._last) / (double)Stopwatch.Frequency < t.Interval) continue;
                t._last = now;
                t.Elapsed?.Invoke(t, EventArgs.Empty);
            }
        }
    }

    public class Clipboard : IDisposable
    {
        static string s_text;

        public static Clipboard Instance { get; } = new Clipboard();

        // shared by every Clipboard object, so a test can read back what was written
        public string Text { get => s_text; set => s_text = value; }

        public void Dispose() { }
    }
}
