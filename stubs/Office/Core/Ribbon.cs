// Stand-in for Microsoft.Office.Core ribbon interfaces (office.dll): IRibbonExtensibility, IRibbonUI, IRibbonControl.
// The add-in implements IRibbonExtensibility; the host stand-in implements IRibbonUI and IRibbonControl.
namespace Microsoft.Office.Core
{
    [System.Runtime.InteropServices.Guid("000C0396-0000-0000-C000-000000000046")]
    public interface IRibbonExtensibility
    {
        string GetCustomUI(string RibbonID);
    }

    public interface IRibbonUI
    {
        void Invalidate();
        void InvalidateControl(string ControlID);
    }

    public interface IRibbonControl
    {
        string Id { get; }
        object Context { get; }
        string Tag { get; }
    }
}
