/*
 * Returns the expiry of a pub join cooldown as a long under key "a".
 */
using Newtonsoft.Json;

namespace Sidelines.ViewModels
{
    public class JoinPubVm : BasicResponseVm, IHasCooldown
    {
        [JsonProperty("a")]
        public long CooldownExpiryTimeUtcTicks { get; set; }
    }
}
