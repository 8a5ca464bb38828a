using System.Collections.Generic;

namespace Sidelines.ViewModels
{
    public class TransferHistoryVm : BasicResponseVm
    {
        /// <summary>
        /// Entries starts empty, so callers can iterate without a null check unless a payload sets
        /// it to null.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("a")]
        public List<TransferHistoryEntryVm> Entries { get; set; } = new List<TransferHistoryEntryVm>();

        // IsSuccess only is false when something went REALLY wrong, like you lack privileges to view the requested player
    }
}
