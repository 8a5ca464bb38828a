/*
 * Minimum value for one skill id, used in PlayerSearchCriteriaVm's SkillCriteria list.
 */
using Newtonsoft.Json;

namespace Sidelines.ViewModels
{
	public class SkillCriteriaVm
	{
		[JsonProperty("a")]
		public int SkillId { get; set; }
		[JsonProperty("b")]
		public int MinValue { get; set; }
	}
}
