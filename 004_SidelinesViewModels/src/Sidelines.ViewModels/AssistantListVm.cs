/*
 * Lists assistants under key "a"; the list has no initializer, so it is null when the key is
 * missing.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Sidelines.ViewModels
{
    public class AssistantListVm : BasicResponseVm
    {
        [JsonProperty("a")]
        public List<AssistantEntryVm> Assistants { get; set; }
    }
}
