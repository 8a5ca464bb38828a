/*
 * Response listing the players that are for sale.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Sidelines.ViewModels
{
	public class PlayerForSaleListVm : BasicResponseVm
	{
		/// <summary>
		/// The list is created empty with capacity 50. The capacity only presizes storage and does
		/// not limit the count.
		/// </summary>
		[JsonProperty("a")]
		public List<PlayerForSaleVm> PlayersForSale { get; set; } = new List<PlayerForSaleVm>(50);
	}
}
