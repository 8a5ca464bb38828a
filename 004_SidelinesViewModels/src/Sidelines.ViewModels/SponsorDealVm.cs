/*
 * Describes one sponsor deal for JSON: payouts per win, on signing and on bonus; bonus
 * requirements in wins, goals and goal difference; progress counters; times in UTC ticks; and
 * state flags. CanClaimBonus, IsExpired, IsActive and CanTerminate are stored values sent as they
 * are, not computed here from the tick fields or counters, so whoever builds the object must set
 * them consistently with those fields.
 */
using Newtonsoft.Json;

namespace Sidelines.ViewModels
{
	public class SponsorDealVm
	{
		/// <summary>
		/// This is really a SponsorDealConfig.Id of the deals you can potentially get
		/// </summary>
		[JsonProperty("a")]
		public int Id { get; set; }
		
		[JsonProperty("d")]
		public int CashPerWin { get; set; }
		
		[JsonProperty("e")]
		public int CashOnSignDeal { get; set; }
		
		[JsonProperty("f")]
		public int CashOnBonusAchieved { get; set; }
		
		[JsonProperty("f2")]
		public int TokensOnBonusAchieved { get; set; }
		
		[JsonProperty("g")]
		public bool HasBonus { get; set; }
		
		[JsonProperty("h")]
		public int BonusRequirementNumWins { get; set; }
		
		[JsonProperty("i")]
		public int BonusRequirementNumGoals { get; set; }
		
		[JsonProperty("j2")]
		public int BonusRequirementGoalDiff { get; set; }
		
		[JsonProperty("k")]
		public long DealExpiryTimeUtcTicks { get; set; }
		
		[JsonProperty("l")]
		public bool HasClaimedBonus { get; set; }
		
		[JsonProperty("m")]
		public int NumGamesWonWithDeal { get; set; }
		
		[JsonProperty("n")]
		public int NumGoalsScoredWithDeal { get; set; }
		
		[JsonProperty("o2")]
		public int NumGoalsConcededWithDeal { get; set; }
		
		[JsonProperty("p")]
		public bool CanClaimBonus { get; set; }
		
		[JsonProperty("q")]
		public bool IsExpired { get; set; }
		
		[JsonProperty("r")]
		public bool IsActive { get; set; }
		
		/// <summary>
		/// Held as a separate int, and nothing here derives DealExpiryTimeUtcTicks from it or the
		/// reverse.
		/// </summary>
		[JsonProperty("s")]
		public int DealDurationInDays { get; set; }
		
		[JsonProperty("t")]
		public long EarliestTerminationTimeUtcTicks { get; set; }
		
		[JsonProperty("u")]
		public bool CanTerminate { get; set; }
	}
}
