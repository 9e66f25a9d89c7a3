/*
 * Delays an action until Execute stops being called for the whole interval, given in seconds. Each
 * call replaces the pending action and restarts a fresh UITimer. When a timer elapses, it disposes
 * itself and runs only the latest action once.
 */
using System;

namespace FenreDex.Utils
{
    public class StepperDebouncer
    {
        private Eto.Forms.UITimer _timer;
        private readonly double _interval;
        private System.Action _action;

        public StepperDebouncer(double seconds = 1.0)
        {
            _interval = seconds;
        }

        public void Execute(System.Action action)
        {
            _action = action;

            // Reinicia timer se já existir
            if (_timer != null)
            {
                _timer.Stop();
                _timer.Dispose();
                _timer = null;
            }

            // Cria novo timer
            _timer = new Eto.Forms.UITimer
            {
                Interval = _interval  // ✔ já em segundos
            };

            _timer.Elapsed += (s, e) =>
            {
                _timer.Stop();
                _timer.Dispose();
                _timer = null;
                _action?.Invoke();
            };

            _timer.Start();
        }
    }
}
