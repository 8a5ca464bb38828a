/*
 * A response reporting the cash received when a deal is signed.
 */
using Newtonsoft.Json;

namespace Sidelines.ViewModels
{
    public class SignSponsorDealVm : BasicResponseVm
    {
	    [JsonProperty("a")]
	    public int CashReceivedOnSigning { get; set; }
    }
}
