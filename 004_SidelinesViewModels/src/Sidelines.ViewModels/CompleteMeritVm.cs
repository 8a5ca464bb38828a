/*
 * Describes one completed merit and its cash, token and other reward; as a BasicResponseVm, each
 * entry also carries the "x", "y" and "z" keys.
 */
using Newtonsoft.Json;

namespace Sidelines.ViewModels
{
    public class CompleteMeritVm : BasicResponseVm
    {
        [JsonProperty("a")]
        public int RewardCash { get; set; }

        [JsonProperty("b")]
        public int RewardTokens { get; set; }

        [JsonProperty("c")]
        public string RewardOther { get; set; }

        [JsonProperty("e")]
        public int MeritId { get; set; }
    }
}
