/*
 * Creates and manages the three task panes of one host window in the given
 * CustomTaskPaneCollection: the main pane docked right, and two side panes that start hidden and
 * are handed to the main control. Most members forward to that main control. SetBackstageOpen
 * hides only the visible panes and later restores exactly those. The flag it sets lets
 * MainPane_VisibleChanged ignore those hides, so only a hide at any other time closes the side
 * panes and raises Closed. Dispose detaches the handlers and removes the panes, once.
 */
using System;
using System.Collections.Generic;
using BrataTo.Common.Analysis.TermAnalysis;
using BrataTo.Common.Controls.Similarity;
using BrataTo.Common.Model;
using BrataTo.Common.Properties;
using Microsoft.Office.Core;
using Microsoft.Office.Tools;

namespace BrataTo.Common.Main
{
    /// <summary>
    /// The task panes of one host window: the main BrataTo pane and the similarity and term
    /// definition side panes, created in the add-in's task pane collection. Closing the main pane
    /// by the user raises Closed; hiding it for the backstage does not.
    /// </summary>
    public sealed class QvsTaskPane : IDisposable
    {
        private readonly CustomTaskPaneCollection _taskPanes;
        private readonly MainUserControlBase _mainControl;
        private readonly CustomTaskPane _mainPane;
        private readonly CustomTaskPane _similarityPane;
        private readonly CustomTaskPane _termDefinitionPane;
        /// <summary>
        /// Records which panes were visible when the backstage opened, so closing it does not
        /// reveal panes that were already hidden.
        /// </summary>
        private readonly List<CustomTaskPane> _hiddenForBackstage = new List<CustomTaskPane>();
        /// <summary>
        /// Set before any pane is hidden, and read by MainPane_VisibleChanged to skip backstage
        /// hides.
        /// </summary>
        private bool _backstageOpen;
        private bool _disposed;

        public event EventHandler Closed;

        public QvsTaskPane(object window, CustomTaskPaneCollection taskPanes, MainUserControlBase mainControl,
                           RequirementSimilarityDiffControl similarityDiffControl, TermDefinitionControl termDefinitionControl)
        {
            _taskPanes = taskPanes ?? throw new ArgumentNullException(nameof(taskPanes));
            _mainControl = mainControl ?? throw new ArgumentNullException(nameof(mainControl));

            // The window argument ties the pane to that host window.
            _mainPane = _taskPanes.Add(mainControl, Resources.BrataTo, window);
            _mainPane.DockPosition = MsoCTPDockPosition.msoCTPDockPositionRight;
            _mainPane.Width = SystemSettings.Default.TaskPaneWidth;
            // The handlers are attached after the dock position and width are set, so this initial
            // setup does not trigger the floating-resize handler.
            _mainPane.VisibleChanged += MainPane_VisibleChanged;
            _mainPane.DockPositionChanged += MainPane_DockPositionChanged;

            _similarityPane = _taskPanes.Add(similarityDiffControl, Resources.SimilarityTaskPaneName, window);
            _similarityPane.Visible = false;
            _termDefinitionPane = _taskPanes.Add(termDefinitionControl, Resources.TermDefinitionTaskPaneName, window);
            _termDefinitionPane.Visible = false;

            _mainControl.SetSimilarityTaskPane(_similarityPane, similarityDiffControl);
            _mainControl.SetTermDefinitionTaskPane(_termDefinitionPane, termDefinitionControl);
        }

        public bool IsVisible => _mainPane.Visible;

        public void Show()
        {
            _mainPane.Visible = true;
        }

        public void ShowMarkingScreen() => _mainControl.ShowMarkingScreen();

        public void ShowServerStartupError() => _mainControl.ShowServerStartupError();

        public bool IsAnalysisShown() => _mainControl.IsAnalysisShown();

        public void HandleRequirementsAdded(IReadOnlyList<DocumentRequirement> requirements) => _mainControl.HandleRequirementsAdded(requirements);

        public void HandleRequirementsRemoved(IReadOnlyList<DocumentRequirement> requirements) => _mainControl.HandleRequirementsRemoved(requirements);

        public void HandleRequirementsUpdated(IReadOnlyList<DocumentRequirement> requirements) => _mainControl.HandleRequirementsUpdated(requirements);

        public void CloseAllOpenForms() => MainUserControlBase.CloseAllOpenForms();

        public void ShowOffline(DateTime expirationTimeUtc, Action connect) => _mainControl.ShowOffline(expirationTimeUtc, connect);

        public void HideOffline() => _mainControl.HideOffline();

        /// <summary>The panes are hidden while the backstage (File menu) shows and come back after.</summary>
        public void SetBackstageOpen(bool open)
        {
            // A repeated call with the same value does nothing, so a second open cannot add panes
            // to the list twice.
            if (open == _backstageOpen) return;
            _backstageOpen = open;

            if (open)
            {
                foreach (var pane in new[] { _mainPane, _similarityPane, _termDefinitionPane })
                {
                    if (!pane.Visible) continue;
                    _hiddenForBackstage.Add(pane);
                    // Hiding the main pane raises VisibleChanged, but _backstageOpen is already
                    // true, so Closed is not raised.
                    pane.Visible = false;
                }
            }
            else
            {
                // Making the main pane visible again also raises VisibleChanged, which ignores a
                // visible pane.
                foreach (var pane in _hiddenForBackstage)
                    pane.Visible = true;
                _hiddenForBackstage.Clear();
            }
        }

        private void MainPane_VisibleChanged(object sender, EventArgs e)
        {
            // A hide outside the backstage is taken as the user closing the pane. Showing the pane
            // again raises nothing.
            if (!_mainPane.Visible && !_backstageOpen)
            {
                _similarityPane.Visible = false;
                _termDefinitionPane.Visible = false;
                Closed?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>A floating pane gets the stored undocked size.</summary>
        private void MainPane_DockPositionChanged(object sender, EventArgs e)
        {
            // Only an undocked pane is resized; docking back keeps whatever size the host gives
            // it.
            if (_mainPane.DockPosition != MsoCTPDockPosition.msoCTPDockPositionFloating) return;
            _mainPane.Width = SystemSettings.Default.TaskpaneUndockedWidth;
            _mainPane.Height = SystemSettings.Default.TaskpaneUndockedHeight;
        }

        public void Dispose()
        {
            // A second Dispose returns here, so the panes are not removed twice.
            if (_disposed) return;
            _disposed = true;
            // The handlers are detached before removal, so nothing of this object runs while the
            // panes are being removed.
            _mainPane.VisibleChanged -= MainPane_VisibleChanged;
            _mainPane.DockPositionChanged -= MainPane_DockPositionChanged;
            foreach (var pane in new[] { _mainPane, _similarityPane, _termDefinitionPane })
                _taskPanes.Remove(pane);
        }
    }
}
