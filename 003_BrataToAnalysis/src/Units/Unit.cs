using System;
using System.Collections.Generic;
using System.Linq;

namespace BrataTo.Analysis.Units
{
    /// <summary>
    /// Represents a measurement unit.
    /// </summary>
    [Serializable]
    public class Unit : IEquatable<Unit>
    {
        /// <summary>
        /// The unique identifier for the unit.
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// The canonical name of the unit.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The unit span containing the start and end character positions in the requirement text.
        /// </summary>
        public Span span { get; }

        /// <summary>
        /// The physical quantity the unit represents (e.g., Length, Mass).
        /// </summary>
        public string QuantityType { get; set; }

        /// <summary>
        /// The abbreviations for the unit.
        /// </summary>
        public List<string> Abbreviations { get; set; }

        /// <summary>
        /// Indicates whether the unit is enabled for analysis.
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// The UnitSystems linked to the unit.
        /// </summary>
        public List<UnitSystem> UnitSystems { get; set; }

        /// <summary>
        /// Determines whether the specified unit is equal to the current unit.
        /// </summary>
        /// <param name="other">The unit to compare with the current unit.</param>
        /// <returns>True if the specified unit is equal to the current unit; otherwise, false.</returns>
        public bool Equals(Unit other)
        {
            // Abbreviations and UnitSystems must be non-null on both units, because SequenceEqual
            // throws on null. List order matters.
            if (other == null) return false;

            // The span is not compared, so units found at different positions are equal when their
            // definitions match. UnitSystem items are compared with UnitSystem.Equals.
            return Id == other.Id &&
                   Name == other.Name &&
                   QuantityType == other.QuantityType &&
                   Enabled == other.Enabled &&
                   Abbreviations.SequenceEqual(other.Abbreviations) &&
                   UnitSystems.SequenceEqual(other.UnitSystems);
        }

        /// <summary>
        /// Returns a string that represents the current unit.
        /// </summary>
        /// <returns>A string that represents the current unit.</returns>
        public override string ToString()
        {
            // The lists are formatted with List.ToString, which prints the type name rather than
            // the items.
            return $"{Name} ({Id}, {QuantityType}, {Abbreviations}, {Enabled}, {UnitSystems})";
        }
    }
}
