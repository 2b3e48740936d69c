namespace BrataTo.Common.Utils
{
    /// <summary>Major versions of the Office host.</summary>
    public enum OfficeVersion
    {
        Office2013 = 15,
        Word2013 = 15,
        Office2016 = 16
    }
}
