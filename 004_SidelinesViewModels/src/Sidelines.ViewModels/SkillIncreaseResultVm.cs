/*
 * A response listing per-player skill increases. Unlike the inner Increases lists, this list has
 * no initializer and may be null.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Sidelines.ViewModels
{
    public class SkillIncreaseResultVm : BasicResponseVm
    {
	    [JsonProperty("a")]
	    public List<SkillIncreaseInfoForPlayerVm> SkillIncreaseInfoForPlayerList { get; set; }
    }
}
