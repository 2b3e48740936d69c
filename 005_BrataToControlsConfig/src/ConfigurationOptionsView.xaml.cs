/*
 * Code-behind for a WPF window that edits the unit settings of an AnalysisConfigurationModel data
 * context. Its handlers add, remove and reset units in UnitConsistency, and add or remove
 * abbreviations of the unit selected in UnitGrid. Each unit handler does nothing while the data
 * context is not that model, because Units then yields null. OK sets DialogResult to true, which
 * closes a window shown with ShowDialog.
 */
using System;
using System.Windows;
using BrataTo.Controls.Config.ViewModels;

namespace BrataTo.Controls.Config
{
    /// <summary>
    /// Interaction logic for ConfigurationOptionsView.xaml: the configuration editor. Its data
    /// context is an AnalysisConfigurationModel; OK closes it with a true result.
    /// </summary>
    public partial class ConfigurationOptionsView : Window
    {
        public ConfigurationOptionsView()
        {
            InitializeComponent();
        }

        private UnitConsistencyEntityModel Units => (DataContext as AnalysisConfigurationModel)?.UnitConsistency;

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        /// <summary>
        /// A new unit gets a fresh id; the writer adds it to the entity and the resource list.
        /// </summary>
        private void AddUnit_Click(object sender, RoutedEventArgs e)
        {
            if (Units != null)
            {
                // A new unit gets a fresh Guid and starts enabled with an empty quantity type. It
                // is then selected and scrolled into view so it can be edited at once.
                UnitResourceModel unit = new UnitResourceModel(Guid.NewGuid()) { Name = "New unit", QuantityType = "", Enabled = true };
                Units.Units.Add(unit);
                UnitGrid.SelectedItem = unit;
                UnitGrid.ScrollIntoView(unit);
            }
        }

        private void RemoveUnit_Click(object sender, RoutedEventArgs e)
        {
            if (Units != null && UnitGrid.SelectedItem is UnitResourceModel unit)
            {
                Units.Units.Remove(unit);
            }
        }

        private void ResetUnits_Click(object sender, RoutedEventArgs e)
        {
            Units?.ResetUnitsDefault();
        }

        private void AddAbbreviation_Click(object sender, RoutedEventArgs e)
        {
            // Blank input, or an abbreviation the unit already contains, is ignored, so the same
            // text is not added twice. The box is cleared only when something was added.
            string abbreviation = NewAbbreviationBox.Text.Trim();
            if (UnitGrid.SelectedItem is UnitResourceModel unit && abbreviation.Length > 0 && !unit.Abbreviations.Contains(abbreviation))
            {
                unit.Abbreviations.Add(abbreviation);
                NewAbbreviationBox.Clear();
            }
        }

        private void RemoveAbbreviation_Click(object sender, RoutedEventArgs e)
        {
            // Needs both a selected unit and a selected abbreviation, so nothing happens while
            // either list has no selection.
            if (UnitGrid.SelectedItem is UnitResourceModel unit && AbbreviationList.SelectedItem is string abbreviation)
            {
                unit.Abbreviations.Remove(abbreviation);
            }
        }
    }
}
