/*
 * Holds one manager's weekly challenge record: guid, names, premium flag, metal rank and division,
 * then the best score with when it was reached and the current try number. Match data for the best
 * result and for the pending one travels as JSON strings, so the reader parses them apart from
 * this object.
 */
using System;

namespace Sidelines.ViewModels
{
    public class WeeklyChallengeScoreEntryVm
    {
        [Newtonsoft.Json.JsonProperty("a")]
        public Guid PublicManagerGuid { get; set; }

        [Newtonsoft.Json.JsonProperty("b")]
        public string? ManagerName { get; set; }

        [Newtonsoft.Json.JsonProperty("c")]
        public string? TeamName { get; set; }

        [Newtonsoft.Json.JsonProperty("d")]
        public bool ShowPremium { get; set; }

        [Newtonsoft.Json.JsonProperty("e")]
        public int MetalRankId { get; set; }

        [Newtonsoft.Json.JsonProperty("f")]
        public byte DivisionId { get; set; }

        [Newtonsoft.Json.JsonProperty("h")]
        public long BestScoreAchievedAtUtcTicks { get; set; }

        /// <summary>
        /// Best result's match data for each side, as raw JSON text; either may be null.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("i")]
        public string? BestForJson { get; set; }

        [Newtonsoft.Json.JsonProperty("j")]
        public string? BestAgainstJson { get; set; }

        /// <summary>
        /// A double under key j2, the value shown on the high score table.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("j2")]
        public double BestScoreOnHighScoreTable { get; set; }

        /// <summary>
        /// Try count as a short, from -32768 to 32767.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("k")]
        public short CurrentTryNum { get; set; }
        
        /// <summary>
        /// Current AI match
        /// </summary>
        [Newtonsoft.Json.JsonProperty("l")]
        public string? PendingForJson { get; set; }

        /// <summary>
        /// Current user match
        /// </summary>
        [Newtonsoft.Json.JsonProperty("m")]
        public string? PendingAgainstJson { get; set; }
    }
}
