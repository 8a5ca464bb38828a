/*
 * Holds the weekly challenge high score table as a list of score entries.
 */
using System.Collections.Generic;

namespace Sidelines.ViewModels
{
    public class WeeklyChallengeHighScoreVm
    {
        [Newtonsoft.Json.JsonProperty("a")]
        public List<WeeklyChallengeScoreEntryVm> Entries { get; set; }
    }
}
