/*
 * Checks a candidate phrase against two lists supplied by the dialog that owns the rule: the
 * model's own phrases and the phrases of related exclusion models. Both properties must be
 * assigned before Validate runs.
 */
using BrataTo.Controls.Config.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows.Controls;

namespace BrataTo.Controls.Config
{
    public class PhraseValidationRule : ValidationRule
    {
        private ObservableCollection<string> _phrasesObservable;
        public ObservableCollection<string> PhrasesObservable
        {
            get { return _phrasesObservable; }
            set { _phrasesObservable = value; }
        }
        private List<PhrasePatternResourceModel> _exclusionModels;
        public List<PhrasePatternResourceModel> ExclusionModels
        {
            get => _exclusionModels;
            set => _exclusionModels = value;
        }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // Null and whitespace-only values fail before trimming, so "   " is reported as empty.
            if (value == null || String.IsNullOrWhiteSpace((string)value))
            {
                return new ValidationResult(false, "Phrase cannot be empty.");
            }

            string text = ((string)value)?.Trim();

            // The own-list check ignores case, so " Foo " is trimmed to "Foo" and rejected if the
            // list holds "foo".
            if (PhrasesObservable.Any(phrase => string.Equals(phrase, text, StringComparison.OrdinalIgnoreCase)))
            {
                return new ValidationResult(false, "Phrase already present in list.");
            }

            // This check uses each model's Phrases.Contains rather than the case-insensitive
            // comparison above; the first matching model's Alias goes into the message.
            PhrasePatternResourceModel exclusionPresent = ExclusionModels.FirstOrDefault(m => m.Phrases.Contains(text));
            if (exclusionPresent != null)
            {
                string alias = exclusionPresent.Alias;
                return new ValidationResult(false, $"Phrase already present in related list: {alias}");
            }
            return ValidationResult.ValidResult;
        }
    }
}
