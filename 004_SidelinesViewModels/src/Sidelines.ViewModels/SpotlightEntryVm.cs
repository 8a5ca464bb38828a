/*
 * One ranked row of a spotlight list. The same type fills all three SpotlightVm lists, so the
 * double Value is read according to the list it appears in.
 */
using System;
using Newtonsoft.Json;

namespace Sidelines.ViewModels
{
    public class SpotlightEntryVm
    {
	    [JsonProperty("a")]
	    public string ManagerName { get; set; }
	    
	    [JsonProperty("b")]
	    public string TeamName { get; set; }
	    
	    [JsonProperty("d")]
	    public byte ManagerMetalRank { get; set; }
	    
	    [JsonProperty("e")]
	    public double Value { get; set; }
	    
	    [JsonProperty("f")]
	    public byte DivisionId { get; set; }
	    
	    [JsonProperty("g")]
	    public Guid PublicManagerGuid { get; set; }
	    
	    [JsonProperty("h")]
	    public bool ShowPremium { get; set; }
	    
	    [JsonProperty("i")]
	    public int DivisionRank { get; set; }
    }
}
