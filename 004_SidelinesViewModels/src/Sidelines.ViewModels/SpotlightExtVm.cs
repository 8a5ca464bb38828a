using Newtonsoft.Json;

namespace Sidelines.ViewModels
{
	public class SpotlightExtVm : BasicResponseVm
	{
		/// <summary>
		/// SpotlightVm is itself a BasicResponseVm, so the nested object carries its own copy of
		/// the base response fields.
		/// </summary>
		[JsonProperty("a")]
		public SpotlightVm SpotlightVm { get; set; }
		
		/// <summary>
		/// Client can say how many goals past matches must have to be included in the calculation through SpotlightRequestVm
		/// </summary>
		[JsonProperty("b")]
		public double MyGoalsPerGame { get; set; }
		
		/// <summary>
		/// The number of merits that the requester has achieved that meet the criteria set by the client through SpotlightRequestVm
		/// </summary>
		[JsonProperty("c")]
		public int MyMeritScore { get; set; }
		
		/// <summary>
		/// The requester's fan increase (fan club delta)
		/// </summary>
		[JsonProperty("d")]
		public int MyFanInc { get; set; }
	}
}
