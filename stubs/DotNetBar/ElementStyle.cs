// Stand-in for DevComponents.DotNetBar.ElementStyle and its enums (commercial DotNetBar suite, not served):
// the look of a tree node, cell or column header. AdvTree (stand-in) paints with BackColor, TextColor, Font,
// TextAlignment and the paddings.
using System.ComponentModel;
using System.Drawing;

namespace DevComponents.DotNetBar
{
    public enum eCornerType { Inherit, Square, Rounded, Diagonal }

    public enum eStyleTextAlignment { Near, Center, Far }

    public enum eStyleBorderType { NotSet, None, Solid, Dash, Dot, DashDot, DashDotDot, Double, Etched, Raised }

    public enum eScrollBarAppearance { Default, ApplicationScroll }

    public enum eShortcut { None = 0, Ins = 45 }

    public class ElementStyle : Component
    {
        public string Name { get; set; }
        public string Class { get; set; }
        public Color BackColor { get; set; } = Color.Empty;
        public Color TextColor { get; set; } = Color.Empty;
        public Color BorderColor { get; set; } = Color.Empty;
        public Color BorderLeftColor { get; set; } = Color.Empty;
        public eCornerType CornerType { get; set; }
        public Font Font { get; set; }
        public eStyleTextAlignment TextAlignment { get; set; }

        public eStyleBorderType BorderTop { get; set; }
        public eStyleBorderType BorderBottom { get; set; }
        public eStyleBorderType BorderLeft { get; set; }
        public eStyleBorderType BorderRight { get; set; }
        public int BorderTopWidth { get; set; }
        public int BorderBottomWidth { get; set; }
        public int BorderLeftWidth { get; set; }
        public int BorderRightWidth { get; set; }

        /// <summary>Sets the border type of all four sides.</summary>
        public eStyleBorderType Border
        {
            get => BorderTop;
            set { BorderTop = BorderBottom = BorderLeft = BorderRight = value; }
        }

        public int MarginTop { get; set; }
        public int MarginBottom { get; set; }
        public int MarginLeft { get; set; }
        public int MarginRight { get; set; }
        public int PaddingTop { get; set; }
        public int PaddingBottom { get; set; }
        public int PaddingLeft { get; set; }
        public int PaddingRight { get; set; }

        /// <summary>A new style with the same settings (the font object is shared).</summary>
        public ElementStyle Copy()
        {
            return (ElementStyle)MemberwiseClone();
        }
    }

    public class ElementStyleCollection : System.Collections.ObjectModel.Collection<ElementStyle>
    {
        /// <summary>The style with this name, or null.</summary>
        public ElementStyle this[string name]
        {
            get
            {
                foreach (var s in this)
                    if (s.Name == name)
                        return s;
                return null;
            }
        }
    }
}
