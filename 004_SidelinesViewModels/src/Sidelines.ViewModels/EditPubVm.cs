/*
 * Carries only a description refusal reason, under key "a".
 */
using Newtonsoft.Json;

namespace Sidelines.ViewModels
{
    public class EditPubVm : BasicResponseVm, IDescriptionChange
    {
        [JsonProperty("a")]
        public string DescriptionUnacceptableReason { get; set; }
        
    }

}
