using System;

namespace Sidelines.ViewModels
{
    public class Tournament3SharedInfoVm
    {
        [Newtonsoft.Json.JsonProperty("a")]
        public string? Name { get; set; }

        /// <summary>
        /// NumJoined and Capacity are short, so both are capped at 32,767.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("b")]
        public short NumJoined { get; set; }

        [Newtonsoft.Json.JsonProperty("c")]
        public short Capacity { get; set; }

        /// <summary>
        /// All *UtcTicks values are DateTime ticks, 10,000,000 per second, so new DateTime(ticks,
        /// DateTimeKind.Utc) restores them.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("d")]
        public long SignupStartTimeUtcTicks { get; set; }

        [Newtonsoft.Json.JsonProperty("e")]
        public long SignupEndTimeUtcTicks { get; set; }

        /// <summary>
        /// Key "e2" sits beside "e". Any new field needs a key that no other member of this class
        /// uses, or Newtonsoft rejects the contract.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("e2")]
        public long FirstMatchTimeUtcTicks { get; set; }

        [Newtonsoft.Json.JsonProperty("f")]
        public long NextMatchTimeUtcTicks { get; set; }

        [Newtonsoft.Json.JsonProperty("g")]
        public long NextTournamentStartTimeUtcTicks { get; set; }

        /// <summary>
        /// HasStarted and HasEnded are sent separately, so read both to tell before, during and
        /// after apart.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("h")]
        public bool HasStarted { get; set; }

        /// <summary>
        /// This is a byte, so at most 255 completed rounds can be reported.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("i")]
        public byte NumRoundsCompleted { get; set; }

        [Newtonsoft.Json.JsonProperty("j")]
        public bool HasEnded { get; set; }

        [Newtonsoft.Json.JsonProperty("k")]
        public Tournament3PlayoffsBranchVm? Endgame { get; set; }

        /// <summary>
        /// Set to Guid.Empty if there's no tournament right now.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("l")]
        public Guid TournamentId { get; set; }

        [Newtonsoft.Json.JsonProperty("m")]
        public short NumTeamsRemaining { get; set; }

        [Newtonsoft.Json.JsonProperty("n")]
        public byte NumPlayoffBranches { get; set; }

        [Newtonsoft.Json.JsonProperty("o")]
        public byte FirstEndgameRoundNumber { get; set; }

        /// <summary>
        /// This is actually duplicate info vs. DateTime.UtcNow vs. SignupStartTimeUtcTicks/SignupEndTimeUtcTicks, but
        /// this thing is easier to use on the client ànd we need it for creating warnings if you're in another tournament
        /// </summary>
        [Newtonsoft.Json.JsonProperty("p")]
        public bool IsSignupOpen { get; set; }
    }
}
