/*
 * Returns one division's id, its team rows and a season end tick value; Teams starts empty, not
 * null.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Sidelines.ViewModels
{
    public class DivisionVm : BasicResponseVm
    {

        [JsonProperty("a")]
        public byte DivisionId { get; set; }

        [JsonProperty("b")]
        public List<DivisionTeamVm> Teams { get; set; } = new List<DivisionTeamVm>();

        [JsonProperty("e")]
        public long SeasonEndTimeUtcTicks { get; set; }
    }
}
