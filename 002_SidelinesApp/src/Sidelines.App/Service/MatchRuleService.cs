/*
 * Builds view models for twelve numbered match rules that set substitutions, playstyles or
 * formations, each triggered in a chosen minute, when ahead, when behind or on a draw. Create
 * picks a builder by rule id. Each builder copies the given bytes into the 1-based parameters in
 * order, then attaches a short title, the parameter names, a template text and a lambda that
 * renders the current values. CloneAndPopulate rebuilds a rule from an existing one.
 * RuleDefinitions holds one parameterless instance per id, built by the static initializer through
 * the same Create path.
 */
using Sidelines.App.Extensions;
using Sidelines.ViewModels;
using Sidelines.Shared;
using System;
using System.Collections.Generic;
using static Sidelines.App.Extensions.StringExtensions;

namespace Sidelines.App.Service
{
    public static class MatchRuleService
    {
        /// <summary>
        /// Returns a fresh instance rather than the one passed in, so texts and lambdas are rebuilt
        /// for the rule's id and are bound to the new object. An id outside 1 to 12 yields null,
        /// and a null rule throws when its RuleId is read.
        /// </summary>
        public static MatchRuleVm CloneAndPopulate(MatchRuleVm rule)
        {
            return Create(rule.RuleId, rule.IsDisabled, rule.Parameters);
        }

        /// <summary>
        /// Ids come in groups of four: 1-4 are substitutions, 5-8 playstyles and 9-12 formations,
        /// each group ordered in-minute, ahead, behind, draw. Any other id returns null instead of
        /// throwing, so callers must check the result. Calling it with no parameters passes an
        /// empty array, and the builders then make no SetParam call.
        /// </summary>
        public static MatchRuleVm Create(byte ruleId, bool isDisabled = false, params byte[] parameters)
        {
            return ruleId switch
            {
                1 => SubstituteInMinute(ruleId, isDisabled, parameters),
                2 => SubstituteWhenAheadByGoals(ruleId, isDisabled, parameters),
                3 => SubstituteWhenBehindByGoals(ruleId, isDisabled, parameters),
                4 => SubstituteWhenDraw(ruleId, isDisabled, parameters),

                5 => PlaystyleInMinute(ruleId, isDisabled, parameters),
                6 => PlaystyleWhenAheadByGoals(ruleId, isDisabled, parameters),
                7 => PlaystyleWhenBehindByGoals(ruleId, isDisabled, parameters),
                8 => PlaystyleWhenDraw(ruleId, isDisabled, parameters),

                9 => FormationInMinute(ruleId, isDisabled, parameters),
                10 => FormationWhenAheadByGoals(ruleId, isDisabled, parameters),
                11 => FormationWhenBehindByGoals(ruleId, isDisabled, parameters),
                12 => FormationWhenDraw(ruleId, isDisabled, parameters),

                _ => null
            };
        }

        #region Formation rules

        /// <summary>
        /// Param1 is the formation and Param2 the minute. FormationDropdownIndexes is a one-element
        /// array holding 0, which is the position of Formation in ParamNames.
        /// </summary>
        private static MatchRuleVm FormationInMinute(byte ruleId, bool isDisabled, params byte[] parameters)
        {
            var rule = new MatchRuleVm
            {
                RuleId = ruleId,
                IsDisabled = isDisabled,
                FormationDropdownIndexes = new byte[1]
            };

            // parameters[0] goes to Param1, parameters[1] to Param2 and so on. Bytes beyond the
            // named parameters are still handed to SetParam with their 1-based index.
            for (var i = 1; i <= parameters.Length; i++)
            {
                rule.SetParam(i, parameters[i - 1]);
            }

            rule.ShortText = "Formation in minute";

            var paramNames = new List<string>
            {
                "Formation",
                "Minute"
            };
            rule.ParamNames = paramNames;

            // For this rule the template shows only the parameter name, so it is fixed at creation
            // and reflects no values.
            rule.LongText = $"When the match has reached |{paramNames[1]}|, set the selected formation.";
            // The lambda captures rule, so it reads Param1 and Param2 each time it runs and shows
            // any later SetParam changes.
            rule.LongTextWithValues = () => $"When the match has reached |minute {rule.Param2}|, set formation to |{SharedConsts.FormationConsts.GetName(rule.Param1)}|";

            // DetailedInfo is set only on the three in-minute rules.
            rule.DetailedInfo = "May trigger later than the chosen minute depending on ongoing match events.";

            return rule;
        }

        /// <summary>
        /// Param1 is the goal margin, Param2 the formation, Param3 the minute and Param4 the
        /// or-more flag. The index fields match zero-based ParamNames positions: 1 is Formation, 2
        /// is Minute (the first optional one) and 3 is OrMore.
        /// </summary>
        private static MatchRuleVm FormationWhenAheadByGoals(byte ruleId, bool isDisabled, params byte[] parameters)
        {
            var rule = new MatchRuleVm
            {
                RuleId = ruleId,
                IsDisabled = isDisabled,
                FormationDropdownIndexes = new byte[] { 1 },
                IdxFirstOptional = 2,
                IdxOrMoreGoals = 3
            };

            for (var i = 1; i <= parameters.Length; i++)
            {
                rule.SetParam(i, parameters[i - 1]);
            }

            rule.ShortText = "Formation when ahead";

            var paramNames = new List<string>
            {
                "Goals ahead",
                "Formation",
                "Minute",
                "OrMore"
            };
            rule.ParamNames = paramNames;

            rule.LongText = $"If you're ahead by |{paramNames[0]}| after you score, set the selected formation.";
            rule.LongTextWithValues = () =>
            {
                // Any value above zero adds " or more". Zero shows the margin as exact.
                var orMore = rule.Param4 > 0 ? " or more" : string.Empty;

                // A minute of zero or less selects the "after you score" wording. Example: Param1
                // = 2, Param3 = 70 and Param4 = 1 give "ahead by |2| goals or more in |minute 70|
                // or later", while Param1 = 1 with Param3 = 0 gives "ahead by |1| goal after you
                // score".
                if (rule.Param3 <= 0)
                {
                    return $"If you're ahead by |{rule.Param1}| {(rule.Param1 == 1 ? "goal" : "goals")}{orMore} after you score, set formation to |{SharedConsts.FormationConsts.GetName(rule.Param2)}|";
                }

                return $"If you're ahead by |{rule.Param1}| {(rule.Param1 == 1 ? "goal" : "goals")}{orMore} in |minute {rule.Param3}| or later, set formation to |{SharedConsts.FormationConsts.GetName(rule.Param2)}|";
            };

            return rule;
        }

        /// <summary>
        /// Uses the same parameter layout and index fields as the ahead rule. Only the wording
        /// changes, to being behind after the opponent scores.
        /// </summary>
        private static MatchRuleVm FormationWhenBehindByGoals(byte ruleId, bool isDisabled, params byte[] parameters)
        {
            var rule = new MatchRuleVm
            {
                RuleId = ruleId,
                IsDisabled = isDisabled,
                FormationDropdownIndexes = new byte[] { 1 },
                IdxFirstOptional = 2,
                IdxOrMoreGoals = 3
            };

            for (var i = 1; i <= parameters.Length; i++)
            {
                rule.SetParam(i, parameters[i - 1]);
            }

            rule.ShortText = "Formation when behind";

            var paramNames = new List<string>
            {
                "Goals behind",
                "Formation",
                "Minute",
                "OrMore"
            };
            rule.ParamNames = paramNames;

            rule.LongText = $"If you're behind by |{paramNames[0]}| after your opponent scores, set the selected formation.";
            rule.LongTextWithValues = () =>
            {
                // Param4 is the or-more flag, as in the ahead rule.
                var orMore = rule.Param4 > 0 ? " or more" : string.Empty;

                // When no minute is set, the trigger text is "after your opponent scores";
                // otherwise it is the minute or later.
                if (rule.Param3 <= 0)
                {
                    return $"If you're behind by |{rule.Param1}| {(rule.Param1 == 1 ? "goal" : "goals")}{orMore} after your opponent scores, set formation to |{SharedConsts.FormationConsts.GetName(rule.Param2)}|";
                }

                return $"If you're behind by |{rule.Param1}| {(rule.Param1 == 1 ? "goal" : "goals")}{orMore} in |minute {rule.Param3}| or later, set formation to |{SharedConsts.FormationConsts.GetName(rule.Param2)}|";
            };

            return rule;
        }

        /// <summary>
        /// Param1 is the formation and Param2 the minute. There is no goal margin, so no optional
        /// or or-more index is set.
        /// </summary>
        private static MatchRuleVm FormationWhenDraw(byte ruleId, bool isDisabled, params byte[] parameters)
        {
            var rule = new MatchRuleVm
            {
                RuleId = ruleId,
                IsDisabled = isDisabled,
                FormationDropdownIndexes = new byte[1]
            };

            for (var i = 1; i <= parameters.Length; i++)
            {
                rule.SetParam(i, parameters[i - 1]);
            }

            rule.ShortText = "Formation when draw";

            var paramNames = new List<string>
            {
                "Formation",
                "Minute"
            };
            rule.ParamNames = paramNames;

            // Unlike the other formation templates, this one inserts the formation name from
            // Param1 as it stands right after the copy loop, so the text does not follow later
            // changes to Param1.
            rule.LongText = $"When it's a draw in minute |{paramNames[1]}| or later, set formation to |{SharedConsts.FormationConsts.GetName(rule.Param1)}|";
            rule.LongTextWithValues = () => $"When it's a draw in |minute {rule.Param2}| or later, set formation to |{SharedConsts.FormationConsts.GetName(rule.Param1)}|";

            return rule;
        }

        #endregion

        #region Playstyle rules

        /// <summary>
        /// Param1 to Param3 hold the defender, midfielder and attacker playstyles, and Param4 holds
        /// the minute. Dropdown indexes 0, 1 and 2 are the three style positions in ParamNames.
        /// </summary>
        private static MatchRuleVm PlaystyleInMinute(byte ruleId, bool isDisabled, params byte[] parameters)
        {
            var rule = new MatchRuleVm
            {
                RuleId = ruleId,
                IsDisabled = isDisabled,
                PlaystyleDropdownIndexes = new byte[] { 0, 1, 2 }
            };

            for (var i = 1; i <= parameters.Length; i++)
            {
                rule.SetParam(i, parameters[i - 1]);
            }

            rule.ShortText = "Playstyle in minute";

            var paramNames = new List<string>
            {
                "Def style",
                "Mid style",
                "Att style",
                "Minute"
            };
            rule.ParamNames = paramNames;

            rule.LongText = $"When the match has reached |{paramNames[3]}|, set the selected playstyles.";
            // Renders four lines joined with Environment.NewLine, and each style goes through
            // GetPlaystyleName, so an unset or out-of-range value reads "unknown".
            rule.LongTextWithValues = () =>
            {
                return $"When the match has reached |minute {rule.Param4}|, set{Environment.NewLine}" +
                    $"defender playstyle: |{GetPlaystyleName(rule.Param1)}|{Environment.NewLine}" +
                    $"midfielder playstyle: |{GetPlaystyleName(rule.Param2)}|{Environment.NewLine}" +
                    $"attacker playstyle: |{GetPlaystyleName(rule.Param3)}|";
            };

            // Same DetailedInfo as the other in-minute rules.
            rule.DetailedInfo = "May trigger later than the chosen minute depending on ongoing match events.";

            return rule;
        }

        /// <summary>
        /// The goal margin comes first, which shifts the style dropdowns to positions 1-3. Minute
        /// moves to position 4 (the first optional one) and OrMore to 5. Param5 holds the minute
        /// and Param6 the flag.
        /// </summary>
        private static MatchRuleVm PlaystyleWhenAheadByGoals(byte ruleId, bool isDisabled, params byte[] parameters)
        {
            var rule = new MatchRuleVm
            {
                RuleId = ruleId,
                IsDisabled = isDisabled,
                PlaystyleDropdownIndexes = new byte[] { 1, 2, 3 },
                IdxFirstOptional = 4,
                IdxOrMoreGoals = 5
            };

            for (var i = 1; i <= parameters.Length; i++)
            {
                rule.SetParam(i, parameters[i - 1]);
            }

            rule.ShortText = "Playstyle when ahead";

            var paramNames = new List<string>
            {
                "Goals ahead",
                "Def style",
                "Mid style",
                "Att style",
                "Minute",
                "OrMore"
            };
            rule.ParamNames = paramNames;

            rule.LongText = $"If you're ahead by |{paramNames[0]}| after you score, set the selected playstyles.";
            rule.LongTextWithValues = () =>
            {
                // Param6 is the or-more flag here, not Param4 as in the formation rules.
                var orMore = rule.Param6 > 0 ? " or more" : string.Empty;

                // Example: Param1 = 3, Param5 = 0 and Param6 = 0 give "ahead by |3| goals after
                // you score", followed by the three style lines. Setting Param5 = 60 switches to
                // "in |minute 60| or later".
                if (rule.Param5 <= 0)
                {
                    return $"If you're ahead by |{rule.Param1}| {(rule.Param1 == 1 ? "goal" : "goals")}{orMore} after you score, set{Environment.NewLine}" +
                        $"defender playstyle: |{GetPlaystyleName(rule.Param2)}|{Environment.NewLine}" +
                        $"midfielder playstyle: |{GetPlaystyleName(rule.Param3)}|{Environment.NewLine}" +
                        $"attacker playstyle: |{GetPlaystyleName(rule.Param4)}|";
                }

                return $"If you're ahead by |{rule.Param1}| {(rule.Param1 == 1 ? "goal" : "goals")}{orMore} in |minute {rule.Param5}| or later, set{Environment.NewLine}" +
                    $"defender playstyle: |{GetPlaystyleName(rule.Param2)}|{Environment.NewLine}" +
                    $"midfielder playstyle: |{GetPlaystyleName(rule.Param3)}|{Environment.NewLine}" +
                    $"attacker playstyle: |{GetPlaystyleName(rule.Param4)}|";
            };

            return rule;
        }

        /// <summary>
        /// Same parameter layout and index fields as the ahead playstyle rule, with "behind"
        /// wording.
        /// </summary>
        private static MatchRuleVm PlaystyleWhenBehindByGoals(byte ruleId, bool isDisabled, params byte[] parameters)
        {
            var rule = new MatchRuleVm
            {
                RuleId = ruleId,
                IsDisabled = isDisabled,
                PlaystyleDropdownIndexes = new byte[] { 1, 2, 3 },
                IdxFirstOptional = 4,
                IdxOrMoreGoals = 5
            };

            for (var i = 1; i <= parameters.Length; i++)
            {
                rule.SetParam(i, parameters[i - 1]);
            }

            rule.ShortText = "Playstyle when behind";

            var paramNames = new List<string>
            {
                "Goals behind",
                "Def style",
                "Mid style",
                "Att style",
                "Minute",
                "OrMore"
            };
            rule.ParamNames = paramNames;

            rule.LongText = $"If you're behind by |{paramNames[0]}| after your opponent scores, set the selected playstyles.";
            rule.LongTextWithValues = () =>
            {
                // Param6 flags "or more" and Param5 is the optional minute, as in the ahead
                // variant.
                var orMore = rule.Param6 > 0 ? " or more" : string.Empty;

                if (rule.Param5 <= 0)
                {
                    return $"If you're behind by |{rule.Param1}| {(rule.Param1 == 1 ? "goal" : "goals")}{orMore} after your opponent scores, set{Environment.NewLine}" +
                        $"defender playstyle: |{GetPlaystyleName(rule.Param2)}|{Environment.NewLine}" +
                        $"midfielder playstyle: |{GetPlaystyleName(rule.Param3)}|{Environment.NewLine}" +
                        $"attacker playstyle: |{GetPlaystyleName(rule.Param4)}|";
                }

                return $"If you're behind by |{rule.Param1}| {(rule.Param1 == 1 ? "goal" : "goals")}{orMore} in |minute {rule.Param5}| or later, set{Environment.NewLine}" +
                    $"defender playstyle: |{GetPlaystyleName(rule.Param2)}|{Environment.NewLine}" +
                    $"midfielder playstyle: |{GetPlaystyleName(rule.Param3)}|{Environment.NewLine}" +
                    $"attacker playstyle: |{GetPlaystyleName(rule.Param4)}|";
            };

            return rule;
        }

        /// <summary>
        /// Param1 to Param3 are the three styles and Param4 is the minute. With no goal margin, the
        /// styles keep dropdown positions 0 to 2 and no optional index is set.
        /// </summary>
        private static MatchRuleVm PlaystyleWhenDraw(byte ruleId, bool isDisabled, params byte[] parameters)
        {
            var rule = new MatchRuleVm
            {
                RuleId = ruleId,
                IsDisabled = isDisabled,
                PlaystyleDropdownIndexes = new byte[] { 0, 1, 2 }
            };

            for (var i = 1; i <= parameters.Length; i++)
            {
                rule.SetParam(i, parameters[i - 1]);
            }

            rule.ShortText = "Playstyle when draw";

            var paramNames = new List<string>
            {
                "Def style",
                "Mid style",
                "Att style",
                "Minute"
            };
            rule.ParamNames = paramNames;

            // The style names in this template are resolved from Param1 to Param3 once, at
            // creation. Only LongTextWithValues re-reads them later.
            rule.LongText = $"When it's a draw in minute |{paramNames[3]}| or later, set" +
                $"{Environment.NewLine}defender playstyle: |{GetPlaystyleName(rule.Param1)}|{Environment.NewLine}" +
                $"midfielder playstyle: |{GetPlaystyleName(rule.Param2)}|{Environment.NewLine}" +
                $"attacker playstyle: |{GetPlaystyleName(rule.Param3)}|";
            // Re-reads Param1 to Param4 on every call, so the rendered text tracks the current
            // values.
            rule.LongTextWithValues = () =>
            {
                return $"When it's a draw in |minute {rule.Param4}| or later, set{Environment.NewLine}" +
                    $"defender playstyle: |{GetPlaystyleName(rule.Param1)}|{Environment.NewLine}" +
                    $"midfielder playstyle: |{GetPlaystyleName(rule.Param2)}|{Environment.NewLine}" +
                    $"attacker playstyle: |{GetPlaystyleName(rule.Param3)}|";
            };

            return rule;
        }

        /// <summary>
        /// parameterValue is a 1-based position in Playstyle.All. Zero and anything above the
        /// list's count give "unknown". Example: if All held three entries, 3 would map to All[2]
        /// and 4 to "unknown".
        /// </summary>
        private static string GetPlaystyleName(byte parameterValue)
        {
            if (parameterValue <= 0 || parameterValue > Playstyle.All.Count)
            {
                return "unknown";
            }

            // Subtracting one converts the 1-based parameter to the list's zero-based index.
            return Playstyle.All[parameterValue - 1].Description.ToLowerSafe();
        }

        #endregion

        #region Substitute rules

        /// <summary>
        /// Param1 is the goal margin, Param2 the shirt leaving the field, Param3 the shirt coming
        /// on, Param4 the minute and Param5 the or-more flag. No dropdown indexes are set here.
        /// IdxFirstOptional 3 and IdxOrMoreGoals 4 point at Minute and OrMore in ParamNames.
        /// </summary>
        private static MatchRuleVm SubstituteWhenAheadByGoals(byte ruleId, bool isDisabled, params byte[] parameters)
        {
            var rule = new MatchRuleVm
            {
                RuleId = ruleId,
                IsDisabled = isDisabled,
                IdxFirstOptional = 3,
                IdxOrMoreGoals = 4
            };

            for (var i = 1; i <= parameters.Length; i++)
            {
                rule.SetParam(i, parameters[i - 1]);
            }

            rule.ShortText = "Substitute when ahead";

            var paramNames = new List<string>
            {
                "Goals ahead",
                "Shirt out",
                "Shirt in",
                "Minute",
                "OrMore"
            };
            rule.ParamNames = paramNames;

            // The template shows parameter names only, so it reflects no values.
            rule.LongText = $"If you're ahead by |{paramNames[0]}| after you score, |{paramNames[1]}| is on the field and |{paramNames[2]}| has been benched all game, swap the two.";
            rule.LongTextWithValues = () =>
            {
                // Param5 is the or-more flag for the substitution layout.
                var orMore = rule.Param5 > 0 ? " or more" : string.Empty;

                // Example: Create(2, false, 2, 7, 14, 60, 1) gives "ahead by |2| goals or more in
                // |minute 60| or later, |shirt 7| is on the field and |shirt 14| has been benched
                // all game". With Param4 = 0, the minute clause becomes "after you score".
                if (rule.Param4 <= 0)
                {
                    return $"If you're ahead by |{rule.Param1}| {(rule.Param1 == 1 ? "goal" : "goals")}{orMore} after you score, |shirt {rule.Param2}| is on the field and |shirt {rule.Param3}| has been benched all game, swap the two.";
                }

                return $"If you're ahead by |{rule.Param1}| {(rule.Param1 == 1 ? "goal" : "goals")}{orMore} in |minute {rule.Param4}| or later, |shirt {rule.Param2}| is on the field and |shirt {rule.Param3}| has been benched all game, swap the two.";
            };

            return rule;
        }

        /// <summary>
        /// Same five-parameter layout and index fields as the ahead substitution, with wording for
        /// being behind.
        /// </summary>
        private static MatchRuleVm SubstituteWhenBehindByGoals(byte ruleId, bool isDisabled, params byte[] parameters)
        {
            var rule = new MatchRuleVm
            {
                RuleId = ruleId,
                IsDisabled = isDisabled,
                IdxFirstOptional = 3,
                IdxOrMoreGoals = 4
            };

            for (var i = 1; i <= parameters.Length; i++)
            {
                rule.SetParam(i, parameters[i - 1]);
            }

            rule.ShortText = "Substitute when behind";

            var paramNames = new List<string>
            {
                "Goals behind",
                "Shirt out",
                "Shirt in",
                "Minute",
                "OrMore"
            };
            rule.ParamNames = paramNames;

            rule.LongText = $"If you're behind by |{paramNames[0]}| after your opponent scores, |{paramNames[1]}| is on the field and |{paramNames[2]}| has been benched all game, swap the two.";
            rule.LongTextWithValues = () =>
            {
                // Param5 flags "or more" and Param4 is the optional minute.
                var orMore = rule.Param5 > 0 ? " or more" : string.Empty;

                if (rule.Param4 <= 0)
                {
                    return $"If you're behind by |{rule.Param1}| {(rule.Param1 == 1 ? "goal" : "goals")}{orMore} after your opponent scores, |shirt {rule.Param2}| is on the field and |shirt {rule.Param3}| has been benched all game, swap the two.";
                }

                return $"If you're behind by |{rule.Param1}| {(rule.Param1 == 1 ? "goal" : "goals")}{orMore} in |minute {rule.Param4}| or later, |shirt {rule.Param2}| is on the field and |shirt {rule.Param3}| has been benched all game, swap the two.";
            };

            return rule;
        }

        /// <summary>
        /// Param1 is the shirt leaving, Param2 the shirt coming on and Param3 the minute. With no
        /// margin, no optional or or-more index is set.
        /// </summary>
        private static MatchRuleVm SubstituteWhenDraw(byte ruleId, bool isDisabled, params byte[] parameters)
        {
            var rule = new MatchRuleVm
            {
                RuleId = ruleId,
                IsDisabled = isDisabled

            };

            for (var i = 1; i <= parameters.Length; i++)
            {
                rule.SetParam(i, parameters[i - 1]);
            }

            rule.ShortText = "Substitute when draw";

            var paramNames = new List<string>
            {
                "Shirt out",
                "Shirt in",
                "Minute"
            };
            rule.ParamNames = paramNames;

            rule.LongText = $"When it's a draw in minute |{paramNames[2]}| or later, |{paramNames[0]}| is on the field and |{paramNames[1]}| has been benched all game, swap the two.";
            // Renders Param3 as the minute and Param1 and Param2 as the shirts, each read at call
            // time.
            rule.LongTextWithValues = () => $"When it's a draw in |minute {rule.Param3}| or later, |shirt {rule.Param1}| is on the field and |shirt {rule.Param2}| has been benched all game, swap the two.";

            return rule;
        }

        /// <summary>
        /// Uses the same three-parameter layout as the draw substitution: shirt out, shirt in,
        /// minute.
        /// </summary>
        private static MatchRuleVm SubstituteInMinute(byte ruleId, bool isDisabled, params byte[] parameters)
        {
            var rule = new MatchRuleVm
            {
                RuleId = ruleId,
                IsDisabled = isDisabled
            };

            for (var i = 1; i <= parameters.Length; i++)
            {
                rule.SetParam(i, parameters[i - 1]);
            }

            rule.ShortText = "Substitute in minute";

            var paramNames = new List<string>
            {
                "Shirt out",
                "Shirt in",
                "Minute"
            };
            rule.ParamNames = paramNames;

            rule.LongText = $"If |{paramNames[0]}| is on the field, |{paramNames[1]}| has been benched all game and the match has reached minute |{paramNames[2]}|, swap the two.";
            // Example: Param1 = 9, Param2 = 18 and Param3 = 75 give "If |shirt 9| is on the field,
            // |shirt 18| has been benched all game and the match has reached |minute 75|, swap the
            // two."
            rule.LongTextWithValues = () => $"If |shirt {rule.Param1}| is on the field, |shirt {rule.Param2}| has been benched all game and the match has reached |minute {rule.Param3}|, swap the two.";

            rule.DetailedInfo = "May trigger later than the chosen minute depending on ongoing match events.";

            return rule;
        }

        #endregion

        /// <summary>
        /// Each entry is built with no parameters, so it carries only its id, texts, names and
        /// index fields. The list follows ids 1 to 12, so an entry's list position is its id minus
        /// one. The readonly field only blocks reassignment, and the shared list and its rules can
        /// still be changed by any caller, so CloneAndPopulate gives an independent instance to
        /// edit.
        /// </summary>
        public static readonly List<MatchRuleVm> RuleDefinitions = new List<MatchRuleVm>
        {
            Create(1),
            Create(2),
            Create(3),
            Create(4),
            Create(5),
            Create(6),
            Create(7),
            Create(8),
            Create(9),
            Create(10),
            Create(11),
            Create(12)
        };
    }
}
