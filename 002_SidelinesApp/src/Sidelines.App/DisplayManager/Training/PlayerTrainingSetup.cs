/*
 * Holds one player's saved and draft training choices, and reports whether the draft differs from
 * the saved state.
 */
using System;

namespace Sidelines.App.DisplayManager.Training
{
    public class PlayerTrainingSetup
    {
        public Guid PlayerGuid { get; set; }
        public byte SavedTrainingSkillId { get; set; }
        public byte DraftTrainingSkillId { get; set; }
        public short SavedTrainerId { get; set; }
        public short DraftTrainerId { get; set; }

        /// <summary>
        /// True when either the skill or the trainer draft differs from its saved value.
        /// </summary>
        public bool HasPendingChange()
        {
            return SavedTrainingSkillId != DraftTrainingSkillId || SavedTrainerId != DraftTrainerId;
        }
    }
}
