/*
 * One merit, meaning a goal with progress, a target, rewards and unlock flags.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Sidelines.ViewModels
{
	public class MeritVm
	{
		[JsonProperty("a")]
		public int Id { get; set; }
		[JsonProperty("b")]
		public long Progress { get; set; }

		/// <summary>
		/// This and the properties below have no JsonProperty attribute. Newtonsoft still
		/// serializes public properties by default, so these would be written under their full C#
		/// names.
		/// </summary>
		public int SeriesId { get; set; }
		public string Title { get; set; }
		public string Description { get; set; }
		public bool IsClaimed { get; set; }
		public bool IsDisabled { get; set; }
		public bool CanClaim { get; set; }
		public List<int> RequiredMeritIds { get; set; }

		public bool IncludeInMainList { get; set; }
		public byte HideAboveDivision { get; set; }

		public int RewardCash { get; set; }
		public int RewardTokens { get; set; }
		public string RewardOther { get; set; }

		public long TargetAmount { get; set; }
		/// <summary>
		/// Only the name indicates how Progress compares with TargetAmount. That comparison happens
		/// outside this class.
		/// </summary>
		public bool IsLowerProgressBetter { get; set; }
		public bool IsAmountInSubDescriptionOnly { get; set; }

		public bool IsRepeatable { get; set; }
		public bool IsTournamentInviteProgress { get; set; }
		public bool IsFirstOrderOfBusiness { get; set; }

		public int OnlyShowWhenCompletedMeritId { get; set; }
		/// <summary>
		/// A short holds up to 32767.
		/// </summary>
		public short MinAppVersionToClaim { get; set; }

		/// <summary>
		/// Each flag names one feature that the merit can unlock. More than one can be true.
		/// </summary>
		public bool WillUnlockSponsorship { get; set; }
		public bool WillUnlockSquadTraining { get; set; }
		public bool WillUnlockPubCreation { get; set; }
		public bool WillUnlockPlayerSelling { get; set; }
		public bool WillUnlockTournaments { get; set; }
		public bool WillUnlockTournamentInvite { get; set; }
		public bool WillUnlockStadiumQualityUpgrades { get; set; }
		public bool WillUnlockFreeBeer { get; set; }
		public bool WillUnlockHealthClub { get; set; }
		public bool WillUnlockSponsorChallenges { get; set; }
	}
}
