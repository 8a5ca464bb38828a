/*
 * Describes a player in a match by guid, name and shirt number, with a shortened name worked out
 * locally.
 */
using System;
using System.Linq;

namespace Sidelines.ViewModels
{
    public class TinyMatchPlayerVm
    {
        [Newtonsoft.Json.JsonProperty("a")]
        public Guid Guid { get; set; }

        [Newtonsoft.Json.JsonProperty("b")]
        public string Name { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public string VeryShortenedName { get { return Name.Split(' ').Last(); } }

        [Newtonsoft.Json.JsonProperty("c")]
        public byte Shirt { get; set; }
    }
}
