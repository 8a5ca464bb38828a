/*
 * One player's stats from a single match, linked by player guid, as carried in MatchResultVm. Most
 * fields are bytes, so each holds 0 to 255.
 */
using System;
using Newtonsoft.Json;

namespace Sidelines.ViewModels
{
	public class PlayerPerformanceVm
	{
		[JsonProperty("a")]
		public Guid PlayerGuid { get; set; }
		/// <summary>
		/// An int, unlike the byte fields below.
		/// </summary>
		[JsonProperty("b")]
		public int GotSkillUpInPosition { get; set; }

		[JsonProperty("h")]
		public byte RawPerformance { get; set; }
		[JsonProperty("i")]
		public byte FieldTimeMinutes { get; set; }
		[JsonProperty("j")]
		public byte PostMatchEnergy { get; set; }
		/// <summary>
		/// The roster number after the match.
		/// </summary>
		[JsonProperty("k")]
		public byte PostMatchRosterNumber { get; set; }
		[JsonProperty("l")]
		public byte PostMatchNumGamesInjured { get; set; }
		[JsonProperty("m")]
		public byte PostMatchNumGamesBanned { get; set; }
		[JsonProperty("n")]
		public byte NumYellowCardsThisMatch { get; set; }
		/// <summary>
		/// Per-match flag for whether the player gained talent from inspiration.
		/// </summary>
		[JsonProperty("o")]
		public bool GotTalentIncreaseFromInspiration { get; set; }
	}
}
