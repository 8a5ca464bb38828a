/*
 * Stored progress value for one merit series, identified by its series id.
 */
using System;
using Newtonsoft.Json;

namespace Sidelines.ViewModels
{
	public class MeritSeriesProgressVm
	{
		[JsonProperty("a")]
		public int SeriesId { get; set; }
		[JsonProperty("b")]
		public long Progress { get; set; }
	}
}
