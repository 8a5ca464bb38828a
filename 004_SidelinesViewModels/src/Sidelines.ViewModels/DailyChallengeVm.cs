/*
 * Reports the state of the daily quest: availability and completion flags, the quest number, an
 * end time in ticks, stacks, progress, the delivery streak and the reward percentages. The keys
 * skip "e", "f" and "i".
 */
using Newtonsoft.Json;

namespace Sidelines.ViewModels
{
    public class DailyChallengeVm : BasicResponseVm
    {
        [JsonProperty("a")]
        public bool CanAcceptTodaysQuest { get; set; }

        [JsonProperty("b")]
        public bool CanDeliverTodaysQuest { get; set; }

        [JsonProperty("c")]
        public bool HasCompletedTodaysQuest { get; set; }

        [JsonProperty("d")]
        public int QuestNumber { get; set; }

        [JsonProperty("g")]
        public long CurrentQuestEndTimeUtcTicks { get; set; }

        [JsonProperty("h")]
        public int NumQuestCompletionStacks { get; set; }


        [JsonProperty("j")]
        public bool IsOnTodaysQuest { get; set; }

        [JsonProperty("k")]
        public int CompletionProgress { get; set; }

        [JsonProperty("l")]
        public int DeliveryStreak { get; set; }

        /// <summary>
        /// The cash percentages mix types: the base is an int, while the streak bonus and the
        /// accumulated cash percent are doubles, so fractions survive only in those two; the token
        /// percentages stay whole ints.
        /// </summary>
        [JsonProperty("m")]
        public int NextQuestCashPctBase { get; set; }

        [JsonProperty("n")]
        public double NextQuestCashPctStreakBonus { get; set; }

        [JsonProperty("o")]
        public int NextQuestTokenPct { get; set; }

        [JsonProperty("p")]
        public double QuestAccumulatedCashPct { get; set; }

        [JsonProperty("q")]
        public int QuestAccumulatedTokenPct { get; set; }
    }
}
