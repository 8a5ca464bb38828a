/*
 * A response carrying a tick timestamp, the count of rules kept, and the updated setup as a nested
 * JSON string.
 */
using Newtonsoft.Json;

namespace Sidelines.ViewModels
{
    public class SaveMatchRulesSetupResponseVm : BasicResponseVm
    {
	    [JsonProperty("a")]
	    public long UtcTicks { get; set; }
	    
	    [JsonProperty("b")]
	    public int NumRulesKept { get; set; }
	    
	    [JsonProperty("c")]
	    public string UpdatedSetupJson { get; set; }
    }
}
