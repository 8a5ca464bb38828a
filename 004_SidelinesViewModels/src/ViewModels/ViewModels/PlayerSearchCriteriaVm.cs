/*
 * Filters for a player search: position, minimum vitality, maximum price, minimum rating and
 * optional per-skill minimums.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Sidelines.ViewModels
{
	public class PlayerSearchCriteriaVm
	{
		/// <summary>
		/// These three start at -1 rather than 0, so a value left unset can be told apart from an
		/// explicit 0. MinRating starts at 0.
		/// </summary>
		[JsonProperty("a")]
		public int PositionId { get; set; } = -1;
		[JsonProperty("b")]
		public int MinVitality { get; set; } = -1;
		[JsonProperty("c")]
		public long MaxPriceLong { get; set; } = -1;
		/// <summary>
		/// Null when no skill minimums are given.
		/// </summary>
		[JsonProperty("d")]
		public List<SkillCriteriaVm>? SkillCriteria { get; set; }
		[JsonProperty("e")]
		public int MinRating { get; set; }
	}
}
