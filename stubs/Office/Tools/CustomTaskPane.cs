// Stand-in for Microsoft.Office.Tools.CustomTaskPane and CustomTaskPaneCollection (VSTO runtime):
// a pane holding a UserControl beside a document window. The host stand-in reads the collection and shows
// each visible pane; the add-in sets Visible, Width and DockPosition.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Office.Core;

namespace Microsoft.Office.Tools
{
    public sealed class CustomTaskPane : IDisposable
    {
        private bool _visible;
        private MsoCTPDockPosition _dockPosition = MsoCTPDockPosition.msoCTPDockPositionRight;
        private int _width = 300;
        private int _height = 300;

        internal CustomTaskPane(CustomTaskPaneCollection owner, UserControl control, string title, object window)
        {
            Owner = owner;
            Control = control;
            Title = title;
            Window = window;
        }

        internal CustomTaskPaneCollection Owner { get; private set; }

        public UserControl Control { get; }

        public string Title { get; }

        /// <summary>The document window the pane belongs to (null: the active window).</summary>
        public object Window { get; }

        public bool IsDisposed { get; private set; }

        public bool Visible
        {
            get => _visible;
            set
            {
                CheckAlive();
                if (_visible == value)
                    return;
                // Only the flag changes and VisibleChanged fires in this stub; Office itself shows
                // or hides the pane window.
                _visible = value;
                VisibleChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public MsoCTPDockPosition DockPosition
        {
            get => _dockPosition;
            set
            {
                CheckAlive();
                if (_dockPosition == value)
                    return;
                _dockPosition = value;
                DockPositionChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>Width of a pane docked left/right (Office refuses it for top/bottom panes).</summary>
        public int Width
        {
            get => _width;
            set
            {
                CheckAlive();
                if (_dockPosition == MsoCTPDockPosition.msoCTPDockPositionTop || _dockPosition == MsoCTPDockPosition.msoCTPDockPositionBottom)
                    throw new System.Runtime.InteropServices.COMException("The width of a pane docked at the top or bottom cannot be set.");
                _width = Math.Max(0, value);
                Control.Width = _width;
            }
        }

        public int Height
        {
            get => _height;
            set
            {
                CheckAlive();
                if (_dockPosition == MsoCTPDockPosition.msoCTPDockPositionLeft || _dockPosition == MsoCTPDockPosition.msoCTPDockPositionRight)
                    throw new System.Runtime.InteropServices.COMException("The height of a pane docked at the left or right cannot be set.");
                _height = Math.Max(0, value);
                Control.Height = _height;
            }
        }

        public event EventHandler VisibleChanged;

        public event EventHandler DockPositionChanged;

        private void CheckAlive()
        {
            if (IsDisposed)
                throw new ObjectDisposedException(nameof(CustomTaskPane));
        }

        /// <summary>Removes the pane from its collection and disposes its control.</summary>
        public void Dispose()
        {
            if (IsDisposed)
                return;
            IsDisposed = true;
            _visible = false;
            Owner?.Forget(this);
            Owner = null;
            Control?.Dispose();
        }
    }

    public sealed class CustomTaskPaneCollection : IEnumerable<CustomTaskPane>, IDisposable
    {
        private readonly List<CustomTaskPane> _panes = new List<CustomTaskPane>();

        public int Count => _panes.Count;

        public CustomTaskPane this[int index] => _panes[index];

        /// <summary>Raised when a pane is added or removed (the host stand-in redraws its pane area).</summary>
        public event EventHandler PanesChanged;

        public CustomTaskPane Add(UserControl control, string title) => Add(control, title, null);

        public CustomTaskPane Add(UserControl control, string title, object window)
        {
            if (control == null)
                throw new ArgumentNullException(nameof(control));
            var pane = new CustomTaskPane(this, control, title, window);
            _panes.Add(pane);
            PanesChanged?.Invoke(this, EventArgs.Empty);
            return pane;
        }

        public bool Remove(CustomTaskPane customTaskPane)
        {
            if (customTaskPane == null || !_panes.Contains(customTaskPane))
                return false;
            customTaskPane.Dispose();
            return true;
        }

        public void RemoveAt(int index) => Remove(_panes[index]);

        internal void Forget(CustomTaskPane pane)
        {
            if (_panes.Remove(pane))
                PanesChanged?.Invoke(this, EventArgs.Empty);
        }

        public IEnumerator<CustomTaskPane> GetEnumerator() => new List<CustomTaskPane>(_panes).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public void Dispose()
        {
            foreach (var pane in _panes.ToArray())
                pane.Dispose();
        }
    }
}
