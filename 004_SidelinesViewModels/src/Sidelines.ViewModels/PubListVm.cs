/*
 * A response listing pubs, with the list starting empty.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Sidelines.ViewModels
{
    public class PubListVm : BasicResponseVm
    {
	    [JsonProperty("a")]
	    public List<PubEntryVm> Pubs { get; set; } = new List<PubEntryVm>();
    }
}
