/*
 * Carries one pub chat entry as JSON in a single flat shape: the text, poster and timestamp, plus
 * link fields (LinkGuid, LinkType, LinkName, MeritId) and match fields (teams, scores, match id
 * and time).
 */
using Newtonsoft.Json;
using System;

namespace Sidelines.ViewModels
{
    public class PubChatEntryVm
    {
	    [JsonProperty("a")]
	    public bool IsSystemMessage { get; set; }
	    
	    /// <summary>
	    /// A long tick count rather than a DateTime.
	    /// </summary>
	    [JsonProperty("b")]
	    public long TimestampUtcTicks { get; set; }
	    
	    [JsonProperty("c")]
	    public Guid PostedByPublicManagerGuid { get; set; }
	    
	    [JsonProperty("f")]
	    public string Text { get; set; }
	    
	    [JsonProperty("g2")]
	    public Guid EntryId { get; set; }
	    
	    [JsonProperty("h2")]
	    public Guid LinkGuid { get; set; }

	    [JsonProperty("h3")]
	    public int MeritId { get; set; }

	    /// <summary>
	    /// A raw byte; its values are not mapped to an enum here.
	    /// </summary>
	    [JsonProperty("i")]
	    public byte LinkType { get; set; }
	    
	    /// <summary>
	    /// In the case of LinkType == PlayerGuid, this is the name of the player
	    /// </summary>
	    [JsonProperty("j")]
	    public string LinkName { get; set; }
	    
	    /// <summary>
	    /// The scores are plain ints and read as 0 when the JSON omits them.
	    /// </summary>
	    [JsonProperty("k")]
	    public int HomeScore { get; set; }
	    
	    [JsonProperty("l")]
	    public int AwayScore { get; set; }
	    
	    [JsonProperty("m2")]
	    public Guid MatchId { get; set; }
	    
	    [JsonProperty("n")]
	    public string AwayTeam { get; set; }
	    
	    [JsonProperty("o")]
	    public string HomeTeam { get; set; }
	    
	    [JsonProperty("p")]
	    public long MatchDateTimeUtcTicks { get; set; }
	    
	    [JsonProperty("q")]
	    public string FriendlyInvitationMessage { get; set; }
	    
	    [JsonProperty("r")]
	    public bool OnlyShowToPoster { get; set; }
	    
	    [JsonProperty("s")]
	    public bool FriendlyHadPenaltyShootout { get; set; }
    }
}
