/*
 * A response holding chat entries and a Since tick value, with Entries starting as an empty list.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Sidelines.ViewModels
{
    public class PubChatVm : BasicResponseVm
    {
	    [JsonProperty("a")]
	    public long Since { get; set; }

	    [JsonProperty("b")]
	    public List<PubChatEntryVm> Entries { get; set; } = new List<PubChatEntryVm>();
    }
}
