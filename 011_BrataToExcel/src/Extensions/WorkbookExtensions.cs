/*
 * Stores an XML string as a custom XML part of an Excel workbook and records that part's ID in a
 * custom document property under a caller-given name, so the part can later be read back or
 * deleted by that name alone. Saving writes the part first and then creates the property. If
 * adding the property throws, the existing property's value is overwritten instead. Reading and
 * deleting find the property, then select the part by the ID it holds, and swallow any failure.
 */
using log4net;
using log4net.Repository.Hierarchy;
using Microsoft.Office.Interop.Excel;
using Microsoft.Office.Tools.Excel;
using System;
using System.Runtime.InteropServices;
using System.Linq;

namespace BrataTo.Excel.Extensions
{
    using Excel = Microsoft.Office.Interop.Excel;

    internal static class WorkbookExtensions
    {
        public static void AddCustomXmlPart(this Excel.Workbook workbook, string xmlString, string customXMLPartName)
        {
            Microsoft.Office.Core.CustomXMLPart xmlValuesPart = workbook.CustomXMLParts.Add(xmlString);

            try
            {
                workbook.CustomDocumentProperties.Add(
                    Name: customXMLPartName,
                    LinkToContent: false,
                    Type: Microsoft.Office.Core.MsoDocProperties.msoPropertyTypeString,
                    Value: xmlValuesPart.Id);
                Microsoft.Office.Core.DocumentProperty addedProperty = workbook.CustomDocumentProperties[customXMLPartName];
            }
            catch (Exception)
            {
                // A property with this name most likely already exists, so it is pointed at the
                // new part instead.
                workbook.CustomDocumentProperties[customXMLPartName].Value = xmlValuesPart.Id;
            }
            finally
            {
                // Release the COM object to avoid memory leaks
                if (xmlValuesPart != null) BrataTo.Common.Utils.ComUtils.ReleaseComObjects(xmlValuesPart);
            }
        }

        public static void DeleteCustomXMLPart(this Excel.Workbook workbook, string customXMLPartName)
        {
            // Try to find the custom XML part the user defined.
            try
            {
                // If no property has this name, indexing throws and the outer catch makes the call
                // do nothing.
                dynamic customDocumentProperty = workbook.CustomDocumentProperties[customXMLPartName];

                // The inner catch lets the property still be deleted when the part with the stored
                // ID is missing or can't be removed.
                try
                {
                    Microsoft.Office.Core.CustomXMLPart xmlValuesPart =
                            (Microsoft.Office.Core.CustomXMLPart)workbook.CustomXMLParts.SelectByID(customDocumentProperty.Value);
                    // Delete the custom xml part from the document.
                    xmlValuesPart.Delete();
                }
                catch { }

                // Delete the custom xml property from the workbook.
                customDocumentProperty.Delete();
            }
            catch { }
        }

        public static string GetCustomXMLPartXml(this Excel.Workbook workbook, string customXMLPartName)
        {
            try
            {
                // A missing property, or a part that can't be selected or read, ends in the catch
                // and yields null rather than an exception.
                var CustomXmlPart = (Microsoft.Office.Core.CustomXMLPart)workbook.CustomXMLParts
                        .SelectByID(workbook.CustomDocumentProperties[customXMLPartName].Value);

                return CustomXmlPart.XML;
            }
            catch
            {
                return null;
            }
        }
    }
}
