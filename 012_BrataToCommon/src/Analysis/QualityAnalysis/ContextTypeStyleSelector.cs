using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace BrataTo.Common.Analysis.QualityAnalysis
{
    public class StyleMapping
    {
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Type ContextType { get; set; }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Style Style { get; set; }
    }

    /// <summary>
    /// This collection must support a content property and
    /// the content can't be a collection itself.  So, I need
    /// to create this to hold onto the styles.
    /// </summary>
   [ContentProperty("Mappings")]
    public class ContextTypeStyleSelector : StyleSelector
    {
        /// <summary>
        /// Get-only so XAML adds mappings into this list as the content property rather than
        /// replacing it.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public List<StyleMapping> Mappings { get; } = new List<StyleMapping>();

        public override Style SelectStyle(object item, DependencyObject container)
        {
            // Returning null leaves the container without a selected style.
            if (item == null)
                return null;

            Type itemType = item.GetType();

            foreach (StyleMapping mapping in Mappings)
            {
                // Exact type equality, so an item whose type derives from a mapped type gets no
                // style; the first matching mapping in list order wins over later duplicates.
                if (itemType == mapping.ContextType)
                    return mapping.Style;
            }

            // No mapping matched, so no style is applied.
            return null;
        }
    }
}
