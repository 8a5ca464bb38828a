using System;

namespace Sidelines.ViewModels
{
    /// <summary>
    /// Guid.Empty alone can't tell an AI buyer from a free draft pick; PurchaseSum and IsFirstClub
    /// must be checked as well. DateTimeUtcTicks is a UTC tick count.
    /// </summary>
    public class TransferHistoryEntryVm
    {
        [Newtonsoft.Json.JsonProperty("b")]
        public long DateTimeUtcTicks { get; set; }

        [Newtonsoft.Json.JsonProperty("c")]
        public bool IsYouthSign { get; set; }

        /// <summary>
        /// Guid.Empty when it was an AI who didn't have a manager guid (or when PurchaseSum is 0 and IsFirstClub is false [it was a free draft selection])
        /// </summary>
        [Newtonsoft.Json.JsonProperty("d")]
        public Guid PurchasingPublicManagerGuid { get; set; }

        [Newtonsoft.Json.JsonProperty("e")]
        public long PurchaseSum { get; set; }

        [Newtonsoft.Json.JsonProperty("f")]
        public string PurchasingTeamName { get; set; }

        [Newtonsoft.Json.JsonProperty("g")]
        public bool IsFirstClub { get; set; }
    }
}
