/*
 * Holds the state for one worksheet: its name bindings keyed by string, and its ID column, which
 * is stored as a worksheet custom property. The constructor reads the first property with that
 * name. Setting IdColumn creates, updates or deletes that property, then pushes the new column
 * range, or null when cleared, to every binding through UpdateVisibleId. The static helpers check
 * for or remove all such properties on any worksheet without a SheetBinding.
 */
using Microsoft.Office.Interop.Excel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BrataTo.Excel.NamedRanges
{
    internal sealed class SheetBinding
    {
        private const string ID_COLUMN_PROPERTY = "ID_COLUMN";
        /// <summary>
        /// Assigning a value equal to this to IdColumn clears the stored property instead of saving
        /// it.
        /// </summary>
        private const string DEFAULT_ID_VALUE = "";
        /// <summary>
        /// This is a limits the number of ID_COLUMN properties to just one.
        /// </summary>
        private CustomProperty _idColumnProperty;

        private string _idColumn;


        public SheetBinding(Microsoft.Office.Interop.Excel.Worksheet worksheet)
        {
            this.Worksheet = worksheet ?? throw new ArgumentNullException(nameof(worksheet));
            Bindings = new Dictionary<string, NameBinding>();

            _idColumnProperty = worksheet
                .CustomProperties
                .Cast<CustomProperty>()
                .FirstOrDefault(cp => string.Equals(cp.Name, ID_COLUMN_PROPERTY, StringComparison.Ordinal));

            // Stays null when the sheet has no such property.
            _idColumn = _idColumnProperty?.Value;

        }

        public Microsoft.Office.Interop.Excel.Worksheet Worksheet { get; }
        public string IdColumn

        {
            get => _idColumn;
            set
            {
                // Assigning the current value does nothing, so it neither writes the property nor
                // refreshes the bindings.
                if (!string.Equals(_idColumn, value, StringComparison.Ordinal))
                {
                    // Set the new ID column.
                    _idColumn = value;

                    // Empty values are used to clear the ID_COLUMN property.
                    if (string.Equals(DEFAULT_ID_VALUE, _idColumn, StringComparison.Ordinal))
                    {
                        // The delete is skipped when no property was ever saved. Bindings still
                        // get null so their visible IDs are cleared.
                        _idColumnProperty?.Delete();
                        _idColumnProperty = null;
                        foreach (var binding in Bindings.Values)
                            binding.UpdateVisibleId(null);
                        return;
                    }


                    if (_idColumnProperty == null)
                    {
                        // Save the ID_COLUMN property.
                        try
                        {
                            // If Add fails, the failure is logged and _idColumnProperty stays
                            // null. The in-memory value and the bindings are still updated, and
                            // the next change will try Add again.
                            _idColumnProperty = Worksheet.CustomProperties.Add(ID_COLUMN_PROPERTY, _idColumn);
                        }
                        catch (Exception ex)
                        {
                            _logger.Error("Unable to add ID_COLUMN property", ex);
                        }
                    }
                    else
                    {
                        _idColumnProperty.Value = _idColumn;
                    }

                    // Bindings need to be updated with visible IDs.
                    Range idColumnRange = this.Worksheet.Columns[_idColumn];
                    foreach (var binding in Bindings.Values)
                    {
                        binding.UpdateVisibleId(idColumnRange);
                    }
                }
            }
        }

        public Dictionary<string, NameBinding> Bindings { get; }

        public static bool HasIdColumnData(Microsoft.Office.Interop.Excel.Worksheet worksheet)
            => worksheet.CustomProperties
                    .Cast<CustomProperty>()
                    .Any(cp => string.Equals(cp.Name, ID_COLUMN_PROPERTY, StringComparison.Ordinal));

        /// <summary>
        /// Removes every property with that name, including any extra ones beyond the first, which
        /// the constructor ignores.
        /// </summary>
        public static void CleanIdColumnData(Microsoft.Office.Interop.Excel.Worksheet worksheet)
        {
            var idColumnProperties = worksheet.CustomProperties
                    .Cast<CustomProperty>()
                    .Where(cp => string.Equals(cp.Name, ID_COLUMN_PROPERTY, StringComparison.Ordinal));

            foreach (CustomProperty cp in idColumnProperties)
                cp.Delete();
        }

        private static readonly log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(SheetBinding));
    }
}
