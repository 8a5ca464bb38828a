/*
 * Has no JsonProperty attribute, so the JSON key is the property name itself.
 */
using Newtonsoft.Json;

namespace Sidelines.ViewModels
{
    public class SackPlayerVm : BasicResponseVm
    {
	    public double RemainingCooldownInHours { get; set; }
    }
}
