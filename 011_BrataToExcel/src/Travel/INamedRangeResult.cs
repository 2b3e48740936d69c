namespace BrataTo.Excel.Travel
{
    /// <summary>
    /// The outcome of adding a mark, with the text shown to the user.
    /// </summary>
    public interface INamedRangeResult
    {
        string Message { get; }
    }
}
