/*
 * Response that returns a manager's id, name and server host, together with a name rejection
 * reason and a cooldown expiry, and implements IHasNameChange and IHasCooldown.
 */
using System;
using Newtonsoft.Json;

namespace Sidelines.ViewModels
{
	public class ManagerIdAndNameVm : BasicResponseVm, IHasNameChange, IHasCooldown
	{
		[JsonProperty("a")]
		public Guid ManagerId { get; set; }
		[JsonProperty("b")]
		public string ManagerName { get; set; }
		[JsonProperty("c")]
		public string NameUnacceptableReason { get; set; }
		/// <summary>
		/// DateTime ticks in UTC, counted in 100-nanosecond units.
		/// </summary>
		[JsonProperty("d")]
		public long CooldownExpiryTimeUtcTicks { get; set; }
		[JsonProperty("e")]
		public string ServerHost { get; set; }
	}
}
