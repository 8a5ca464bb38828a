/*
 * Response carrying a maintenance description and its estimated finish time as a UTC DateTime.
 */
using System;
using Newtonsoft.Json;

namespace Sidelines.ViewModels
{
	public class MaintenanceInfoVm : BasicResponseVm
	{
		[JsonProperty("a")]
		public string Description { get; set; }
		[JsonProperty("b")]
		public DateTime EstimatedFinishTimeUtc { get; set; }
	}
}
