/*
 * Describes one team's standing row: manager, team, goals, rank, division and season game count,
 * under keys "a" to "k" with "e" unused.
 */
using System;
using Newtonsoft.Json;

namespace Sidelines.ViewModels
{
    public class DivisionTeamVm
    {
        [JsonProperty("a")]
        public string ManagerName { get; set; }

        [JsonProperty("b")]
        public string TeamName { get; set; }

        [JsonProperty("c")]
        public int GoalsFor { get; set; }

        [JsonProperty("d")]
        public int GoalsAgainst { get; set; }

        [JsonProperty("f")]
        public byte ManagerMetalRank { get; set; }

        [JsonProperty("g")]
        public int Rank { get; set; }

        [JsonProperty("h")]
        public Guid PublicManagerGuid { get; set; }

        [JsonProperty("i")]
        public bool ShowPremium { get; set; }

        [JsonProperty("j")]
        public byte DivisionId { get; set; }

        [JsonProperty("k")]
        public short NumSeasonGames { get; set; }

        /// <summary>
        /// This has no setter and no key, so Newtonsoft.Json writes it as "Score" and ignores it on
        /// read; for example, 12 goals for and 5 against gives 7, and the score goes negative when
        /// conceded exceeds scored.
        /// </summary>
        public int Score => GoalsFor - GoalsAgainst;
        
    }
}
