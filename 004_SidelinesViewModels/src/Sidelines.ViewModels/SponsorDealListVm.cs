/*
 * Deals is get-only and starts empty, so callers add to it rather than replace it, and Newtonsoft
 * fills the existing list when reading.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Sidelines.ViewModels
{
    public class SponsorDealListVm : BasicResponseVm
    {
	    [JsonProperty("a")]
	    public List<SponsorDealVm> Deals { get; } = new List<SponsorDealVm>();
    }
}
