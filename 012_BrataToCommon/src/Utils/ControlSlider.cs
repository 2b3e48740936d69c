using System;
using System.Windows.Forms;

namespace BrataTo.Common.Utils
{
    /// <summary>
    /// Slides a control down into place from above its parent's top edge over the given time.
    /// </summary>
    public sealed class ControlSlider : IDisposable
    {
        private const int STEP_MS = 15;

        private readonly Control _control;
        private readonly int _durationMs;
        private readonly Timer _timer;
        private int _targetTop;
        private int _elapsedMs;

        public ControlSlider(Control control, int durationMs)
        {
            _control = control ?? throw new ArgumentNullException(nameof(control));
            _durationMs = Math.Max(durationMs, STEP_MS);
            _timer = new Timer { Interval = STEP_MS };
            _timer.Tick += Timer_Tick;
        }

        public void SlideDown()
        {
            // A slide already running ends at its own target rather than at a half-moved top.
            if (!_timer.Enabled)
                _targetTop = _control.Top;
            _elapsedMs = 0;
            _control.Top = _targetTop - _control.Height;
            _timer.Start();
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            _elapsedMs += STEP_MS;
            if (_elapsedMs >= _durationMs)
            {
                _timer.Stop();
                _control.Top = _targetTop;
                return;
            }
            _control.Top = _targetTop - _control.Height + _control.Height * _elapsedMs / _durationMs;
        }

        public void Dispose()
        {
            _timer.Stop();
            _timer.Tick -= Timer_Tick;
            _timer.Dispose();
        }
    }
}
