/*
 * Describes one assistant entry in a listing. Its ten properties map to the single-letter JSON
 * keys "a" through "j", so renaming a C# property leaves the wire format unchanged, but changing a
 * key string stops old JSON from binding. Money and skill fields are ints, and only FindChanceMp
 * is a double.
 */
using Newtonsoft.Json;

namespace Sidelines.ViewModels
{
    public class AssistantEntryVm
    {
        [JsonProperty("a")]
        public int Id { get; set; }

        [JsonProperty("b")]
        public string Name { get; set; }

        [JsonProperty("c")]
        public string RareChanceName { get; set; }

        [JsonProperty("d")]
        public string FindChanceName { get; set; }

        [JsonProperty("e")]
        public int Value { get; set; }

        [JsonProperty("f")]
        public int Salary { get; set; }

        [JsonProperty("g")]
        public int MinDivisionIdToHire { get; set; }

        [JsonProperty("h")]
        public int NegotiatingSkill { get; set; }

        [JsonProperty("i")]
        public int Tier { get; set; }

        [JsonProperty("j")]
        public double FindChanceMp { get; set; }
    }
}
