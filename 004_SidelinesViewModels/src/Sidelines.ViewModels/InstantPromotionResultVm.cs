/*
 * Reports an instant promotion: the new division as a byte, the cash as a long and the tokens as
 * an int.
 */
using Newtonsoft.Json;

namespace Sidelines.ViewModels
{
    public class InstantPromotionResultVm : BasicResponseVm
    {

        [JsonProperty("a")]
        public byte NewDivisionNumber { get; set; }

        [JsonProperty("b")]
        public long CashRewarded { get; set; }

        [JsonProperty("c")]
        public int TokensRewarded { get; set; }
    }
}
