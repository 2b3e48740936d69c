using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DevComponents.AdvTree;
using DevComponents.DotNetBar;
using BrataTo.Analysis.Units;
using BrataTo.Common.Utils;

namespace BrataTo.Common.Analysis.UnitAnalysis
{
    /// <summary>
    /// Represents a parent Node within the tvUnitResults AdvTree.
    /// This Node represents a unit type header row.
    /// </summary>
    public sealed class UnitTypeNode : Node
    {
        private readonly string _type;
        private readonly int _unitCount;
        private readonly ElementStyle _unitTypeStyle;

        /// <summary>
        /// The values are used only to build the row text once. Nothing updates the text later.
        /// </summary>
        public UnitTypeNode(string type, int unitCount, ElementStyle unitTypeStyle)
        {
            _type = type;
            _unitCount = unitCount;
            _unitTypeStyle = unitTypeStyle;

            Cells.Add(new Cell());
            FullRowBackground = true;
            DragDropEnabled = false;
            Editable = false; // Editable = true to enable checkbox.
            NodesIndent = 0; // do not show indentation of first cell.
            Selectable = true;
            Style = _unitTypeStyle;
            // With type "Length" and a count of 3, the row reads "Length    |    3 Units".
            Cells[0].Text = $"{_type}    |    {_unitCount} Units";
            Name = "unitTypeNode";
        }
    }

    /// <summary>
    /// Represents a unit header node within the tvUnitResults AdvTree.
    /// This Node represents a unit header row.
    /// </summary>
    public sealed class UnitNode : Node
    {
        private readonly FoundUnit _foundUnit;
        private readonly ElementStyle _unitStyle;
        private readonly ElementStyle _unitCountStyle;
        private readonly ElementStyle _requirementStyle;

        /// <summary>
        /// Builds the unit row and all its requirement child rows at construction.
        /// </summary>
        public UnitNode(FoundUnit foundUnit, 
            ElementStyle unitStyle, 
            ElementStyle unitCountStyle, 
            ElementStyle requirementStyle,
            Dictionary<string, BrataTo.Analysis.Requirement> requirements)
        {
            _foundUnit = foundUnit;
            _unitStyle = unitStyle;
            _unitCountStyle = unitCountStyle;
            _requirementStyle = requirementStyle;

            Cells.Add(new Cell());
            Cells.Add(new Cell());
            FullRowBackground = true;
            DragDropEnabled = false;
            Editable = false; // Editable = true to enable checkbox.
            NodesIndent = 0; // do not show indentation of first cell.
            Selectable = true;
            Style = _unitStyle;
            Cells[0].Text = _foundUnit.Unit.Name;
            // Uses the invariant culture so the count reads the same under any Office locale.
            Cells[1].Text = _foundUnit.RequirementUnitMatches.Count.ToString(CultureInfo.InvariantCulture);
            Cells[1].StyleNormal = _unitCountStyle;
            Name = "unitNode";

            // Adds one child row per match, in match order, so the count in Cells[1] equals the
            // number of children.
            foreach (var requirement in _foundUnit.RequirementUnitMatches)
            {
                // The indexer throws KeyNotFoundException if a match's OfficeId is missing, so
                // every matched requirement must be in the dictionary.
                var reqNode = new RequirementNode(requirement, _requirementStyle, requirements[requirement.OfficeId]);
                Nodes.Add(reqNode);
            }
        }
    }

    /// <summary>
    /// Represents a requirement within the tvUnitResults AdvTree.
    /// This Node represents a requirement row.
    /// </summary>
    public sealed class RequirementNode : Node
    {
        private readonly RequirementUnitMatch _requirementUnitMatch;
        private readonly ElementStyle _requirementStyle;

        public RequirementNode(RequirementUnitMatch requirementUnitMatch, ElementStyle requirementStyle, BrataTo.Analysis.Requirement requirement)
        {
            _requirementUnitMatch = requirementUnitMatch;
            _requirementStyle = requirementStyle;

            Cells.Add(new Cell());
            FullRowBackground = true;
            DragDropEnabled = false;
            Editable = false; // Editable = true to enable checkbox.
            NodesIndent = 0; // do not show indentation of first cell.
            Tag = requirementUnitMatch; // so editor can mark up rmatching text
            Style = _requirementStyle;
            Cells[0].Text = ResultTextProcessor.GetRequirementNodeDisplayText(requirement);
            Name = "requirementNode";
        }
    }

    /// <summary>
    /// Exposes a fixed list that holds a single unit system.
    /// </summary>
    public static class UnitClient
    {
        static readonly List<UnitSystem> UnitSystems = new List<UnitSystem>
        {
            new UnitSystem {Id = 0, Name = "International System of Units(SI)"}
        };
        public static Dictionary<string, UnitSystem> GetAllUnitSystems()
        {
            // Builds a new dictionary on each call, keyed by name, so callers can change it
            // without touching the list. Duplicate names would make ToDictionary throw.
            return UnitSystems.ToDictionary(x => x.Name, x => x);
        }
    }
}
