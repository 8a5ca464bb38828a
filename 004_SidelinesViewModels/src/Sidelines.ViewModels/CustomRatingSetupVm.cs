/*
 * Carries a custom rating setup both as a raw JSON string under "b" and as skill-weight entries
 * under "a"; nothing here keeps the two in step.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Sidelines.ViewModels
{
    public class CustomRatingSetupVm : BasicResponseVm
    {
        [JsonProperty("b")]
        public string Json { get; set; }
        [JsonProperty("a")]
        public List<CustomRatingEntry> Entries { get; set; } = new List<CustomRatingEntry>();
    }

    public class CustomRatingEntry
    {
        [JsonProperty("a")]
        public byte SkillId { get; set; }
        /// <summary>
        /// The weight is a byte, so each entry holds 0 to 255, and this class ties no rule across
        /// entries.
        /// </summary>
        [JsonProperty("b")]
        public byte WeightPercent { get; set; }
    }
}
