/*
 * A response returning the new salary as an int under key "a".
 */
using Newtonsoft.Json;

namespace Sidelines.ViewModels
{
    public class SalaryChangedResponseVm : BasicResponseVm
    {
	    [JsonProperty("a")]
	    public int NewSalary { get; set; }
    }
}
