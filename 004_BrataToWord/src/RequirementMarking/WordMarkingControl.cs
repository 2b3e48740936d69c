/*
 * Shows the model's requirements as a tree under two parent nodes, chosen by each binding's
 * IncludeInAnalysis flag, or shows the marking tutorial when the model is empty. Activation and
 * every handler for added, updated or removed requirements rebuild the whole tree from the model.
 * Ticking a node's check box writes IncludeInAnalysis back to the binding, and the rebuild that
 * moves the node to the other group is posted to the message loop. Clicking a node asks the
 * selection provider to select its requirement.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevComponents.AdvTree;
using BrataTo.Common.Main;
using BrataTo.Common.Model;
using BrataTo.Common.RequirementMarking;
using BrataTo.Telemetry;
using BrataTo.Word.Properties;

namespace BrataTo.Word.RequirementMarking
{
    /// <summary>
    /// The marking screen of the pane: the requirements of the document in two groups, marked
    /// ones (included in the analysis) and found ones nobody checked yet, each with its
    /// include-in-analysis check box; the marking tutorial while there are none.
    /// </summary>
    internal sealed class WordMarkingControl : UserControl, IMarkingControl
    {
        private readonly RequirementsModel<WordRequirementBinding> _model;
        private readonly IRequirementSelectionProvider _selectionProvider;
        private readonly AdvTree _tree;
        private readonly MarkingTutorial _tutorial;
        private readonly RequirementParentNode _markedNode;
        private readonly RequirementParentNode _foundNode;

        public WordMarkingControl(RequirementsModel<WordRequirementBinding> model, IRequirementSelectionProvider selectionProvider)
        {
            _model = model ?? throw new ArgumentNullException(nameof(model));
            _selectionProvider = selectionProvider ?? throw new ArgumentNullException(nameof(selectionProvider));

            _markedNode = new RequirementParentNode(Resources.MarkedAndWaitingNodeTitle, ColorTranslator.FromHtml("#2e7d32"));
            _foundNode = new RequirementParentNode(Resources.FountNotCheckedNodeTitle, ColorTranslator.FromHtml("#757575"));
            _tree = new AdvTree { Dock = DockStyle.Fill };
            _tree.Nodes.Add(_markedNode);
            _tree.Nodes.Add(_foundNode);
            _tree.AfterCheck += Tree_AfterCheck;
            _tree.NodeClick += Tree_NodeClick;
            _tutorial = new MarkingTutorial { Dock = DockStyle.Fill };

            // Both fill the control; UpdateView shows one and hides the other.
            Controls.Add(_tree);
            Controls.Add(_tutorial);
            Name = nameof(WordMarkingControl);
        }

        NavigationLocation IQvsView.Location => NavigationLocation.Marking;

        /// <summary>The requirement nodes shown, marked ones first.</summary>
        internal IEnumerable<RequirementChildNode> RequirementNodes
            => _markedNode.Nodes.Cast<RequirementChildNode>().Concat(_foundNode.Nodes.Cast<RequirementChildNode>());

        /// <summary>Rebuilds both groups from the model, in document order.</summary>
        public void UpdateView()
        {
            _tree.BeginUpdate();
            try
            {
                foreach (var group in new[] { _markedNode, _foundNode })
                {
                    // The old nodes are copied out, the group is cleared, and then each node is
                    // disposed, so no disposed node stays in the tree.
                    var old = group.Nodes.Cast<Node>().ToList();
                    group.Nodes.Clear();
                    old.ForEach(n => n.Dispose());
                }
                // Placement depends only on IncludeInAnalysis, and the order is the one
                // GetAllRequirements returns.
                foreach (var binding in _model.GetAllRequirements())
                    (binding.IncludeInAnalysis ? _markedNode : _foundNode).Nodes.Add(new RequirementChildNode(binding));
                _markedNode.UpdateCount();
                _foundNode.UpdateCount();
            }
            finally
            {
                // EndUpdate runs in finally, so the tree does not stay frozen if building a node
                // throws.
                _tree.EndUpdate();
            }

            bool empty = _model.Count == 0;
            _tutorial.Visible = empty;
            _tree.Visible = !empty;
        }

        public void SetActive() => UpdateView();

        /// <summary>
        /// Nothing is released when the screen is left, because the next SetActive rebuilds
        /// everything.
        /// </summary>
        public void SetInactive()
        {
        }

        /// <summary>
        /// The argument is ignored: any change rebuilds the tree from the model.
        /// </summary>
        public void HandleRequirementsUpdated(IEnumerable<DocumentRequirement> documentRequirements) => UpdateView();

        public void HandleRequirementsAdded(IEnumerable<DocumentRequirement> documentRequirements) => UpdateView();

        public void HandleRequirementsRemoved(IEnumerable<DocumentRequirement> documentRequirements) => UpdateView();

        private void Tree_AfterCheck(object sender, AdvTreeCellEventArgs e)
        {
            // Acts only on a requirement node's check box whose state differs from the binding, so
            // a check event that already matches the binding is ignored.
            if (e.Cell.Parent is RequirementChildNode node && node.Requirement.IncludeInAnalysis != e.Cell.Checked)
            {
                node.Requirement.IncludeInAnalysis = e.Cell.Checked;
                BeginInvokeIfCreated(UpdateView);
            }
        }

        private void Tree_NodeClick(object sender, TreeNodeMouseEventArgs e)
        {
            // Clicks on the two group nodes are ignored.
            if (e.Node is RequirementChildNode node)
                _selectionProvider.SelectRequirement(node.RequirementParagraph.Id);
        }

        /// <summary>Regrouping disposes the clicked node, so it waits until the click is handled.</summary>
        private void BeginInvokeIfCreated(Action action)
        {
            // BeginInvoke needs a window handle, so before one exists the action runs at once.
            if (IsHandleCreated)
                BeginInvoke(action);
            else
                action();
        }

        protected override void Dispose(bool disposing)
        {
            // Handlers are detached only on explicit disposal; the tree is a child control and is
            // released by base.Dispose.
            if (disposing)
            {
                _tree.AfterCheck -= Tree_AfterCheck;
                _tree.NodeClick -= Tree_NodeClick;
            }
            base.Dispose(disposing);
        }
    }
}
