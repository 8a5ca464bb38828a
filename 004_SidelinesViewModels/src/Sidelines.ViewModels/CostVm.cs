/*
 * Quotes a price as long cash and int tokens on top of the base response.
 */
using Newtonsoft.Json;

namespace Sidelines.ViewModels
{
    public class CostVm : BasicResponseVm
    {
        [JsonProperty("a")]
        public long CashCost { get; set; }

        [JsonProperty("b")]
        public int TokenCost { get; set; }
    }
}
