// Stand-in for WPF's PresentationFramework, which Mono lacks: only the validation rule types that
// 005's phrase and term rules derive from, so that the tests can run them. Copied into the test
// output only.
using System.Globalization;

namespace System.Windows.Controls
{
    public abstract class ValidationRule
    {
        public abstract ValidationResult Validate(object value, CultureInfo cultureInfo);
    }

    public class ValidationResult
    {
        public ValidationResult(bool isValid, object errorContent)
        {
            IsValid = isValid;
            ErrorContent = errorContent;
        }

        public static ValidationResult ValidResult { get; } = new ValidationResult(true, null);

        public bool IsValid { get; }

        public object ErrorContent { get; }
    }
}
