/*
 * A player on the sale list, serialized under short keys, with position, name, vitality, price,
 * wage, skills, and a rating and percentage for each of the four lines. It implements
 * IBasicPlayerVm and is what PlayerForSaleListVm carries.
 */
using System;
using Newtonsoft.Json;

namespace Sidelines.ViewModels
{
	public class PlayerForSaleVm : IBasicPlayerVm
	{
		[JsonProperty("a")]
		public byte PositionId { get; set; }
		[JsonProperty("b")]
		public string Name { get; set; }
		[JsonProperty("c")]
		public Guid PlayerGuid { get; set; }
		/// <summary>
		/// Keep key d even though the name marks this rating as old, because clients read it by
		/// that key.
		/// </summary>
		[JsonProperty("d")]
		public short RatingOld { get; set; }
		[JsonProperty("e")]
		public byte Vitality { get; set; }
		/// <summary>
		/// The price is a long under key f2, so any price read under another key would fall back to
		/// 0.
		/// </summary>
		[JsonProperty("f2")]
		public long PriceLong { get; set; }
		/// <summary>
		/// A short array is written as a JSON array of numbers, unlike the base64 string used for
		/// byte arrays.
		/// </summary>
		[JsonProperty("g")]
		public short[] Skills { get; set; }
		[JsonProperty("h")]
		public int Wage { get; set; }

		/// <summary>
		/// Ratings are shorts and percentages are bytes, so each percentage is limited to 0 to 255.
		/// </summary>
		[JsonProperty("i1")]
		public short GkRating { get; set; }
		[JsonProperty("i2")]
		public short DefRating { get; set; }
		[JsonProperty("i3")]
		public short MidRating { get; set; }
		[JsonProperty("i4")]
		public short AttRating { get; set; }
		[JsonProperty("i5")]
		public byte GkPct { get; set; }
		[JsonProperty("i6")]
		public byte DefPct { get; set; }
		[JsonProperty("i7")]
		public byte MidPct { get; set; }
		[JsonProperty("i8")]
		public byte AttPct { get; set; }

	}
}
