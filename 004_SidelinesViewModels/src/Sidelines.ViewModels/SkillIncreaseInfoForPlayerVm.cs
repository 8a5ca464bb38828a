/*
 * Groups skill increases under one player guid. On a freshly constructed object, Increases is
 * already an empty list, so adding to it needs no null check.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Sidelines.ViewModels
{
    public class SkillIncreaseInfoForPlayerVm
    {
	    [JsonProperty("a")]
	    public Guid PlayerGuid { get; set; }
	    
	    [JsonProperty("b")]
	    public List<SkillIncreaseInfoVm> Increases { get; set; } = new List<SkillIncreaseInfoVm>();
    }
}
