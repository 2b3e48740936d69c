/*
 * Provides a ready-styled tree grid built on the DevComponents AdvTree. It has gray alternating
 * rows, triangle expand buttons, no drag and drop and no horizontal scroll bar. The constructor
 * creates a set of ElementStyle objects, registers most of them with the tree and exposes all of
 * them as public fields. Calling code can then assign them to parent rows, child header rows,
 * child rows and their extra cells. Clicking a node toggles whether it is expanded. Disposing the
 * tree also disposes the eight style objects held in the fields.
 */
using System.Drawing;
using System.Windows.Forms;
using DevComponents.AdvTree;
using DevComponents.DotNetBar;
using BrataTo.Common.Properties;
using log4net;

namespace BrataTo.Common.CommonComponents
{
	public class QVTree : AdvTree
	{
		private static readonly ILog _logger = LogManager.GetLogger(typeof(QVTree));

		// --- FIELDS FOR STYLES ---
		public ElementStyle mainHeaderStyle;
		/// <summary>
		/// These fields are set once in the constructor. Dispose releases whatever object each
		/// field holds at that time, so if a caller replaces one, the replaced style is no longer
		/// disposed by the tree.
		/// </summary>
		public ElementStyle rowSelectionStyle;
		public ElementStyle parentRowStyle;
		public ElementStyle parentAdditionalCellStyle;
		public ElementStyle childHeaderRowStyle;
		public ElementStyle childHeaderAdditionalCellStyle;
		public ElementStyle childRowStyle;
		public ElementStyle childAdditionalCellStyle;

		/// <summary>
		/// Any click on a node flips its expanded state before the base class runs its usual click
		/// handling, so rows open and close without using the triangle. When e is null the toggle
		/// is skipped, but the base call still happens.
		/// </summary>
		protected override void InvokeNodeClick(TreeNodeMouseEventArgs e)
		{
			if (e != null)
				e.Node.Expanded = !e.Node.Expanded;

			base.InvokeNodeClick(e);
		}

		public QVTree()
		{
			// Layout is suspended while dozens of properties change and resumed at the end, so the
			// control does not re-layout after each assignment.
			this.SuspendLayout();

			mainHeaderStyle = new ElementStyle();
			mainHeaderStyle.BackColor = Color.FromArgb(255, 255, 255); // Finder White
			mainHeaderStyle.CornerType = eCornerType.Square;
			mainHeaderStyle.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			mainHeaderStyle.Name = "mainHeaderStyle";
			mainHeaderStyle.TextAlignment = eStyleTextAlignment.Center;
			mainHeaderStyle.TextColor = SystemColors.ControlText;

			rowSelectionStyle = new ElementStyle();
			rowSelectionStyle.BackColor = Color.FromArgb(192, 206, 227); // New Finder-inspired Color

			parentRowStyle = new ElementStyle();
			parentRowStyle.BorderBottom = eStyleBorderType.Solid;
			parentRowStyle.BorderBottomWidth = 1;
			parentRowStyle.BorderLeft = eStyleBorderType.Solid;
			parentRowStyle.BorderLeftWidth = 1;
			parentRowStyle.BorderRight = eStyleBorderType.Solid;
			parentRowStyle.BorderRightWidth = 1;
			parentRowStyle.BorderTop = eStyleBorderType.Solid;
			parentRowStyle.BorderTopWidth = 0;
			parentRowStyle.BorderColor = Color.White;
			parentRowStyle.CornerType = eCornerType.Square;
			parentRowStyle.Font = new Font("Segoe UI", 9F);
			parentRowStyle.MarginTop = 1;
			parentRowStyle.Name = "parentRowStyle";
			parentRowStyle.TextColor = Color.Black;

			parentAdditionalCellStyle = new ElementStyle();
			// The negative left margin pulls the extra cell's centered text 5 pixels to the left,
			// into the gap left by the zero indent.
			parentAdditionalCellStyle.MarginLeft = -5;
			parentAdditionalCellStyle.Name = "parentAdditionalCellStyle";
			parentAdditionalCellStyle.TextAlignment = eStyleTextAlignment.Center;

			childHeaderRowStyle = new ElementStyle();
			childHeaderRowStyle.BackColor = Color.White;
			childHeaderRowStyle.CornerType = eCornerType.Square;
			childHeaderRowStyle.Font = new Font("Arial", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
			childHeaderRowStyle.MarginRight = 5;
			childHeaderRowStyle.Name = "childHeaderStyle";
			childHeaderRowStyle.PaddingLeft = 2;
			childHeaderRowStyle.PaddingBottom = 1;

			childRowStyle = new ElementStyle();
			childRowStyle.BackColor = Color.FromArgb(247, 247, 247); // Modern White / Pearl
			childRowStyle.Font = new Font("Segoe UI", 9F);
			childRowStyle.CornerType = eCornerType.Square;
			childRowStyle.Name = "childRowStyle";
			childRowStyle.TextColor = Color.Black;

			childAdditionalCellStyle = new ElementStyle();
			childAdditionalCellStyle.CornerType = eCornerType.Square;
			childAdditionalCellStyle.Name = "childAdditionalCellStyle";
			childAdditionalCellStyle.TextAlignment = eStyleTextAlignment.Center;
			childAdditionalCellStyle.MarginLeft = -5;

			// QVTree
			this.AccessibleRole = System.Windows.Forms.AccessibleRole.Outline;
			this.FullRowSelect = true;
			this.AllowDrop = false;
			this.AllowExternalDrop = false;
			this.AllowUserToResizeColumns = false;
			this.BackColor = Color.FromArgb(239, 239, 239);
			this.AlternateRowColor = Color.FromArgb(226, 226, 226);
			this.BackgroundStyle.Class = "TreeBorderKey";
			this.BackgroundStyle.CornerType = eCornerType.Square;
			// Column headers are drawn with mainHeaderStyle: white, square corners and centered
			// Segoe UI text.
			this.ColumnStyleNormal = mainHeaderStyle;
			this.Dock = DockStyle.Fill;
			this.DragDropEnabled = false;
			this.DragDropNodeCopyEnabled = false;
			this.ExpandButtonType = eExpandButtonType.Triangle;
			this.ExpandWidth = 14;
			this.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.GridLinesColor = Color.White;
			this.HScrollBarVisible = false;
			// Indent 0 and NodeSpacing 0 make child rows line up flush under their parents with no
			// gaps, so the tree reads like a grid.
			this.Indent = 0;
			this.Margin = new Padding(0);
			this.LicenseKey = Resources.DotNetBarLicense;
			this.NodeSpacing = 0;
			this.PaintDragDropInsertMarker = false;
			// Node paths built by the tree join node texts with ";" instead of the default
			// separator.
			this.PathSeparator = ";";
			this.ResetAutoScrollPositionOnClearedNodes = true;
			this.ScrollBarAppearance = eScrollBarAppearance.ApplicationScroll;
			this.SelectionBox = false;
			this.SelectionBoxStyle = eSelectionStyle.None;
			this.TouchEnabled = false;

			// Tree Style List
			this.Styles.Add(mainHeaderStyle);
			// Only seven styles are registered here. childHeaderAdditionalCellStyle is created
			// later by copying, so it is not in this.Styles.
			this.Styles.Add(rowSelectionStyle);
			this.Styles.Add(parentRowStyle);
			this.Styles.Add(childHeaderRowStyle);
			this.Styles.Add(parentAdditionalCellStyle);
			this.Styles.Add(childRowStyle);
			this.Styles.Add(childAdditionalCellStyle);

			// Forces the row selection style to use our initialized styles.
			this.NodeStyleSelected = rowSelectionStyle;
			this.PaintDragDropInsertMarker = false;
			this.VScrollBarVisible = true;


			// --- CLONE STYLES ---
			// specific adjustments for header vs rows
			childHeaderAdditionalCellStyle = childHeaderRowStyle.Copy();
			// The copy is taken after childHeaderRowStyle is fully set up. It therefore inherits
			// the white back color, bold Arial 8.25 font, right margin 5 and bottom padding 1, and
			// only drops the left padding and centers the text.
			childHeaderAdditionalCellStyle.PaddingLeft = 0;
			childHeaderAdditionalCellStyle.TextAlignment = eStyleTextAlignment.Center;

			// parentRowStyle is already in this.Styles, but it is the same object, so padding set
			// here still applies to rows that use it.
			parentRowStyle.PaddingBottom = 1;
			parentRowStyle.PaddingTop = 1;

			// ResumeLayout(false) resumes without forcing an immediate layout; the next layout
			// happens when the control is shown or resized.
			this.ResumeLayout(false);
		}

		protected override void Dispose(bool disposing)
		{
			// The base tree is disposed first, so it no longer uses the styles when they are
			// released.
			base.Dispose(disposing);
			if (disposing)
			{
				mainHeaderStyle?.Dispose();
				rowSelectionStyle?.Dispose();
				parentRowStyle?.Dispose();
				parentAdditionalCellStyle?.Dispose();
				childHeaderRowStyle?.Dispose();
				childHeaderAdditionalCellStyle?.Dispose();
				childRowStyle?.Dispose();
				childAdditionalCellStyle?.Dispose();
			}
		}
	}
}
