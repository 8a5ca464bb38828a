/*
 * Adds to the base response the number of free premium days granted.
 */
using Newtonsoft.Json;

namespace Sidelines.ViewModels
{
    public class GetFreePremiumVm : BasicResponseVm
    {

        [JsonProperty("a")]
        public int NumDaysFreePremiumGranted { get; set; }
    }
}
