/*
 * Holds a list of training assignments, each pairing a player guid with a trainer id and a skill
 * id.
 */
using System;
using System.Collections.Generic;

namespace Sidelines.ViewModels
{
    public class TrainingSetupVm
    {
        /// <summary>
        /// Starts as an empty list, so a new instance can be added to without a null check.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("a")]
        public List<TrainingSetupEntry> Entries { get; set; } = new List<TrainingSetupEntry>();
    }

    public class TrainingSetupEntry
    {
        [Newtonsoft.Json.JsonProperty("a")]
        public Guid PlayerGuid { get; set; }

        [Newtonsoft.Json.JsonProperty("b")]
        public short TrainerId { get; set; }

        [Newtonsoft.Json.JsonProperty("c")]
        public byte TrainingSkillId { get; set; }
    }
}
