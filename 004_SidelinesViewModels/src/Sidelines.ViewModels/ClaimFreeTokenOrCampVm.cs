/*
 * Adds to the base response the number of tokens claimed, an int under "a".
 */
using Newtonsoft.Json;

namespace Sidelines.ViewModels
{
    public class ClaimFreeTokenOrCampVm : BasicResponseVm
    {
        [JsonProperty("a")]
        public int NumTokensClaimed { get; set; }
    }
}
