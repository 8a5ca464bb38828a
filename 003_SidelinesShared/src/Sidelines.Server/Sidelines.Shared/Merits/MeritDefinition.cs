/*
 * Holds the settings for one merit: the amount to reach, the cash, token and text rewards, one
 * flag per feature it unlocks, and the other series' progress it requires; the MeritExtensions
 * helpers fill these in.
 */
using System.Collections.Generic;

namespace Sidelines.Shared
{
    public class MeritDefinition
    {
        public int     Id                                    { get; set; }
        /// <summary>
        /// The target is a long, while MeritSeriesRequirement.MinimumProgress is an int.
        /// </summary>
        public long    TargetAmount                          { get; set; }
        public int     RewardCash                            { get; set; }
        public int     RewardTokens                          { get; set; }
        public string  RewardOther                           { get; set; }
        public bool    WillUnlockSponsorship                 { get; set; }
        public bool    WillUnlockSquadTraining               { get; set; }
        public bool    WillUnlockPubCreation                 { get; set; }
        public bool    WillUnlockPlayerSelling               { get; set; }
        public bool    WillUnlockTournaments                 { get; set; }
        public bool    WillUnlockTournamentInvite            { get; set; }
        public bool    WillUnlockStadiumQualityUpgrades      { get; set; }
        public bool    WillUnlockFreeBeer                    { get; set; }
        public bool    WillUnlockHealthClub                  { get; set; }
        public bool    WillUnlockSponsorChallenges           { get; set; }
        /// <summary>
        /// The list is created with the object and has no setter, so it is never null;
        /// AddRequirements appends to it and keeps duplicates.
        /// </summary>
        public List<MeritSeriesRequirement> Requirements     { get; } = new List<MeritSeriesRequirement>();
    }


    
}
