using System;
using BrataTo.Common.RequirementMarking;

namespace BrataTo.Common.Main.Views
{
    /// <summary>
    /// Ribbon-facing helpers that forward to the controller's marking option provider and eraser,
    /// so ribbon callbacks work with option indexes only.
    /// </summary>
    internal static class RibbonControllerExtensions
    {
        /// <summary>
        /// Finds the first enabled option from the <see cref="RibbonController"/>'s <see cref="IMarkingOptionProvider"/>.
        /// </summary>
        /// <returns>The index of the first enabled option, or -1 if none is enabled.</returns>
        private static int FindBestOption(this RibbonController controller) // Exentension methods outside of the class itself must remain static
        {
            var provider = controller.MarkingOptionProvider;
            // Options are scanned in index order, so the lowest enabled index wins; with an option
            // count of zero the loop never runs and -1 is returned.
            for (int index = 0; index < provider.OptionCount; index++)
            {
                if (provider.GetEnabled(index))
                    return index;
            }
            // We will NOT return a default option to mark, since the results could vary wildly between requirement syntaxes.
            return -1; 
        }
        /// <summary>
        /// Determines whether <see cref="RibbonController"/> has at least one enabled marking option.
        /// </summary>
        /// <returns>A Boolean value denoting whether there exists a marking option that is enabled.</returns>
        public static bool HasBestOption(this RibbonController controller)
        {
            // Any index found is zero or greater, so this is true exactly when some option is
            // enabled.
            return FindBestOption(controller) >= 0;
        }

        /// <summary>
        /// The valid indexes for the getters below run from 0 to this count minus one.
        /// </summary>
        public static int GetMarkOptionCount(this RibbonController controller)
        {
            return controller.MarkingOptionProvider.OptionCount;
        }
        public static bool GetMarkOptionEnabled(this RibbonController controller, int index)
        {
            return controller.MarkingOptionProvider.GetEnabled(index);
        }
        public static string GetMarkOptionLabel(this RibbonController controller, int index)
        {
            return controller.MarkingOptionProvider.GetLabel(index);
        }
        public static string GetMarkOptionTooltip(this RibbonController controller, int index)
        {
            return controller.MarkingOptionProvider.GetTooltip(index);
        }
        public static void ExecuteBestMarkOption(this RibbonController controller)
        {
            int bestIndex = FindBestOption(controller);
            // When no option is enabled, bestIndex is -1 and is passed on unchanged, so callers
            // can check HasBestOption first.
            controller.MarkingOptionProvider.MarkWithOption(bestIndex);
        }
        public static void ExecuteSelectedMarkOption(this RibbonController controller, int index)
        {
            // The index is forwarded without a range check; the provider decides how out-of-range
            // values are handled.
            controller.MarkingOptionProvider.MarkWithOption(index);
        }

        /// <summary>
        /// Currently equivalent to calling <see cref="RibbonController.MarkingEraser"/>'s <see cref="IEraser.EraseSelectedMarks"/>
        /// </summary>
        public static void EraseSelectedMarks(this RibbonController controller)
        {
            controller.MarkingEraser.EraseSelectedMarks();
        }
        /// <summary>
        /// Currently equivalent to calling <see cref="RibbonController.MarkingEraser"/>'s <see cref="IEraser.EraseAllMarks"/>
        /// </summary>
        public static void EraseAllMarks(this RibbonController controller)
        {
            controller.MarkingEraser.EraseAllMarks();
        }
    }
}
