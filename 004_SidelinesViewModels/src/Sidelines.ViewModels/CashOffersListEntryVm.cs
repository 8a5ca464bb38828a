/*
 * Describes one cash offer: an identifier, the cash it grants and its token price, all as ints.
 */
using Newtonsoft.Json;

namespace Sidelines.ViewModels
{
    public class CashOffersListEntryVm
    {
        [JsonProperty("a")]
        public int OfferId { get; set; }

        [JsonProperty("b")]
        public int CashGranted { get; set; }

        [JsonProperty("c")]
        public int TokenCost { get; set; }

    }
}
