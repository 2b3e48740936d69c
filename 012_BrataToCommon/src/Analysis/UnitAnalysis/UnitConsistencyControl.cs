/*
 * Shows the units found in requirements as a tree grouped by quantity type, with a drop-down that
 * narrows the list to one measurement system or to the units inconsistent with it. ShowFoundUnits
 * builds a map from each filter label to its units, fills the drop-down from that map's keys and
 * renders the chosen list. Selecting a unit row highlights its matched text spans in the
 * requirement and passes the selection to the shared selection provider. Changes in the provider's
 * selection then refresh or clear that highlighting. Setup must run before the tree is used or the
 * control is disposed, because the handlers and Dispose use the provider.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using BrataTo.Common.CommonComponents;
using BrataTo.Common.Debugging;
using BrataTo.Common.Extensions;
using BrataTo.Common.Main;
using BrataTo.Common.Model;
using BrataTo.Common.RequirementMarking;
using BrataTo.Common.Telemetry;
using BrataTo.Controls;
using BrataTo.Analysis;
using BrataTo.Analysis.Quality;
using BrataTo.Analysis.Units;
using BrataTo.Core;
using BrataTo.Telemetry;
using log4net;

namespace BrataTo.Common.Analysis.UnitAnalysis
{
    /// <summary>
    /// Contains a tree view for the unit consistency analysis page. The unit consistency analysis page displays
    /// a list of found units. The user can use the filter to reveal units by different measurement systems, and 
    /// can also filter by which units are inconsistent with each measurement system.
    /// </summary>
    public class UnitConsistencyControl : System.Windows.Forms.UserControl, IQvsView
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(UnitConsistencyControl));

        #region Members

        /// <summary>
        /// Flat list of tree nodes, rebuilt for every filter change: each quantity-type header node
        /// is followed by its unit nodes, and all of them are added as top-level nodes.
        /// </summary>
        private readonly List<DevComponents.AdvTree.Node> _resultsDisplayModel = new List<DevComponents.AdvTree.Node>();
        /// <summary>
        /// Maps each drop-down label to its units: "All", then for each measurement system its name
        /// and an "Inconsistent with" entry. The combo is filled from these keys, and index 0 is
        /// expected to be the "All" entry added first.
        /// </summary>
        private readonly Dictionary<string, List<FoundUnit>> _FoundUnitsMappedToFilter = new Dictionary<string, List<FoundUnit>>();

        private IHighlightingService _highlighting;
        private IRequirementsModel _qvsRequirementsModel;
        private IRequirementSelectionProvider _selectionProvider;

        private readonly ITelemetryClient _telemetryClient = new TelemetryClient();

        private List<string> _exclusionPrefixes;
        /// <summary>
        /// Set while UpdateView replays the current node selection, so HandleNodeSelected refreshes
        /// highlighting without selecting the requirement in the provider again.
        /// </summary>
        private bool _selectionReflectionLock = false;

        /// <summary>
        /// Serves both as the drop-down label and as the map key for the unfiltered list.
        /// </summary>
        private const string FILTER_NONE = "All";
        /// <summary>
        /// Formatted with the filtered unit count and stored in Tag, where the hosting tab reads
        /// it.
        /// </summary>
        private const string COUNT_TEMPLATE = "Viewing {0} units";

        private Dictionary<string, BrataTo.Analysis.Requirement> _Requirements;

        #endregion

        #region Controls

        private IContainer components;
        private System.Windows.Forms.TableLayoutPanel tblUnitConsistency;
        private QVTree unitConsistencyTree;
        private DevComponents.DotNetBar.ElementStyle mainHeaderStyle;
        private DevComponents.AdvTree.ColumnHeader unitColumnHeader;
        private DevComponents.AdvTree.ColumnHeader countColumnHeader;
        private DevComponents.DotNetBar.ElementStyle unitTypeStyle;
        private DevComponents.DotNetBar.ElementStyle requirementStyle;
        private System.Windows.Forms.TableLayoutPanel controlTableLayoutPanel;
        private System.Windows.Forms.Label headerLabel;
        private System.Windows.Forms.Label lblView;
        private BrataTo.Common.Controls.CustomHighlightComboBox comboFilterView;
        private System.Windows.Forms.Panel leftSpacerPanel;

        #endregion

        #region Events
        /// <summary>
        /// Raised after every re-render so listeners can re-read the count in Tag; the event args
        /// are null.
        /// </summary>
        public event EventHandler FilterSelectedOptionChanged;
        #endregion


        #region Properties
        /// <summary>
        /// Null when nothing is selected or when the selected node's Tag is not a
        /// RequirementUnitMatch.
        /// </summary>
        private RequirementUnitMatch SelectedUnitMatch => unitConsistencyTree.SelectedNode?.Tag as RequirementUnitMatch;

        #endregion

        #region Initialization

        public UnitConsistencyControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Stores the three services, rejecting null, and subscribes to provider selection changes;
        /// Dispose removes that subscription.
        /// </summary>
        public void Setup(IHighlightingService highlighting, IRequirementsModel qvsRequirementsModel, IRequirementSelectionProvider selectionProvider)
        {
            _highlighting = highlighting ?? throw new ArgumentNullException(nameof(highlighting));
            _qvsRequirementsModel = qvsRequirementsModel ?? throw new ArgumentNullException(nameof(qvsRequirementsModel));
            _selectionProvider = selectionProvider ?? throw new ArgumentNullException(nameof(selectionProvider));
            _selectionProvider.SelectionChanged += RequirementsModel_SelectionChanged;
        }

        /// <summary>
        /// Ignored while the control is hidden or no unit row is selected. If the newly selected
        /// requirement is the one behind the selected row, its highlighting is applied again;
        /// otherwise highlighting is cleared. Exceptions are logged and not rethrown.
        /// </summary>
        private void RequirementsModel_SelectionChanged(object sender, BrataTo.Analysis.Requirement selected)
        {
            GlobalSyncContext.EnsureContext();
            if (!Visible || SelectedUnitMatch == null)
            {
                return;
            }

            try
            {
                if (string.Equals(selected.OfficeId, SelectedUnitMatch.OfficeId))
                {
                    ExecuteRequirementUnitHighlightingCommand(SelectedUnitMatch);
                }
                else
                {
                    _highlighting.ClearHighlighting();
                }
            }
            catch (Exception ex)
            {
                DebugHelper.HandleUnknownException(ex, _logger);
            }
        }
       
        #endregion

        #region Page Interface

        BrataTo.Telemetry.NavigationLocation IQvsView.Location => BrataTo.Telemetry.NavigationLocation.UnitConsistency;

        /// <summary>
        /// Runs only when the tree's selected row belongs to the requirement the provider has
        /// selected. It replays that selection under the lock so highlighting comes back without a
        /// second SelectRequirement call, and finally always releases the lock.
        /// </summary>
        void IQvsView.UpdateView()
        {
            if (SelectedUnitMatch != null && string.Equals(SelectedUnitMatch.OfficeId, _selectionProvider.Selection?.OfficeId))
            {
                _selectionReflectionLock = true;
                try
                {
                    HandleNodeSelected(unitConsistencyTree.SelectedNode);
                }
                finally
                {
                    _selectionReflectionLock = false;
                }
            }

            TrackEnterViewTelemetry();
        }

        /// <summary>
        /// Activation and requirement add, update or remove notifications leave the view unchanged;
        /// its content changes only through ShowFoundUnits.
        /// </summary>
        void IQvsView.SetActive() { }

        void IQvsView.SetInactive() { }

        void IQvsView.HandleRequirementsUpdated(IEnumerable<DocumentRequirement> documentRequirements) { }

        void IQvsView.HandleRequirementsAdded(IEnumerable<DocumentRequirement> documentRequirements) { }

        void IQvsView.HandleRequirementsRemoved(IEnumerable<DocumentRequirement> ids) { }
            
        #endregion

        #region MeasurementSystem filter

        /// <summary>
        /// Unsubscribing stops the provider from calling into this control after it is disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _selectionProvider.SelectionChanged -= RequirementsModel_SelectionChanged;
                components?.Dispose();
            }

            base.Dispose(disposing);
        }
        
        /// <summary>
        /// Rebuilds the drop-down from the filter map's keys. Setting SelectedIndex can raise
        /// ComboFilterView_SelectedIndexChanged, which renders and tracks telemetry; the explicit
        /// call below renders the "All" list even when that event does not fire.
        /// </summary>
        private void SetupMeasurementSystemFilters()
        {
            comboFilterView.Items.Clear();
            foreach (string measureSys in _FoundUnitsMappedToFilter.Keys)
            {
                comboFilterView.Items.Add(measureSys);
            }

            // Set to "No filter" to show all units
            comboFilterView.SelectedIndex = 0;
            ShowFilteredFoundUnits(FILTER_NONE);
        }

        #endregion

        #region Found Units

        /// <summary>
        /// Display the list of units that were found.
        /// </summary>
        /// <param name="foundUnits">Units found</param>
        /// <param name="requirements">Requirements containing the units</param>
        public void ShowFoundUnits(List<FoundUnit> foundUnits, Dictionary<string, BrataTo.Analysis.Requirement> 
            requirements, List<string> exclusionPrefixes)
        {
            // The caller's list is stored as the "All" entry itself, not as a copy.
            _FoundUnitsMappedToFilter.Clear();
            _FoundUnitsMappedToFilter.Add(FILTER_NONE, foundUnits);
            _Requirements = requirements;
            _exclusionPrefixes = exclusionPrefixes;

            // Determind all measurement systems
            List<string> measurementSystems = new List<string>();

            // First pass: each unit is added under every measurement system it belongs to. The
            // first time a system name appears, that system's list and an empty "Inconsistent
            // with" list are created, so the indexer in the second pass always finds its key.
            foreach (FoundUnit foundUnit in foundUnits)
            {
                foreach (UnitSystem measSys in foundUnit.Unit.UnitSystems)
                {
                    if (!_FoundUnitsMappedToFilter.TryGetValue(measSys.Name, out List<FoundUnit> filteredUnits))
                    {
                        filteredUnits = new List<FoundUnit>();
                        measurementSystems.Add(measSys.Name);
                        _FoundUnitsMappedToFilter.Add(measSys.Name, filteredUnits);
                        _FoundUnitsMappedToFilter.Add("Inconsistent with " + measSys.Name, new List<FoundUnit>());
                    }

                    filteredUnits.Add(foundUnit);
                }
            }

            // Determine inconsistent with filter for each measurement system
            foreach (FoundUnit foundUnit in foundUnits)
            {
                foreach (string measurementSystem in measurementSystems)
                {
                    if (!foundUnit.Unit.UnitSystems.Exists(p => p.Name.Equals(measurementSystem)))
                    {
                        _FoundUnitsMappedToFilter["Inconsistent with " + measurementSystem].Add(foundUnit);
                    }
                }
            }

            // Update measurement systems filters
            SetupMeasurementSystemFilters();
            // Renders again using the current drop-down item, which is "All" after the setup
            // above.
            ShowFilteredFoundUnits(comboFilterView.SelectedItem as string);
        }

        /// <summary>
        /// The filter must be an existing map key; a null or unknown label makes the dictionary
        /// indexer throw, and callers catch and log that.
        /// </summary>
        private void ShowFilteredFoundUnits(string filter)
        {
            // Clean the model
            _resultsDisplayModel.Clear();

            // Add the found units to the adv tree
            addFoundUnitNodesToModel(_FoundUnitsMappedToFilter[filter], _Requirements);

            var tblUnitConsistencyControl = unitConsistencyTree;
            // Existing nodes are cleared and disposed before the freshly built nodes are added,
            // because nodes are never reused between renders.
            tblUnitConsistencyControl.ClearAndDisposeAllNodes();

            foreach (var found in _resultsDisplayModel)
            {
                tblUnitConsistencyControl.Nodes.Add(found);
            }

            // Update count in tab.
            Tag = COUNT_TEMPLATE.FormatWith(_FoundUnitsMappedToFilter[filter].Count);
            FilterSelectedOptionChanged?.Invoke(this, null);
        }

        /// <summary>
        /// Renders the newly chosen filter, then records the change; any exception is logged
        /// instead of reaching WinForms.
        /// </summary>
        private void ComboFilterView_SelectedIndexChanged(object sender, EventArgs e)
        {
            GlobalSyncContext.EnsureContext();
            
            try
            {
                ShowFilteredFoundUnits(comboFilterView.SelectedItem as string);
                TrackUnitFilterTelemetry();
            }
            catch (Exception ex)
            {
                DebugHelper.HandleUnknownException(ex, _logger);
            }
        }
        
        /// <summary>
        /// Groups units by quantity type and emits a header node with the group's count, followed
        /// by one node per unit. Example: m and ft (Length) and kg (Mass) give Length(2), m, ft,
        /// Mass(1), kg.
        /// </summary>
        private void addFoundUnitNodesToModel(IEnumerable<FoundUnit> foundUnits, Dictionary<string, BrataTo.Analysis.Requirement> requirements)
        {
            var groupedUnits = foundUnits.GroupBy(u => u.Unit.QuantityType).ToDictionary(x => x.Key, x => x.ToList());

            foreach (var quantityType in groupedUnits.Keys)
            {
                var matchTypeNode = new UnitTypeNode(quantityType, groupedUnits[quantityType].Count, unitTypeStyle);
                _resultsDisplayModel.Add(matchTypeNode);

                foreach (var foundUnit in groupedUnits[quantityType])
                {
                    var unitNode = new UnitNode(foundUnit, unitConsistencyTree.childRowStyle,
                        unitConsistencyTree.childAdditionalCellStyle, requirementStyle, requirements);
                    _resultsDisplayModel.Add(unitNode);
                }
            }
        }

        private void UnitConsistencyTree_SelectionChanged(object sender, EventArgs e)
        {
            GlobalSyncContext.EnsureContext();

            try
            {
                HandleNodeSelected(unitConsistencyTree.SelectedNode);
            }
            catch (Exception ex)
            {
                DebugHelper.HandleUnknownException(ex, _logger);
            }
        }

        /// <summary>
        /// Acts only when the clicked row's requirement is not the provider's current selection but
        /// equals its last selection. In that case no SelectionChanged follows, so the selection is
        /// replayed here to restore highlighting. Other clicks are left to
        /// UnitConsistencyTree_SelectionChanged.
        /// </summary>
        private void UnitConsistencyTree_NodeClick(object sender, DevComponents.AdvTree.TreeNodeMouseEventArgs e)
        {
            GlobalSyncContext.EnsureContext();

            try
            {
                string resultsWord = (e.Node?.Tag as RequirementUnitMatch)?.OfficeId;

                // Only act if it's valid
                if (resultsWord != null)
                {
                    // Select the result if it's not cur selected
                    if (resultsWord != _selectionProvider.Selection?.OfficeId)
                    {
                        if (resultsWord == _selectionProvider.LastSelection?.OfficeId)
                        {
                            // Clicking on the same result as last time we still need to update highlighting
                            HandleNodeSelected(e.Node);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugHelper.HandleUnknownException(ex, _logger);
            }
        }

        /// <summary>
        /// Nodes without a RequirementUnitMatch tag, such as type headers, are ignored. Otherwise
        /// the node is highlighted first, then its requirement is selected in the provider unless
        /// the reflection lock is held.
        /// </summary>
        public void HandleNodeSelected(DevComponents.AdvTree.Node node)
        {
            RequirementUnitMatch unitMatch = node?.Tag as RequirementUnitMatch;
            if (unitMatch != null)
            {
                // Update Requirement highlighting
                ExecuteRequirementUnitHighlightingCommand(unitMatch);

                if (!_selectionReflectionLock)
                {
                    _selectionProvider.SelectRequirement(unitMatch.OfficeId);
                }
            }
        }

        #endregion

        #region Control Setup

        /// <summary>
        /// Calculates and highlights the matching Unit.
        /// </summary>
        private void ExecuteRequirementUnitHighlightingCommand(RequirementUnitMatch requirementUnitMatch)
        {
            // Duplicate unit matches are dropped before their spans are taken. All spans are drawn
            // in the single unit highlight colour as primary highlights, with an empty secondary
            // set.
            var id = requirementUnitMatch.OfficeId;

            var triggerWordsToHighlightUnit = requirementUnitMatch.UnitMatches
                .Distinct().Select(u => u.Span).ToList();

            var primaryHighlight = new Dictionary<System.Drawing.Color, System.Collections.Generic.IReadOnlyList<BrataTo.Analysis.Span>>
            {
                {ColorUtils.UNIT_HIGHLIGHT, triggerWordsToHighlightUnit}
            };

            var secondaryHighlight = new Dictionary<System.Drawing.Color, System.Collections.Generic.IReadOnlyList<BrataTo.Analysis.Span>>();

            _highlighting.HighlightTriggerWordsAndPhraseInstances(id, primaryHighlight, secondaryHighlight);
        }

        #endregion

        #region Component Designer generated code

        /// <summary>
        /// Outer table: row 0 holds the header bar (title, spacer, "Filter :" label, drop-down) and
        /// row 1 holds the tree. This also wires the tree's SelectionChanged and NodeClick events
        /// and the drop-down's SelectedIndexChanged event.
        /// </summary>
        private void InitializeComponent()
        {
            this.tblUnitConsistency = new System.Windows.Forms.TableLayoutPanel();
            this.controlTableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.headerLabel = new System.Windows.Forms.Label();
            this.lblView = new System.Windows.Forms.Label();
            this.unitConsistencyTree = new QVTree();
            this.unitColumnHeader = new DevComponents.AdvTree.ColumnHeader();
            this.countColumnHeader = new DevComponents.AdvTree.ColumnHeader();
            this.mainHeaderStyle = new DevComponents.DotNetBar.ElementStyle();
            this.unitTypeStyle = new DevComponents.DotNetBar.ElementStyle();
            this.requirementStyle = new DevComponents.DotNetBar.ElementStyle();
            this.comboFilterView = new BrataTo.Common.Controls.CustomHighlightComboBox();
            this.leftSpacerPanel = new System.Windows.Forms.Panel();
            this.tblUnitConsistency.SuspendLayout();
            this.controlTableLayoutPanel.SuspendLayout();
            ((ISupportInitialize)(this.unitConsistencyTree)).BeginInit();
            this.SuspendLayout();
            // 
            // tblUnitConsistency
            // 
            this.tblUnitConsistency.BackColor = System.Drawing.Color.FromArgb(6, 196, 188);
            this.tblUnitConsistency.ColumnCount = 1;
            this.tblUnitConsistency.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tblUnitConsistency.Controls.Add(this.controlTableLayoutPanel, 0, 0);
            this.tblUnitConsistency.Controls.Add(this.unitConsistencyTree, 0, 1);
            this.tblUnitConsistency.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tblUnitConsistency.Location = new System.Drawing.Point(0, 0);
            this.tblUnitConsistency.Margin = new System.Windows.Forms.Padding(0);
            this.tblUnitConsistency.Name = "tblUnitConsistency";
            this.tblUnitConsistency.RowCount = 2;
            this.tblUnitConsistency.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 40F));
            this.tblUnitConsistency.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tblUnitConsistency.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tblUnitConsistency.Size = new System.Drawing.Size(592, 520);
            this.tblUnitConsistency.TabIndex = 2;
            // 
            // controlTableLayoutPanel
            // 
            this.controlTableLayoutPanel.AutoSize = true;
            this.controlTableLayoutPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.controlTableLayoutPanel.BackColor = System.Drawing.Color.FromArgb(204, 232, 231);
            this.controlTableLayoutPanel.ColumnCount = 4;
            this.controlTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.controlTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 3F));
            this.controlTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.controlTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.controlTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.controlTableLayoutPanel.Controls.Add(this.headerLabel, 0, 0);
            this.controlTableLayoutPanel.Controls.Add(this.leftSpacerPanel, 1, 0);
            this.controlTableLayoutPanel.Controls.Add(this.lblView, 2, 0);
            this.controlTableLayoutPanel.Controls.Add(this.comboFilterView, 3, 0);
            this.controlTableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.controlTableLayoutPanel.GrowStyle = System.Windows.Forms.TableLayoutPanelGrowStyle.AddColumns;
            this.controlTableLayoutPanel.Location = new System.Drawing.Point(0, 0);
            this.controlTableLayoutPanel.Margin = new System.Windows.Forms.Padding(0, 0, 0, 3);
            this.controlTableLayoutPanel.Name = "controlTableLayoutPanel";
            this.controlTableLayoutPanel.RowCount = 1;
            this.controlTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.controlTableLayoutPanel.Size = new System.Drawing.Size(592, 37);
            this.controlTableLayoutPanel.TabIndex = 1;
            // 
            // headerLabel
            // 
            this.headerLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)));
            this.headerLabel.AutoSize = true;
            this.headerLabel.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Bold);
            this.headerLabel.ForeColor = System.Drawing.Color.FromArgb(6, 196, 188);
            this.headerLabel.Location = new System.Drawing.Point(3, 0);
            this.headerLabel.MinimumSize = new System.Drawing.Size(100, 0);
            this.headerLabel.Name = "headerLabel";
            this.headerLabel.Size = new System.Drawing.Size(138, 37);
            this.headerLabel.TabIndex = 0;
            this.headerLabel.Text = "Unit Consistency";
            this.headerLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblView
            // 
            this.lblView.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lblView.AutoSize = true;
            this.lblView.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold);
            this.lblView.ForeColor = System.Drawing.Color.FromArgb(6, 196, 188);
            this.lblView.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lblView.Location = new System.Drawing.Point(150, 9);
            this.lblView.Name = "lblView";
            this.lblView.Size = new System.Drawing.Size(51, 19);
            this.lblView.TabIndex = 13;
            this.lblView.Text = "Filter :";
            this.lblView.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // unitConsistencyTree
            // 
            this.unitConsistencyTree.AccessibleRole = System.Windows.Forms.AccessibleRole.Outline;
            this.unitConsistencyTree.AllowDrop = false;
            this.unitConsistencyTree.AllowExternalDrop = false;
            this.unitConsistencyTree.AllowUserToResizeColumns = false;
            this.unitConsistencyTree.AlternateRowColor = System.Drawing.Color.FromArgb(226, 226, 226);
            this.unitConsistencyTree.BackColor = System.Drawing.SystemColors.Window;
            this.unitConsistencyTree.BackgroundStyle.Class = "TreeBorderKey";
            this.unitConsistencyTree.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.unitConsistencyTree.Columns.Add(this.unitColumnHeader);
            this.unitConsistencyTree.Columns.Add(this.countColumnHeader);
            this.unitConsistencyTree.Dock = System.Windows.Forms.DockStyle.Fill;
            this.unitConsistencyTree.DragDropEnabled = false;
            this.unitConsistencyTree.DragDropNodeCopyEnabled = false;
            this.unitConsistencyTree.ExpandButtonType = DevComponents.AdvTree.eExpandButtonType.Triangle;
            this.unitConsistencyTree.ExpandWidth = 14;
            this.unitConsistencyTree.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.unitConsistencyTree.GridColumnLines = false;
            this.unitConsistencyTree.GridLinesColor = System.Drawing.Color.FromArgb(158, 182, 206);
            this.unitConsistencyTree.HScrollBarVisible = false;
            this.unitConsistencyTree.Indent = 0;
            this.unitConsistencyTree.LicenseKey = "F962CEC7-CD8F-4911-A9E9-CAB39962FC1F";
            this.unitConsistencyTree.Location = new System.Drawing.Point(0, 40);
            this.unitConsistencyTree.Margin = new System.Windows.Forms.Padding(0);
            this.unitConsistencyTree.Name = "unitConsistencyTree";
            this.unitConsistencyTree.NodeSpacing = 0;
            this.unitConsistencyTree.NodeStyle = this.mainHeaderStyle;
            this.unitConsistencyTree.PaintDragDropInsertMarker = false;
            this.unitConsistencyTree.PathSeparator = ";";
            this.unitConsistencyTree.ScrollBarAppearance = DevComponents.DotNetBar.eScrollBarAppearance.ApplicationScroll;
            this.unitConsistencyTree.SelectionBox = false;
            this.unitConsistencyTree.SelectionBoxStyle = DevComponents.AdvTree.eSelectionStyle.HighlightCells;
            this.unitConsistencyTree.Size = new System.Drawing.Size(592, 480);
            this.unitConsistencyTree.Styles.Add(this.mainHeaderStyle);
            this.unitConsistencyTree.Styles.Add(this.unitTypeStyle);
            this.unitConsistencyTree.Styles.Add(this.requirementStyle);
            this.unitConsistencyTree.TabIndex = 17;
            this.unitConsistencyTree.Text = "advTree1";
            this.unitConsistencyTree.TouchEnabled = false;
            this.unitConsistencyTree.SelectionChanged += new System.EventHandler(this.UnitConsistencyTree_SelectionChanged);
            this.unitConsistencyTree.NodeClick += new DevComponents.AdvTree.TreeNodeMouseEventHandler(this.UnitConsistencyTree_NodeClick);
            // 
            // unitColumnHeader
            // 
            this.unitColumnHeader.Name = "unitColumnHeader";
            this.unitColumnHeader.SortingEnabled = false;
            this.unitColumnHeader.StretchToFill = true;
            this.unitColumnHeader.StyleNormal = "mainHeaderStyle";
            this.unitColumnHeader.Text = "Unit";
            this.unitColumnHeader.Width.Absolute = 500;
            // 
            // countColumnHeader
            // 
            this.countColumnHeader.MinimumWidth = 50;
            this.countColumnHeader.Name = "countColumnHeader";
            this.countColumnHeader.SortingEnabled = false;
            this.countColumnHeader.StyleNormal = "mainHeaderStyle";
            this.countColumnHeader.Text = "Count";
            this.countColumnHeader.Width.Absolute = 50;
            this.countColumnHeader.Width.AutoSize = true;
            this.countColumnHeader.Width.AutoSizeMinHeader = true;
            // 
            // mainHeaderStyle
            // 
            this.mainHeaderStyle.BackColor = System.Drawing.Color.White;
            this.mainHeaderStyle.BorderBottom = DevComponents.DotNetBar.eStyleBorderType.Solid;
            this.mainHeaderStyle.BorderLeft = DevComponents.DotNetBar.eStyleBorderType.Solid;
            this.mainHeaderStyle.BorderLeftColor = System.Drawing.Color.White;
            this.mainHeaderStyle.BorderLeftWidth = 1;
            this.mainHeaderStyle.BorderRight = DevComponents.DotNetBar.eStyleBorderType.Solid;
            this.mainHeaderStyle.BorderTop = DevComponents.DotNetBar.eStyleBorderType.Solid;
            this.mainHeaderStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.mainHeaderStyle.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.mainHeaderStyle.Name = "mainHeaderStyle";
            this.mainHeaderStyle.TextAlignment = DevComponents.DotNetBar.eStyleTextAlignment.Center;
            this.mainHeaderStyle.TextColor = System.Drawing.SystemColors.ControlText;
            // 
            // unitTypeStyle
            // 
            this.unitTypeStyle.BackColor = System.Drawing.Color.FromArgb(204, 232, 231);
            this.unitTypeStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.unitTypeStyle.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.unitTypeStyle.Name = "unitTypeStyle";
            this.unitTypeStyle.PaddingBottom = 2;
            this.unitTypeStyle.PaddingTop = 1;
            // 
            // requirementStyle
            // 
            this.requirementStyle.BackColor = System.Drawing.Color.FromArgb(247, 247, 247);
            this.requirementStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.requirementStyle.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.requirementStyle.Name = "requirementStyle";
            this.requirementStyle.PaddingBottom = 2;
            this.requirementStyle.PaddingTop = 2;
            // 
            // comboFilterView
            // 
            this.comboFilterView.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.comboFilterView.BackColor = System.Drawing.Color.White;
            this.comboFilterView.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.comboFilterView.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboFilterView.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.comboFilterView.ForeColor = System.Drawing.Color.FromArgb(155, 155, 155);
            this.comboFilterView.FormattingEnabled = true;
            this.comboFilterView.HighlightColor = System.Drawing.Color.FromArgb(239, 239, 239);
            this.comboFilterView.Location = new System.Drawing.Point(207, 5);
            this.comboFilterView.Margin = new System.Windows.Forms.Padding(3, 3, 6, 3);
            this.comboFilterView.Name = "comboFilterView";
            this.comboFilterView.Size = new System.Drawing.Size(379, 26);
            this.comboFilterView.TabIndex = 12;
            this.comboFilterView.SelectedIndexChanged += new System.EventHandler(this.ComboFilterView_SelectedIndexChanged);
            // 
            // leftSpacerPanel
            // 
            this.leftSpacerPanel.BackColor = System.Drawing.Color.FromArgb(6, 196, 188);
            this.leftSpacerPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.leftSpacerPanel.Location = new System.Drawing.Point(144, 0);
            this.leftSpacerPanel.Margin = new System.Windows.Forms.Padding(0);
            this.leftSpacerPanel.Name = "leftSpacerPanel";
            this.leftSpacerPanel.Size = new System.Drawing.Size(3, 37);
            this.leftSpacerPanel.TabIndex = 14;
            // 
            // UnitConsistencyControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.tblUnitConsistency);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "UnitConsistencyControl";
            this.Size = new System.Drawing.Size(592, 520);
            this.tblUnitConsistency.ResumeLayout(false);
            this.tblUnitConsistency.PerformLayout();
            this.controlTableLayoutPanel.ResumeLayout(false);
            this.controlTableLayoutPanel.PerformLayout();
            ((ISupportInitialize)(this.unitConsistencyTree)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion

        #region Telemetry

        /// <summary>
        /// Built fresh on each read. It needs ShowFoundUnits to have run and a drop-down item to be
        /// selected; otherwise it throws, which the telemetry methods catch.
        /// </summary>
        private Dictionary<string, string> CurrentControlState =>
            new Dictionary<string, string>()
            {
                ["RequirementsTotalCount"] = _Requirements.Count.ToString(),
                ["FilterSelected"] = comboFilterView.SelectedItem.ToString(),
                ["UnitsShowingCount"] = _FoundUnitsMappedToFilter[comboFilterView.SelectedItem as string].Count.ToString(),
                ["TotalUnitsFoundCount"] = _FoundUnitsMappedToFilter[FILTER_NONE].Count.ToString(),
                ["CountColumnSortDirection"] = countColumnHeader.SortDirection.ToString(),
                ["UnitColumnSortDirection"] = unitColumnHeader.SortDirection.ToString()
            };

        /// <summary>
        /// Telemetry failures are only logged as warnings, so they never interrupt filtering.
        /// </summary>
        private void TrackUnitFilterTelemetry()
        {
            try
            {
                _telemetryClient.Track(TelemetryClient.TelemetryEvent.Dropdown_Change, "UnitFilter", CurrentControlState);
            }
            catch (Exception ex)
            {
                _logger.Warn("There was a problem tracking telemetry ", ex);
            }
        }

        

        /// <summary>
        /// Records navigation to this view using its IQvsView location; failures are only logged.
        /// </summary>
        private void TrackEnterViewTelemetry()
        {
            try
            {
                _telemetryClient.TrackNavigation(((IQvsView)this).Location);
            }
            catch (Exception ex)
            {
                _logger.Warn("There was a problem tracking telemetry ", ex);
            }
        }

        #endregion

    }

}
