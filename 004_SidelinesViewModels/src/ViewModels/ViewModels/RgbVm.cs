/*
 * Colour types for JSON. RgbVm holds red, green and blue as bytes, and RgbaVm adds alpha under key
 * d.
 */
using Newtonsoft.Json;

namespace Sidelines.ViewModels
{
	public class RgbVm
	{
		/// <summary>
		/// Parameterless constructor, which Newtonsoft uses before setting properties from the JSON
		/// keys.
		/// </summary>
		public RgbVm()
		{
		}

		public RgbVm(byte red, byte green, byte blue)
		{
			Red = red;
			Green = green;
			Blue = blue;
		}

		[JsonProperty("a")]
		public byte Red { get; set; }
		[JsonProperty("b")]
		public byte Green { get; set; }
		[JsonProperty("c")]
		public byte Blue { get; set; }
	}

	/// <summary>
	/// Adds alpha to RGB. Key d must stay distinct from the base class keys a, b and c.
	/// </summary>
	public class RgbaVm : RgbVm
	{
		public RgbaVm()
		{
		}

		public RgbaVm(byte red, byte green, byte blue, byte alpha)
			: base(red, green, blue)
		{
			Alpha = alpha;
		}

		[JsonProperty("d")]
		public byte Alpha { get; set; }
	}
}
