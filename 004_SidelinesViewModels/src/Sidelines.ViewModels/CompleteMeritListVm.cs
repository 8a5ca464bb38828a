/*
 * Lists completed merits under "a"; a missing key leaves an empty list, not null.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Sidelines.ViewModels
{
    public class CompleteMeritListVm : BasicResponseVm
    {
        [JsonProperty("a")]
        public List<CompleteMeritVm> Merits { get; set; } = new List<CompleteMeritVm>();
    }

}
