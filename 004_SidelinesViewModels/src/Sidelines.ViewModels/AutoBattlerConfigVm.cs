/*
 * Holds settings for an automatic play loop under keys "a" to "g". The byte fields accept 0 to 255
 * and the short fields up to 32,767, and a JSON number outside a field's range fails
 * deserialization instead of wrapping.
 */
using System;
using Newtonsoft.Json;

namespace Sidelines.ViewModels
{
    public class AutoBattlerConfigVm
    {
        [JsonProperty("a")]
        public Guid ManagerGuid { get; set; }

        [JsonProperty("b")]
        public short TokenBudget { get; set; }

        [JsonProperty("c")]
        public byte MatchMinEnergy { get; set; }

        [JsonProperty("d")]
        public short StadiumCapUpgSpeed { get; set; }

        [JsonProperty("e")]
        public byte TrainWhenCostIsAtMost { get; set; }

        [JsonProperty("f")]
        public byte CampSpaBelowEnergy { get; set; }

        [JsonProperty("g")]
        public byte RestWhenTournamentInAtMostHours { get; set; }
    }
}
