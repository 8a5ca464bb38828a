using System.Collections.Generic;
using Newtonsoft.Json;

namespace Sidelines.ViewModels
{
    /// <summary>
    /// The public manager's name, team name and public manager guid is cached client-side, hence they are not included in this response
    /// </summary>
    public class PublicManagerInfoVm : BasicResponseVm
    {
	    /// <summary>
	    /// Public matches only. A public manager is only allowed to see leaders' previous matches if said manager has herself played a public match
	    /// </summary>
	    [JsonProperty("a")]
	    public List<TinyMatchResultVm> PrevMatches { get; set; }
		
	    /// <summary>
	    /// Public matches only
	    /// </summary>
	    [JsonProperty("b")]
	    public List<DivisionIdAndPositionVm> BestSeasonPlacements { get; set; }
		
	    [JsonProperty("c")]
	    public int NumTournamentWins { get; set; }
		
	    [JsonProperty("d")]
	    public int NumTournamentFinals { get; set; }
		
	    [JsonProperty("e")]
	    public int NumTournamentSemiFinals { get; set; }
		
	    [JsonProperty("f")]
	    public int NumTournamentQuarterFinals { get; set; }
	    
	    [JsonProperty("g")]
	    public int MeritScore { get; set; }
	    
	    /// <summary>
	    /// A JSON string inside the JSON response, so it needs its own deserialize step.
	    /// </summary>
	    [JsonProperty("h")]
	    public string ClaimedMeritIdsJson { get; set; }
	    
	    [JsonProperty("i")]
	    public bool AreMeritsPrivate { get; set; }
	    
	    [JsonProperty("j")]
	    public string ManagerName { get; set; }
	    
	    [JsonProperty("k")]
	    public byte ManagerDivisionId { get; set; }
	    
	    /// <summary>
	    /// Like PrevMatches and BestSeasonPlacements, it has no initializer, so it is null rather
	    /// than empty when its key is missing.
	    /// </summary>
	    [JsonProperty("l")]
	    public List<string> ManagerTags { get; set; }
	    
	    /// <summary>
	    /// Kits also travel as nested JSON strings and need a second parse.
	    /// </summary>
	    [JsonProperty("m")]
	    public string KitHomeJson { get; set; }
	    
	    [JsonProperty("n")]
	    public string KitAwayJson { get; set; }
    }
}
