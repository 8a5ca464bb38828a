/*
 * Returns event codes as shorts under "a"; the list is null when the key is absent.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Sidelines.ViewModels
{
    public class EventCodeListVm : BasicResponseVm
    {
        [JsonProperty("a")]
        public List<short> EventCodes { get; set; }
    }
}
