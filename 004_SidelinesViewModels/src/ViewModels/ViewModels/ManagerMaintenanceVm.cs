/*
 * Response for manager maintenance that carries a code validity window in minutes, a cooldown
 * expiry in UTC ticks, and a custom tester's guid and server host.
 */
using System;
using Newtonsoft.Json;

namespace Sidelines.ViewModels
{
	public class ManagerMaintenanceVm : BasicResponseVm, IHasCooldown
	{
		[JsonProperty("a")]
		public int NumMinutesCodeIsValidFor { get; set; }
		[JsonProperty("b")]
		public long CooldownExpiryTimeUtcTicks { get; set; }
		[JsonProperty("c")]
		public Guid CustomTesterGuid { get; set; }
		[JsonProperty("d")]
		public string CustomTesterServerHost { get; set; }
	}
}
