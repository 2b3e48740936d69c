/*
 * Validation rule for term input. It normalises the text with MakeComparisonKey, rejects an empty
 * key, and rejects a key that equals the PhraseFirstCharLower of any entry in GlossaryTerms.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows.Controls;
using BrataTo.Controls.Config.ViewModels;


namespace BrataTo.Controls.Config
{
    public class GlossaryTermValidator : ValidationRule
    {
        /// <summary>
        /// GlossaryTermEditDialog fills this with every entry except the one being edited.
        /// </summary>
        public ObservableCollection<GlossaryResourceModel> GlossaryTerms
        {
            get;
            set;
        }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            string key = GlossaryResourceModel.MakeComparisonKey(value as string);

            if(string.IsNullOrEmpty(key))
            {
                return new ValidationResult(false, "Term cannot be empty.");
            }
            else if (GlossaryTerms.Any(x => x.PhraseFirstCharLower == key))
            {
                return new ValidationResult(false, "Term already exists in the glossary. Please edit the existing term or enter a different term.");
            }
            return ValidationResult.ValidResult;
        }
    }
}
