/*
 * Money figures for one match. Each figure comes in as a serialized amount, and the ignored
 * properties combine them into totals that are never sent.
 */
using System;
using Newtonsoft.Json;

namespace Sidelines.ViewModels
{
	public class MatchFinanceDataVm
	{
		[JsonProperty("a")]
		public int TicketsInt { get; set; }
		[JsonProperty("a2")]
		public long TicketsLong { get; set; }
		[JsonProperty("b")]
		public int Pub { get; set; }
		[JsonProperty("c")]
		public int Sponsor { get; set; }
		[JsonProperty("d")]
		public int WagesInt { get; set; }
		[JsonProperty("d2")]
		public long WagesLong { get; set; }
		[JsonProperty("e")]
		public int Beer { get; set; }
		[JsonProperty("f")]
		public DateTime MatchDateUtc { get; set; }
		[JsonProperty("g")]
		public string MatchName { get; set; }

		/// <summary>
		/// Picks the larger of the two ticket fields, so whichever one was filled wins. For
		/// example, TicketsInt 500 with TicketsLong 0 gives 500.
		/// </summary>
		[JsonIgnore]
		public long Tickets => Math.Max(TicketsLong, TicketsInt);
		/// <summary>
		/// Picks the smaller of the two wage fields, which fits wages stored as negative amounts.
		/// For example, WagesInt -300 with WagesLong 0 gives -300.
		/// </summary>
		[JsonIgnore]
		public long Wages => Math.Min(WagesLong, WagesInt);

		/// <summary>
		/// Adds every part, with Wages added rather than subtracted. For example, Pub 100, Sponsor
		/// 200, Beer 50, Tickets 500 and Wages -300 give 550.
		/// </summary>
		[JsonIgnore]
		public long Profit => Pub + Sponsor + Beer + Tickets + Wages;
	}
}
