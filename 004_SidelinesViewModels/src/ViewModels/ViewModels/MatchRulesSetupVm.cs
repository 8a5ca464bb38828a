/*
 * Saved set of match rules sent as a response, along with the UTC ticks of when the setup was
 * saved. Each rule serializes only its id, disabled flag and six byte parameters. Its other
 * members are ignored by JSON and are filled in locally for display and match-time state.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Sidelines.ViewModels
{
	public class MatchRulesSetupVm : BasicResponseVm
	{
		[JsonProperty("a")]
		public List<MatchRuleVm> Rules { get; set; }
		[JsonProperty("b")]
		public long MatchRulesSetupSaveTimeUtcTicks { get; set; }
	}

	/// <summary>
	/// One configurable match rule. Only RuleId, IsDisabled and Param1 to Param6 cross the wire.
	/// </summary>
	public class MatchRuleVm
	{
		[JsonProperty("z1")]
		public byte RuleId { get; set; }
		[JsonProperty("z2")]
		public bool IsDisabled { get; set; }

		[JsonProperty("x1")]
		public byte Param1 { get; set; }
		[JsonProperty("x2")]
		public byte Param2 { get; set; }
		[JsonProperty("x3")]
		public byte Param3 { get; set; }
		[JsonProperty("x4")]
		public byte Param4 { get; set; }
		[JsonProperty("x5")]
		public byte Param5 { get; set; }
		[JsonProperty("x6")]
		public byte Param6 { get; set; }

		/// <summary>
		/// Builds a new array on every read, so changing its elements does not change the Param
		/// properties. Index 0 maps to Param1 and index 5 to Param6.
		/// </summary>
		[JsonIgnore]
		public byte[] Parameters => new byte[] { Param1, Param2, Param3, Param4, Param5, Param6 };

		/// <summary>
		/// This member and the JSON-ignored members below are not sent and are null or zero after
		/// deserialization until local code sets them.
		/// </summary>
		[JsonIgnore]
		public List<string>? ParamNames { get; set; }

		[JsonIgnore]
		public string? ShortText { get; set; }

		[JsonIgnore]
		public string? LongText { get; set; }

		[JsonIgnore]
		public string? DetailedInfo { get; set; }

		[JsonIgnore]
		public int IdxFirstOptional { get; set; }

		[JsonIgnore]
		public int IdxOrMoreGoals { get; set; }

		[JsonIgnore]
		public byte[]? PlaystyleDropdownIndexes { get; set; }
		[JsonIgnore]
		public byte[]? FormationDropdownIndexes { get; set; }

		/// <summary>
		/// Function that produces the long text on demand, presumably from the current values. It
		/// is null until assigned.
		/// </summary>
		[JsonIgnore]
		public Func<string>? LongTextWithValues { get; set; }

		[JsonIgnore]
		public bool HasTriggered { get; set; }

		[JsonIgnore]
		public bool IsForHomeTeam { get; set; }

		/// <summary>
		/// Sets one parameter by its 1-based number. SetParam(3, 7) sets Param3, so Parameters[2]
		/// becomes 7. Any number outside 1 to 6 is ignored without an error.
		/// </summary>
		public void SetParam(int paramNum, byte value)
		{
			if (paramNum == 1)
				Param1 = value;
			else if (paramNum == 2)
				Param2 = value;
			else if (paramNum == 3)
				Param3 = value;
			else if (paramNum == 4)
				Param4 = value;
			else if (paramNum == 5)
				Param5 = value;
			else if (paramNum == 6)
				Param6 = value;
		}

	}
}
