/*
 * Builds merit series and definitions through chained calls and rounds merit amounts to tidy
 * values. Every builder method changes the object passed in and returns that same object, so calls
 * chain without copies. The meritIdx methods write into MeritDefinitions by position, so the
 * series must already hold its definitions, and an index outside the list throws
 * ArgumentOutOfRangeException. Repeatable checks the definition count when it runs, so it has to
 * come after the definitions are added. NiceMeritAmount stands apart and rounds positive amounts
 * down to a step size that grows with the amount.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Sidelines.Shared
{
    public static class MeritExtensions
    {

        /// <summary>
        /// Rounds down to the step size for the amount's range: 487 gives 485, 749 gives 700, 1234
        /// gives 1200, 15,432,100 gives 15,400,000 and 25,678,901 gives 25,000,000; values of 50 or
        /// less, including negatives, come back unchanged.
        /// </summary>
        public static int NiceMeritAmount(this int rawPrice)
        {
            if (rawPrice <= 50)
            {
                return rawPrice;
            }
            else if (rawPrice < 500)
            {
                return rawPrice - (rawPrice % 5);
            }
            else if (rawPrice < 1000)
            {
                return rawPrice - (rawPrice % 50);
            }
            else if (rawPrice < 10000)
            {
                return rawPrice - (rawPrice % 100);
            }
            else if (rawPrice < 1000000)
            {
                return rawPrice - (rawPrice % 1000);
            }
            else if (rawPrice < 20000000)
            {
                return rawPrice - (rawPrice % 100000);
            }
            else // 20 million plus -> cap price @ millions
            {
                return rawPrice - (rawPrice % 1000000);
            }
        }

        /// <summary>
        /// With three definitions and sizes (5, 10), the tokens become 5, 10, 10; extra sizes are
        /// ignored, and an empty sizes array throws InvalidOperationException from Last once any
        /// definition exists.
        /// </summary>
        public static MeritSeries AddTokenRewardToSeries(this MeritSeries series, params int[] rewardSizes)
        {
            for(var i = 0; i < series.MeritDefinitions.Count; i++)
            {
                // give the n-th reward amount as given. if none at n-th slot, use last entry
                series.MeritDefinitions[i].RewardTokens = i < rewardSizes.Length ? rewardSizes[i] : rewardSizes.Last();
            }
            return series;
        }

        /// <summary>
        /// Requirements are appended without checks for duplicates; calling with no arguments adds
        /// nothing.
        /// </summary>
        public static MeritDefinition AddRequirements(this MeritDefinition merit, params MeritSeriesRequirement[] requirements)
        {
            merit.Requirements.AddRange(requirements);
            return merit;
        }

        public static MeritSeries AddDescription(this MeritSeries series, string description)
        {
            series.Description = description;
            return series;
        }
        public static MeritSeries Disable(this MeritSeries series)
        {
            series.IsDisabled = true;
            return series;
        }
        public static MeritSeries AddSingularDescription(this MeritSeries series, string singularDescription)
        {
            series.SingularDescription = singularDescription;
            return series;
        }

        /// <summary>
        /// meritIdx is the zero-based position in MeritDefinitions, not a MeritDefinition Id.
        /// </summary>
        public static MeritSeries AddRewardOtherText(this MeritSeries series, int meritIdx, string rewardOtherText)
        {
            series.MeritDefinitions[meritIdx].RewardOther = rewardOtherText;
            return series;
        }

        /// <summary>
        /// Throws unless the series holds exactly one definition at this call; definitions added
        /// afterwards are not checked again.
        /// </summary>
        public static MeritSeries Repeatable(this MeritSeries series)
        {
            if (series.MeritDefinitions.Count != 1)
            {
                throw new Exception("Expected 1 merit in repeatable series " + series.Title);
            }
            series.IsRepeatable = true;
            return series;
        }

        public static MeritSeries DisableDivisionRewardBoost(this MeritSeries series)
        {
            series.DisableDivisionRewardBoost = true;
            return series;
        }


        public static MeritSeries IsTournamentInviteProgressMerit(this MeritSeries series)
        {
            series.IsTournamentInviteProgress = true;
            return series;
        }

        public static MeritSeries IsFirstOrderOfBusinessMerit(this MeritSeries series)
        {
            series.IsFirstOrderOfBusiness = true;
            return series;
        }

        public static MeritSeries HideAboveDivision(this MeritSeries series, byte divisionId)
        {
            series.HideAboveDivision = divisionId;
            return series;
        }

        /// <summary>
        /// Copies the Id of the requirement's last definition at call time, so definitions added to
        /// it later are not seen, and an empty requirement series throws InvalidOperationException.
        /// </summary>
        public static MeritSeries OnlyShowWhenCompletedSeries(this MeritSeries series, MeritSeries requirement)
        {
            series.OnlyShowWhenCompletedMeritId = requirement.MeritDefinitions.Last().Id;
            return series;
        }

        public static MeritSeries OnlyShowWhenCompletedSpecificId(this MeritSeries series, int meritId)
        {
            series.OnlyShowWhenCompletedMeritId = meritId;
            return series;
        }

        public static MeritSeries MinAppVersionToClaim(this MeritSeries series, short appVersionNumber)
        {
            series.MinAppVersionToClaim = appVersionNumber;
            return series;
        }

        /// <summary>
        /// This and the other WillUnlock methods only set their flag to true; none of them clears a
        /// flag.
        /// </summary>
        public static MeritSeries WillUnlockSponsorship(this MeritSeries series, int meritIdx)
        {
            series.MeritDefinitions[meritIdx].WillUnlockSponsorship = true;
            return series;
        }

        public static MeritSeries WillUnlockSquadTraining(this MeritSeries series, int meritIdx)
        {
            series.MeritDefinitions[meritIdx].WillUnlockSquadTraining = true;
            return series;
        }
        public static MeritSeries WillUnlockPubCreation(this MeritSeries series, int meritIdx)
        {
            series.MeritDefinitions[meritIdx].WillUnlockPubCreation = true;
            return series;
        }

        public static MeritSeries WillUnlockPlayerSelling(this MeritSeries series, int meritIdx)
        {
            series.MeritDefinitions[meritIdx].WillUnlockPlayerSelling = true;
            return series;
        }

        public static MeritSeries WillUnlockTournaments(this MeritSeries series, int meritIdx)
        {
            series.MeritDefinitions[meritIdx].WillUnlockTournaments = true;
            return series;
        }

        public static MeritSeries WillUnlockTournamentInvite(this MeritSeries series, int meritIdx)
        {
            series.MeritDefinitions[meritIdx].WillUnlockTournamentInvite = true;
            return series;
        }
        public static MeritSeries WillUnlockStadiumQualityUpgrades(this MeritSeries series, int meritIdx)
        {
            series.MeritDefinitions[meritIdx].WillUnlockStadiumQualityUpgrades = true;
            return series;
        }
        public static MeritSeries WillUnlockFreeBeer(this MeritSeries series, int meritIdx)
        {
            series.MeritDefinitions[meritIdx].WillUnlockFreeBeer = true;
            return series;
        }

        public static MeritSeries WillUnlockHealthClub(this MeritSeries series, int meritIdx)
        {
            series.MeritDefinitions[meritIdx].WillUnlockHealthClub = true;
            return series;
        }

        public static MeritSeries WillUnlockSponsorChallenges(this MeritSeries series, int meritIdx)
        {
            series.MeritDefinitions[meritIdx].WillUnlockSponsorChallenges = true;
            return series;
        }
    }
}
