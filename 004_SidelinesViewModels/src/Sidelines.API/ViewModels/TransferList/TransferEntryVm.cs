/*
 * Carries one transfer-market row: the player guid, the teams on each side and the price, then a
 * transfer id for the list view, then position, name, skills and per-role ratings and percentages
 * for the bid view. Json.NET writes every property under a short key rather than its name, so
 * renaming a property is harmless but changing a key breaks any reader of the old one.
 */
using System;

namespace Sidelines.ViewModels
{
    public class TransferEntryVm : IBasicPlayerVm
    {
        [Newtonsoft.Json.JsonProperty("a")]
        public Guid PlayerGuid { get; set; }

        [Newtonsoft.Json.JsonProperty("b")]
        public string TeamFrom { get; set; }

        [Newtonsoft.Json.JsonProperty("c")]
        public string TeamTo { get; set; }

        /// <summary>
        /// A 64-bit price, so sums above the int range still fit.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("d2")]
        public long PriceLong { get; set; }

        #region For TransferList

        [Newtonsoft.Json.JsonProperty("e")]
        public int TransferId { get; set; }

        #endregion

        #region For BidList

        [Newtonsoft.Json.JsonProperty("f")]
        public byte PositionId { get; set; }

        [Newtonsoft.Json.JsonProperty("g")]
        public short RatingOld { get; set; }

        [Newtonsoft.Json.JsonProperty("h")]
        public string PlayerName { get; set; }

        /// <summary>
        /// Nothing here fixes the array's length or the order of skills in it; writer and reader
        /// must agree on both, and it is null unless set.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("i")]
        public short[] Skills { get; set; }

        /// <summary>
        /// Four role ratings follow, as shorts, then four role percentages as bytes, so each
        /// percentage is limited to 0 through 255.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("j")]
        public short GkRating { get; set; }

        [Newtonsoft.Json.JsonProperty("k")]
        public short DefRating { get; set; }

        [Newtonsoft.Json.JsonProperty("l")]
        public short MidRating { get; set; }

        [Newtonsoft.Json.JsonProperty("m")]
        public short AttRating { get; set; }

        [Newtonsoft.Json.JsonProperty("n")]
        public byte GkPct { get; set; }

        [Newtonsoft.Json.JsonProperty("o")]
        public byte DefPct { get; set; }

        [Newtonsoft.Json.JsonProperty("p")]
        public byte MidPct { get; set; }

        [Newtonsoft.Json.JsonProperty("q")]
        public byte AttPct { get; set; }

        #endregion
    }
}
