/*
 * Lists merit series as bars under "a", each with an id, a title and its merits; the nested types
 * carry no JsonProperty, so their members serialize under their full property names.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Sidelines.ViewModels
{
    public class DevMeritListVm : BasicResponseVm
    {

        [JsonProperty("a")]
        public List<BarVm> Bars { get; set; } = new List<BarVm>();

        public class BarVm
        {
            public int SeriesId { get; set; }
            public string Title { get; set; }
            public List<FooVm> MeritList { get; set; } = new List<FooVm>();
        }

        public class FooVm
        {
            public int MeritId { get; set; }
            public long TargetAmount { get; set; }
        }
    }

}
