using System;

namespace BrataTo.Common.Main
{
    /// <summary>Finds and removes the BrataTo data stored in a document.</summary>
    public interface IDataCleaningService
    {
        /// <summary>Raised with the document's key before its data is removed.</summary>
        event EventHandler<string> BeforeClean;

        bool HasData(object context);

        void CleanData(object context);
    }
}
