/*
 * Serialisable history of per-player match ratings: a list of matches, each with an opponent, a
 * UTC tick time, a match id and one byte rating per player guid.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Sidelines.App.Domain
{
    public class PlayerMatchRatingHistory
    {
        public class MatchPerf
        {
            /// <summary>
            /// JSON keys are short letters, so renaming a C# property keeps the wire format, but
            /// changing a key stops existing JSON from mapping to that property.
            /// </summary>
            [JsonProperty("b2")]
            public string OpponentName { get; set; }
            [JsonProperty("c")]
            public long MatchTimeUtcTicks { get; set; }
            [JsonProperty("c2")]
            public Guid MatchId { get; set; }
            [JsonProperty("b")]
            public List<PlayerMatchPerfEntry> MatchPerfEntries { get; set; } = new List<PlayerMatchPerfEntry>();

            public class PlayerMatchPerfEntry
            {
                [JsonProperty("d")]
                public Guid PlayerGuid { get; set; }
                [JsonProperty("e")]
                public byte Rating { get; set; }
            }
        }

        [JsonProperty("a")]
        public List<MatchPerf> MatchPerformances { get; set; } = new List<MatchPerf>();
    }
}
