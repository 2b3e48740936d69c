/*
 * Wraps Word's UndoRecord in a disposable struct so that every edit made inside a using block
 * becomes one custom undo entry: the constructor starts the record and Dispose ends it.
 */
using Microsoft.Office.Interop.Word;

namespace BrataTo.Word.ContentControls
{
  /// <summary>
  /// RAII scope for UndoRecord.
  /// </summary>
  internal struct WordUndoScope : System.IDisposable
  {
    private readonly UndoRecord _undoRecord;

    /// <summary>
    /// Uses the add-in's running Word Application.
    /// </summary>
    public static WordUndoScope Create(string name = "") =>
      new WordUndoScope(Globals.ThisAddIn.Application, name);

    /// <summary>
    /// Constructor.
    /// </summary>
    public WordUndoScope(Application app, string name)
    {
      _undoRecord = app.UndoRecord;
      _undoRecord.StartCustomRecord(name);
    }

    public void Dispose()
    {
      _undoRecord.EndCustomRecord();
    }
  }
}
