// Stand-in for Microsoft.Office.Tools.Ribbon.RibbonFactory and RibbonCollectionBase (VSTO runtime). The add-ins
// use XML ribbons (IRibbonExtensibility), so the designer ribbon collection holds nothing.
namespace Microsoft.Office.Tools.Ribbon
{
    public sealed class RibbonFactory
    {
        internal RibbonFactory() { }
    }

    public abstract class RibbonCollectionBase
    {
        protected RibbonCollectionBase(RibbonFactory factory)
        {
            Factory = factory;
        }

        internal RibbonFactory Factory { get; }
    }
}
