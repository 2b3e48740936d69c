using BrataTo.Common.Model;

namespace BrataTo.Common.Main
{
    /// <summary>
    /// The add-in's marking screen of the task pane; the instance is a WinForms Control.
    /// </summary>
    public interface IMarkingControl : IQvsView
    {
    }
}
