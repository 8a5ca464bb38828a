/*
 * Response holding two separate offer lists, one for token offers and one for cash offers.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Sidelines.ViewModels
{
	public class OffersVm : BasicResponseVm
	{
		[JsonProperty("a")]
		public List<TokenOffersListEntryVm> TokenOffers { get; set; }
		[JsonProperty("b")]
		public List<CashOffersListEntryVm> CashOffers { get; set; }
	}
}
