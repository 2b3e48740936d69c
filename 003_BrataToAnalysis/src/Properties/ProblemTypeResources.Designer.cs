namespace BrataTo.Analysis.Properties {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class ProblemTypeResources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal ProblemTypeResources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("BrataTo.Analysis.Properties.ProblemTypeResources", typeof(ProblemTypeResources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string CrossReferencingPronounsDescription {
            get {
                return ResourceManager.GetString("CrossReferencingPronounsDescription", resourceCulture);
            }
        }
        
        internal static string CrossReferencingPronounsName {
            get {
                return ResourceManager.GetString("CrossReferencingPronounsName", resourceCulture);
            }
        }
        
        internal static string CrossReferencingPronounsTooltip {
            get {
                return ResourceManager.GetString("CrossReferencingPronounsTooltip", resourceCulture);
            }
        }
        
        internal static string ExcessiveContinuancesDescription {
            get {
                return ResourceManager.GetString("ExcessiveContinuancesDescription", resourceCulture);
            }
        }
        
        internal static string ExcessiveContinuancesName {
            get {
                return ResourceManager.GetString("ExcessiveContinuancesName", resourceCulture);
            }
        }
        
        internal static string ExcessiveContinuancesTooltip {
            get {
                return ResourceManager.GetString("ExcessiveContinuancesTooltip", resourceCulture);
            }
        }
        
        internal static string ImmeasurableQuantificationDescription {
            get {
                return ResourceManager.GetString("ImmeasurableQuantificationDescription", resourceCulture);
            }
        }
        
        internal static string ImmeasurableQuantificationName {
            get {
                return ResourceManager.GetString("ImmeasurableQuantificationName", resourceCulture);
            }
        }
        
        internal static string ImmeasurableQuantificationTooltip {
            get {
                return ResourceManager.GetString("ImmeasurableQuantificationTooltip", resourceCulture);
            }
        }
        
        internal static string IncompleteSentencesDescription {
            get {
                return ResourceManager.GetString("IncompleteSentencesDescription", resourceCulture);
            }
        }
        
        internal static string IncompleteSentencesName {
            get {
                return ResourceManager.GetString("IncompleteSentencesName", resourceCulture);
            }
        }
        
        internal static string IncompleteSentencesTooltip {
            get {
                return ResourceManager.GetString("IncompleteSentencesTooltip", resourceCulture);
            }
        }
        
        internal static string JustificationDescription {
            get {
                return ResourceManager.GetString("JustificationDescription", resourceCulture);
            }
        }
        
        internal static string JustificationName {
            get {
                return ResourceManager.GetString("JustificationName", resourceCulture);
            }
        }
        
        internal static string JustificationTooltip {
            get {
                return ResourceManager.GetString("JustificationTooltip", resourceCulture);
            }
        }
        
        internal static string MultipleImperativesDescription {
            get {
                return ResourceManager.GetString("MultipleImperativesDescription", resourceCulture);
            }
        }
        
        internal static string MultipleImperativesName {
            get {
                return ResourceManager.GetString("MultipleImperativesName", resourceCulture);
            }
        }
        
        internal static string MultipleImperativesTooltip {
            get {
                return ResourceManager.GetString("MultipleImperativesTooltip", resourceCulture);
            }
        }
        
        internal static string NegativeImperativesDescription {
            get {
                return ResourceManager.GetString("NegativeImperativesDescription", resourceCulture);
            }
        }
        
        internal static string NegativeImperativesName {
            get {
                return ResourceManager.GetString("NegativeImperativesName", resourceCulture);
            }
        }
        
        internal static string NegativeImperativesTooltip {
            get {
                return ResourceManager.GetString("NegativeImperativesTooltip", resourceCulture);
            }
        }
        
        internal static string NoDirectivesDescription {
            get {
                return ResourceManager.GetString("NoDirectivesDescription", resourceCulture);
            }
        }
        
        internal static string NoDirectivesName {
            get {
                return ResourceManager.GetString("NoDirectivesName", resourceCulture);
            }
        }
        
        internal static string NoDirectivesTooltip {
            get {
                return ResourceManager.GetString("NoDirectivesTooltip", resourceCulture);
            }
        }
        
        internal static string NoImperativesDescription {
            get {
                return ResourceManager.GetString("NoImperativesDescription", resourceCulture);
            }
        }
        
        internal static string NoImperativesName {
            get {
                return ResourceManager.GetString("NoImperativesName", resourceCulture);
            }
        }
        
        internal static string NoImperativesTooltip {
            get {
                return ResourceManager.GetString("NoImperativesTooltip", resourceCulture);
            }
        }
        
        internal static string NonSpecificTemporalWordsDescription {
            get {
                return ResourceManager.GetString("NonSpecificTemporalWordsDescription", resourceCulture);
            }
        }
        
        internal static string NonSpecificTemporalWordsName {
            get {
                return ResourceManager.GetString("NonSpecificTemporalWordsName", resourceCulture);
            }
        }
        
        internal static string NonSpecificTemporalWordsTooltip {
            get {
                return ResourceManager.GetString("NonSpecificTemporalWordsTooltip", resourceCulture);
            }
        }
        
        internal static string OptionalEscapeClausesDescription {
            get {
                return ResourceManager.GetString("OptionalEscapeClausesDescription", resourceCulture);
            }
        }
        
        internal static string OptionalEscapeClausesName {
            get {
                return ResourceManager.GetString("OptionalEscapeClausesName", resourceCulture);
            }
        }
        
        internal static string OptionalEscapeClausesTooltip {
            get {
                return ResourceManager.GetString("OptionalEscapeClausesTooltip", resourceCulture);
            }
        }
        
        internal static string OptionalOpenEndedClausesDescription {
            get {
                return ResourceManager.GetString("OptionalOpenEndedClausesDescription", resourceCulture);
            }
        }
        
        internal static string OptionalOpenEndedClausesName {
            get {
                return ResourceManager.GetString("OptionalOpenEndedClausesName", resourceCulture);
            }
        }
        
        internal static string OptionalOpenEndedClausesTooltip {
            get {
                return ResourceManager.GetString("OptionalOpenEndedClausesTooltip", resourceCulture);
            }
        }
        
        internal static string PassiveVoiceDescription {
            get {
                return ResourceManager.GetString("PassiveVoiceDescription", resourceCulture);
            }
        }
        
        internal static string PassiveVoiceName {
            get {
                return ResourceManager.GetString("PassiveVoiceName", resourceCulture);
            }
        }
        
        internal static string PassiveVoiceTooltip {
            get {
                return ResourceManager.GetString("PassiveVoiceTooltip", resourceCulture);
            }
        }
        
        internal static string SuperfluousInfinitivesDescription {
            get {
                return ResourceManager.GetString("SuperfluousInfinitivesDescription", resourceCulture);
            }
        }
        
        internal static string SuperfluousInfinitivesName {
            get {
                return ResourceManager.GetString("SuperfluousInfinitivesName", resourceCulture);
            }
        }
        
        internal static string SuperfluousInfinitivesTooltip {
            get {
                return ResourceManager.GetString("SuperfluousInfinitivesTooltip", resourceCulture);
            }
        }
        
        internal static string TemplateErrorName {
            get {
                return ResourceManager.GetString("TemplateErrorName", resourceCulture);
            }
        }
        
        internal static string TemplateSectionName {
            get {
                return ResourceManager.GetString("TemplateSectionName", resourceCulture);
            }
        }
        
        internal static string UniversalQuantifiersDescription {
            get {
                return ResourceManager.GetString("UniversalQuantifiersDescription", resourceCulture);
            }
        }
        
        internal static string UniversalQuantifiersName {
            get {
                return ResourceManager.GetString("UniversalQuantifiersName", resourceCulture);
            }
        }
        
        internal static string UniversalQuantifierTooltip {
            get {
                return ResourceManager.GetString("UniversalQuantifierTooltip", resourceCulture);
            }
        }
        
        internal static string VagueWordsDescription {
            get {
                return ResourceManager.GetString("VagueWordsDescription", resourceCulture);
            }
        }
        
        internal static string VagueWordsName {
            get {
                return ResourceManager.GetString("VagueWordsName", resourceCulture);
            }
        }
        
        internal static string VagueWordsTooltip {
            get {
                return ResourceManager.GetString("VagueWordsTooltip", resourceCulture);
            }
        }
    }
}
