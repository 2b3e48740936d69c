using System;

namespace BrataTo.Analysis.Units
{
    /// <summary>
    /// Represents a unit system.
    /// </summary>
    [Serializable]
    public class UnitSystem : IEquatable<UnitSystem>
    {
        /// <summary>
        /// The unique identifier for the unit system.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// The name of the unit system.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Determines whether the specified UnitSystem is equal to the current UnitSystem.
        /// </summary>
        /// <param name="other">The UnitSystem to compare with the current UnitSystem.</param>
        /// <returns>True if the specified UnitSystem is equal to the current UnitSystem; otherwise, false.</returns>
        public bool Equals(UnitSystem other)
        {
            // A null argument returns false.
            if (other == null) return false;

            // Equal only when both Name, compared ordinally, and Id match.
            return Name == other.Name && Id == other.Id;
        }

        /// <summary>
        /// Returns a string that represents the current unit.
        /// </summary>
        /// <returns>A string that represents the current unit.</returns>
        public override string ToString()
        {
            // Name "Metric" with Id 1 gives "Metric (1)".
            return $"{Name} ({Id})";
        }

    }
}
