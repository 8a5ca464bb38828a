/*
 * A response reporting the cash and tokens gained, both as long values.
 */
using Newtonsoft.Json;

namespace Sidelines.ViewModels
{
    public class RewardVm : BasicResponseVm
    {
	    [JsonProperty("a")]
	    public long CashGained { get; set; }
		
	    [JsonProperty("b")]
	    public long TokensGained { get; set; }
    }
}
