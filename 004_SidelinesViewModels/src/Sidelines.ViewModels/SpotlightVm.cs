/*
 * A response holding three lists of SpotlightEntryVm, each starting empty, plus an int
 * NumDataPoints. Its keys are "a", "d", "e" and "f".
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Sidelines.ViewModels
{
	public class SpotlightVm : BasicResponseVm
	{
		[JsonProperty("a")]
		public List<SpotlightEntryVm> MostGoalsScoredPerGame { get; set; } = new List<SpotlightEntryVm>();
		
		[JsonProperty("d")]
		public List<SpotlightEntryVm> BiggestFanClubIncrease { get; set; } = new List<SpotlightEntryVm>();
		
		[JsonProperty("e")]
		public int NumDataPoints { get; set; }
		
		[JsonProperty("f")]
		public List<SpotlightEntryVm> HighestMeritScore { get; set; } = new List<SpotlightEntryVm>();
	}
}
