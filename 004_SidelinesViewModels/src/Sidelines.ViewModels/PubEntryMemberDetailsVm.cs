/*
 * Describes one pub member for JSON: names, metal rank, ownership flags, division data, public
 * manager guid and tags.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Sidelines.ViewModels
{
    public class PubEntryMemberDetailsVm
    {
		[JsonProperty("b")]
		public string Name { get; set; }
		
		[JsonProperty("c")]
		public string TeamName { get; set; }
		
		[JsonProperty("e")]
		public byte ManagerMetalRank { get; set; }	// 0 = Bronze, 1 = Silver, 2 = Gold, 3 = Platinum
		
		/// <summary>
		/// IsOwner and IsCoOwner are independent flags, and nothing here stops both from being
		/// true.
		/// </summary>
		[JsonProperty("f")]
		public bool IsOwner { get; set; }
		
		[JsonProperty("g")]
		public bool IsCoOwner { get; set; }
		
		[JsonProperty("i")]
		public byte DivisionId { get; set; }
		
		[JsonProperty("j")]
		public Guid PublicManagerGuid { get; set; }
		
		[JsonProperty("k")]
		public bool ShowPremium { get; set; }
		
		[JsonProperty("l")]
		public int DivisionRank { get; set; }
		
		/// <summary>
		/// Tags has no initializer, so it stays null when the JSON omits key "m".
		/// </summary>
		[JsonProperty("m")]
		public List<string> Tags { get; set; }
	}
}
