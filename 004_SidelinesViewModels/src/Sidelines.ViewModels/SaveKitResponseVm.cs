/*
 * Returns the home and away kit data as JSON strings nested inside the response.
 */
using Newtonsoft.Json;

namespace Sidelines.ViewModels
{
    public class SaveKitResponseVm : BasicResponseVm
    {
	    [JsonProperty("a")]
	    public string HomeKitJson { get; set; }
    
	    [JsonProperty("b")]
	    public string AwayKitJson { get; set; }
    }
}
