/*
 * Response to a name change that carries the reason a name was rejected.
 */
using Newtonsoft.Json;

namespace Sidelines.ViewModels
{
	public class NameChangeVm : BasicResponseVm, IHasNameChange
	{
		[JsonProperty("a")]
		public string NameUnacceptableReason { get; set; }
	}
}
