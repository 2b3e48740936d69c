/*
 * Lists two Office host kinds: Word and Excel.
 */
namespace BrataTo.Common.Main
{
    public enum OfficeAppType
    {
        Word,
        Excel
    }
}
