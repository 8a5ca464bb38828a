/*
 * A message with a string id, the UTC ticks when it was received, and its text.
 */
using Newtonsoft.Json;

namespace Sidelines.ViewModels
{
	public class MessageVm
	{
		[JsonProperty("a")]
		public string Id { get; set; }
		[JsonProperty("b")]
		public long ReceivedUtcTicks { get; set; }
		[JsonProperty("c")]
		public string Text { get; set; }
	}
}
