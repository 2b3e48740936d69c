using System;

namespace BrataTo.Common.RequirementMarking
{
    /// <summary>The ways the current selection can be marked (the ribbon's mark menu).</summary>
    public interface IMarkingOptionProvider
    {
        event EventHandler OptionsChanged;

        int OptionCount { get; }

        bool GetEnabled(int index);

        string GetLabel(int index);

        string GetTooltip(int index);

        /// <summary>-1 marks with the first enabled option.</summary>
        void MarkWithOption(int index);
    }
}
