/*
 * Response describing the manager's assistant: the current mission and when it finishes, plus up
 * to two found players or a flag saying none was found.
 */
using Newtonsoft.Json;

namespace Sidelines.ViewModels
{
	public class MyAssistantInfoVm : BasicResponseVm
	{
		[JsonProperty("a")]
		public AssistantEntryVm Assistant { get; set; }
		[JsonProperty("b")]
		public bool IsOnAMission { get; set; }
		[JsonProperty("c")]
		public long MissionFinishTimeUtcTicks { get; set; }

		[JsonProperty("d")]
		public PlayerVm FoundPlayer { get; set; }

		/// <summary>
		/// Nullable, unlike FoundPlayer, because a second found player may be absent.
		/// </summary>
		[JsonProperty("d2")]
		public PlayerVm? FoundPlayer2 { get; set; }

		[JsonProperty("f")]
		public bool FoundNoPlayer { get; set; }
	}
}
