using System;
using System.Linq;
using Microsoft.Office.Core;

namespace BrataTo.Common.Utils
{
    /// <summary>
    /// Document Id Utility Methods
    /// </summary>
    public static class DocumentId
    {
        /// <summary>
        /// Custom property name, matched ordinally and case-sensitively. Renaming it orphans IDs
        /// already stored in documents.
        /// </summary>
        private const string DOC_ID_PROPERTY = "QvsDocId";

        /// <summary>
        /// Check for the document id in the document properties and returns it or a new guid
        /// </summary>
        /// <param name="properties">Document Properties to fetch the document id from</param>
        /// <returns>Returns Current document id</returns>
        public static string GetOrMake(DocumentProperties properties)
        {
            if (properties == null)
            {
                throw new ArgumentNullException("properties");
            }

            // SingleOrDefault yields null when no property matches and throws if more than one
            // does.
            var docId = properties.Cast<DocumentProperty>().SingleOrDefault(m => 
                string.Equals(m.Name, DOC_ID_PROPERTY));

            if (docId == null)
            {
                var newDocID = Guid.NewGuid().ToString();
                // Stored as a string value that is not linked to document content, so later calls
                // return this same ID.
                properties.Add(DOC_ID_PROPERTY, false, MsoDocProperties.msoPropertyTypeString, newDocID);
                return newDocID;
            }

            return docId.Value;
        }

        /// <summary>
        /// Check for the document id in the document properties and returns it
        /// </summary>
        /// <param name="properties">Document Properties to fetch the document id from</param>
        /// <returns>Returns Current document id</returns>
        public static string Get(DocumentProperties properties)
        {
            if (properties == null)
            {
                throw new ArgumentNullException("properties");
            }

            var docId = properties.Cast<DocumentProperty>().SingleOrDefault(m => 
                string.Equals(m.Name, DOC_ID_PROPERTY));

            // Unlike GetOrMake, this never creates the property. Null means the document has no ID
            // yet.
            return docId?.Value;
        }

        public static void CleanDocIdData(DocumentProperties properties)
        {
            if (properties == null)
            {
                throw new ArgumentNullException("properties");
            }

            var docId = properties.Cast<DocumentProperty>().SingleOrDefault(m =>
                string.Equals(m.Name, DOC_ID_PROPERTY));

            // Does nothing when the property is absent.
            docId?.Delete();
        }
    }
}
