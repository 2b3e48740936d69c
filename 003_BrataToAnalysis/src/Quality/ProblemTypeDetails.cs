/*
 * Holds a fixed catalogue of requirement problem types. Each entry pairs an identifier with a
 * name, description and tooltip taken from ProblemTypeResources, plus a highlight colour. Four
 * static tables keyed by identifier hold the longer help texts: a good example, a bad example,
 * questions to ask and possible exceptions. The instance properties read these tables on demand
 * instead of storing the text. Callers reach an entry through its static field, through Values, or
 * through the two lookup methods that scan Values in its fixed order. A new problem type needs an
 * instance, a yield in Values and an entry in all four tables, because a missing entry makes the
 * matching property throw.
 */
using System.Collections.Generic;
using System;
using System.Drawing;
using System.Collections.Immutable;
using System.Linq;
using BrataTo.Analysis.Properties;
using BrataTo.Controls;

namespace BrataTo.Analysis.Quality
{
    /// <summary>
    /// Behaves like an enumeration that carries data. The constructor that sets the properties is
    /// private, so the catalogued instances are exactly the static fields below. Each of those
    /// fields has a distinct identifier, so two references to catalogued instances with the same
    /// identifier are the same object. The public parameterless constructor can still create extra,
    /// uncatalogued objects.
    /// </summary>
    public class ProblemTypeDetails
    {
        /// <summary>
        /// Sample text of a well-formed requirement for each problem type, read through
        /// PositiveExample. Entries are added to a mutable Dictionary by the collection initializer
        /// and then frozen with ToImmutableDictionary. A duplicate key would therefore throw while
        /// the type is being initialized, and every later use of ProblemTypeDetails would fail.
        /// Several entries wrap a phrase in double asterisks; these stay in the string, and the
        /// caller decides how to handle them. TemplateSection maps to an empty string and
        /// TemplateError to the literal "Error", the same pair used in the other three tables.
        /// </summary>
        private static readonly ImmutableDictionary<ProblemTypeIdentifier, string> POS_EXAMPLES =
           new Dictionary<ProblemTypeIdentifier, string>
           {
                {
                    ProblemTypeIdentifier.ExcessiveContinuances,
                    "The Motion Sensor shall detect movement at distances between 5cm and 5m.\n\nThe Motion Sensor shall detect movement at a 150° horizontal sensing angle. \n\nThe Motion Sensor shall detect movement at a 60° vertical sensing angle."
                },

                {
                    ProblemTypeIdentifier.NoDirectives,
                    "While in Two-Way Mode the Communication System shall play audio from the Outdoor Microphone to the Indoor Speakers shown in **Table** 4.5."
                }

                , {
                    ProblemTypeIdentifier.MultipleImperatives,
                    "When the Mobile App User selects Intercom, the Control System shall enter Two-Way Mode."
                }

                , {
                    ProblemTypeIdentifier.NoImperatives,
                    "While in Daylight Mode, when the Ambient Light Reading measures below 400 lx the Control System **shall** enter Night Mode."
                }

                , {
                    ProblemTypeIdentifier.NegativeImperatives,
                    "Where an Analog Wired Chime is connected to the Smart Door Bell, when the Door Chime alert is sent, the Alert System **shall** activate the Analog Wired Chime."
                }

                , {
                    ProblemTypeIdentifier.OptionalEscape,
                    "While in Battery Mode, the Control System shall set the Status Indicator Light to off."
                }

                , {
                    ProblemTypeIdentifier.VagueWords,
                    "Where the Infrared Camera is equipped, the Infrared Blaster Range shall measure **15 feet**."
                }

                , {
                    ProblemTypeIdentifier.UniversalQuantifiers,
                    "**When the Mobile App User selects Live Look**, the Control system shall enter Live Look Mode."
                }

                , {
                    ProblemTypeIdentifier.IncompleteSentences,
                    "While in Night Mode, **the Control System** shall set Status Indicator Light Brightness to 30%"
                }

                , {
                    ProblemTypeIdentifier.PassiveVoice,
                    "When the Ring Button is pressed **the Alert System** shall play the Door Chime Sound to the Indoor Speaker."
                }

                 , {
                    ProblemTypeIdentifier.Justification,
                    "When the Mobile App User selects Alarm, the Alert System shall play Warning Sound outdoors."
                }

                 , {
                    ProblemTypeIdentifier.OptionalOpen,
                    "**If the Smart Door Bell loses connection to The Network**, the Alert System shall play Warning Sound indoors."
                }

                 , {
                    ProblemTypeIdentifier.Superfluous,
                    "**While in Two-Way Mode** the Communication System shall activate the indoor microphone."
                }

                 , {
                    ProblemTypeIdentifier.CrossReferencing,
                    "If the **Backup Battery Level** drops below 6%, then the Alert System shall send a Low Battery notification to the Mobile App."
                }

                 , {
                    ProblemTypeIdentifier.Immeasurable,
                    "If the voltage from the wired power source **drops below 8V**, then the Control System shall enter Battery Mode."
                }

                 , {
                    ProblemTypeIdentifier.NonSpecific,
                    "**While in Two-Way Mode** the Communication System shall activate the outdoor microphone."
                }

                 , {
                    ProblemTypeIdentifier.TemplateSection,
                    ""
                }

                 , {
                    ProblemTypeIdentifier.TemplateError,
                    "Error"
                }

           }.ToImmutableDictionary()
           ;

        /// <summary>
        /// Counterpart of POS_EXAMPLES holding a sentence that shows the problem, keyed by the same
        /// 18 identifiers and read through NegativeExample. For many types the sentence is a
        /// changed form of the matching positive example; for instance, MultipleImperatives turns
        /// one "shall" into two. Where a literal is split with +, each piece carries its own
        /// spaces, because concatenation adds none: "5cm " only joins to "**and**" through its
        /// trailing space.
        /// </summary>
        private static readonly ImmutableDictionary<ProblemTypeIdentifier, string> NEG_EXAMPLES =
            new Dictionary<ProblemTypeIdentifier, string>
            {
                {
                    ProblemTypeIdentifier.ExcessiveContinuances,
                    "The Motion Sensor shall detect movement at distances between 5cm "
                    + "**and** 5m, **and** within a 150° horizontal range **or** a 60° vertical range."
                },
                {
                    ProblemTypeIdentifier.NoDirectives,
                    "**While in Two-Way Mode the Communication System shall play audio from the Outdoor Microphone to the Indoor Speakers**"
                },
                {
                    ProblemTypeIdentifier.MultipleImperatives,
                    "When the Mobile App User selects Intercom, the Control System **shall** turn on the Indoor Microphone and **shall** "
                    + "turn on the Outdoor Microphone."
                },
                {
                    ProblemTypeIdentifier.NoImperatives,
                    "**While in Daylight Mode, when the Ambient Light Reading measures below 400 lx the Control System goes into Night Mode.**"
                },
                {
                    ProblemTypeIdentifier.NegativeImperatives,
                    "The Smart Door Bell **shall not** impact the function of the existing Analog Wired Chime."
                },
                {
                    ProblemTypeIdentifier.OptionalEscape,
                    "While in Battery Mode, the Control System will reduce power consumption as much **as possible**."
                },
                {
                    ProblemTypeIdentifier.VagueWords,
                    "Where the Infrared Camera is equipped, the infrared signal shall reach visitors that are at the **typical** distance from the Smart Door Bell."
                },
                {
                    ProblemTypeIdentifier.UniversalQuantifiers,
                    "The Control System shall be ready to start the Live Look video function at **all** times."
                },
                {
                    ProblemTypeIdentifier.IncompleteSentences,
                    "**Shall auto dim at dusk.**"
                },
                {
                    ProblemTypeIdentifier.PassiveVoice,
                    "When the Ring Button is pressed the Door Chime Sound **shall be played** indoors."
                },
                {
                    ProblemTypeIdentifier.Justification,
                    "When the Mobile App User selects Alarm, the Alert System shall play Warning Sound outdoors **so that** potential intruders are scared away."
                },
                {
                    ProblemTypeIdentifier.OptionalOpen,
                    "In the event of wireless issues, network outage, weak signals, **et cetera**,  the Alert System shall play Warning Sound indoors."
                },
                {
                    ProblemTypeIdentifier.Superfluous,
                    "The Communication System shall **be capable of** using the indoor microphone."
                },
                {
                    ProblemTypeIdentifier.CrossReferencing,
                    "If **it** drops below 6% the Alert System shall send a notification to the Mobile App."
                },
                {
                    ProblemTypeIdentifier.Immeasurable,
                    "If there isn’t **enough** power, then the Control System shall enter Battery Mode."
                },
                {
                    ProblemTypeIdentifier.NonSpecific,
                    "The Communication System shall activate the outdoor microphone **after** going into Two-Way mode."
                },
                {
                    ProblemTypeIdentifier.TemplateSection,
                    ""
                }

                 , {
                    ProblemTypeIdentifier.TemplateError,
                    "Error"
                }
            }.ToImmutableDictionary();

        /// <summary>
        /// Questions for the reader about each problem type, read through AskYourself and keyed by
        /// the same identifiers. Nothing checks that a table covers every identifier, so coverage
        /// depends on keeping all four tables in step by hand.
        /// </summary>
        private static readonly ImmutableDictionary<ProblemTypeIdentifier, string> ASK_YOURSELF =
            new Dictionary<ProblemTypeIdentifier, string>
            {
                {
                    ProblemTypeIdentifier.ExcessiveContinuances,
                    "How easy is it to understand this requirement? If there are multiple outcomes described what "
                    + "would happen if one were missed? How do you track and trace each outcome if they're combined into one statement?"
                },
                {
                    ProblemTypeIdentifier.NoDirectives,
                    "Will it be clear to the reader what will be needed to meet this requirement? Do they know exactly where to find any "
                    + "supporting material that is referenced?"
                },
                {
                    ProblemTypeIdentifier.MultipleImperatives,
                    "Is this requirement asking for one or more actions? What will happen if one of the actions is missed? Would this be "
                    + "easier to work with as separate statements?"
                },
                {
                    ProblemTypeIdentifier.NoImperatives,
                    "Is this really a requirement? Without the proper use of an imperative can I be sure that each reader will understand "
                    + "that this is required?"
                },
                {
                    ProblemTypeIdentifier.NegativeImperatives,
                    "What positive actions can be taken to avoid this undesired outcome? Is there a way to instead describe these actions?"
                },
                {
                    ProblemTypeIdentifier.OptionalEscape,
                    "Is it possible that someone could leverage this wording in order to avoid responsibility for this requirement? What "
                    + "if there is a disagreement on the interpretation?"
                },
                {
                    ProblemTypeIdentifier.VagueWords,
                    "Whose interpretation will win in the event of a dispute or misunderstanding? Will the desired outcome be achieved "
                    + "without additional expense and wasted time?"
                },
                {
                    ProblemTypeIdentifier.UniversalQuantifiers,
                    "How would you prove that a function will \"always\" be available or that \"every\" format will be supported?"
                },
                {
                    ProblemTypeIdentifier.IncompleteSentences,
                    "Can this requirement stand on its own without relying on headings or surrounding requirements? What entity is "
                    + "responsible for meeting this requirement? What action must be taken?"
                },
                {
                    ProblemTypeIdentifier.PassiveVoice,
                    "Who is responsible for this requirement? Depending on the type of requirement this could be an organization, a team, "
                    + "a system, or a sub-system."
                },
                {
                    ProblemTypeIdentifier.Justification,
                    "Is there additional information here that will distract from what is actually required? Is there a way to include notes "
                    + "and rationale without mixing them in with the requirement itself?"
                },
                {
                    ProblemTypeIdentifier.OptionalOpen,
                    "Is the scope of this requirement clearly understood by the stakeholders? With the way this requirement is written "
                    + "will that scope be agreed upon by everyone who reads it?"
                },
                {
                    ProblemTypeIdentifier.Superfluous,
                    "At this stage is it sufficient to say that a product was \"designed to\" meet a need or \"capable of\" taking an action "
                    + "or do you need to know that it will actually perform as expected? Could this be rephrased to describe what action will "
                    + "be taken when a particular event takes place rather than explaining what needs to be possible?"
                },
                {
                    ProblemTypeIdentifier.CrossReferencing,
                    "Could someone reading this requirement assume that the pronoun is referring to something other than what is intended? "
                    + "Could important details be missed or ignored as a result?"
                },
                {
                    ProblemTypeIdentifier.Immeasurable,
                    "What happens if someone else has a different understanding of this phrase? How will I know that this requirement will "
                    + "actually be met to the satisfaction of the stakeholders?"
                },
                {
                    ProblemTypeIdentifier.NonSpecific,
                    "What will happen if there are different interpretations of this requirement? How can it be proven that the requirement has been met?"
                },
                {
                    ProblemTypeIdentifier.TemplateSection,
                    ""
                }

                 , {
                    ProblemTypeIdentifier.TemplateError,
                    "Error"
                }
            }.ToImmutableDictionary();

        /// <summary>
        /// Guidance on when a flagged phrase may still be acceptable, read through
        /// PossibleExceptions. Some entries embed \n so the text breaks into paragraphs when shown;
        /// the PassiveVoice entry uses two of them to split three paragraphs. Embedded quotation
        /// marks are escaped as \".
        /// </summary>
        private static readonly ImmutableDictionary<ProblemTypeIdentifier, string> POSS_EXCEPTIONS =
            new Dictionary<ProblemTypeIdentifier, string>
            {
                {
                    ProblemTypeIdentifier.ExcessiveContinuances,
                    "If the requirement can not be split and removing any or all of the continuances makes the requirement less clear "
                    + "you may choose to leave them. It is possible to write a compound requirement using only one continuance so make "
                    + "sure these phrases are only used when absolutely necessary."
                },
                {
                    ProblemTypeIdentifier.NoDirectives,
                    "Directives are only used in certain approaches to requirements engineering. Well-documented traceability "
                    + "practices combined with rationale statements and requirement attributes can be used instead of directives."
                },
                {
                    ProblemTypeIdentifier.MultipleImperatives,
                    "Multiple imperatives can not be used in the same requirement. If multiple actions are required under a specific set of "
                    + "circumstances, consider describing that scenario as a state or a mode, then using state-driven requirements to "
                    + "describe what needs to happen while that state is true."
                },
                {
                    ProblemTypeIdentifier.NoImperatives,
                    "Some organizations will employ specific terms to differentiate between types of clauses such as requirements, "
                    + "recommendations, and allowances. Your organization can modify the imperatives list to accommodate any allowable "
                    + "terms it employs."
                },
                {
                    ProblemTypeIdentifier.NegativeImperatives,
                    "Sometimes it may seem like there is no other way to phrase a negative requirement. Negatives are almost always "
                    + "restrictions to the way something must be completed. Phrase the restriction to lead with that positive action. "
                    + "\"The contractor shall not use asbestos\" can be replaced with \"The contractor shall complete the scope of work "
                    + "without the use of asbestos.\" At the end of the project, it can be verified that this task was completed as described."
                },
                {
                    ProblemTypeIdentifier.OptionalEscape,
                    "Some organizations will include requirements, recommendations, and other clauses in the same document. "
                    + "In some cases, terms like \"should\" and \"can\" are used in a controlled way to differentiate different types "
                    + "of clauses. In these cases, your organization can remove these terms from this list and add them to the list of "
                    + "acceptable imperatives in a configuration for this kind of document."
                },
                {
                    ProblemTypeIdentifier.VagueWords,
                    "If your organization uses the term in a clearly defined way and that definition is understood and accessible to "
                    + "all internal and external stakeholders your organization may decide not to flag this phrase."
                },
                {
                    ProblemTypeIdentifier.UniversalQuantifiers,
                    "A universal quantifier can be used in certain situations where a clear boundary is defined, for example, \"when all "
                    + "of the following are true: (followed by a finite list)\". "
                    + "They can also be used when there are in fact no limits \"If no signal is detected\". For these reasons Universal "
                    + "Quantifiers are categorized as Quality Warnings and do not impact the Quality Score."
                },
                {
                    ProblemTypeIdentifier.IncompleteSentences,
                    "Since this check uses Natural Language Processing (NLP), the misclassification of nouns or verbs may result in "
                    + "occasional false positives. For this reason, Incomplete Sentences are categorized as Quality Warnings and do "
                    + "not impact the Quality Score."
                },
                {
                    ProblemTypeIdentifier.PassiveVoice,
                    "Certain non-functional requirements (those that do not describe actions to be taken) can use passive voice to "
                    + "describe design details or measurements. \n"
                    + "Also, passive voice can be used to describe the conditions under which the requirement will apply. For example, "
                    + "if a system needs to perform an action when a button is pressed, using passive voice can make it clear that it "
                    + "doesn't matter who or what caused the button to be pressed.\n"
                    + "BrataTo uses Natural Language Processing (NLP) to detect all instances of passive voice within a requirement "
                    + "and for this reason, when a passive voice check is enabled, alerts are categorized as a Quality Warning and do not impact the Quality Score."
                },
                {
                    ProblemTypeIdentifier.Justification,
                    "Sometimes the same phrases used to justify a requirement can also be used to describe a proper requirement statement. "
                    + "For this reason, the use of Justification information produces a Quality Warning and does not impact the quality score. "
                    + "If there are notes and comments included within the same block of text consider using the BrataTo Exclusion Prefixes feature."
                },
                {
                    ProblemTypeIdentifier.OptionalOpen,
                    "Sometimes an open-ended clause is used to give examples to try to ensure clarity. While this information can be helpful, "
                    + "it is better suited for a note or comment rather than the requirement itself. If the language in the requirement is clear "
                    + "enough to establish the scope, remove the examples or move them to another section. If the scope cannot be definitively "
                    + "established without the examples, be sure to include every item that is required and eliminate the open-ended clause."
                },
                {
                    ProblemTypeIdentifier.Superfluous,
                    "If you're defining user needs or high-level requirements it is acceptable to use infinitives to describe certain "
                    + "capabilities, but these must be broken down into specific actions in the later stages. Your organization can create "
                    + "a BrataTo Configuration for high-level requirements which allows a specific set of these phrases for use in these cases."
                },
                {
                    ProblemTypeIdentifier.CrossReferencing,
                    "User Stories are often written in the first person. These will use pronouns like \"I\" and \"we\". Your organization can "
                    + "create a BrataTo configuration for analyzing user stories that allow the use of any acceptable terms."
                },
                {
                    ProblemTypeIdentifier.Immeasurable,
                    "There may be cases where potentially problematic phrases are used in the description of a measurable quantity, for "
                    + "example, \"...a maximum speed of 120km/h\". They may also be used as a part of a proper name or defined term. In these "
                    + "cases, your organization may choose to allow some prohibited phrases to be used under specific circumstances or may "
                    + "choose to remove some phrases from certain configurations."
                },
                {
                    ProblemTypeIdentifier.NonSpecific,
                    "Sometimes teams will want to document a time-based requirement before they're able to define the exact timing constraint. "
                    + "In these cases, a specific phrase such as TBD can be used. This will make it clear that the requirement is not yet complete "
                    + "and reduces the risk that a weak requirement will be approved."

                },
                {
                    ProblemTypeIdentifier.TemplateSection,
                    ""
                }

                 , {
                    ProblemTypeIdentifier.TemplateError,
                    "Error"
                }
            }.ToImmutableDictionary();

        /// <summary>
        /// From here down to Justification, each instance takes its name, description and tooltip
        /// from ProblemTypeResources. QUALITY_ALERT is the colour for most of them. QUALITY_WARNING
        /// goes to exactly four: UniversalQuantifiers, IncompleteSentences, PassiveVoice and
        /// Justification. These are the same four whose POSS_EXCEPTIONS text calls them Quality
        /// Warnings that do not affect the Quality Score.
        /// </summary>
        public static readonly ProblemTypeDetails ExcessiveContinuances = new ProblemTypeDetails(
            ProblemTypeIdentifier.ExcessiveContinuances,
            ProblemTypeResources.ExcessiveContinuancesName,
            ProblemTypeResources.ExcessiveContinuancesDescription,
            ProblemTypeResources.ExcessiveContinuancesTooltip,
            ColorUtils.QUALITY_ALERT);

        /// <summary>
        /// Each instance is built once during type initialization and shared by every caller. None
        /// of its properties has a setter, so the shared object cannot be changed through them.
        /// </summary>
        public static readonly ProblemTypeDetails NoDirectives = new ProblemTypeDetails(
            ProblemTypeIdentifier.NoDirectives,
            ProblemTypeResources.NoDirectivesName,
            ProblemTypeResources.NoDirectivesDescription,
            ProblemTypeResources.NoDirectivesTooltip,
            ColorUtils.QUALITY_ALERT);

        public static readonly ProblemTypeDetails MultipleImperatives = new ProblemTypeDetails(
            ProblemTypeIdentifier.MultipleImperatives,
            ProblemTypeResources.MultipleImperativesName,
            ProblemTypeResources.MultipleImperativesDescription,
            ProblemTypeResources.MultipleImperativesTooltip,
            ColorUtils.QUALITY_ALERT);

        /// <summary>
        /// NoImperatives is the only instance given ColorUtils.NO_IMPERATIVES instead of
        /// QUALITY_ALERT. Whether its highlight looks different depends on the values defined in
        /// ColorUtils.
        /// </summary>
        public static readonly ProblemTypeDetails NoImperatives = new ProblemTypeDetails(
            ProblemTypeIdentifier.NoImperatives,
            ProblemTypeResources.NoImperativesName,
            ProblemTypeResources.NoImperativesDescription,
            ProblemTypeResources.NoImperativesTooltip,
            ColorUtils.NO_IMPERATIVES);

        public static readonly ProblemTypeDetails NegativeImperatives = new ProblemTypeDetails(
            ProblemTypeIdentifier.NegativeImperatives,
            ProblemTypeResources.NegativeImperativesName,
            ProblemTypeResources.NegativeImperativesDescription,
            ProblemTypeResources.NegativeImperativesTooltip,
            ColorUtils.QUALITY_ALERT);

        /// <summary>
        /// Field names do not always match the identifier. OptionalEscapeClauses carries
        /// ProblemTypeIdentifier.OptionalEscape, and the open-ended, superfluous,
        /// cross-referencing, immeasurable and non-specific fields below do the same. The lookups
        /// and the four tables go by TypeIdentifer, never by field name.
        /// </summary>
        public static readonly ProblemTypeDetails OptionalEscapeClauses = new ProblemTypeDetails(
            ProblemTypeIdentifier.OptionalEscape,
            ProblemTypeResources.OptionalEscapeClausesName,
            ProblemTypeResources.OptionalEscapeClausesDescription,
            ProblemTypeResources.OptionalEscapeClausesTooltip,
            ColorUtils.QUALITY_ALERT);

        public static readonly ProblemTypeDetails VagueWords = new ProblemTypeDetails(
            ProblemTypeIdentifier.VagueWords,
            ProblemTypeResources.VagueWordsName,
            ProblemTypeResources.VagueWordsDescription,
            ProblemTypeResources.VagueWordsTooltip,
            ColorUtils.QUALITY_ALERT);

        public static readonly ProblemTypeDetails UniversalQuantifiers = new ProblemTypeDetails(
            ProblemTypeIdentifier.UniversalQuantifiers,
            ProblemTypeResources.UniversalQuantifiersName,
            ProblemTypeResources.UniversalQuantifiersDescription,
            ProblemTypeResources.UniversalQuantifierTooltip,
            ColorUtils.QUALITY_WARNING);

        public static readonly ProblemTypeDetails IncompleteSentences = new ProblemTypeDetails(
            ProblemTypeIdentifier.IncompleteSentences,
            ProblemTypeResources.IncompleteSentencesName,
            ProblemTypeResources.IncompleteSentencesDescription,
            ProblemTypeResources.IncompleteSentencesTooltip,
            ColorUtils.QUALITY_WARNING);

        public static readonly ProblemTypeDetails PassiveVoice = new ProblemTypeDetails(
            ProblemTypeIdentifier.PassiveVoice,
            ProblemTypeResources.PassiveVoiceName,
            ProblemTypeResources.PassiveVoiceDescription,
            ProblemTypeResources.PassiveVoiceTooltip,
            ColorUtils.QUALITY_WARNING);

        public static readonly ProblemTypeDetails OptionalOpenEndedClauses = new ProblemTypeDetails(
            ProblemTypeIdentifier.OptionalOpen,
            ProblemTypeResources.OptionalOpenEndedClausesName,
            ProblemTypeResources.OptionalOpenEndedClausesDescription,
            ProblemTypeResources.OptionalOpenEndedClausesTooltip,
            ColorUtils.QUALITY_ALERT);

        public static readonly ProblemTypeDetails SuperfluousInfinitives = new ProblemTypeDetails(
            ProblemTypeIdentifier.Superfluous,
            ProblemTypeResources.SuperfluousInfinitivesName,
            ProblemTypeResources.SuperfluousInfinitivesDescription,
            ProblemTypeResources.SuperfluousInfinitivesTooltip,
            ColorUtils.QUALITY_ALERT);

        public static readonly ProblemTypeDetails CrossReferencingPronouns = new ProblemTypeDetails(
            ProblemTypeIdentifier.CrossReferencing,
            ProblemTypeResources.CrossReferencingPronounsName,
            ProblemTypeResources.CrossReferencingPronounsDescription,
            ProblemTypeResources.CrossReferencingPronounsTooltip,
            ColorUtils.QUALITY_ALERT);

        public static readonly ProblemTypeDetails ImmeasurableQuantification = new ProblemTypeDetails(
            ProblemTypeIdentifier.Immeasurable,
            ProblemTypeResources.ImmeasurableQuantificationName,
            ProblemTypeResources.ImmeasurableQuantificationDescription,
            ProblemTypeResources.ImmeasurableQuantificationTooltip,
            ColorUtils.QUALITY_ALERT);

        public static readonly ProblemTypeDetails NonSpecificTemporalWords = new ProblemTypeDetails(
            ProblemTypeIdentifier.NonSpecific,
            ProblemTypeResources.NonSpecificTemporalWordsName,
            ProblemTypeResources.NonSpecificTemporalWordsDescription,
            ProblemTypeResources.NonSpecificTemporalWordsTooltip,
            ColorUtils.QUALITY_ALERT);

        /// <summary>
        /// Justification is declared after NonSpecificTemporalWords, and Values yields it in that
        /// position. The four tables list it after PassiveVoice instead. Table order has no effect,
        /// because the tables are only read by key.
        /// </summary>
        public static readonly ProblemTypeDetails Justification = new ProblemTypeDetails(
            ProblemTypeIdentifier.Justification,
            ProblemTypeResources.JustificationName,
            ProblemTypeResources.JustificationDescription,
            ProblemTypeResources.JustificationTooltip,
            ColorUtils.QUALITY_WARNING);

        /// <summary>
        /// TemplateSection and TemplateError pass empty strings for description and tooltip instead
        /// of resource text, and both use the EARS colour. Their entries in all four tables are ""
        /// for TemplateSection and "Error" for TemplateError, so the help-text properties return
        /// those values.
        /// </summary>
        public static readonly ProblemTypeDetails TemplateSection = new ProblemTypeDetails(
            ProblemTypeIdentifier.TemplateSection,
            ProblemTypeResources.TemplateSectionName,
            "",
            "",
            ColorUtils.EARS);

        public static readonly ProblemTypeDetails TemplateError = new ProblemTypeDetails(
            ProblemTypeIdentifier.TemplateError,
            ProblemTypeResources.TemplateErrorName,
            "",
            "",
            ColorUtils.EARS);

        /// <summary>
        /// Yields the 18 catalogued instances through an iterator. Each enumeration runs the list
        /// again from the start, and nothing is cached. The order here decides which instance a
        /// lookup meets first and the order a caller sees when it lists the types. The two template
        /// types are included alongside the language checks.
        /// </summary>
        public static IEnumerable<ProblemTypeDetails> Values
        {
            get
            {
                // Every new instance needs a yield here. Without one, its static field still
                // works, but neither lookup method can find it.
                yield return ExcessiveContinuances;
                yield return NoDirectives;
                yield return MultipleImperatives;
                yield return NoImperatives;
                yield return NegativeImperatives;
                yield return OptionalEscapeClauses;
                yield return VagueWords;
                yield return UniversalQuantifiers;
                yield return IncompleteSentences;
                yield return PassiveVoice;
                yield return OptionalOpenEndedClauses;
                yield return SuperfluousInfinitives;
                yield return CrossReferencingPronouns;
                yield return ImmeasurableQuantification;
                yield return NonSpecificTemporalWords;
                yield return Justification;
                yield return TemplateSection;
                yield return TemplateError;
            }
        }

        /// <summary>
        /// Scans Values in order, and FirstOrDefault returns null when no instance carries the
        /// identifier. Identifiers are distinct across the catalogue, so any match is the only one.
        /// Example: ProblemTypeIdentifier.Superfluous passes eleven earlier entries and returns
        /// SuperfluousInfinitives on the twelfth comparison.
        /// </summary>
        public static ProblemTypeDetails GetDetailsForProblemType(ProblemTypeIdentifier problemType)
        {
            // Values is enumerated again on every call, so one lookup costs up to 18 comparisons.
            return Values.FirstOrDefault(t => t.TypeIdentifer == problemType);
        }

        /// <summary>
        /// Compares Name using string.Equals, which is ordinal and case-sensitive. The argument
        /// must therefore match the resource text exactly, including case and spacing. A null or
        /// unmatched argument yields null. If two resource names ever held the same text, the one
        /// earlier in Values would be returned.
        /// </summary>
        public static ProblemTypeDetails GetDetailsForProblemName(string name)
        {
            return Values.FirstOrDefault(t => t.Name.Equals(name));
        }

        /// <summary>
        /// Key into the four text tables and the value GetDetailsForProblemType matches on. Set
        /// only by the private constructor.
        /// </summary>
        public ProblemTypeIdentifier TypeIdentifer { get; }
        public string Name { get; }
        public string Description { get; }
        /// <summary>
        /// Colour used to mark text flagged with this type. It is one of the ColorUtils values
        /// chosen per instance above.
        /// </summary>
        public Color HighlightColor { get; }
        /// <summary>
        /// Empty for TemplateSection and TemplateError, and resource text for every other
        /// catalogued instance.
        /// </summary>
        public string Tooltip { get; }
        /// <summary>
        /// These four properties read their table on every access instead of keeping a copy.
        /// ImmutableDictionary's indexer throws KeyNotFoundException when the identifier has no
        /// entry. An object from the parameterless constructor holds
        /// default(ProblemTypeIdentifier), so its reads succeed only if that value is a key in the
        /// table.
        /// </summary>
        public string PositiveExample { get { return POS_EXAMPLES[TypeIdentifer]; } }
        public string NegativeExample { get { return NEG_EXAMPLES[TypeIdentifer]; } }
        public string AskYourself { get { return ASK_YOURSELF[TypeIdentifer]; } }
        public string PossibleExceptions { get { return POSS_EXCEPTIONS[TypeIdentifer]; } }

        /// <summary>
        /// Stores the arguments as given, with no checks on null or empty strings. All catalogued
        /// instances come through here.
        /// </summary>
        private ProblemTypeDetails(ProblemTypeIdentifier typeIdentifier, string name,
            string description, string tooltip, Color highlightColor)
        {
            this.TypeIdentifer = typeIdentifier;
            this.Name = name;
            this.Description = description;
            this.Tooltip = tooltip;
            this.HighlightColor = highlightColor;
        }

        /// <summary>
        /// Returns Name, so anything that shows the object as text displays the resource name. An
        /// object from the parameterless constructor returns null.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Leaves every get-only property at its default: null strings, default(Color), which
        /// equals Color.Empty, and default(ProblemTypeIdentifier). Such an object is not in Values,
        /// so neither lookup method returns it.
        /// </summary>
        public ProblemTypeDetails()
        {
        }
    }
}
