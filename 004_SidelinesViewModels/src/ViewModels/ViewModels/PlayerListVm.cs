/*
 * Response with a list of players and the server time in UTC ticks.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Sidelines.ViewModels
{
	public class PlayerListVm : BasicResponseVm
	{
		[JsonProperty("a")]
		public List<PlayerVm> Players { get; set; }
		[JsonProperty("b")]
		public long ServerTimeUtcTicks { get; set; }
	}
}
