/*
 * Describes one weekly challenge: whether it is open or has ended, its start, stop and next-start
 * times and the high score reveal time as long tick counts, and whether prizes have been awarded.
 * It also carries the AI opponent's manager and team names, formation id, line-up and three
 * play-style ids, plus a high score table. Keys c and l are not used, so a new member must pick a
 * free key.
 */
using System.Collections.Generic;

namespace Sidelines.ViewModels
{
    public class WeeklyChallengeInfoVm : BasicResponseVm
    {
        [Newtonsoft.Json.JsonProperty("a")]
        public bool IsOpen { get; set; }

        [Newtonsoft.Json.JsonProperty("b")]
        public bool IsEnded { get; set; }

        [Newtonsoft.Json.JsonProperty("d")]
        public long StartTimeUtcTicks { get; set; }

        [Newtonsoft.Json.JsonProperty("e")]
        public long StopTimeUtcTicks { get; set; }

        [Newtonsoft.Json.JsonProperty("f")]
        public long NextChallengeStartTimeUtcTicks { get; set; }

        [Newtonsoft.Json.JsonProperty("g")]
        public bool HasPrizesBeenAwarded { get; set; }

        [Newtonsoft.Json.JsonProperty("h")]
        public string? AiManagerName { get; set; }

        [Newtonsoft.Json.JsonProperty("i")]
        public string? AiTeamName { get; set; }

        /// <summary>
        /// An int like FormationVm.Id in the formations list.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("j")]
        public int AiFormationId { get; set; }

        /// <summary>
        /// Has no initializer, so it stays null unless filled.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("k")]
        public List<PlayerVm> AiLineUpPlayers { get; set; }

        [Newtonsoft.Json.JsonProperty("m")]
        public long HighScoreRevealTimeUtcTicks { get; set; }

        /// <summary>
        /// WeeklyChallengeVm also carries a high score table beside this info, so a reader may find
        /// one in either place.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("n")]
        public WeeklyChallengeHighScoreVm HighScore { get; set; }

        [Newtonsoft.Json.JsonProperty("o")]
        public byte AiDefPlaystyleId { get; set; }

        [Newtonsoft.Json.JsonProperty("p")]
        public byte AiMidPlaystyleId { get; set; }

        [Newtonsoft.Json.JsonProperty("q")]
        public byte AiAttPlaystyleId { get; set; }
    }
}
