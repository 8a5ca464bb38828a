/*
 * Builds a fixed table of the divisions once, when the class is first used, numbering them from 1
 * up to NumDivisions. Each division's promotion and relegation flags, season length and percentage
 * bonuses are derived from its id, the bonuses through FormulaService lookups keyed by that id.
 * Callers read the shared list All, in which division 1 is the top: it cannot promote, and the
 * last division cannot relegate.
 */
using System.Collections.Generic;

namespace Sidelines.Shared
{
    public class Division
    {
        #region statics

        public static readonly List<Division> All = CreateDivisions();

        private static List<Division> CreateDivisions()
        {
            var divisions = new List<Division>();
            // The counter is a byte, so NumDivisions must stay below 255, or i would wrap before
            // it ever exceeds the limit.
            for (byte i = 1; i <= NumDivisions; i++)
            {
                // Divisions 1 and 2 get two-week seasons and the rest get one week. Division 8
                // falls to the FormulaService defaults, so it gets 0 for the three percentages and
                // assistant tier 6.
                var div = new Division
                {
                    Id = i,
                    Name = $"Division {i}",
                    CanPromoteFrom = i > 1,
                    CanRelegateFrom = i < NumDivisions,
                    SeasonDurationInWeeks = (byte) (i <= 2 ? 2 : 1),
                    FanClubInterestIncPercent = FormulaService.GetExtraTargetFanCountPctInDivision(i),
                    SponsorMoneyIncPct = FormulaService.GetExtraSponsorshipMoneyPctInDivision(i),
                    YouthPlayerInterestIncPct = FormulaService.GetExtraYouthTalentInterestIncPctInDivision(i),
                    UnlockedAssistantTier = FormulaService.GetAssistantUnlockTier(i)
                };
                divisions.Add(div);
            }

            return divisions;
        }

        #endregion

        public const int RelegationLimitInclusive = -1;

        public const int PromotionLimitPerWeekInclusive = 200;

        public const int InstantPromotionInformationVisibleAtScorePerSeasonWeek = 100;

        public const int InstantPromotionScoreMustBeReachedWithThisManySeasonDaysLeftPerSeasonWeek = 4;

        /// <summary>
        /// Sets both the size of All and the id at which CanRelegateFrom turns false.
        /// </summary>
        public const byte NumDivisions = 8;

        public byte Id { get; set; } // 1=D1, 2=D2, etc.

        public string Name { get; set; }

        public bool CanPromoteFrom { get; set; } // Added for easier use in UI and no-confusion.
        public bool CanRelegateFrom { get; set; } // Added for easier use in UI and no-confusion.

        public int FanClubInterestIncPercent { get; set; }

        public int SponsorMoneyIncPct { get; set; }
        public int YouthPlayerInterestIncPct { get; set; }
        public int UnlockedAssistantTier { get; set; }

        public byte SeasonDurationInWeeks { get; set; }
    }
}
