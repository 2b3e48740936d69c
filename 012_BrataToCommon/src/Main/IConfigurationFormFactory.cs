using System.Windows.Forms;
using BrataTo.Common.Configuration.Permissions;

namespace BrataTo.Common.Main
{
    /// <summary>Shows the configuration editor; true when the user saved a change.</summary>
    public interface IConfigurationFormFactory
    {
        bool Show(ConfigurationManager configurationManager, IWin32Window window);
    }
}
