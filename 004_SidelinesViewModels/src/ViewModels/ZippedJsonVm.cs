/*
 * Wraps a single string payload under key a, alongside the base response fields.
 */
namespace Sidelines.ViewModels
{
    public class ZippedJsonVm : BasicResponseVm
    {
        [Newtonsoft.Json.JsonProperty("a")]
        public string ZippedJson { get; set; }
    }
}
