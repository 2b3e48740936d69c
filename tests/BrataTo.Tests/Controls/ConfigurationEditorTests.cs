// The editor's view models hold WPF RoutedCommands and its validation rules derive from WPF's
// ValidationRule, so Mono loads them only beside a stand-in for PresentationCore and
// PresentationFramework; these tests are built when WPF_STANDIN is defined (see the README).
#if WPF_STANDIN
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;
using BrataTo.Controls.Config;
using BrataTo.Controls.Config.ViewModels;
using SELDENO.QwlAnalyzer;
using Xunit;

namespace BrataTo.Tests.Controls
{
    /// <summary>
    /// The configuration editor (005) on the built-in configuration: what ConfigFormFactory reads
    /// into the editor, the edits the editor's views make, and what it writes back.
    /// </summary>
    public class ConfigurationEditorTests
    {
        static JsonObject BuiltIn() => JsonNode.Parse(QwlConfig.GetSeldenoConfigsForVersion(QwlConfig.GetLatestSchemaVersion()).Single()).AsObject();

        static Guid EntityId(JsonObject config, string entityName) =>
            Guid.Parse((string)config["data"]["analysisEntityList"].AsArray().Single(e => (string)e["entityName"] == entityName)["id"]);

        [Fact]
        public void EditsOfTheBuiltInConfigurationComeBackInTheWrittenJson()
        {
            JsonObject builtIn = BuiltIn();
            JsonObject config = BuiltIn();
            AnalysisConfigurationModel vm = ConfigurationReaderWriter.ReadViewModel(config, builtIn, null);

            ProblemTypeEntityModel vague = vm.ProblemTypes.Single(p => p.Id == EntityId(config, "VagueWords"));
            Assert.Equal("Vague Words", vague.DisplayName);
            Assert.Contains("Replace them with measurable terms.", vague.Description);
            Assert.Contains("Passive Voice", vm.ProblemTypes.Select(p => p.DisplayName));
            Assert.Equal("Unit Consistency", vm.UnitConsistency.DisplayName);

            vague.Enabled = false;
            vague.PhrasePatterns.Single().Phrases.Add("user friendly");
            vm.UnitConsistency.Units.Remove(vm.UnitConsistency.Units.Single(u => u.Name == "mile"));
            Guid newton = Guid.NewGuid();
            vm.UnitConsistency.Units.Add(new UnitResourceModel(newton) { Name = "newton", Enabled = true, QuantityType = "Force", IsSiUnit = true, Abbreviations = { "N" } });
            ObservableCollection<string> prefixes = vm.ExclusionPrefixes.PhrasePatterns.Single().Phrases;
            prefixes.Remove("Comment:");
            prefixes.Add("Remark:");
            Guid term = Guid.NewGuid();
            vm.Glossary.Update(new GlossaryResourceModel(term, "pump", "A machine that moves fluid."));

            ConfigurationReaderWriter.WriteViewModel(vm, config);
            AnalysisConfigurationModel back = ConfigurationReaderWriter.ReadViewModel(config, builtIn, null);

            ProblemTypeEntityModel vagueBack = back.ProblemTypes.Single(p => p.Id == vague.Id);
            Assert.False(vagueBack.Enabled);
            Assert.Contains("user friendly", vagueBack.PhrasePatterns.Single().Phrases);
            Assert.True(back.ProblemTypes.Where(p => p.Id != vague.Id).All(p => p.Enabled));

            Assert.DoesNotContain("mile", back.UnitConsistency.Units.Select(u => u.Name));
            UnitResourceModel newtonBack = back.UnitConsistency.Units.Single(u => u.Id == newton);
            Assert.Equal(("newton", "Force", true, true), (newtonBack.Name, newtonBack.QuantityType, newtonBack.IsSiUnit, newtonBack.Enabled));
            Assert.Equal(new[] { "N" }, newtonBack.Abbreviations);
            Assert.DoesNotContain(config["data"]["resourceList"].AsArray(), r => (string)r["alias"] == "mile");

            Assert.Equal(new[] { "Note:", "Rationale:", "Remark:" }, back.ExclusionPrefixes.PhrasePatterns.Single().Phrases);

            GlossaryResourceModel termBack = back.Glossary.GlossaryEntries.Single();
            Assert.Equal((term, "pump", "A machine that moves fluid."), (termBack.Id, termBack.Phrase, termBack.Definition));

            // Resetting the units brings back copies of the built-in ones, leaving the defaults untouched.
            back.UnitConsistency.ResetUnitsDefault();
            back.UnitConsistency.Units[0].Abbreviations.Add("x");
            Assert.Equal(vm.UnitConsistency.DefaultUnits.Select(u => u.Name), back.UnitConsistency.Units.Select(u => u.Name));
            Assert.DoesNotContain("x", back.UnitConsistency.DefaultUnits[0].Abbreviations);
        }

        [Fact]
        public void PhraseValidationRejectsBlankRepeatedAndRelatedListPhrases()
        {
            var related = new PhrasePatternResourceModel(Guid.NewGuid(), "Optional words", "d", new[] { "may" }, new string[0]);
            var rule = new PhraseValidationRule
            {
                PhrasesObservable = new ObservableCollection<string> { "shall", "must" },
                ExclusionModels = new List<PhrasePatternResourceModel> { related }
            };

            Assert.Equal("Phrase cannot be empty.", rule.Validate("  ", CultureInfo.InvariantCulture).ErrorContent);
            Assert.Equal("Phrase already present in list.", rule.Validate(" SHALL ", CultureInfo.InvariantCulture).ErrorContent);
            Assert.Equal("Phrase already present in related list: Optional words", rule.Validate("may", CultureInfo.InvariantCulture).ErrorContent);
            Assert.True(rule.Validate("May", CultureInfo.InvariantCulture).IsValid);
            Assert.True(rule.Validate("will", CultureInfo.InvariantCulture).IsValid);
        }

        [Fact]
        public void TermValidationRejectsBlankTermsAndTermsDifferingOnlyInFirstLetterCase()
        {
            var rule = new GlossaryTermValidator
            {
                GlossaryTerms = new ObservableCollection<GlossaryResourceModel> { new GlossaryResourceModel(Guid.NewGuid(), "Help desk", "d") }
            };

            Assert.Equal("Term cannot be empty.", rule.Validate(" ", CultureInfo.InvariantCulture).ErrorContent);
            Assert.False(rule.Validate("help   desk", CultureInfo.InvariantCulture).IsValid);
            Assert.True(rule.Validate("HELP desk", CultureInfo.InvariantCulture).IsValid);
        }
    }
}
#endif
