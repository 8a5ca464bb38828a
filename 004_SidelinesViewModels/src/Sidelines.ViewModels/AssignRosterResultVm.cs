/*
 * Adds to the base response a Guid array under key "a", which is null when the key is absent.
 */
using System;
using Newtonsoft.Json;

namespace Sidelines.ViewModels
{
    public class AssignRosterResultVm : BasicResponseVm
    {
        [JsonProperty("a")]
        public Guid[] NewCaptainPenaltyCornerIds { get; set; }
    }
}
