/*
 * Keeps a per-document requirement ID counter as a numeric custom document property. GetOrMake
 * creates it at 1 when absent, GetNext hands out the stored value and stores the next one, Reset
 * puts it back to 1, and CleanReqIdCounterData removes it.
 */
using System;
using System.Linq;
using Microsoft.Office.Core;

namespace BrataTo.Common.Utils
{
    public class RequirementIdCounter
    {
        private const string ID_COUNTER_PROPERTY = "QvsReqIdCounter";

        /// <summary>
        /// Retrieve or instantiate the Req ID counter
        /// </summary>
        /// <param name="properties">Document Properties to fetch the document id from</param>
        public static int GetOrMake(DocumentProperties properties)
        {
            if (properties == null)
            {
                throw new ArgumentNullException("properties");
            }

            // The name match is exact and case-sensitive, and SingleOrDefault throws if more than
            // one property carries this name.
            var reqIdCounter = properties.Cast<DocumentProperty>().SingleOrDefault(m =>
                string.Equals(m.Name, ID_COUNTER_PROPERTY));

            if (reqIdCounter == null)
            {
                int IDcounter = 1;
                // The false argument stores the property as a plain value, not linked to document
                // content.
                properties.Add(ID_COUNTER_PROPERTY, false, 
                    MsoDocProperties.msoPropertyTypeNumber, IDcounter);

                return IDcounter;
            }

            return (int)reqIdCounter.Value;
        }

        public static int GetNext(DocumentProperties properties)
        {
            if (properties == null)
            {
                throw new ArgumentNullException("properties");
            }

            var reqIdCounter = properties.Cast<DocumentProperty>().SingleOrDefault(m =>
                string.Equals(m.Name, ID_COUNTER_PROPERTY));
            // GetNext never creates the counter, so GetOrMake has to run first.
            if (reqIdCounter == null)
            {
                throw new InvalidOperationException("Requirement ID counter property not found.");
            }

            // Returns the value from before the increment: if the property holds 5, the call
            // returns 5 and stores 6.
            int currentCounter = (int)reqIdCounter.Value;
            reqIdCounter.Value = currentCounter + 1;
            return currentCounter;
        }

        public static void Reset(DocumentProperties properties)
        {
            if (properties == null)
            {
                throw new ArgumentNullException("properties");
            }

            var reqIdCounter = properties.Cast<DocumentProperty>().SingleOrDefault(m =>
                string.Equals(m.Name, ID_COUNTER_PROPERTY));

            // After this, the next GetNext returns 1 again.
            reqIdCounter.Value = 1;
        }

        public static void CleanReqIdCounterData(DocumentProperties properties)
        {
            if (properties == null)
            {
                throw new ArgumentNullException("properties");
            }

            var reqIdCounter = properties.Cast<DocumentProperty>().SingleOrDefault(m =>
                string.Equals(m.Name, ID_COUNTER_PROPERTY));

            // If no such property exists, nothing is deleted.
            reqIdCounter?.Delete();
        }
    }
}
