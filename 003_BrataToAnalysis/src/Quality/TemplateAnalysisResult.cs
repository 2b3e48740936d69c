/*
 * Carries the result of matching one requirement against the EARS templates: the family and
 * template, the text span for each section, and any template problems. PopulateComponentData turns
 * Sections into EarsComponentData rows by cutting each span out of the requirement text. Both
 * IsSelected properties raise PropertyChanged so bound views can follow selection. Members marked
 * JsonIgnore are derived or view state and are skipped by System.Text.Json.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Collections.ObjectModel;
using BrataTo.Controls;

namespace BrataTo.Analysis.Quality
{
    public class TemplateAnalysisResult : INotifyPropertyChanged
    {
        /// <summary>
        /// Parts of the requirement text which apply in each template section
        /// </summary>
        private ObservableCollection<EarsComponentData> _componentData = new ObservableCollection<EarsComponentData>();

        /// <summary>
        /// Exposes the same collection object throughout, and only PopulateComponentData changes
        /// its contents. Bindings made once therefore keep working after the collection is
        /// repopulated.
        /// </summary>
        [JsonIgnore]
        public ObservableCollection<EarsComponentData> ComponentData => _componentData;

        /// <summary>
        /// The BrataTo Requirement object associated with this template analysis result
        /// </summary>
        public Requirement Requirement { get; set; }

        /// <summary>
        /// The identified requirement family
        /// </summary>
        public string Family { get; set; }

        /// <summary>
        /// The identified template within the family
        /// </summary>
        public string Template { get; set; }

        /// <summary>
        /// Description of the template, to be used as a tooltip
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// The component spans defined on this requirement
        /// </summary>
        public List<TemplateSection> Sections { get; set; } = new List<TemplateSection>();

        /// <summary>
        /// Problems detected with the identified template
        /// </summary>
        public List<TemplateProblem> Problems { get; set; } = new List<TemplateProblem>();

        /// <summary>
        /// Does this requirement follow the EARS template?
        /// </summary>
        public bool IsCompliant { get; set; }
        /// <summary>
        /// Maps the exact, case-sensitive Template string to display text from FormResources. Any
        /// other value, including null or an empty string, gets the fixed non-compliance message.
        /// </summary>
        [JsonIgnore]
        public string Name
        {
            get
            {
                switch (Template)
                {
                    case "Ubiquitous": return FormResources.EarsDropdown_UbiquitousText;
                    case "Event-Driven": return FormResources.EarsDropdown_EventDrivenText;
                    case "Optional Feature": return FormResources.EarsDropdown_OptionalFeatureText;
                    case "State-Driven": return FormResources.EarsDropdown_StateDrivenText;
                    case "Unwanted Behaviors": return FormResources.EarsDropdown_UnwantedText;
                    case "Complex": return FormResources.EarsDropdown_ComplexText;
                    default: return "This requirement does not comply to any EARS template. This could be caused by having multiple sentences in the requirement.";
                }
            }
        }

        /// <summary>
        /// Plain concatenation in which a null part becomes empty. For example, a null Family with
        /// Template "Complex" gives " - Complex".
        /// </summary>
        [JsonIgnore]
        public string TemplateLabel => Family + " - " + Template;

        /// <summary>
        /// Clears first so repeated calls do not stack rows; the ObservableCollection raises a
        /// reset and then one add per section. An empty Template leaves the collection empty, but a
        /// null Template skips this early return.
        /// </summary>
        public void PopulateComponentData(string reqText)
        {
            _componentData.Clear();
            if (Template == "")
                return;

            foreach (var c in Sections)
            {
                // reqText must be the text the spans were measured on, because Substring throws
                // ArgumentOutOfRangeException if a span runs past its end. Example: for "The
                // system shall beep", a section named system with start 4 and length 6 yields
                // component "<system>" and value "system".
                var reqSpan = reqText.Substring(c.Span.Start, c.Span.Length);
                _componentData.Add(new EarsComponentData(
                    "<" + c.Name + ">",
                    reqSpan,
                    c.Span));
            }
        }

        /// <summary>
        /// View state only. The setter raises PropertyChanged just when the value changes, so
        /// setting the same value sends no notification.
        /// </summary>
        bool _isSelected;
        [JsonIgnore]
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (value != _isSelected)
                {
                    _isSelected = value;
                    OnPropertyChanged(nameof(IsSelected));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        void OnPropertyChanged([CallerMemberName] string info = "") { PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info)); }
    }

    public class TemplateSection
    {
        public string Name { get; set; }
        public Span Span { get; set; }
    }

    public class TemplateProblem
    {
        public string Message { get; set; }
        public ETemplateProblemSeverity Severity { get; set; }

        public List<Span> Spans { get; set; }
    }

    /// <summary>
    /// One row of ComponentData: the section label, the text it covers and its span. These are
    /// fixed at construction, and only IsSelected can change.
    /// </summary>
    public class EarsComponentData : INotifyPropertyChanged
    {
        bool _isSelected;

        public string Component { get; }
        public string Value { get; }
        public Span Span { get; }
        public EarsComponentData(string component, string value, Span span)
        {
            Component = component;
            Value = value;
            Span = span;
        }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (value != _isSelected)
                {
                    _isSelected = value;
                    OnPropertyChanged(nameof(IsSelected));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        void OnPropertyChanged([CallerMemberName] string info = "")
        { PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info)); }
    }
}
