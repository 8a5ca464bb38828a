/*
 * Checks the byte parameters of a match rule against the ranges for its rule id. Ids 1-4 are
 * substitutions, 5-8 are playstyle changes and 9-12 are formation changes, each in four forms: at
 * a minute, when ahead, when behind and on a draw. Parameters are positional, and unknown ids
 * return false. Too few parameters makes the array indexing throw, and extra ones are ignored.
 * Playstyle ids are valid only if they match an entry in Playstyle.All.
 */
using System.Linq;

namespace Sidelines.Shared
{
    public static class MatchRuleValidator
    {
        public static bool Validate(int ruleId, params byte[] parameters)
        {
            // Rules 10 and 11 take goals from parameters[0] and the formation from parameters[1],
            // so their stored order is goals, formation, minute. Rules 9 and 12 put the formation
            // first.
            return ruleId switch {
                1 => SubstituteInMinute(parameters[0], parameters[1], parameters[2]),
                2 => SubstituteWhenAheadByGoals(parameters[0], parameters[1], parameters[2], parameters[3]),
                3 => SubstituteWhenBehindByGoals(parameters[0], parameters[1], parameters[2], parameters[3]),
                4 => SubstituteWhenDraw(parameters[0], parameters[1], parameters[2]),
                5 => PlaystyleInMinute(parameters[0], parameters[1], parameters[2], parameters[3]),
                6 => PlaystyleWhenAheadByGoals(parameters[0], parameters[1], parameters[2], parameters[3], parameters[4]),
                7 => PlaystyleWhenBehindByGoals(parameters[0], parameters[1], parameters[2], parameters[3], parameters[4]),
                8 => PlaystyleWhenDraw(parameters[0], parameters[1], parameters[2], parameters[3]),
                9 => FormationInMinute(parameters[0], parameters[1]),
                10 => FormationWhenAheadByGoals(parameters[1], parameters[0], parameters[2]),
                11 => FormationWhenBehindByGoals(parameters[1], parameters[0], parameters[2]),
                12 => FormationWhenDraw(parameters[0], parameters[1]),
                _ => false
            };
        }

        /// <summary>
        /// Unlike FormationWhenDraw and FormationInMinute, this accepts minute 0; the goal margin
        /// must be 1 to 10.
        /// </summary>
        private static bool FormationWhenBehindByGoals(byte formationId, byte goalsBehind, byte minute)
        {
            return goalsBehind >= 1 &&
                    goalsBehind <= 10 &&
                    formationId >= 1 &&
                    formationId <= 7 &&
                    minute <= 120;
        }

        private static bool FormationWhenAheadByGoals(byte formationId, byte goalsAhead, byte minute)
        {
            return goalsAhead >= 1 &&
                   goalsAhead <= 10 &&
                   formationId >= 1 &&
                   formationId <= 7 &&
                   minute <= 120;
        }

        /// <summary>
        /// Requires a minute from 1 to 120.
        /// </summary>
        private static bool FormationWhenDraw(byte formationId, byte minute)
        {
            return formationId >= 1 &&
                   formationId <= 7 &&
                   minute >= 1 &&
                   minute <= 120;
        }

        private static bool FormationInMinute(byte formationId, byte minute)
        {
            return formationId >= 1 &&
                   formationId <= 7 &&
                   minute >= 1 &&
                   minute <= 120;
        }

        /// <summary>
        /// Each of the defence, midfield and attack ids must match an entry in Playstyle.All; the
        /// minute may be 0 to 120.
        /// </summary>
        private static bool PlaystyleWhenAheadByGoals(byte goalsAhead, byte playstyleIdDef, byte playstyleIdMid, byte playstyleIdAtt, byte minute)
        {
            return goalsAhead >= 1 &&
                   goalsAhead <= 10 &&
                   Playstyle.All.Any(p => p.Id == playstyleIdDef) &&
                   Playstyle.All.Any(p => p.Id == playstyleIdMid) &&
                   Playstyle.All.Any(p => p.Id == playstyleIdAtt) &&
                   minute <= 120;
        }

        private static bool PlaystyleWhenBehindByGoals(byte goalsBehind, byte playstyleIdDef, byte playstyleIdMid, byte playstyleIdAtt, byte minute)
        {
            return goalsBehind >= 1 &&
                   goalsBehind <= 10 &&
                   Playstyle.All.Any(p => p.Id == playstyleIdDef) &&
                   Playstyle.All.Any(p => p.Id == playstyleIdMid) &&
                   Playstyle.All.Any(p => p.Id == playstyleIdAtt) &&
                   minute <= 120;
        }

        /// <summary>
        /// Here the minute must be at least 1.
        /// </summary>
        private static bool PlaystyleInMinute(byte playstyleIdDef, byte playstyleIdMid, byte playstyleIdAtt, byte minute)
        {
            return Playstyle.All.Any(p => p.Id == playstyleIdDef) &&
                   Playstyle.All.Any(p => p.Id == playstyleIdMid) &&
                   Playstyle.All.Any(p => p.Id == playstyleIdAtt) &&
                   minute >= 1 &&
                   minute <= 120;
        }

        private static bool PlaystyleWhenDraw(byte playstyleIdDef, byte playstyleIdMid, byte playstyleIdAtt, byte minute)
        {
            return Playstyle.All.Any(p => p.Id == playstyleIdDef) &&
                   Playstyle.All.Any(p => p.Id == playstyleIdMid) &&
                   Playstyle.All.Any(p => p.Id == playstyleIdAtt) &&
                   minute >= 1 &&
                   minute <= 120;
        }

        /// <summary>
        /// The player going off must wear 1 to 11 and the one coming on 12 to 18; e.g. (9, 14, 70)
        /// passes and (9, 11, 70) fails.
        /// </summary>
        private static bool SubstituteInMinute(byte shirtOut, byte shirtIn, byte minute)
        {
            return shirtOut >= 1 &&
                   shirtOut <= 11 &&
                   shirtIn >= 12 &&
                   shirtIn <= 18 &&
                   minute >= 1 &&
                   minute <= 120;
        }

        /// <summary>
        /// Accepts minute 0, unlike the in-minute and draw substitution checks.
        /// </summary>
        private static bool SubstituteWhenAheadByGoals(byte goalsAhead, byte shirtOut, byte shirtIn, byte minute)
        {
            return goalsAhead >= 1 &&
                   goalsAhead <= 10 &&
                   shirtOut >= 1 &&
                   shirtOut <= 11 &&
                   shirtIn >= 12 &&
                   shirtIn <= 18 &&
                   minute <= 120;
        }

        private static bool SubstituteWhenBehindByGoals(byte goalsBehind, byte shirtOut, byte shirtIn, byte minute)
        {
            return goalsBehind >= 1 &&
                   goalsBehind <= 10 &&
                   shirtOut >= 1 &&
                   shirtOut <= 11 &&
                   shirtIn >= 12 &&
                   shirtIn <= 18 &&
                   minute <= 120;
        }

        /// <summary>
        /// Apart from parameter naming, this applies the same ranges as SubstituteInMinute.
        /// </summary>
        private static bool SubstituteWhenDraw(byte shirtOut, byte shirtIn, byte minute)
        {
            return shirtOut >= 1 &&
                   shirtOut <= 11 &&
                   shirtIn >= 12 &&
                   shirtIn <= 18 &&
                   minute >= 1 &&
                   minute <= 120;
        }
    }
}
