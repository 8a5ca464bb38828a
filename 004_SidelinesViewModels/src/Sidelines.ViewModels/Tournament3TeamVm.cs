using System;

namespace Sidelines.ViewModels
{
    /// <summary>
    /// The four score arrays share one layout with three entries per round: playoff at indices 0-2,
    /// semis at 3-5 and final at 6-8. They are nullable, so check them before indexing. Each entry
    /// is a byte, capped at 255.
    /// </summary>
    public class Tournament3TeamVm
    {
        [Newtonsoft.Json.JsonProperty("a")]
        public Guid PublicManagerGuid { get; set; }

        /// <summary>
        /// null! only silences the nullable warning; the string is still null until it is assigned
        /// or deserialized.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("b")]
        public string ManagerName { get; set; } = null!;

        [Newtonsoft.Json.JsonProperty("c")]
        public string TeamName { get; set; } = null!;

        [Newtonsoft.Json.JsonProperty("d")]
        public byte DivisionId { get; set; }

        [Newtonsoft.Json.JsonProperty("d2")]
        public byte MetalRank { get; set; }

        [Newtonsoft.Json.JsonProperty("e")]
        public short GroupId { get; set; }

        [Newtonsoft.Json.JsonProperty("f")]
        public short PlayoffsBranchId { get; set; }

        /// <summary>
        /// Each stage has its own seed, so a team can hold different values for group, playoffs and
        /// endgame.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("g")]
        public int SeedGroup { get; set; }

        [Newtonsoft.Json.JsonProperty("h")]
        public int SeedPlayoffs { get; set; }

        [Newtonsoft.Json.JsonProperty("i")]
        public int SeedEndgame { get; set; }

        /// <summary>
        /// In order as the matches in playoff, semis and final, three per round
        /// </summary>
        [Newtonsoft.Json.JsonProperty("j")]
        public byte[]? GoalsFor { get; set; }
        /// <summary>
        /// In order as the matches in playoff, semis and final, three per round
        /// </summary>
        [Newtonsoft.Json.JsonProperty("k")]
        public byte[]? GoalsAgainst { get; set; }

        /// <summary>
        /// In order as the matches in playoff, semis and final, three per round
        /// </summary>
        [Newtonsoft.Json.JsonProperty("j2")]
        public byte[]? PenaltiesFor { get; set; }
        /// <summary>
        /// In order as the matches in playoff, semis and final, three per round
        /// </summary>
        [Newtonsoft.Json.JsonProperty("k2")]
        public byte[]? PenaltiesAgainst { get; set; }

        [Newtonsoft.Json.JsonProperty("l")]
        public byte EliminatedInRound { get; set; }

        [Newtonsoft.Json.JsonProperty("m")]
        public bool IsRunnerUp { get; set; }

        [Newtonsoft.Json.JsonProperty("n")]
        public bool IsWinner { get; set; }

        [Newtonsoft.Json.JsonProperty("o")]
        public bool IsFiller { get; set; }

        [Newtonsoft.Json.JsonProperty("p")]
        public bool ShowPremium { get; set; }
    }
}
