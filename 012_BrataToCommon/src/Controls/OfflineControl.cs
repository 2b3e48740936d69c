/*
 * Shows an offline banner whose label counts down to a UTC expiration time and whose link runs a
 * caller-supplied reconnect action. StartOffline stores the expiration and action, writes the
 * first label value, and starts a one-second WinForms timer. Each tick recomputes the time left
 * and calls StopOffline once under a second remains. At construction, every child control is wired
 * for hover and leave, so the owner can show or hide a panel through ShowOfflinePanel and
 * HideOfflinePanel.
 */
using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;

using log4net;

using BrataTo.Core;

using Timer = System.Windows.Forms.Timer;

namespace BrataTo.Common.Controls
{
    /// <summary>
    /// A control that displays a countdown timer and allows the user to connect to BrataTo for Teams Server.
    /// </summary>
    public class OfflineControl : UserControl
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(OfflineControl));
        private static readonly TimeSpan SECOND = TimeSpan.FromSeconds(1);

        private readonly Timer _timeRemainingUpdateTimer;
        private Action _connectClickedAction;
        private DateTime _expirationTime;

        private System.ComponentModel.IContainer components;
        private LinkLabel lblOffline;
        private Label lblCounter;
        private TableLayoutPanel tblOffline;
        private Timer _licenseTimer;

        /// <summary>
        /// Creates a new OfflineControl.
        /// </summary>
        public OfflineControl()
        {
            InitializeComponent();

            // Set up the license expiry timer
            _timeRemainingUpdateTimer = new Timer();
            _timeRemainingUpdateTimer.Tick += _licenseExpiryTimer_Tick;
            // SECOND.TotalMilliseconds is 1000, so the label refreshes once per second.
            _timeRemainingUpdateTimer.Interval = (int)SECOND.TotalMilliseconds;

            _logger.Debug(string.Format("{0} created - [Thread={1}, ID={2}, Context={3}]", Name, Thread.CurrentThread.Name, Thread.CurrentThread.ManagedThreadId,
                Thread.CurrentContext.ContextID));

            // Only children that exist after InitializeComponent are wired; controls added later
            // raise no hover events here.
            AddHoverEvents(Controls);
        }

        /// <summary>
        /// The user is hovering over this control.
        /// </summary>
        public event EventHandler ShowOfflinePanel;

        /// <summary>
        /// The user's mouse left the control, so we want to hide the panel.
        /// </summary>
        public event EventHandler HideOfflinePanel;

        private void OfflineControl_MouseLeave(object sender, EventArgs e)
        {
            HideOfflinePanel?.Invoke(sender, e);
        }
        
        private void AddHoverEvents(Control.ControlCollection controls)
        {
            foreach (Control control in controls)
            {
                control.MouseHover += Control_MouseHover;
                control.MouseLeave += Control_MouseLeave;
                if (control.HasChildren)
                    AddHoverEvents(control.Controls);
            }
        }
        /// <summary>
        /// MouseLeave also fires when the cursor moves from one child to another inside this
        /// control. The hide event is raised only when the cursor is truly outside the client area.
        /// </summary>
        private void Control_MouseLeave(object sender, EventArgs e)
        {
            GlobalSyncContext.EnsureContext();

            if (!ClientRectangle.Contains(PointToClient(Cursor.Position)))
            {
                HideOfflinePanel?.Invoke(sender, e);
            }
        }

        private void Control_MouseHover(object sender, EventArgs e)
        {
            GlobalSyncContext.EnsureContext();

            ShowOfflinePanel?.Invoke(sender, e);
        }

        /// <summary>
        /// Starts the offline countdown. This should be called when the 
        /// connection to the local BrataTo server is detected to be offline.
        /// </summary>
        /// <param name="expirationTime">The time at which the countdown should end.</param>
        /// <param name="connectClickedAction">The action to take when the user clicks the "Connect" button.</param>
        /// <exception cref="ArgumentOutOfRangeException">Thrown when expirationTime is in the past.</exception>
        public void StartOffline(DateTime expirationTime, Action connectClickedAction)
        {
            // The subtraction ignores DateTime.Kind, so expirationTime must be a UTC value to
            // compare correctly with UtcNow.
            TimeSpan timeRemainingSpan = expirationTime - DateTime.UtcNow;
            if (timeRemainingSpan <= TimeSpan.Zero)
                throw new ArgumentOutOfRangeException(nameof(expirationTime), "Expiration time must be in the future.");

            // Validation comes first, so a rejected call leaves the previous expiration and action
            // unchanged.
            _expirationTime = expirationTime;
            _connectClickedAction = connectClickedAction;

            // The label is written at once rather than waiting up to a second for the first tick.
            // For example, 90 seconds ahead shows "00:01:30 Session Expires".
            UpdateTimeRemainingLabel(timeRemainingSpan);

            // start tracking the license duration.
            _timeRemainingUpdateTimer.Start();
            _licenseTimer.Start();
        }


        /// <summary>
        /// Stops the offline countdown and resets the time remaining label. This should be called when the
        /// connection to the local BrataTo server is detected to be online.
        /// </summary>
        public void StopOffline()
        {
            // The timer stops before the label is reset, so a later tick cannot overwrite the
            // zero.
            _timeRemainingUpdateTimer.Stop();
            UpdateTimeRemainingLabel(TimeSpan.Zero);
        }

        /// <summary>
        /// Updates the time remaining label, and stops the countdown once the time has run out.
        /// </summary>
        private void _licenseExpiryTimer_Tick(object sender, EventArgs e)
        {
            GlobalSyncContext.EnsureContext();
            try
            {
                // A tick that runs late can yield a negative span. The custom format prints it
                // without a sign, and the branch below then resets the label to zero.
                TimeSpan timeRemaining = _expirationTime - DateTime.UtcNow;
                UpdateTimeRemainingLabel(timeRemaining);

                // With 0.6 seconds left, the label shows "00:00:00" and StopOffline ends the
                // countdown, rather than waiting for a tick at or past zero.
                if (timeRemaining < TimeSpan.FromSeconds(1))
                {
                    StopOffline();
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        private void UpdateTimeRemainingLabel(TimeSpan timeRemaining)
        {
            // The hh specifier shows only the hours part (0–23), so days are dropped. A span of 25
            // hours prints as "01:00:00".
            lblCounter.Text = timeRemaining.ToString(@"hh\:mm\:ss") + " Session Expires";
        }

        private void lblOffline_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            GlobalSyncContext.EnsureContext();
            try
            {
                HideOfflinePanel?.Invoke(sender, e);
                // If StartOffline has not run, the action is null; the resulting exception is
                // caught and logged below.
                _connectClickedAction();
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
                // This timer was built without the components container, so it is disposed
                // explicitly here; _licenseTimer belongs to components and is released with it.
                _timeRemainingUpdateTimer.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out a one-row table with the reconnect link docked left and the counter docked
        /// right, over an orange-red background. The counter's initial text stays until
        /// StartOffline or StopOffline writes a real value.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.lblOffline = new LinkLabel();
            this.lblCounter = new Label();
            this.tblOffline = new TableLayoutPanel();
            this._licenseTimer = new Timer(this.components);
            this.tblOffline.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblOffline
            // 
            this.lblOffline.ActiveLinkColor = Color.Gainsboro;
            this.lblOffline.AutoSize = true;
            this.lblOffline.Dock = DockStyle.Left;
            this.lblOffline.Font = new Font("Segoe UI Emoji", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.lblOffline.ForeColor = Color.White;
            this.lblOffline.LinkBehavior = LinkBehavior.AlwaysUnderline;
            this.lblOffline.LinkColor = Color.White;
            this.lblOffline.Location = new Point(8, 5);
            this.lblOffline.Name = "lblOffline";
            this.lblOffline.Size = new Size(459, 32);
            this.lblOffline.TabIndex = 1;
            this.lblOffline.TabStop = true;
            this.lblOffline.Text = "Currently Working Offline: Please reconnect to BrataTo for Teams Server when possible";
            this.lblOffline.TextAlign = ContentAlignment.MiddleCenter;
            this.lblOffline.VisitedLinkColor = Color.White;
            this.lblOffline.LinkClicked += new LinkLabelLinkClickedEventHandler(this.lblOffline_LinkClicked);
            // 
            // lblCounter
            // 
            this.lblCounter.AutoSize = true;
            this.lblCounter.Dock = DockStyle.Right;
            this.lblCounter.Font = new Font("Segoe UI", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.lblCounter.ForeColor = Color.White;
            this.lblCounter.Location = new Point(534, 5);
            this.lblCounter.Name = "lblCounter";
            this.lblCounter.Size = new Size(125, 32);
            this.lblCounter.TabIndex = 0;
            this.lblCounter.Text = "8:00:00 Session Expires";
            this.lblCounter.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // tblOffline
            // 
            this.tblOffline.AutoSize = true;
            this.tblOffline.ColumnCount = 2;
            this.tblOffline.ColumnStyles.Add(new ColumnStyle());
            this.tblOffline.ColumnStyles.Add(new ColumnStyle());
            this.tblOffline.Controls.Add(this.lblOffline, 0, 0);
            this.tblOffline.Controls.Add(this.lblCounter, 1, 0);
            this.tblOffline.Dock = DockStyle.Fill;
            this.tblOffline.Location = new Point(0, 0);
            this.tblOffline.Name = "tblOffline";
            this.tblOffline.Padding = new Padding(5);
            this.tblOffline.RowCount = 1;
            this.tblOffline.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tblOffline.RowStyles.Add(new RowStyle(SizeType.Absolute, 32F));
            this.tblOffline.Size = new Size(667, 42);
            this.tblOffline.TabIndex = 1;
            // 
            // OfflineControl
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.AutoSize = true;
            this.BackColor = Color.FromArgb(251, 64, 0);
            this.Controls.Add(this.tblOffline);
            this.Font = new Font("Segoe UI", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.ForeColor = Color.Black;
            this.Name = "OfflineControl";
            this.Size = new Size(667, 42);
            this.tblOffline.ResumeLayout(false);
            this.tblOffline.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
