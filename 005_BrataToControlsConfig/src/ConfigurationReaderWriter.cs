/*
 * Builds an editable configuration view model from user, default and example-phrase JSON, and
 * writes an edited model back into a user configuration JSON. Reading loads a label resource of
 * names and descriptions keyed by id, then builds problem types, the unit-consistency entity, the
 * exclusion-prefix entity and the glossary from the user JSON's analysisEntityList and
 * resourceList. Writing edits the JSON object in place, so the caller's object carries the
 * changes. Both directions expect ids to appear as GUID strings. Overloads taking System.Text.Json
 * nodes convert to Newtonsoft tokens through their JSON text and reuse the same logic.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BrataTo.Controls.Config.ViewModels;
using BrataTo.Controls.Config.Properties;

namespace BrataTo.Controls.Config
{
    /// <summary>
    /// Converts JSON configuration strings into view-model objects
    /// and vice versa
    /// </summary>
    public static class ConfigurationReaderWriter
    {
        #region JSON Field Labels
        /// <summary>
        /// JSON property names shared by the read and write paths, so renaming one changes both
        /// what is read and what is written.
        /// </summary>
        private const string ID_FIELD = "id";
        private const string ABBREVIATIONS_FIELD = "abbreviations";
        private const string RESOURCES_FIELD = "resources";
        private const string NAME_FIELD = "name";
        private const string DESCRIPTION_FIELD = "description";
        private const string PHRASES_FIELD = "phrases";
        private const string ENABLED_FIELD = "enabled";
        private const string LIST_FIELD = "list";
        private const string ALLIAS_FIELD = "alias";
        private const string UNIT_SYSTEMS_FIELD = "unitSystems";
        private const string QUANTITY_TYPE_FIELD = "quantityType";
        private const string PHRASE_FIELD = "phrase";
        private const string DEFITION_FIELD = "definition";
        #endregion

        /// <summary>
        /// Loads a viewmodel for the given JSON configuration
        /// </summary>
        public static AnalysisConfigurationModel ReadViewModel(JObject userJson, JObject defaultJson, JArray examplePhrases)
        {
            // Load configuration parameters
            JObject configJson;
            // The label resource is a byte array holding JSON; it is read through a non-writable
            // stream and indexed by entity or resource id to supply names and descriptions.
            using (MemoryStream stream = new(Resources.ConfigStrings, false))
            {
                using var reader = new JsonTextReader(new StreamReader(stream));
                configJson = JObject.Load(reader);
            }



            // Analyze the entity list and classify each element
            List<ProblemTypeEntityModel> problemTypes = new();

            // Phrase-list problem types are added before sentence-pattern ones, so the
            // ProblemTypes list keeps that order.
            ReadPhraseListEntities(problemTypes, configJson, userJson, examplePhrases);
            ReadSentencePatternEntities(problemTypes, configJson, userJson);

            // Units come from the user JSON and default units from the default JSON; both must
            // contain a UnitPattern entity or the lookup throws.
            UnitConsistencyEntityModel unitConsistency = ReadUnitConsistencyEntity(configJson, userJson, defaultJson);

            // The ListPattern entity is kept apart from ProblemTypes and is written back by its
            // own step.
            ProblemTypeEntityModel exclusionPrefixes = ReadExclusionPrefixes(configJson, userJson, examplePhrases);

            // Returns a glossary with a fresh id when the user JSON has none; WriteGlossary later
            // creates the entity under that id.
            GlossaryEntityModel glossary = ReadGlossaryModel(configJson, userJson);

            // Return the completed model
            return new AnalysisConfigurationModel(unitConsistency, exclusionPrefixes, problemTypes, glossary);
        }

        private static JToken GetResourceFromId(JObject configJson, string id)
        {
            // Passing true makes SelectToken throw a JsonException when no resource has this id,
            // and SelectToken also throws when more than one matches, so exactly one resource per
            // id is required.
            return configJson.SelectToken($"$.data.resourceList[?(@.{ID_FIELD}=='{id}')]", true);
        }

        /// <summary>
        /// Gets the corresponding example phrases for the resource with the given ID.
        /// </summary>
        private static string[] GetExamplePhrases(JArray phraseExamples, Guid rId, string exampleFieldName)
        {
            // Builds a path that picks the example entry with this id and then its named array,
            // such as its phrases or list array.
            string expr = $"$[?(@.{ID_FIELD}=='{rId}')].{exampleFieldName}";

            // There should be exactly one element in these arrays with an "id" that matches
            JToken exampleContainer = phraseExamples.SelectTokens(expr, true).SingleOrDefault();

            // SingleOrDefault throws if more than one entry matches; a missing entry gives null
            // here.
            string[] examples = exampleContainer == null ? null : exampleContainer.Children()
                                                              .Select(t => (string)t)
                                                              .ToArray();

            // A resource with no example entry gets an empty array rather than null.
            return examples ?? new string[0];
        }

        /// <summary>
        /// Creates one enabled-aware problem type per phrase-pattern entity and attaches resource
        /// models, reusing one model instance for a resource listed by several entities.
        /// </summary>
        private static void ReadPhraseListEntities(ICollection<ProblemTypeEntityModel> problemTypes, JObject configStrings, JObject userJson, JArray phraseExamples)
        {
            // Phrase list entities
            IEnumerable<JToken> phraseListEntities = userJson.SelectTokens("$.data.analysisEntityList[?(@.entityName!='Glossary' && @.detectionEngine=='PhrasePattern' || @.detectionEngine=='MultiplePhrasePattern')]");

            // key: id of resource, value: resource model w/ key's id
            // Used to avoid creating multiple models for each resource
            Dictionary<Guid, PhrasePatternResourceModel> resources = new();

            foreach (JToken deserializedEntity in phraseListEntities)
            {
                // map resource attributes from config strings
                Guid entityId = Guid.Parse((string)deserializedEntity[ID_FIELD]);
                // Labels are looked up with the normalized lowercase GUID text, so the label
                // resource must key entities in that form or the later reads fail on a null
                // object.
                JObject entityLabels = (JObject)configStrings[entityId.ToString()];
                string name = (string)entityLabels[NAME_FIELD];
                // Joins description and recommendation with a blank line, e.g. "Too vague" and "Be
                // specific" become "Too vague", two newlines, "Be specific".
                string description = (string)entityLabels[DESCRIPTION_FIELD] + Environment.NewLine + Environment.NewLine + (string)entityLabels["recommendation"];
                bool enabled = (bool)deserializedEntity[ENABLED_FIELD];

                ProblemTypeEntityModel problemType = new(entityId, name, description)
                {
                    Enabled = enabled
                };

                problemTypes.Add(problemType);

                // Resource ids are used as read for the user-JSON and label lookups, but parsed
                // into Guids for the cache key.
                foreach (string resourceId in deserializedEntity[RESOURCES_FIELD].Children().Select(t => (string)t).ToArray())
                {
                    Guid rId = Guid.Parse(resourceId);
                    // Only the first entity to list a resource builds its model; later entities
                    // get the same instance, so edits to it show under every problem type that
                    // shares it.
                    if (!resources.TryGetValue(rId, out PhrasePatternResourceModel resource))
                    {
                        // Create new model for the resource

                        // Get phrases from mutable config file
                        string[] phrases = GetResourceFromId(userJson, resourceId)[PHRASES_FIELD].Children().Select(t => (string)t).ToArray();
                        string[] examples = GetExamplePhrases(phraseExamples, rId, PHRASES_FIELD);

                        // Get name and description from immutable config file
                        JObject rLabels = (JObject)configStrings[resourceId];
                        string rName = (string)rLabels[NAME_FIELD];
                        string rDescription = (string)rLabels[DESCRIPTION_FIELD];

                        resource = new PhrasePatternResourceModel(rId, rName, rDescription, phrases, examples);
                        resources.Add(rId, resource);
                    }

                    // Associate the resource with this problem type
                    problemType.Add(resource);
                }

                // Add exclusion models
                if (problemType.PhrasePatterns.Count > 1)
                {
                    // If there are multiple phrase patterns in a model, they must be exclusive
                    foreach (PhrasePatternResourceModel resourceA in problemType.PhrasePatterns)
                    {
                        // Every ordered pair of distinct patterns is linked: with three patterns
                        // each gets the other two as exclusions, six calls in all. A shared model
                        // gathers exclusions from each problem type it belongs to.
                        foreach (PhrasePatternResourceModel resourceB in problemType.PhrasePatterns)
                        {
                            if (!Equals(resourceA.Id, resourceB.Id))
                            {
                                resourceA.AddExclusionModel(resourceB);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sentence-pattern entities get only a name, description and enabled state; no resources
        /// are attached.
        /// </summary>
        private static void ReadSentencePatternEntities(ICollection<ProblemTypeEntityModel> problemTypes, JObject configStrings, JObject userJson)
        {
            // Sentence pattern entities
            IEnumerable<JToken> sentenceEntities = userJson.SelectTokens("$.data.analysisEntityList[?(@.detectionEngine=='SentencePattern')]");

            foreach (JToken deserializedEntity in sentenceEntities)
            {
                // map resource attributes from config strings
                Guid entityId = Guid.Parse((string)deserializedEntity[ID_FIELD]);
                JObject entityLabels = (JObject)configStrings[entityId.ToString()];
                string name = (string)entityLabels[NAME_FIELD];
                string description = (string)entityLabels[DESCRIPTION_FIELD];

                ProblemTypeEntityModel problemType = new(entityId, name, description)
                {
                    Enabled = (bool)deserializedEntity[ENABLED_FIELD]
                };

                problemTypes.Add(problemType);
            }
        }

        private static UnitConsistencyEntityModel ReadUnitConsistencyEntity(JObject configStrings, JObject userJson, JObject defaultJson)
        {
            // Passing true requires exactly one UnitPattern entity; none or several throws.
            JToken analysisEntity = userJson.SelectToken("$.data.analysisEntityList[?(@.detectionEngine=='UnitPattern')]", true);
            Guid entityId = Guid.Parse((string)analysisEntity[ID_FIELD]);
            JObject entityLabels = (JObject)configStrings[entityId.ToString()];
            string name = (string)entityLabels[NAME_FIELD];
            string description = (string)entityLabels[DESCRIPTION_FIELD];

            UnitConsistencyEntityModel viewModel = new(entityId, name, description)
            {
                Enabled = (bool)analysisEntity[ENABLED_FIELD]
            };

            // Units and default units are filled in resource-list order of their own JSON
            // documents.
            ParseUnitModels(userJson, viewModel.Units);
            ParseUnitModels(defaultJson, viewModel.DefaultUnits);

            return viewModel;
        }

        private static void ParseUnitModels(JObject inputJson, IList<UnitResourceModel> models)
        {
            // Reads the UnitPattern entity's resource ids and resolves each to its resource object
            // in the same document.
            foreach (string id in inputJson.SelectToken("$.data.analysisEntityList[?(@.detectionEngine == 'UnitPattern')]", true)[RESOURCES_FIELD].Children().Select(t => (string)t).ToArray())
            {
                JToken unitResourceObj = GetResourceFromId(inputJson, id);
                // A unit counts as SI when its unitSystems array holds an element with id 0, the
                // same shape UpdateUnits writes for SI units.
                UnitResourceModel unitResource = new(Guid.Parse(id))
                {
                    Name = ((string)unitResourceObj[ALLIAS_FIELD]),
                    Enabled = (bool)unitResourceObj[ENABLED_FIELD],
                    IsSiUnit = unitResourceObj.SelectToken("$.unitSystems[?(@.id==0)]") != null,
                    QuantityType = (string)unitResourceObj[QUANTITY_TYPE_FIELD]
                };
                foreach (string abbrev in unitResourceObj[ABBREVIATIONS_FIELD].Children().Select(t => (string)t).ToArray())
                {
                    unitResource.Abbreviations.Add(abbrev);
                }
                models.Add(unitResource);
            }
        }

        /// <summary>
        /// Builds the exclusion-prefix entity from the single ListPattern entity, using its first
        /// resource's list array as the phrases.
        /// </summary>
        private static ProblemTypeEntityModel ReadExclusionPrefixes(JObject configStrings, JObject userJson, JArray phraseExamples)
        {
            JToken analysisEntity = userJson.SelectToken("$.data.analysisEntityList[?(@.detectionEngine=='ListPattern')]", true);
            Guid entityId = Guid.Parse((string)analysisEntity[ID_FIELD]);
            JObject entityLabels = (JObject)configStrings[entityId.ToString()];
            string entityName = (string)entityLabels[NAME_FIELD];
            string entityDescription = (string)entityLabels[DESCRIPTION_FIELD];

            ProblemTypeEntityModel viewModel = new(entityId, entityName, entityDescription)
            {
                Enabled = (bool)analysisEntity[ENABLED_FIELD]
            };

            // First throws if the entity lists no resources; any further resources are ignored.
            Guid id = Guid.Parse((string)analysisEntity[RESOURCES_FIELD].Children().First());
            JObject resourceLabels = (JObject)configStrings[id.ToString()];
            string name = (string)resourceLabels[NAME_FIELD];
            string description = (string)resourceLabels[DESCRIPTION_FIELD];
            string[] phrases = GetResourceFromId(userJson, id.ToString())[LIST_FIELD]
                                   .Children()
                                   .Select(t => (string)t)
                                   .ToArray();
            // Examples for the prefix resource come from the list field of the matching example
            // entry, not its phrases field.
            string[] examples = GetExamplePhrases(phraseExamples, id, LIST_FIELD);

            viewModel.Add(new PhrasePatternResourceModel(id, name, description, phrases, examples));

            return viewModel;
        }

        private static GlossaryEntityModel ReadGlossaryModel(JObject configStrings, JObject inputJson)
        {
            // Passing false makes a missing glossary return null instead of throwing.
            JToken analysisEntity = inputJson.SelectToken("$.data.analysisEntityList[?(@.entityName=='Glossary')]", false);

            // If no glossary entry exists in the config files, create one
            if (analysisEntity == null)
            {
                return new GlossaryEntityModel(Guid.NewGuid());
            }

            Guid entityId = Guid.Parse((string)analysisEntity[ID_FIELD]);
            bool entityEnabled = (bool)analysisEntity[ENABLED_FIELD];

            GlossaryEntityModel viewModel = new(entityId)
            {
                Enabled = entityEnabled
            };

            // Get phrases
            foreach (string resourceId in analysisEntity[RESOURCES_FIELD].Children().Select(t => (string)t))
            {
                // Each listed glossary resource must exist exactly once in resourceList; its id is
                // read back from the resource object itself.
                JToken resourceJson = GetResourceFromId(inputJson, resourceId);
                Guid id = Guid.Parse((string)resourceJson[ID_FIELD]);
                string phrase = (string)resourceJson[PHRASE_FIELD];
                string definition = (string)resourceJson[DEFITION_FIELD];

                viewModel.Add(new GlossaryResourceModel(id, phrase, definition));
            }

            return viewModel;
        }


        /// <summary>
        /// Writes the given viewModel data to the given JSON object
        /// </summary>
        public static void WriteViewModel(AnalysisConfigurationModel viewModel, JObject json)
        {
            // Both arrays must exist before any write step runs, so a malformed document is
            // rejected before it is changed.
            JArray entityList = json.SelectToken("$.data.analysisEntityList") as JArray ?? throw new ArgumentException("Given JSON does not contain an entity list.", nameof(json));
            JArray resourceList = json.SelectToken("$.data.resourceList") as JArray ?? throw new ArgumentException("Given JSON does not contain a resource list.", nameof(json));

            // Each step edits the same arrays in place; UpdateUnits and WriteGlossary may append
            // to resourceList.
            WritePhraseListEntities(viewModel, entityList, resourceList);
            UpdateUnits(viewModel.UnitConsistency, entityList, resourceList);
            WriteExclusionPrefixes(viewModel, entityList, resourceList, json);
            WriteGlossary(viewModel, entityList, resourceList, json);
        }

        /// <summary>
        /// Gets the first matching JToken from the given inputToken using its ID
        /// </summary>
        private static JToken GetTokenById(JArray inputToken, Guid id)
        {
            // Matches on the Guid's default lowercase hyphenated text, so ids stored in another
            // format are not found; no match returns null, while several matches throw.
            return inputToken.SelectToken($"[?(@.id=='{id.ToString()}')]");
        }

        private static void WriteExclusionPrefixes(AnalysisConfigurationModel viewModel, JArray entityList, JArray resourceList, JObject userJson)
        {
            ProblemTypeEntityModel problemTypeVm = viewModel.ExclusionPrefixes;

            // Passing true requires exactly one ListPattern entity; none or several throws.
            JToken problemTypeToken = entityList.SelectToken("[?(@.detectionEngine=='ListPattern')]", true);
            problemTypeToken[ENABLED_FIELD] = problemTypeVm.Enabled;

            // A model with no prefix pattern leaves the JSON phrases untouched; SingleOrDefault
            // throws if it holds more than one.
            PhrasePatternResourceModel prefixPatternResourceVm = problemTypeVm.PhrasePatterns.SingleOrDefault();
            if (prefixPatternResourceVm != null)
            {
                // Single requires the entity to list exactly one resource.
                string resourceId = (string)problemTypeToken[RESOURCES_FIELD].Children().Single();

                // Replaces the whole list array, so phrases removed in the model are dropped from
                // the JSON.
                GetResourceFromId(userJson, resourceId)[LIST_FIELD] = new JArray(prefixPatternResourceVm.Phrases.Select(p => new JValue(p)));
            }
        }

        /// <summary>
        /// Writes the enabled states and phrases of the given view model's problem types into the JSON lists.
        /// </summary>
        private static void WritePhraseListEntities(AnalysisConfigurationModel viewModel, JArray entityList, JArray resourceList)
        {
            // Problem types with no matching entity, such as ones absent from this document, are
            // skipped.
            foreach (ProblemTypeEntityModel problemTypeModel in viewModel.ProblemTypes)
            {
                JToken deserializedEntity = GetTokenById(entityList, problemTypeModel.Id);
                if (deserializedEntity != null)
                {
                    deserializedEntity[ENABLED_FIELD] = problemTypeModel.Enabled;
                }
            }

            // Distinct collapses a resource shared by several problem types so its phrases are
            // written once.
            foreach (PhrasePatternResourceModel resourceModel in viewModel.ProblemTypes
                                                                          .SelectMany(pt => pt.PhrasePatterns)
                                                                          .Distinct()
                                                                          .ToArray())
            {
                JToken resourceJson = GetTokenById(resourceList, resourceModel.Id);
                // Each phrase pattern must already exist in resourceList; its phrases array is
                // replaced wholesale.
                resourceJson[PHRASES_FIELD] = new JArray(resourceModel.Phrases.Select(p => new JValue(p)));
            }
        }

        /// <summary>
        /// Syncs the unit entity's resource ids and unit resource objects with the model: units in
        /// the model are updated or created, and ids no longer in the model are removed from both
        /// arrays.
        /// </summary>
        private static void UpdateUnits(UnitConsistencyEntityModel viewModel, JArray entityList, JArray resourceList)
        {
            JToken analysisEntity = GetTokenById(entityList, viewModel.Id);
            analysisEntity[ENABLED_FIELD] = viewModel.Enabled;

            JArray resources = (JArray)analysisEntity[RESOURCES_FIELD];
            // Maps each listed id to its token in the entity's resources array; duplicate ids make
            // ToDictionary throw.
            Dictionary<Guid, JToken> existingTokens = resources.Children().ToDictionary(k => Guid.Parse((string)k), v => v);

            foreach (UnitResourceModel unitModel in viewModel.Units)
            {
                // Whatever is left in the map after this loop is treated as deleted. E.g. listed
                // [a, b, c] with model units [b, d]: d is created and appended, a and c are
                // removed, leaving [b, d].
                existingTokens.Remove(unitModel.Id);

                JObject unitJson = GetTokenById(resourceList, unitModel.Id) as JObject;
                // A unit with no resource object gets a new one, and its id is appended to both
                // the entity's resources and resourceList.
                if (unitJson == null)
                {
                    string idString = unitModel.Id.ToString();
                    unitJson = new JObject
                    {
                        [ID_FIELD] = idString
                    };
                    resources.Add(new JValue(idString));
                    resourceList.Add(unitJson);
                }

                unitJson[ALLIAS_FIELD] = unitModel.Name;
                unitJson[ENABLED_FIELD] = unitModel.Enabled;
                unitJson[ABBREVIATIONS_FIELD] = new JArray(unitModel.Abbreviations);
                unitJson[QUANTITY_TYPE_FIELD] = unitModel.QuantityType;

                // The SI array written here, an element with id 0, is the shape ParseUnitModels
                // checks when setting IsSiUnit.
                if (unitModel.IsSiUnit)
                {
                    // Set Unit system to SI
                    JToken unitSystemJson = JToken.Parse("[{\"id\": 0, \"name\": \"International System of Units(SI)\"}]");
                    unitJson[UNIT_SYSTEMS_FIELD] = unitSystemJson;
                }
                else
                {
                    unitJson[UNIT_SYSTEMS_FIELD] = new JArray();
                }
            }

            // Remove all unused resources
            foreach (KeyValuePair<Guid, JToken> obselete in existingTokens)
            {
                // Drops the id from the entity's resources array and its object from resourceList;
                // each listed id must have a resource object or the lookup returns null.
                obselete.Value.Remove();
                GetTokenById(resourceList, obselete.Key).Remove();
            }
        }

        /// <summary>
        /// Updates the given JSON glossary entry with the given viewModel's data
        /// </summary>
        private static void WriteGlossary(AnalysisConfigurationModel viewModel, JArray entityList, JArray resourceList, JObject userJson)
        {
            GlossaryEntityModel glossaryViewModel = viewModel.Glossary;
            // Passing false lets a document without a glossary fall through to creation below.
            JToken glossaryAnalysisEntity = entityList.SelectToken("[?(@.entityName=='Glossary')]", false);

            // Create Glossary Analysis Entity
            if (glossaryAnalysisEntity == null)
            {
                // A new glossary entity starts with an empty resources array, filled in at the end
                // of this method.
                glossaryAnalysisEntity = new JObject
                {
                    [ID_FIELD] = viewModel.Glossary.Id.ToString(),
                    [RESOURCES_FIELD] = new JArray(),
                    ["detectionEngine"] = "PhrasePattern",
                    ["entityName"] = "Glossary"
                };
                entityList.Add(glossaryAnalysisEntity);
            }
            // Enabled is set after creation so both new and existing entities receive it.
            glossaryAnalysisEntity[ENABLED_FIELD] = glossaryViewModel.Enabled;

            // Add or update non-obolete entries
            foreach (GlossaryResourceModel glossaryEntry in glossaryViewModel.GlossaryEntries)
            {
                // Existing entries are updated in place; entries not found are appended as new
                // resource objects.
                JToken glossaryEntryJson = GetTokenById(resourceList, glossaryEntry.Id);
                if (glossaryEntryJson != null)
                {
                    glossaryEntryJson[PHRASE_FIELD] = glossaryEntry.Phrase;
                    glossaryEntryJson[DEFITION_FIELD] = glossaryEntry.Definition;
                }
                else
                {
                    // After this loop the entity's resources array is rebuilt from the model
                    // entries, so entries deleted in the model are no longer listed.
                    resourceList.Add(new JObject
                    {
                        [ID_FIELD] = glossaryEntry.Id.ToString(),
                        [PHRASE_FIELD] = glossaryEntry.Phrase,
                        [DEFITION_FIELD] = glossaryEntry.Definition
                    });
                }
            }

            // Purge obselete entries
            glossaryAnalysisEntity[RESOURCES_FIELD] = new JArray(glossaryViewModel.GlossaryEntries.Select(e => e.Id.ToString()));
        }

        /// <summary>
        /// Converts each System.Text.Json node to Newtonsoft through its JSON text; a null
        /// examplePhrases becomes an empty array, so resources have no examples.
        /// </summary>
        public static AnalysisConfigurationModel ReadViewModel(System.Text.Json.Nodes.JsonObject userJson, System.Text.Json.Nodes.JsonObject defaultJson, System.Text.Json.Nodes.JsonArray examplePhrases)
            => ReadViewModel(
                JObject.Parse(userJson.ToJsonString()),
                JObject.Parse(defaultJson.ToJsonString()),
                JArray.Parse(examplePhrases?.ToJsonString() ?? "[]"));

        /// <summary>
        /// Works on a Newtonsoft copy, then copies each top-level property back so the caller's
        /// JsonObject instance holds the result.
        /// </summary>
        public static void WriteViewModel(AnalysisConfigurationModel viewModel, System.Text.Json.Nodes.JsonObject json)
        {
            var newJson = JObject.Parse(json.ToJsonString());
            WriteViewModel(viewModel, newJson);
            // The written Newtonsoft document is turned back into a System.Text.Json object
            // through its text.
            var newObj = System.Text.Json.Nodes.JsonNode.Parse(newJson.ToString()).AsObject();
            foreach (var key in newObj.Select(kvp => kvp.Key).ToList())
            {
                // Each value is reparsed because a System.Text.Json node can belong to only one
                // parent, and newObj's values are already attached to newObj; null values are
                // stored as null.
                json[key] = newObj[key] is null ? null : System.Text.Json.Nodes.JsonNode.Parse(newObj[key].ToJsonString());
            }
        }
    }
}
