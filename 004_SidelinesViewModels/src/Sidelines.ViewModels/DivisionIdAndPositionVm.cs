/*
 * Pairs a byte division id with an int position under keys "a" and "b".
 */
using Newtonsoft.Json;

namespace Sidelines.ViewModels
{
    public class DivisionIdAndPositionVm
    {
        [JsonProperty("a")]
        public byte DivisionId { get; set; }

        [JsonProperty("b")]
        public int Position { get; set; }
    }
}
