namespace BrataTo.Word.RequirementMarking
{
	using System;
	using System.ComponentModel;
	using System.Drawing;
	using DevComponents.AdvTree;
	using DevComponents.DotNetBar;
	using BrataTo.Analysis;
	using BrataTo.Common.Utils;
	using BrataTo.Word.ContentControls;
	using BrataTo.Word.Properties;

	/// <summary>
	/// Represents a requirement as a node in a <see cref="DevComponents.AdvTree.Node"/>.
	/// </summary>
	/// <remarks>
	/// Intended to be used in a heirarchical tree of nodes.
	/// </remarks>
	internal partial class RequirementChildNode : Node
	{
		#region Style Constants
		/// <summary>
		/// Both styles are created once and shared by every child node, so changing one of them
		/// changes all nodes that use it.
		/// </summary>
		private static readonly ElementStyle _foundStyle = GetRequirementStyle(true);
		private static readonly ElementStyle _checkedStyle = GetRequirementStyle(false);
		#endregion

		private readonly Requirement _requirement;
		private readonly Cell _secondCell;

		/// <summary>
		/// Gets the requirement this node represents.
		/// </summary>
		public Requirement Requirement
		{
			get { return _requirement; }
		}

		/// <summary>
		/// Gets the requirement paragraph this node represents.
		/// </summary>
		public WordRequirementBinding RequirementParagraph
		{
			get { return _requirementParagraph; }
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="RequirementChildNode"/> class.
		/// </summary>
		/// <param name="requirementParagraph">The requirement which which this node should be initialized.</param>
		public RequirementChildNode(WordRequirementBinding requirementParagraph)
		{
			_requirementParagraph = requirementParagraph ?? throw new ArgumentNullException(nameof(requirementParagraph));
			_requirement = _requirementParagraph.Requirement;
			// This subscription keeps the node reachable from the requirement until Dispose
			// removes it.
			_requirement.PropertyChanged += this.RequirementChanged;

			this.FullRowBackground = true;
			this.DragDropEnabled = false;
			this.Editable = false;
			this.NodesIndent = 0;
			this.Selectable = true;

			// A second cell holds the include-in-analysis checkbox, which sits in the parent's
			// second column.
			_secondCell = new Cell()
			{
				CheckBoxAlignment = eCellPartAlignment.NearCenter,
				CheckBoxVisible = true,
				Selectable = true,
			};
			this.Cells.Add(_secondCell);

			this.CellLayout = eCellLayout.Horizontal;
			this.Name = "RequirementChildNode";
			// The Tag holds the requirement's OfficeId so that code holding only the tree node can
			// find the requirement again.
			this.Tag = _requirement.OfficeId;

			this.UpdateDisplayText();
			this.UpdateIncludeInAnalysis();
		}

		#region Event Handlers
		/// <summary>
		/// Handles changes to the requirement.
		/// </summary>
		/// <param name="sender">The sender of the event.</param>
		/// <param name="e">Information about the event.</param>
		private void RequirementChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				// Both properties feed the displayed text, so a change to either rebuilds it.
				// Other property changes are ignored.
				case nameof(_requirement.FullText):
				case nameof(_requirement.DisplayId):
					this.UpdateDisplayText();
					break;

				case nameof(_requirement.IncludeInAnalysis):
					this.UpdateIncludeInAnalysis();
					break;

				default:
					break;
			}
		}
		#endregion

		/// <summary>
		/// Updates the string displayed for this node.
		/// </summary>
		public void UpdateDisplayText()
		{
			string text = _requirement.FullText;
			string id = _requirement.DisplayId;
			text = PrepDisplayText(text);
			text = ResultTextProcessor.ReplaceBullets(text);

			// A blank DisplayId is left out entirely, so the text does not begin with a stray
			// space. For example, id "R1 " and text "Shall run" are shown as "R1 Shall run".
			this.Text = string.IsNullOrWhiteSpace(id) ? text : id.Trim() + " " + text;
		}

		/// <summary>
		/// Makes the string more human-readable.
		/// </summary>
		/// <param name="text">The text to prepare.</param>
		/// <returns><paramref name="text"/> but more ready for display.</returns>
		private static string PrepDisplayText(string text)
		{
			if (string.IsNullOrEmpty(text))
			{
				return string.Empty;
			}

			// UI doesn't have double-spaced sentences
			text = text?.Replace("\r\a", " ") ?? string.Empty;

			// Remove duplicates spaces
			return ResultTextProcessor.ReplaceMultipleWhiteSpacesWithOneSpace(text);
		}

		/// <summary>
		/// Makes the node look checked or unchecked, according to whether the requirement will be included in the analysis.
		/// </summary>
		public void UpdateIncludeInAnalysis()
		{
			_secondCell.Checked = _requirement.IncludeInAnalysis;

			// green requirements should appear grey so category remains black, otherwise the category display is unclear
			this.StyleExpanded = this.Style = (_requirement.IncludeInAnalysis ? _checkedStyle : _foundStyle);
		}



		/// <summary>
		/// Creates a style to be used with a requirement.
		/// </summary>
		/// <param name="found">Whether the requirement is a found type (affects text colour).</param>
		/// <returns>A style you can set to a requirement's node.</returns>
		private static ElementStyle GetRequirementStyle(bool found)
		{
			return new ElementStyle()
			{
				Border = eStyleBorderType.None,
				CornerType = eCornerType.Square,
				Font = new Font("Segoe UI", 9f),
				Name = "requirementTypeStyle",
				TextColor = found ? ColorTranslator.FromHtml("#9b9b9b") : ColorTranslator.FromHtml("#000000"),
				PaddingBottom = 2,
				PaddingTop = 2,
			};
		}

		/// <inheritdoc/>
		protected override void Dispose(bool disposing)
		{
			// Unsubscribed whether or not disposing is true, so a requirement that outlives the
			// tree no longer calls into this node.
			_requirement.PropertyChanged -= this.RequirementChanged;
			base.Dispose(disposing);

			if (disposing)
			{
				_secondCell?.Dispose();
			}
		}
	}

	/// <summary>
	/// Represents a heirarchical grouping of requirements in a <see cref="DevComponents.AdvTree.Node"/>.
	/// </summary>
	/// <remarks>
	/// Intended to be used as a parent in a heirarchical tree of nodes.
	/// </remarks>
	internal class RequirementParentNode : Node
	{
		private static readonly ElementStyle CHECKED_STYLE = new ElementStyle()
		{
			// Leave room for the checkbox column
			// This is accomplished with the TextAlignment, because I can't change the padding due to the apparent
			// Row Height being reliant on adjust value of the default typed control cell renderer.
			TextAlignment = eStyleTextAlignment.Far,
		};


		private readonly Cell _countCell;


		/// <summary>
		/// Initializes a new instance of the <see cref="RequirementParentNode"/> class.
		/// </summary>
		/// <param name="nodeText">If not null or empty, this text will be the node's text displayed.</param>
		/// <param name="color">The background and text color for the header.</param>
		public RequirementParentNode(string nodeText, Color color)
		{
			this.Selectable = false;
			this.Expanded = true;
			this.FullRowBackground = true;
			this.DragDropEnabled = false;
			this.Editable = false;
			this.NodesIndent = 0;

			this.StyleSelected = this.Style = this.StyleExpanded = GetRequirementStyle(color);

			// View with header only (no headers for columns): https://stackoverflow.com/a/2199329
			ColumnHeader defaultInclude = new ColumnHeader
			{
				Name = "descriptionColumnHeader",
				StretchToFill = true,
				SortingEnabled = true,
				SortDirection = eSortDirection.Ascending,
			};

			this.NodesColumns.Add(defaultInclude);
			ColumnHeader includeInAnalysisColumn = new ColumnHeader
			{
				Name = "includeInAnalysisColumn",
				Width = { AutoSize = true },
				ImageAlignment = eColumnImageAlignment.Center,
			};

			this.NodesColumns.Add(includeInAnalysisColumn);

			// Only the header text is shown; the columns exist just to lay out the child rows.
			this.NodesColumnsHeaderVisible = false;

			this.Text = nodeText;
			this.Cells.Add(_countCell = new Cell { StyleNormal = CHECKED_STYLE });

			this.Name = "RequirementParentNode";
			this.Tag = null;
			// A newly built parent has no children, so this call starts it hidden.
			this.UpdateCount();
		}

		/// <summary>
		/// Hides or shows the parent node based on whether it has any children and displays
		/// the number of requirements it contains.
		/// </summary>
		public void UpdateCount()
		{
			// Empty groups are hidden rather than shown with a count of zero. The count text is
			// not refreshed here, but it is always set again before the node is shown. For
			// example, three children show as "3 " followed by RequirementsLabel.
			if (this.Nodes.Count > 0)
			{
				this.Visible = true;
				_countCell.Text = this.Nodes.Count.ToString() + " " + Resources.RequirementsLabel;
			}
			else
			{
				this.Visible = false;
			}
		}

		/// <summary>
		/// Creates a style to be used for the node.
		/// </summary>
		/// <param name="color">The color background for the node text.</param>
		/// <returns>A style you can set to a node.</returns>
		private static ElementStyle GetRequirementStyle(Color color)
		{
			return new ElementStyle()
			{
				BackColor = color,
				Border = eStyleBorderType.None,
				CornerType = eCornerType.Square,
				Font = new Font("Segoe UI", 9f, FontStyle.Bold),
				TextColor = Color.White,
				Name = "requirementTypeStyle",
				PaddingBottom = 2,
				PaddingTop = 2,
			};
		}

		/// <inheritdoc/>
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);

			if (disposing)
			{
				_countCell.Dispose();
			}
		}
	}
}
