/*
 * A purchase result: the number of tokens bought, the new premium expiry in UTC ticks, and a
 * HadActivePremium flag.
 */
using Newtonsoft.Json;

namespace Sidelines.ViewModels
{
    public class PurchaseResponseVm : BasicResponseVm
    {
	    [JsonProperty("a")]
	    public int NumTokensPurchased { get; set; }
	    
	    [JsonProperty("b")]
	    public long NewPremiumExpiryTimeUtcTicks { get; set; }
	    
	    [JsonProperty("c")]
	    public bool HadActivePremium { get; set; }
    }
}
