using System.Threading.Tasks;

namespace BrataTo.Common.Main.Views
{
    /// <summary>Builds the controller of one host window.</summary>
    public interface IRibbonControllerFactory
    {
        Task<RibbonController> CreateAsync(object context, int contextId);
    }
}
