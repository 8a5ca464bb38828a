/*
 * Tournament state carried as a BasicResponseVm: name, signup window, progress, join and
 * elimination flags, team counts, round numbers, a group, a playoff branch and the endgame branch.
 */
using Sidelines.ViewModels;

namespace Sidelines.App.Domain.Tournament
{
    public class TournamentVm : BasicResponseVm
    {
        public string Name { get; set; }
        /// <summary>
        /// Every UtcTicks field holds DateTime ticks in UTC as a long; rebuild a date with new
        /// DateTime(ticks, DateTimeKind.Utc).
        /// </summary>
        public long SignupStartTimeUtcTicks { get; set; }
        public long SignupEndTimeUtcTicks { get; set; }
        public bool IsSignupOpen { get; set; }
        public bool HasStarted { get; set; }
        public bool HasEnded { get; set; }
        public long NextTournamentStartTimeUtcTicks { get; set; }
        public short NumJoined { get; set; }
        public short Capacity { get; set; }
        public bool HasJoined { get; set; }
        public bool CanJoin { get; set; }
        public bool IsEliminated { get; set; }
        public int NextRoundNumber { get; set; }
        public long NextMatchTimeUtcTicks { get; set; }
        public short NumTeamsRemaining { get; set; } 
        /// <summary>
        /// Group, PlayoffBranch and Endgame are single objects that stay null unless set.
        /// </summary>
        public TournamentGroupVm Group { get; set; }
        public TournamentBranchVm PlayoffBranch { get; set; }
        public short NumPlayoffBranches { get; set; }
        public short NumGroups { get; set; }
        public TournamentBranchVm Endgame { get; set; }
    }
}
