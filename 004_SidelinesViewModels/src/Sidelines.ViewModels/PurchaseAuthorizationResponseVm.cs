/*
 * A response stating whether a purchase is granted, along with a reason string.
 */
using Newtonsoft.Json;

namespace Sidelines.ViewModels
{
	public class PurchaseAuthorizationResponseVm : BasicResponseVm
	{
		[JsonProperty("a")]
		public bool IsGranted { get; set; }

		[JsonProperty("b")]
		public string Reason { get; set; }
	}
}
