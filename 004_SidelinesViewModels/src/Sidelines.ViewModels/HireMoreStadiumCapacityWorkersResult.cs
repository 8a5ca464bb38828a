/*
 * Reports a stadium upgrade speed-up: a finish time in ticks, the new speed and the tokens
 * charged.
 */
using Newtonsoft.Json;

namespace Sidelines.ViewModels
{
    public class HireMoreStadiumCapacityWorkersResult : BasicResponseVm
    {
        [JsonProperty("a")]
        public long StadiumFinishedUpgradingTimeUtcTicks { get; set; }

        [JsonProperty("b")]
        public int NewUpgradeSpeed { get; set; }

        [JsonProperty("c")]
        public int TokenCost { get; set; }
    }
}
