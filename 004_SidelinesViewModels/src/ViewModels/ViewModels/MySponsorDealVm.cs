/*
 * Response wrapping the manager's current sponsor deal.
 */
using Newtonsoft.Json;

namespace Sidelines.ViewModels
{
	public class MySponsorDealVm : BasicResponseVm
	{
		[JsonProperty("a")]
		public SponsorDealVm SponsorDeal { get; set; }
	}
}
