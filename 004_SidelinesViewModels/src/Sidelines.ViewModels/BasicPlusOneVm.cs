/*
 * Adds one untyped payload under "a"; Newtonsoft.Json reads it back as a JToken or a primitive
 * value.
 */
using Newtonsoft.Json;

namespace Sidelines.ViewModels
{
    public class BasicPlusOneVm : BasicResponseVm
    {
        [JsonProperty("a")]
        public object Data { get; set; }
    }
}
