/*
 * A team response with manager and team names and a player list, which has no initializer and may
 * be null.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Sidelines.ViewModels
{
    public class TeamInfoVm : BasicResponseVm
    {
	    [JsonProperty("a")]
		public string ManagerName { get; set; }
		
	    [JsonProperty("b")]
		public string TeamName { get; set; }
		
	    [JsonProperty("c")]
		public List<PlayerVm> Players { get; set; }
    }
}
