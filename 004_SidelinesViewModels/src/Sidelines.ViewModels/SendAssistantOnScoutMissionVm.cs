/*
 * A response giving the mission finish time as a UTC DateTime.
 */
using System;
using Newtonsoft.Json;

namespace Sidelines.ViewModels
{
    public class SendAssistantOnScoutMissionVm : BasicResponseVm
    {
	    [JsonProperty("a")]
	    public DateTime MissionFinishTimeUtc { get; set; }
    }
}
