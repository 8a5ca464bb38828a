/*
 * Public merit data for a manager, holding only the ids of completed merits; the HashSet discards
 * repeated ids when it is filled.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Sidelines.ViewModels
{
	public class ManagerPublicMeritInfoVm
	{
		[JsonProperty("a")]
		public HashSet<int> CompletedMeritIds { get; set; }
	}
}
