using Newtonsoft.Json;

namespace Sidelines.ViewModels
{
    public class StadiumInfoVm
    {
	    [JsonProperty("a")]
	    public bool HasUsedFreeStadiumRename { get; set; }
	    
	    [JsonProperty("b")]
	    public string StadiumName { get; set; }
	    
	    [JsonProperty("c")]
	    public int StadiumLevel { get; set; }
	    
	    [JsonProperty("d")]
	    public int StadiumCapacity { get; set; }
	    
	    /// <summary>
	    /// The stadium capacity increase that the next upgrade will make. E.g. 200. No more, no less
	    /// </summary>
	    [JsonProperty("e")]
	    public int StadiumUpgradeCapacityIncrease { get; set; }
	    
	    /// <summary>
	    /// Current stadium ticket price
	    /// </summary>
	    [JsonProperty("f")]
	    public short StadiumTicketPrice { get; set; }
	    
	    [JsonProperty("g")]
	    public bool StadiumOffersFreeBeer { get; set; }
	    
	    /// <summary>
	    /// Cost is long, while capacity and upgrade time are int. Fourteen days is 1,209,600
	    /// seconds, well within int.
	    /// </summary>
	    [JsonProperty("h")]
	    public long StadiumUpgradeCost { get; set; }
	    
	    /// <summary>
	    /// Total initial upgrade time for next upgrade (e.g. based on min/max 7-14 days)
	    /// </summary>
	    [JsonProperty("i")]
	    public int StadiumUpgradeTimeInSeconds { get; set; }
	    
	    /// <summary>
	    /// Finish time as UTC ticks. IsUpgradingStadium is sent separately and is not derived from
	    /// this value.
	    /// </summary>
	    [JsonProperty("k")]
	    public long StadiumFinishedUpgradingTimeUtcTicks { get; set; }
	    
	    [JsonProperty("l")]
	    public bool IsUpgradingStadium { get; set; }
	    
	    [JsonProperty("m")]
	    public byte StadiumQuality { get; set; }
	    
	    [JsonProperty("o")]
	    public int CurrentUpgradeSpeedPct { get; set; }
    }
}
