/*
 * Pairs a group id with its list of teams; each Tournament3TeamVm also carries a GroupId that can
 * be checked against it.
 */
using System.Collections.Generic;

namespace Sidelines.ViewModels
{
    public class Tournament3GroupVm
    {
        [Newtonsoft.Json.JsonProperty("a")]
        public short GroupId { get; set; }

        /// <summary>
        /// Ordinals reflect group result position
        /// </summary>
        [Newtonsoft.Json.JsonProperty("b")]
        public List<Tournament3TeamVm> Teams { get; set; }
    }
}
