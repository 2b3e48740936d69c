using System.Drawing;

namespace BrataTo.Excel.NamedRanges
{
    /// <summary>
    /// The fill and border colours of marked cells.
    /// </summary>
    public interface IRequirementDisplayStyle
    {
        Color Color { get; }

        Color BorderColor { get; }
    }
}
