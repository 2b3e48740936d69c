/*
 * Owner-draws every combo box item. The closed box shows the current item in bold on the normal
 * background. In the open list, the selected row is filled with HighlightColor and gets a focus
 * rectangle.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace BrataTo.Common.Controls;
public class CustomHighlightComboBox : ComboBox
{
    public Color HighlightColor { get; set; }
    public CustomHighlightComboBox()
    {
        // Default highlight is a light grey. Because the property is read on each draw, a new
        // value takes effect at the next repaint.
        HighlightColor = ColorTranslator.FromHtml("#EFEFEF");
        // DrawItem is raised only in an owner-draw mode; fixed mode gives every item the same
        // height.
        DrawMode = DrawMode.OwnerDrawFixed;
        DrawItem += CustomHighlightComboBox_DrawItem;
    }

    private void CustomHighlightComboBox_DrawItem(object sender, System.Windows.Forms.DrawItemEventArgs e)
    {
        var comboBox = sender as ComboBox;
        var itemBackColor = comboBox.BackColor;
        var itemFont = e.Font;

        // Index is -1 when there is no item to draw, such as a closed box with nothing selected.
        if (comboBox == null || e.Index < 0)
        {
            return;
        }

        if (!comboBox.DroppedDown)
        {
            itemFont = new Font(e.Font, FontStyle.Bold);
        }

        else if ((e.State & DrawItemState.Selected) == DrawItemState.Selected)
        {
            itemBackColor = HighlightColor;
        }

        e.Graphics.FillRectangle(new SolidBrush(itemBackColor), e.Bounds);
        // Item text comes from ToString on the stored object.
        e.Graphics.DrawString(comboBox.Items[e.Index].ToString(), itemFont, new SolidBrush(comboBox.ForeColor), e.Bounds);
        
        if ((e.State & DrawItemState.Selected) != 0 && comboBox.DroppedDown)
        {
            ControlPaint.DrawFocusRectangle(e.Graphics, e.Bounds);
        }
    }
}
