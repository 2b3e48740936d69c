namespace BrataTo.Common.Configuration.Forms
{
    /// <summary>The data context ConfigurationMessage creates for itself.</summary>
    public class ConfigurationMessageViewModel
    {
    }
}
