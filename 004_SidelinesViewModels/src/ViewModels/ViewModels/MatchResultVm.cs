/*
 * Two response types for playing a match. A queue result reports whether the request was queued,
 * or why the team was not ready. The full result derives from it and adds the scores, both teams'
 * details, events, player stats, tournament flags and finance. A handler can hold either type
 * through a MatchQueueResultVm reference and ask MatchWasPlayed, which answers correctly for both.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Sidelines.ViewModels
{
	/// <summary>
	/// Base response for a match request. It reports whether the request was queued, or why the
	/// team was not ready.
	/// </summary>
	public class MatchQueueResultVm : BasicResponseVm
	{
		[JsonProperty("ma")]
		public bool IsQueued { get; set; }

		[JsonProperty("md")]
		public string NotReadyForMatchReason { get; set; }

		/// <summary>
		/// Through a base-typed reference, this checks the runtime type. A plain queue result gives
		/// false, and a MatchResultVm gives its own stored flag. Inside the pattern, result is
		/// typed as MatchResultVm, so result.MatchWasPlayed reads the derived property and does not
		/// call this one again.
		/// </summary>
		[JsonIgnore]
		public bool MatchWasPlayed => this is MatchResultVm result && result.MatchWasPlayed;
	}

	/// <summary>
	/// Full match outcome. Its JSON keys must not clash with the base class keys ma and md.
	/// </summary>
	public class MatchResultVm : MatchQueueResultVm
	{
		/// <summary>
		/// Hides the base computed property. Code holding a MatchResultVm reference reads and
		/// writes this stored value directly, while base-typed references reach it through the type
		/// check.
		/// </summary>
		[JsonProperty("a")]
		public bool MatchWasPlayed { get; set; }
		[JsonProperty("b")]
		public long PlayedTimeUtcTicks { get; set; }

		[JsonProperty("c")]
		public bool IsPlayingAtHome { get; set; }
		[JsonProperty("d")]
		public string HomeManager { get; set; }
		[JsonProperty("e")]
		public string HomeTeam { get; set; }
		[JsonProperty("h")]
		public int HomeScore { get; set; }
		[JsonProperty("h2")]
		public int HomeHalfTimeScore { get; set; }
		[JsonProperty("i")]
		public int HomeMetalRank { get; set; }
		[JsonProperty("i2")]
		public byte HomeDivisionId { get; set; }
		[JsonProperty("i3")]
		public int HomeDivisionRank { get; set; }
		/// <summary>
		/// Holds JSON text as a plain string, so it travels escaped inside the outer document and
		/// must be parsed separately.
		/// </summary>
		[JsonProperty("i4")]
		public string HomeRecentResultsJson { get; set; }
		[JsonProperty("j")]
		public string AwayManager { get; set; }
		[JsonProperty("k")]
		public string AwayTeam { get; set; }
		[JsonProperty("m")]
		public int AwayScore { get; set; }
		[JsonProperty("m2")]
		public int AwayHalfTimeScore { get; set; }
		[JsonProperty("n")]
		public int AwayMetalRank { get; set; }
		[JsonProperty("n2")]
		public byte AwayDivisionId { get; set; }
		[JsonProperty("n3")]
		public int AwayDivisionRank { get; set; }
		[JsonProperty("n4")]
		public string AwayRecentResultsJson { get; set; }
		[JsonProperty("o")]
		public int PenaltiesHomeGoals { get; set; }
		[JsonProperty("p")]
		public int PenaltiesAwayGoals { get; set; }

		/// <summary>
		/// Each collection and object below starts empty, so when its key is missing from the JSON
		/// it is not null. A JSON null still replaces it with null.
		/// </summary>
		[JsonProperty("u")]
		public StadiumMatchDataVm StadiumMatchData { get; set; } = new();

		[JsonProperty("v2")]
		public List<MatchEventVm> MatchEvents { get; set; } = new();

		/// <summary>
		/// Null when no skill increase data came with the result.
		/// </summary>
		[JsonProperty("w")]
		public SkillIncreaseResultVm? SkillIncreases { get; set; }

		[JsonProperty("a2")]
		public List<Guid> ScorerGuids { get; set; } = new();
		[JsonProperty("a3")]
		public List<Guid> AssisterGuids { get; set; } = new();
		[JsonProperty("a4")]
		public List<Guid> ShotStoppedGuids { get; set; } = new();
		[JsonProperty("a5")]
		public List<Guid> ShotConcededGuids { get; set; } = new();
		/// <summary>
		/// The property shares its name with its element type. It is a list of per-player
		/// performances under key a6.
		/// </summary>
		[JsonProperty("a6")]
		public List<PlayerPerformanceVm> PlayerPerformanceVm { get; set; } = new();

		[JsonProperty("a9")]
		public bool IsTournamentMatch { get; set; }
		[JsonProperty("a91")]
		public int TournamentRound { get; set; }
		[JsonProperty("a92")]
		public bool IsTournamentFinal { get; set; }
		[JsonProperty("a93")]
		public bool IsWeekly { get; set; }
		/// <summary>
		/// Null when the result carries no finance data.
		/// </summary>
		[JsonProperty("b1")]
		public MatchFinanceDataVm? Finance { get; set; }

		[JsonProperty("b2")]
		public int HomeFormationId { get; set; }
		[JsonProperty("b3")]
		public int AwayFormationId { get; set; }

		/// <summary>
		/// Ignored by JSON, so it exists only in memory and always arrives empty after
		/// deserialization.
		/// </summary>
		[JsonIgnore]
		public HashSet<Guid> SpectatingPublicManagerGuids { get; set; } = new();
		[JsonProperty("b4")]
		public Guid HomePublicManagerGuid { get; set; }
		[JsonProperty("b5")]
		public Guid AwayPublicManagerGuid { get; set; }
		[JsonProperty("b6")]
		public bool IsSharedTournamentFinalReplay { get; set; }
		[JsonProperty("b7")]
		public bool IsSpectatorsView { get; set; }

		[JsonProperty("b8")]
		public Guid MatchId { get; set; }
		[JsonProperty("b9")]
		public bool IsFriendly { get; set; }
		[JsonProperty("c1")]
		public bool HomeShowPremium { get; set; }
		[JsonProperty("c2")]
		public bool AwayShowPremium { get; set; }

		[JsonProperty("c3")]
		public int HomeNumNewFans { get; set; }
		[JsonProperty("c31")]
		public int AwayNumNewFans { get; set; }

		/// <summary>
		/// Both squads are sent as lists of TinyMatchPlayerVm.
		/// </summary>
		[JsonProperty("c4")]
		public List<TinyMatchPlayerVm> HomePlayers { get; set; } = new();
		[JsonProperty("c5")]
		public List<TinyMatchPlayerVm> AwayPlayers { get; set; } = new();

		[JsonProperty("c6")]
		public bool WasD1SeasonMissionCompleted { get; set; }
		[JsonProperty("c7")]
		public bool IsLeagueMatch { get; set; }
	}
}
