/*
 * Response returning a single looked-up player.
 */
using Newtonsoft.Json;

namespace Sidelines.ViewModels
{
	public class PlayerLookupVm : BasicResponseVm
	{
		[JsonProperty("a")]
		public PlayerVm Player { get; set; }
	}
}
