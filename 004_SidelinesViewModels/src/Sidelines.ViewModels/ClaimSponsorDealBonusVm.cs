/*
 * Adds to the base response the cash and token amounts that a sponsor bonus claim granted.
 */
using Newtonsoft.Json;

namespace Sidelines.ViewModels
{
    public class ClaimSponsorDealBonusVm : BasicResponseVm
    {
        [JsonProperty("a")]
        public int CashRewardClaimed { get; set; }

        [JsonProperty("b")]
        public int TokenRewardClaimed { get; set; }
    }
}
