using System;
using Newtonsoft.Json;

namespace Sidelines.ViewModels
{
    public class SkillIncreaseInfoVm
    {
	    [JsonProperty("b")]
	    public int SkillId { get; set; }
	    
	    [JsonProperty("c")]
	    public int OldValue { get; set; }
	    
	    [JsonProperty("e")]
	    public int Increase { get; set; }
	    
	    /// <summary>
	    /// Computed and never sent: OldValue 42 with Increase 3 gives 45. Only OldValue and
	    /// Increase travel over the wire.
	    /// </summary>
	    [JsonIgnore]
	    public int NewValue => OldValue + Increase;

	    /// <summary>
	    /// Used by app for helping purposes. Server always sends empty guid when serialized
	    /// </summary>
	    [JsonIgnore]
	    public Guid PlayerGuidOnlyUsedByAppAsHelperStorage { get; set; }
    }
}
