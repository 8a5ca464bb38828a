/*
 * Pairs a playoff branch id with its teams, whose PlayoffsBranchId can match it.
 */
using System.Collections.Generic;

namespace Sidelines.ViewModels
{
    public class Tournament3PlayoffsBranchVm
    {
        [Newtonsoft.Json.JsonProperty("a")]
        public short BranchId { get; set; }

        [Newtonsoft.Json.JsonProperty("b")]
        public List<Tournament3TeamVm> Teams { get; set; }
    }
}
