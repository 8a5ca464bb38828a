/*
 * Describes one pub as a response: its id, creation time, name, description, owner, member counts
 * and limit, division requirement, open flag, activity and member list. It also carries the
 * requester's public manager guid.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Sidelines.ViewModels
{
    public class PubEntryVm : BasicResponseVm
    {
	    [JsonProperty("a")]
	    public Guid Id { get; set; }
	    
	    /// <summary>
	    /// A DateTime, which Newtonsoft writes as a date string, unlike the tick-count timestamps
	    /// elsewhere.
	    /// </summary>
	    [JsonProperty("b")]
	    public DateTime CreatedTimeUtc { get; set; }
		
	    [JsonProperty("c")]
	    public string Name { get; set; }
		
	    [JsonProperty("d")]
	    public string Description { get; set; }
		
	    [JsonProperty("e")]
	    public string Owner { get; set; }
	    
	    /// <summary>
	    /// Stored on its own and not derived from Members.Count here.
	    /// </summary>
	    [JsonProperty("f")]
	    public int NumMembers { get; set; }
	    
	    [JsonProperty("g")]
	    public short MaxNumMembers { get; set; }
		
	    [JsonProperty("h")]
	    public byte DivisionRequirement { get; set; }
		
	    [JsonProperty("i")]
	    public bool IsOpen { get; set; }
	    
	    /// <summary>
	    /// Number of pub messages in past 2 days (oldest message disregarded if too old)
	    /// </summary>
	    [JsonProperty("k")]
	    public int Activity { get; set; }
	    
	    [JsonProperty("l")]
	    public Guid MyPublicManagerGuid { get; set; }

	    /// <summary>
	    /// Starts as an empty list, so a new object serializes an empty array.
	    /// </summary>
	    [JsonProperty("j")]
	    public List<PubEntryMemberDetailsVm> Members { get; set; } = new List<PubEntryMemberDetailsVm>();
    }
}
