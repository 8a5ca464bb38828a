/*
 * Returns name and description refusal reasons and a cooldown tick value; the same property names
 * map to other keys in JoinPubVm and EditPubVm.
 */
using Newtonsoft.Json;

namespace Sidelines.ViewModels
{
    public class CreatePubVm : BasicResponseVm, IHasCooldown, IHasNameChange, IDescriptionChange
    {
        [JsonProperty("b")]
        public string NameUnacceptableReason { get; set; }

        [JsonProperty("c")]
        public string DescriptionUnacceptableReason { get; set; }

        [JsonProperty("d")]
        public long CooldownExpiryTimeUtcTicks { get; set; }
    }

}
