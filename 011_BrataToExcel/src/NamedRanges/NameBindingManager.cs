/*
 * Keeps Excel workbook names that mark requirements bound to NameBinding objects, held both in a
 * workbook-wide dictionary keyed by Office id and in per-worksheet SheetBinding entries that must
 * stay in step. Marking creates names and bindings, while erasing or sheet edits unbind them.
 * Unbound names go to a recycle bin, so Excel undo can bring them back, and they are only deleted
 * when the bin is emptied by marking, erasing or saving. Workbook handlers for sheet changes,
 * sheet deletion and save rebind restored names, refresh ids and text, and persist per-name
 * properties in a custom XML part. Listeners learn of changes through the added, removed and
 * id-column events.
 */
using log4net;
using Microsoft.Office.Interop.Excel;
using BrataTo.Analysis;
using BrataTo.Common;
using BrataTo.Common.Extensions;
using BrataTo.Common.Model;
using BrataTo.Common.RequirementMarking;
using BrataTo.Excel.Extensions;
using BrataTo.Excel.RequirementMarking;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace BrataTo.Excel.NamedRanges
{
    using Excel = Microsoft.Office.Interop.Excel;

    internal sealed partial class NameBindingManager : IDisposable
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(NameBindingManager));

        // limits how many used columns are scanned when looking for a possible id column
        private const int MAX_ID_COLUMN_COUNT = 40;

        /// <summary>
        /// Matches a whole header text of "id", "identifier" or "identity", ignoring case.
        /// </summary>
        private static readonly Regex id_rgx = new Regex("^id((entifier)|(entity))?$", RegexOptions.Compiled | RegexOptions.IgnoreCase);
        /// <summary>
        /// Matches a whole header such as "No", "No.", "#", "Num." or "Id", optionally prefixed by
        /// "Req ", "Req. " or "Requirement ", ignoring case; for example "Req. No." matches.
        /// </summary>
        private static readonly Regex num_rgx = new Regex("^(req((\\.)|(uirement))? )?(no(\\.)?|#|num(\\.)?|id)$", RegexOptions.Compiled | RegexOptions.IgnoreCase);
        /// <summary>
        /// A header is accepted if any one of these patterns matches it.
        /// </summary>
        private static readonly IReadOnlyList<Regex> regexes = new List<Regex>() { id_rgx, num_rgx };

        // our copy of the workbook we are working with
        private readonly Excel.Workbook _workbook;

        // the settings model provides display configurations
        private readonly PerDocumentSettingsModel _settingsModel;

        // requirement Name bindings, keyed on Office requirement ID
        private readonly Dictionary<string, NameBinding> _bindings;

        // bindings for each sheet
        private readonly List<SheetBinding> _sheetBindings;

        // names that have been deleted but not permanently removed to allow for undo
        private readonly List<Excel.Name> _nameRecycleBin;
        private bool _disposedValue;


        /// <summary>
        /// Handlers receive the new NameBinding instances themselves, raised only when at least one
        /// binding was added.
        /// </summary>
        public event EventHandler<IReadOnlyList<DocumentRequirement>> RequirementsAdded;
        public event EventHandler<IReadOnlyList<Requirement>> RequirementsRemoved;

        /// <summary>
        /// Raised after SetWorksheetIDColumn stores a new column; visible ids are not recomputed
        /// there.
        /// </summary>
        public event EventHandler<EventArgs> IdColumnChanged;

        /// <summary>
        /// True when every binding has a display id, and also true when there are no bindings at
        /// all.
        /// </summary>
        public bool AllReqsHaveId => !_bindings.Any(binding => string.IsNullOrEmpty(binding.Value.Requirement.DisplayId));

        #region Event handlers

        /// <summary>
        /// The Saved flag is captured and restored so that restyling after a settings change does
        /// not mark the workbook as modified; other property changes do nothing.
        /// </summary>
        private void SettingsModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var save_state = _workbook.Saved;

            if (e.PropertyName == nameof(_settingsModel.BackgroundColorEnabled))
            {
                RefreshBackgroundState();
            }

            _workbook.Saved = save_state;
        }

        /// <summary>
        /// The style type follows the current background setting and is reapplied to every binding
        /// in the workbook.
        /// </summary>
        private void RefreshBackgroundState()
        {
            var type = _settingsModel.BackgroundColorEnabled
                ? NamedRangeType.Requirement
                : NamedRangeType.RequirementNoBackground;

            foreach (var name_binding in _bindings.Values)
            {
                name_binding.ApplyDisplayStyle(type);
            }
        }

        #endregion

        #region Naming

        /// <summary>
        /// Binds every requirement name whose reference is still valid, grouped by the index of the
        /// sheet it points to. Names are bound before anything else because the later steps look
        /// bindings up by id. If a name is already bound, Dictionary.Add throws on the duplicate
        /// key.
        /// </summary>
        public void BindExistingNames()
        {
            var save_state = _workbook.Saved;

            var bindings = new List<NameBinding>();

            var requirement_names_by_worksheet =
                _workbook.Names.Cast<Excel.Name>()
                    .Where(nm => nm.IsRequirement() && !nm.IsInvalidReference())
                    .GroupBy(nm => nm.RefersToRange.Worksheet.Index);

            foreach (var worksheet_names in requirement_names_by_worksheet)
            {
                var sheet_binding = GetOrCreateSheetBinding(worksheet_names.Key);  // worksheet.Index

                bindings.AddRange(BindToSheet(sheet_binding, [.. worksheet_names]));
            }

            // Stored properties are applied only to XML entries whose Name matches a key already
            // in the bindings, so this must run after binding.
            LoadNamedRangeProperties();

            RefreshRequirementData(bindings);

            RefreshBackgroundState();

            if (RequirementsAdded != null && bindings.Count > 0)
            {
                RequirementsAdded?.Invoke(this, bindings);
            }

            // Binding existing names only restyles ranges, so the workbook's earlier saved state
            // is restored.
            _workbook.Saved = save_state;
        }

        /// <summary>
        /// The id column is a column reference such as "C", later used as
        /// worksheet.Columns[idColumn]. A protected sheet throws before anything is stored, and a
        /// sheet binding is created if the sheet has none yet.
        /// </summary>
        public void SetWorksheetIDColumn(Excel.Worksheet worksheet, string idColumn)
        {
            if (worksheet == null)
                throw new ArgumentNullException(nameof(worksheet));

            if (worksheet.ProtectContents)
                throw new ProtectedItemException($"worksheet ({worksheet.Name})");

            GetOrCreateSheetBinding(worksheet.Index).IdColumn = idColumn;
            IdColumnChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Null when the sheet has no binding or no id column set.
        /// </summary>
        public string GetIdColumnName(Excel.Worksheet worksheet) =>
            GetSheetBinding(worksheet.Index)?.IdColumn;

        /// <summary>
        /// Returns the whole id column, for example all of column C for "C", or null when no column
        /// is set.
        /// </summary>
        public Excel.Range GetIdColumnRange(Excel.Worksheet worksheet)
        {
            var idColumn = GetIdColumnName(worksheet);

            return string.IsNullOrEmpty(idColumn)
                ? null
                : worksheet.Columns[idColumn, Type.Missing];
        }

        /// <summary>
        /// Returns null for an unknown id instead of throwing.
        /// </summary>
        public NameBinding Item(string requirementId)
        {
            _bindings.TryGetValue(requirementId, out var binding);

            return binding;
        }

        /// <summary>
        /// Copies the values, so the returned list does not follow later changes.
        /// </summary>
        public IReadOnlyList<NameBinding> GetAllItems() =>
            [.. _bindings.Values];

        /// <summary>
        /// An empty array when the sheet has no binding.
        /// </summary>
        public IReadOnlyList<NameBinding> GetAllItemsOnSheet(Excel.Worksheet worksheet)
        {
            if (worksheet == null)
                throw new ArgumentNullException(nameof(worksheet));

            return GetSheetBinding(worksheet.Index)?.Bindings.Values.ToArray()
                   ?? [];
        }

        /// <summary>
        /// Every distinct target sheet is checked for protection before any name is created, so a
        /// protected sheet leaves the workbook untouched. The name's Comment stores the style tag,
        /// and each new name gets a generated id. Unlike the other methods, this one does not
        /// restore the Saved flag.
        /// </summary>
        public IReadOnlyList<NameBinding> MarkRequirements(IReadOnlyList<Excel.Range> markLocations)
        {
            foreach (var worksheet in markLocations.Cast<Excel.Range>().Select(ml => ml.Worksheet).Distinct().ToArray())
            {
                if (worksheet.ProtectContents)
                    throw new ProtectedItemException($"worksheet ({worksheet.Name})");
            }


            // Emptying the bin permanently deletes earlier unbound names, so they can no longer be
            // restored by undo.
            EmptyRecycleBin();


            var background_type = _settingsModel.BackgroundColorEnabled
                ? NamedRangeType.Requirement
                : NamedRangeType.RequirementNoBackground;

            var names = new List<Excel.Name>(markLocations.Count);

            foreach (Excel.Range target_range in markLocations)
            {
                var name_id = NameUtilities.GenerateNameId();
                var name = _workbook.Names.Add(name_id, target_range, false, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
                name.Comment = background_type.Tag;

                names.Add(name);
            }

            var add_list = new List<NameBinding>(names.Count);

            foreach (var new_name in names)
            {
                var binding = GetOrCreateSheetBinding(new_name.RefersToRange.Worksheet.Index);

                var req = new NameBinding(new_name);
                req.ApplyDisplayStyle(background_type);

                // The binding is added to both the workbook map and the sheet map under the same
                // Office id; a repeated id makes Add throw.
                _bindings.Add(req.Requirement.OfficeId, req);
                binding.Bindings.Add(req.Requirement.OfficeId, req);
                add_list.Add(req);
            }

            RefreshRequirementData(add_list);

            if (RequirementsAdded != null && add_list.Count > 0)
            {
                RequirementsAdded?.Invoke(this, add_list);
            }

            return add_list;
        }

        /// <summary>
        /// The first pass checks protection for every known id before anything changes, and unknown
        /// ids are ignored in both passes. If an id appears twice, its second occurrence is skipped
        /// because it was already removed.
        /// </summary>
        public void EraseRequirementMarks(IReadOnlyList<string> requirementIds)
        {
            var save_state = _workbook.Saved;

            foreach (var id in requirementIds)
            {
                if (_bindings.TryGetValue(id, out var bnd))
                {
                    var sheet = bnd.NamedRange.RefersToRange.Worksheet;
                    if (sheet.ProtectContents)
                        throw new ProtectedItemException($"worksheet ({sheet.Name})");
                }
            }

            EmptyRecycleBin();

            var remove_list = new List<Requirement>();

            foreach (var reqId in requirementIds)
            {
                if (_bindings.TryGetValue(reqId, out var binding))
                {
                    if (_bindings.Remove(reqId))
                    {
                        var sheet_rid = binding.NamedRange.RefersToRange.Worksheet.Index;

                        // The two maps are expected to hold the same ids, and a mismatch throws
                        // after the workbook entry has already been removed.
                        if (!GetSheetBinding(sheet_rid).Bindings.Remove(reqId))
                            throw new InvalidOperationException("Id not found in sheet bindings.");

                        binding.Erase();
                        remove_list.Add(binding.Requirement);
                    }
                }
            }

            // The workbook stays saved only if it was saved and nothing was erased; for example,
            // saved = true with two ids erased gives false.
            _workbook.Saved = save_state && remove_list.Count == 0;

            if (remove_list.Count > 0)
                RequirementsRemoved?.Invoke(this, remove_list);
        }

        /// <summary>
        /// Only bindings on the target range's sheet are tested, each for intersection with the
        /// target.
        /// </summary>
        public IReadOnlyList<NameBinding> GetBindingsInRange(Excel.Range targetRange)
        {
            if (targetRange == null)
                throw new ArgumentNullException(nameof(targetRange));

            var sheet_bindings = GetAllItemsOnSheet(targetRange.Worksheet);

            return sheet_bindings?.Where(bnd => targetRange.IntersectsWith(bnd.NamedRange.RefersToRange))
                                 .ToArray()
                     ?? [];
        }

        /// <summary>
        /// Scans from the first used column up to rng.Column + min(Count, 40), inclusive. For a
        /// used range B:D (Column 2, Count 3), that is columns 2 to 5, B through E. Columns that
        /// intersect any requirement range on the sheet are left out.
        /// </summary>
        public IReadOnlyList<string> GetPossibleIdColumns(Excel.Worksheet worksheet)
        {
            var address_range = new List<string>();

            // use the worksheet's used cell range properties instead of the used column count
            // prevents us from wandering out into the wider world searching for an id column and using up resources
            var sheetRequirements = GetAllItemsOnSheet(worksheet);
            var rng = worksheet.UsedRange.Columns;
            var used_last_index = rng.Column + Math.Min(rng.Count, MAX_ID_COLUMN_COUNT);
            for (var colIndex = rng.Column; colIndex <= used_last_index; colIndex++)
            {
                Excel.Range col = worksheet.Columns[colIndex, Type.Missing];

                var hasRequirement = false;
                foreach (var req in sheetRequirements)
                {
                    if (req.NamedRange.RefersToRange.IntersectsWith(col))
                    {
                        hasRequirement = true;
                        break;
                    }
                }

                if (!hasRequirement)
                {
                    // A relative address such as "E:E" is cut at the colon to leave the column
                    // letters "E".
                    var address = col.get_AddressLocal(false, false);
                    address = address.Substring(0, address.IndexOf(':'));

                    address_range.Add(address);
                }
            }

            return address_range;
        }

        /// <summary>
        /// Reads only A1:J1 and returns the column letters of the first header cell matching either
        /// pattern. For example, "Req #" in B1 gives "B". Null is returned when no header matches.
        /// </summary>
        public static string DeduceIDColumnFromFirstRowText(Excel.Worksheet worksheet)
        {
            foreach (Excel.Range cell in worksheet.Range["A1", "J1"].Cells)
            {
                // Convert.ToString turns an empty cell's null Value2 into an empty string, which
                // is then skipped.
                string text = Convert.ToString(cell.Value2);
                if (!string.IsNullOrEmpty(text) && regexes.Any(r => r.IsMatch(text)))
                {
                    var address = cell.EntireColumn.get_AddressLocal(false, false);
                    if (address == null) return null;
                    var ix = address.IndexOf(':');
                    return ix < 0 ? address : address.Substring(0, ix);
                }
            }
            return null;
        }

        /// <summary>
        /// Matches on the sheet's current position Index. SingleOrDefault throws if two entries
        /// report the same index.
        /// </summary>
        private SheetBinding GetSheetBinding(int worksheetIndex) =>
            _sheetBindings.SingleOrDefault(entry => entry.Worksheet.Index == worksheetIndex);

        /// <summary>
        /// The worksheet is fetched by index even when a binding already exists; it is only used to
        /// build a new binding.
        /// </summary>
        private SheetBinding GetOrCreateSheetBinding(int worksheetIndex)
        {
            var binding = GetSheetBinding(worksheetIndex);

            Excel.Worksheet worksheet = _workbook.Worksheets[worksheetIndex];

            if (binding == null)
            {
                binding = new SheetBinding(worksheet);
                _sheetBindings.Add(binding);
            }

            return binding;
        }

        #endregion

        #region Workbook events

        /// <summary>
        /// Every binding on the sheet goes to the recycle bin, the sheet entry is dropped, and
        /// listeners are told which requirements were removed.
        /// </summary>
        private void Workbook_SheetBeforeDelete(object sheet)
        {
            var worksheet = (Excel.Worksheet)sheet;

            _logger.Info($"{worksheet.Name} before delete");

            var sheetBinding = GetSheetBinding(worksheet.Index);
            if (sheetBinding != null)
            {
                var remove_list = sheetBinding.Bindings.Values.ToArray();

                var deleted_requirements = DebindFromSheet(sheetBinding, remove_list);

                _sheetBindings.Remove(sheetBinding);

                RequirementsRemoved?.Invoke(this, deleted_requirements);
            }
        }

        /// <summary>
        /// Properties are written before the bin is emptied, while unbound names still exist. Any
        /// exception is logged at debug level and swallowed, and the save is not cancelled.
        /// </summary>
        private void Workbook_BeforeSave(bool SaveAsUI, ref bool Cancel)
        {
            try
            {
                StoreNamedRangeProperties();
                EmptyRecycleBin();
            }
            catch (Exception e)
            {
                _logger.Debug("Error occured during workbook pre-save.", e);
            }
        }

        /// <summary>
        /// Name changes are handled first, so bindings restored or dropped by this edit are current
        /// before ids and text are refreshed.
        /// </summary>
        private void Workbook_SheetChange(object sheet, Excel.Range targetRange)
        {
            var worksheet = (Excel.Worksheet)sheet;
            var worksheetIndex = worksheet.Index;

            _logger.Info($"{worksheet.Name} changed range {targetRange.Column}, {targetRange.Row}");

            HandleNameChanges(worksheet);
            HandleIdChanges(targetRange, worksheet);
            HandleTextChanges(targetRange, worksheet);
        }

        /// <summary>
        /// Only bindings whose range intersects the edited range re-read their text.
        /// </summary>
        private void HandleTextChanges(Excel.Range targetRange, Excel.Worksheet worksheet)
        {
            var sheetBinding = GetSheetBinding(worksheet.Index);

            if (sheetBinding != null)
            {
                foreach (var binding in sheetBinding.Bindings.Values)
                {
                    var reqRange = binding.NamedRange.RefersToRange;

                    if (targetRange.IntersectsWith(reqRange))
                    {
                        binding.UpdateText();
                    }
                }
            }
        }

        /// <summary>
        /// With an id column set, the edited part of that column is offered to every binding on the
        /// sheet, and nothing happens if the edit misses the column. Without an id column, each
        /// binding is given null.
        /// </summary>
        private void HandleIdChanges(Excel.Range targetRange, Excel.Worksheet worksheet)
        {
            var sheetBinding = GetSheetBinding(worksheet.Index);

            if (sheetBinding != null)
            {
                var idColumn = GetIdColumnRange(worksheet);

                if (idColumn != null)
                {
                    var targetCell = _workbook.Application.Intersect(idColumn, targetRange,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
                    if (targetCell != null)
                    {
                        foreach (var binding in sheetBinding.Bindings.Values)
                        {
                            binding.UpdateVisibleId(targetCell);
                        }
                    }
                }
                else
                {
                    foreach (var binding in sheetBinding.Bindings.Values)
                    {
                        binding.UpdateVisibleId(null);
                    }
                }
            }
        }

        /// <summary>
        /// A recycled name whose reference is valid again and points at this sheet, as after an
        /// undo, is rebound. A bound name whose reference has become invalid is moved to the bin.
        /// </summary>
        private void HandleNameChanges(Excel.Worksheet worksheet)
        {
            var worksheetIndex = worksheet.Index;

            var destroyedNames = new List<Excel.Name>();
            foreach (var requirementName in _nameRecycleBin)
            {
                if (requirementName.IsInvalidReference() == false)
                {
                    var sheetIndex = requirementName.RefersToRange.Worksheet.Index;
                    if (worksheetIndex == sheetIndex)
                    {
                        destroyedNames.Add(requirementName);
                    }
                }
            }

            // Removal happens in a separate loop because the bin cannot be changed while it is
            // being enumerated.
            foreach (var destroyedName in destroyedNames)
            {
                _nameRecycleBin.Remove(destroyedName);
            }


            var sheetBinding = GetSheetBinding(worksheetIndex);

            var addList = new List<NameBinding>();

            if (sheetBinding != null)
            {
                foreach (var binding in sheetBinding.Bindings.Values)
                {
                    if (binding.NamedRange.IsInvalidReference())
                    {
                        addList.Add(binding);
                    }
                }
            }

            // A sheet whose bindings were all removed may have no entry, so one is created before
            // rebinding.
            if (destroyedNames.Count > 0)
            {
                if (sheetBinding == null)
                {
                    sheetBinding = GetOrCreateSheetBinding(worksheetIndex);
                }

                var addedRequirements = BindToSheet(sheetBinding, destroyedNames);

                RefreshRequirementData(addedRequirements);

                RequirementsAdded?.Invoke(this, addedRequirements);
            }

            // The list is only filled when a sheet binding existed, so sheetBinding is not null
            // here.
            if (addList.Count > 0)
            {
                var deletedRequirements = DebindFromSheet(sheetBinding, addList);

                RequirementsRemoved?.Invoke(this, deletedRequirements);
            }
        }

        #endregion

        #region Binding toggles

        /// <summary>
        /// Adds each name to both maps, and a duplicate Office id makes Add throw. Text and ids are
        /// not refreshed here; callers run RefreshRequirementData afterwards.
        /// </summary>
        private IReadOnlyList<NameBinding> BindToSheet(SheetBinding sheetBinding, IReadOnlyList<Excel.Name> addedNames)
        {
            var debindList = new List<NameBinding>(addedNames.Count);

            foreach (var requirementName in addedNames)
            {
                var binding = new NameBinding(requirementName);
                _bindings.Add(binding.Requirement.OfficeId, binding);
                sheetBinding.Bindings.Add(binding.Requirement.OfficeId, binding);
                debindList.Add(binding);
            }

            return debindList;
        }

        /// <summary>
        /// Names are kept in the recycle bin instead of being deleted, so a later undo can make
        /// their reference valid and have HandleNameChanges rebind them.
        /// </summary>
        private IReadOnlyList<Requirement> DebindFromSheet(SheetBinding sheetBinding, IReadOnlyList<NameBinding> removalList)
        {
            var deletedRequirements = new List<Requirement>(removalList.Count);

            foreach (var debindItem in removalList)
            {
                _nameRecycleBin.Add(debindItem.NamedRange);
                _bindings.Remove(debindItem.Id);
                sheetBinding.Bindings.Remove(debindItem.Id);
                deletedRequirements.Add(debindItem.Requirement);
            }

            return deletedRequirements;
        }

        #endregion

        #region Named range methods

        /// <summary>
        /// Each binding re-reads its text and gets the id cells on its own rows, or null when the
        /// sheet has no id column.
        /// </summary>
        private void RefreshRequirementData(IEnumerable<NameBinding> addedBindings)
        {
            foreach (var binding in addedBindings)
            {
                binding.UpdateText();
                binding.UpdateVisibleId(GetIdRangeForName(binding.NamedRange));
            }
        }

        /// <summary>
        /// Deletes the workbook names for good; after this, undo cannot rebind them.
        /// </summary>
        private void EmptyRecycleBin()
        {
            // actually remove deleted names
            foreach (Excel.Name removeName in _nameRecycleBin)
            {
                removeName.Delete();
            }
            _nameRecycleBin.Clear();
        }

        /// <summary>
        /// Intersects the id column with the name's entire rows. For example, a name on B5:B6 with
        /// id column A gives A5:A6. The result is null when no id column is set.
        /// </summary>
        private Excel.Range GetIdRangeForName(Excel.Name name)
        {
            var req_range = name.RefersToRange;

            var sheet = req_range.Worksheet;

            var idColumn = GetIdColumnRange(sheet);

            return idColumn?.Application.Intersect(
                idColumn,
                req_range.EntireRow,
                Type.Missing,
                Type.Missing,
                Type.Missing,
                Type.Missing,
                Type.Missing,
                Type.Missing,
                Type.Missing,
                Type.Missing);
        }

        #endregion

        #region Custom properties

        private const string NAMED_RANGE_PROPERTIES_CUSTOM_XML_ID = "QVSNamedRangeProperties";

        /// <summary>
        /// Nothing happens when the workbook has no such part. Entries whose Name matches no
        /// current binding are skipped.
        /// </summary>
        private void LoadNamedRangeProperties()
        {
            var sourceXml = _workbook.GetCustomXMLPartXml(NAMED_RANGE_PROPERTIES_CUSTOM_XML_ID);

            if (sourceXml != null)
            {
                var inflate = XElement.Parse(sourceXml);

                foreach (var xmlNamedRange in inflate.Elements())
                {
                    var nodeReqName = xmlNamedRange.Element("Name").Value;
                    if (_bindings.TryGetValue(nodeReqName, out var namedRange))
                    {
                        namedRange.Deserialize(xmlNamedRange);
                    }
                }
            }
        }

        /// <summary>
        /// The whole part is replaced on each save, and bindings that serialize to null add no
        /// entry.
        /// </summary>
        private void StoreNamedRangeProperties()
        {
            var wrapElem = new XElement(NAMED_RANGE_PROPERTIES_CUSTOM_XML_ID);
            foreach (var namedRange in _bindings.Values)
            {
                var xml = namedRange.Serialize();

                if (xml != null)
                {
                    wrapElem.Add(xml);
                }
            }

            _workbook.DeleteCustomXMLPart(NAMED_RANGE_PROPERTIES_CUSTOM_XML_ID);
            _workbook.AddCustomXmlPart(wrapElem.ToString(), NAMED_RANGE_PROPERTIES_CUSTOM_XML_ID);
        }

        #endregion

        /// <summary>
        /// Works without a manager instance. The part is deleted, and then, for each
        /// NamedRangeProperty entry whose Name matches an existing workbook name, that name's
        /// background is reset from the stored entry.
        /// </summary>
        public static void CleanNamedRangePropertyData(Excel.Workbook workbook)
        {
            var sourceXml = workbook.GetCustomXMLPartXml(NAMED_RANGE_PROPERTIES_CUSTOM_XML_ID);

            workbook.DeleteCustomXMLPart(NAMED_RANGE_PROPERTIES_CUSTOM_XML_ID);

            if (sourceXml != null)
            {
                var inflate = XElement.Parse(sourceXml);

                var namedRangeProperties = inflate.Elements("NamedRangeProperty").ToArray();

                foreach (var xmlNamedRange in namedRangeProperties)
                {
                    var nodeReqName = xmlNamedRange.Element("Name").Value;

                    var nm = workbook.Names.Cast<Excel.Name>().FirstOrDefault(n => n.Name == nodeReqName);
                    if (nm != null)
                    {
                        NameBinding.ResetBackground(nm, xmlNamedRange);
                    }
                }
            }
        }

        /// <summary>
        /// Clears the style of every bound range while keeping the workbook's saved state.
        /// </summary>
        public void ClearBackground()
        {
            var save_state = _workbook.Saved;

            foreach (var bnd in _bindings.Values)
            {
                bnd.ClearStyle(bnd.NamedRange.RefersToRange);
            }

            _workbook.Saved = save_state;
        }
    }
}
