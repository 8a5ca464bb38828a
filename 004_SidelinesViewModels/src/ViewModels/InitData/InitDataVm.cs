/*
 * Sends the server's current UTC time and the list of formations, along with the base response
 * fields.
 */
using System;
using System.Collections.Generic;

namespace Sidelines.ViewModels.InitData
{
    public class InitDataVm : BasicResponseVm
    {
        /// <summary>
        /// Json.NET writes properties in ascending Order, so -9998 puts the server time ahead of
        /// any property whose Order is higher or unset.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("a", Order = -9998)]
        public DateTime ServerTimeUtc { get; set; }

        [Newtonsoft.Json.JsonProperty("d")]
        public List<FormationVm> Formations { get; set; }
    }
}
