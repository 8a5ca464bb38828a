/*
 * One event in a match's event stream: its minute and type, the text to show, up to two players
 * with their sides, the ball holder and target, and optional playstyle or formation changes.
 * MatchResultVm keeps these in its MatchEvents list. The short JSON key in each attribute is the
 * name on the wire. Renaming a C# property leaves the format unchanged, but editing a key string
 * breaks it.
 */
using System;
using Newtonsoft.Json;

namespace Sidelines.ViewModels
{
	public class MatchEventVm
	{
		[JsonProperty("a")]
		public int Minute { get; set; }
		[JsonProperty("b")]
		public int EventTypeEnumId { get; set; }
		[JsonProperty("c")]
		public int HomePossessionPct { get; set; }
		[JsonProperty("d")]
		public int TextCategoryId { get; set; }
		[JsonProperty("e")]
		public int TextIdx { get; set; }
		[JsonProperty("f")]
		public bool IsHomeGoal { get; set; }
		[JsonProperty("g")]
		public bool IsAwayGoal { get; set; }
		[JsonProperty("h")]
		public int ExtraDisplayDuration { get; set; }
		[JsonProperty("i")]
		public Guid Player1Guid { get; set; }
		[JsonProperty("j")]
		public Guid Player2Guid { get; set; }
		/// <summary>
		/// Each player guid pairs with its own home flag, here and under k2. A player key left out
		/// of the JSON leaves Guid.Empty.
		/// </summary>
		[JsonProperty("k")]
		public bool IsPlayer1Home { get; set; }
		[JsonProperty("k2")]
		public bool IsPlayer2Home { get; set; }
		[JsonProperty("l")]
		public string Text { get; set; }
		[JsonProperty("m")]
		public int SkillId { get; set; }
		[JsonProperty("n")]
		public bool IsPenaltyGoal { get; set; }

		/// <summary>
		/// Keys need not follow one pattern. o2, k2 and w2 sit beside single letters, and they must
		/// be kept exactly as they are.
		/// </summary>
		[JsonProperty("o2")]
		public bool IsBallHolderPlayer1 { get; set; }
		[JsonProperty("p")]
		public bool IsBallHolderHome { get; set; }
		[JsonProperty("q")]
		public int ActionPosition { get; set; }

		[JsonProperty("s")]
		public int TargetActionPosition { get; set; }
		[JsonProperty("t")]
		public bool IsTargetHome { get; set; }
		[JsonProperty("u")]
		public bool IsTargetP1 { get; set; }
		[JsonProperty("v")]
		public bool IsTargetP2 { get; set; }

		/// <summary>
		/// Newtonsoft writes a byte array as a single base64 string, not as a JSON array, and a
		/// null array as JSON null.
		/// </summary>
		[JsonProperty("w")]
		public byte[]? NewPlaystyles { get; set; }
		[JsonProperty("w2")]
		public byte NewFormationId { get; set; }
	}
}
