/*
 * Lets the user set a matching strength either by dragging a slider or by typing into a masked
 * text box, keeping the two in step. Slider changes write the value into the text box, notify
 * MatchingStrengthChanged subscribers and send telemetry tagged with Type. Typed text is parsed
 * and clamped in Validating, kept in a field, and pushed to the slider in Validated, so Validating
 * must run before Validated for a typed value to land. Every event handler catches and logs its
 * own exceptions rather than letting them escape.
 */
using log4net;
using BrataTo.Common.Debugging;
using BrataTo.Common.Telemetry;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using static BrataTo.Common.Telemetry.TelemetryClient;

namespace BrataTo.Common.Analysis
{
    public partial class MatchingStrengthControl : UserControl
    {
        /// <summary>
        /// Upper clamp for typed values; the lower clamp comes from the slider's Minimum through
        /// MinimumStrength.
        /// </summary>
        private const int _maximumStrength = 100;
        /// <summary>
        /// Carries the parsed, clamped value from Validating to Validated; it is only meaningful
        /// after a successful Validating.
        /// </summary>
        private int _matchingStrengthTextBoxValue;
        
        public delegate void MatchingStrengthChangedHandler();
        public event MatchingStrengthChangedHandler MatchingStrengthChanged;
        /// <summary>
        /// Sent as the caller name with each slider-change telemetry event.
        /// </summary>
        public string Type { get; set; }

        public void SetMatchingStrengthLabel(string text)
        {
            matchingStrengthLabel.Text = text;
        }

        public MatchingStrengthControl()
        {
            InitializeComponent();
        }

        #region Properties

        /// <summary>
        /// Also serves as the lower clamp for typed text, so changing it moves both bounds at once.
        /// </summary>
        public int MinimumStrength
        {
            get { return matchingStrengthSlider.Minimum; }
            set { matchingStrengthSlider.Minimum = value; }
        }

        public int Value
        {
            get { return matchingStrengthSlider.Value; }
            set { matchingStrengthSlider.Value = value; }
        }

        /// <summary>
        /// The getter reads only BarInnerColor, while the setter paints the inner bar, outer bar
        /// and pen alike.
        /// </summary>
        public Color Color
        {
            get { return matchingStrengthSlider.BarInnerColor; }
            set
            {
                matchingStrengthSlider.BarInnerColor = value;
                matchingStrengthSlider.BarOuterColor = value;
                matchingStrengthSlider.BarPenColor = value;
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Subscribers are notified before telemetry is sent, so a telemetry failure cannot keep
        /// them from hearing of the change.
        /// </summary>
        private void RaiseMatchingStrengthChanged()
        {
            MatchingStrengthChanged?.Invoke();
            TrackMatchingStrengthSliderTelemetry(Type);
        }

        private void matchingStrengthSlider_ValueChanged(object sender, EventArgs e)
        {
            try
            {
                // Invariant culture keeps the text plain digits, which is what the mask and the
                // parse in Validating expect.
                matchingStrengthTextBox.Text = matchingStrengthSlider.Value.ToString(CultureInfo.InvariantCulture);
                RaiseMatchingStrengthChanged();
            }
            catch (Exception ex)
            {
                DebugHelper.HandleUnknownException(ex, _logger, nameof(matchingStrengthSlider_ValueChanged));
            }
        }

        private void matchingStrengthTextBox_Validating(object sender, CancelEventArgs e)
        {
            try
            {
                // Empty or unparseable text cancels validation, so WinForms keeps focus in the
                // box. With MinimumStrength 10, typing 5 becomes "10" and 10; typing 150 becomes
                // "100" and 100.
                if (!string.IsNullOrWhiteSpace(matchingStrengthTextBox.Text)
                    && int.TryParse(matchingStrengthTextBox.Text, NumberStyles.Integer, CultureInfo.InvariantCulture, out _matchingStrengthTextBoxValue))
                {
                    if (_matchingStrengthTextBoxValue < this.MinimumStrength)
                    {
                        matchingStrengthTextBox.Text = this.MinimumStrength.ToString(CultureInfo.InvariantCulture);
                        _matchingStrengthTextBoxValue = this.MinimumStrength;
                    }
                    else if (_matchingStrengthTextBoxValue > _maximumStrength)
                    {
                        matchingStrengthTextBox.Text = _maximumStrength.ToString(CultureInfo.InvariantCulture);
                        _matchingStrengthTextBoxValue = _maximumStrength;
                    }

                    e.Cancel = false;
                }
                else
                {
                    e.Cancel = true;
                }
            }
            catch (Exception ex)
            {
                DebugHelper.HandleUnknownException(ex, _logger, nameof(matchingStrengthTextBox_Validating));
            }
        }

        private void matchingStrengthTextBox_Validated(object sender, EventArgs e)
        {
            try
            {
                // Assigning only on a real difference avoids a redundant slider change and its
                // extra event and telemetry.
                if (matchingStrengthSlider.Value != _matchingStrengthTextBoxValue)
                {
                    matchingStrengthSlider.Value = _matchingStrengthTextBoxValue;
                }
            }
            catch (Exception ex)
            {
                DebugHelper.HandleUnknownException(ex, _logger, nameof(matchingStrengthTextBox_Validated));
            }
        }

        private void matchingStrengthTextBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            try
            {
                // Bouncing focus to the slider and back forces Validating and Validated to run,
                // committing the typed value while the user stays in the box.
                if (e.KeyChar == (char)Keys.Return)
                {
                    matchingStrengthSlider.Focus();
                    matchingStrengthTextBox.Focus();
                }
            }
            catch (Exception ex)
            {
                DebugHelper.HandleUnknownException(ex, _logger, nameof(matchingStrengthTextBox_KeyPress));
            }
        }

        private void matchingStrengthTextBox_Enter(object sender, EventArgs e)
        {
            try
            {
                // SelectAll is posted with BeginInvoke so it runs after the focus change has
                // finished, instead of being overridden by caret placement from that same focus
                // change.
                this.BeginInvoke(new Action(() => matchingStrengthTextBox.SelectAll()));
                // Focusing the box is tracked under a fixed caller name rather than Type.
                TrackMatchingStrengthSliderTelemetry("MatchingStrengthTextBox");
            }
            catch (Exception ex)
            {
                DebugHelper.HandleUnknownException(ex, _logger, nameof(matchingStrengthTextBox_Enter));
            }
        }

        #endregion

        #region Util

        private static readonly ILog _logger = LogManager.GetLogger(typeof(MatchingStrengthControl));


        /// <summary>
        /// Snapshot of the slider value attached to each telemetry event; on failure an empty
        /// dictionary is returned so tracking still goes ahead.
        /// </summary>
        private Dictionary<string, string> CurrentControlState
        {
            get
            {
                try
                {
                    return new Dictionary<string, string>
                    {
                        ["MatchingStrength"] = matchingStrengthSlider?.Value.ToString(),
                    };
                }
                catch (Exception ex)
                {
                    _logger.Warn("Problem Capturing State for Matching Strength Control", ex);
                    return new Dictionary<string, string>();
                }
            }
        }
        private readonly ITelemetryClient _telemetryClient = new TelemetryClient();

        /// <summary>
        /// Failures are logged as warnings and swallowed, so telemetry problems never reach the UI
        /// handlers that call this.
        /// </summary>
        private void TrackMatchingStrengthSliderTelemetry(string caller)
        {
            try
            {
                _telemetryClient.Track(TelemetryEvent.Slider_Change, caller, this.CurrentControlState);
            }
            catch (Exception ex)
            {
                _logger.Warn("There was a problem tracking MatchingStrengthControl telemetry ", ex);
            }
        }
        #endregion
    }
}
