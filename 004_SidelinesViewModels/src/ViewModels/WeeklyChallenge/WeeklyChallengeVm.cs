/*
 * Combines the challenge info, high score table and the caller's own entry with the caller's
 * public guid and inspiration count in one response.
 */
using System;

namespace Sidelines.ViewModels
{
    public class WeeklyChallengeVm : BasicResponseVm
    {
        [Newtonsoft.Json.JsonProperty("a")]
        public WeeklyChallengeInfoVm Info { get; set; }

        [Newtonsoft.Json.JsonProperty("b")]
        public WeeklyChallengeHighScoreVm HighScore { get; set; }

        [Newtonsoft.Json.JsonProperty("c")]
        public WeeklyChallengeScoreEntryVm MyEntry { get; set; }

        [Newtonsoft.Json.JsonProperty("d")]
        public Guid MyPublicGuid { get; set; }

        [Newtonsoft.Json.JsonProperty("e")]
        public short MyInspiration { get; set; }
    }
}
