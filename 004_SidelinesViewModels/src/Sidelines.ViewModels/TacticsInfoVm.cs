/*
 * Tactics settings: the penalty, corner and captain player guids, a playstyle id for each line,
 * the formation id, and the set of unlocked formation ids. Any guid left unset stays Guid.Empty,
 * and UnlockedFormationIds remains null unless it is supplied.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Sidelines.ViewModels
{
	public class TacticsInfoVm
	{
		[JsonProperty("a")]
		public Guid PenaltyTakerPlayerGuid { get; set; }
		
		[JsonProperty("b")]
		public Guid CornerTakerPlayerGuid { get; set; }
		
		[JsonProperty("c")]
		public Guid CaptainPlayerGuid { get; set; }
		
		[JsonProperty("i")]
		public byte DefenderPlaystyleId { get; set; }
		
		[JsonProperty("j")]
		public byte MidfielderPlaystyleId { get; set; }
		
		[JsonProperty("k")]
		public byte AttackerPlaystyleId { get; set; }
		
		[JsonProperty("l")]
		public byte FormationId { get; set; }
		
		[JsonProperty("m")]
		public HashSet<int> UnlockedFormationIds { get; set; }
	}
}
