/*
 * Holds one team kit's look for JSON transfer: for shirt and for shorts, a design number, design
 * colour, background colour and rotate flag. Design colours use RgbaVm and so carry alpha, while
 * backgrounds use RgbVm.
 */
using Newtonsoft.Json;

namespace Sidelines.ViewModels
{
	public class KitVm
	{
		[JsonProperty("a")]
		public int ShirtDesignNum { get; set; }
		[JsonProperty("b")]
		public RgbaVm ShirtDesignColor { get; set; }
		[JsonProperty("c")]
		public RgbVm ShirtBgColor { get; set; }

		[JsonProperty("d")]
		public int ShortsDesignNum { get; set; }
		[JsonProperty("e")]
		public RgbaVm ShortsDesignColor { get; set; }
		[JsonProperty("f")]
		public RgbVm ShortsBgColor { get; set; }

		[JsonProperty("g")]
		public bool ShirtDesignRotate { get; set; }
		[JsonProperty("h")]
		public bool ShortsDesignRotate { get; set; }
	}
}
