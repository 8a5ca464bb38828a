/*
 * A response listing recent transfer entries, with the list starting empty.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Sidelines.ViewModels
{
    public class RecentTransfersVm : BasicResponseVm
    {
	    [JsonProperty("a")]
	    public List<TransferEntryVm> Transfers { get; set; } = new List<TransferEntryVm>();
    }
}
