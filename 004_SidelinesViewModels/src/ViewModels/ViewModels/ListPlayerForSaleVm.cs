/*
 * Response to listing a player for sale, adding the resell cooldown in hours.
 */
using Newtonsoft.Json;

namespace Sidelines.ViewModels
{
	public class ListPlayerForSaleVm : BasicResponseVm
	{
		[JsonProperty("b")]
		public double ResellCooldownInHours { get; set; }
	}
}
