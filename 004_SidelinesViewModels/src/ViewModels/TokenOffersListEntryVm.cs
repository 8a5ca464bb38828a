/*
 * Describes one offer by its store product id, the token count it grants, and whether it is a
 * supporter package.
 */
using Newtonsoft.Json;

namespace Sidelines.ViewModels
{
    public class TokenOffersListEntryVm
    {
        [Newtonsoft.Json.JsonProperty("a")]
        public string GoogleProductId { get; set; }

        // Coins:

        [Newtonsoft.Json.JsonProperty("b")]
        public int NumTokensGranted { get; set; }


        // Supporter package:

        [Newtonsoft.Json.JsonProperty("c")]
        public bool IsSupporterPackage { get; set; }
    }
}
