/*
 * Holds one event of a match: its type, minute, possession, the players involved, text or a text
 * reference, and positions for display. Events built from a TextCollection choose their text index
 * from a static counter that every such construction advances, so consecutive events of one
 * category vary their line. ExtraDisplayDuration gives a per-type extra display value, and two
 * static helpers build skill events.
 */
using System;

namespace Sidelines.Shared
{
    public class MatchEvent
    {
        /// <summary>
        /// Shared by every instance and advanced each time the TextCollection constructor runs.
        /// </summary>
        public static int Counter = 0;

        public MatchEventTypeEnum MatchEventType { get; set; }
        public int Minute { get; set; }
        public int HomePossessionPct { get; set; }
        public int TextCategoryId { get; set; }
        public int TextIdx { get; set; }
        public bool IsHomeGoal { get; set; }
        public bool IsAwayGoal { get; set; }
        public bool IsPenaltyGoal { get; set; }
        public Guid Player1Guid { get; set; }
        public Guid Player2Guid { get; set; }
        public bool IsPlayer1Home { get; set; }
        public bool IsPlayer2Home { get; set; }
        public string Text { get; set; }
        public byte SkillId { get; set; }

        public byte[] NewPlaystyles { get; set; }
        public byte NewFormationId { get; set; }
        public Guid BallHolderGuid { get; set; }

        public int ActionPosition { get; set; }
        public bool IsBallHolderHome { get; set; }

        public bool IsTargetP1 { get; set; }
        public bool IsTargetP2 { get; set; }

        public int TargetActionPosition { get; set; }
        public bool IsTargetHome { get; set; }

        /// <summary>
        /// 5000 for period ends, half time and shootout start, 1250 for shots, set pieces and
        /// injuries, 2000 for penalties and goals, and 0 for all other types.
        /// </summary>
        public int ExtraDisplayDuration => MatchEventType switch
        {
            MatchEventTypeEnum.EndFirstOvertimePeriod or MatchEventTypeEnum.EndSecondOvertimePeriod or
                MatchEventTypeEnum.EndSecondHalf or MatchEventTypeEnum.HalfTimePause or MatchEventTypeEnum.StartPenaltyShootout => 5_000,
            MatchEventTypeEnum.Shot or MatchEventTypeEnum.ShotLong or MatchEventTypeEnum.ShotHeader or MatchEventTypeEnum.ShotSaved or MatchEventTypeEnum.ShotNotOnTarget or
                MatchEventTypeEnum.PenaltyAwarded or MatchEventTypeEnum.CornerAwarded or MatchEventTypeEnum.FreeKick or MatchEventTypeEnum.Corner
                or MatchEventTypeEnum.Injury => 1250,
            MatchEventTypeEnum.Penalty or MatchEventTypeEnum.Goal => 2000,
            _ => 0
        };
        public MatchEvent()
        {
        }

        /// <summary>
        /// Sets only the type and text, leaving the text category and index unset.
        /// </summary>
        public MatchEvent(string chatter)
        {
            MatchEventType = MatchEventTypeEnum.Chatter;
            Text = chatter;
        }

        public static MatchEvent SkillIncreaseChance(Guid playerGuid, bool isPlayerHome, byte skillId)
        {
            return new MatchEvent
            {
                MatchEventType = MatchEventTypeEnum.SkillIncreaseChance,
                Player1Guid = playerGuid,
                IsPlayer1Home = isPlayerHome,
                SkillId = skillId
            };
        }

        /// <summary>
        /// Fills the same fields as SkillIncreaseChance; only the event type differs.
        /// </summary>
        public static MatchEvent SkillIncrease(Guid playerGuid, bool isPlayerHome, byte skillId)
        {
            return new MatchEvent
            {
                MatchEventType = MatchEventTypeEnum.SkillIncrease,
                Player1Guid = playerGuid,
                IsPlayer1Home = isPlayerHome,
                SkillId = skillId
            };
        }

        public MatchEvent(MatchEventTypeEnum type,
        TextCollection collection,
        Guid? player1Guid = null,
        bool? isPlayer1Home = null,
        Guid? player2Guid = null)
        {
            MatchEventType = type;
            TextCategoryId = collection.CategoryId;

            // The counter runs 1 to 250 and then wraps to 0 on the next call.
            if (++Counter > 250)
            {
                Counter = 0;
            }

            // E.g. with 4 entries and a counter of 6, the index is 2. A collection with 0 entries
            // makes the modulo throw DivideByZeroException.
            TextIdx = (Counter % collection.NumEntries);
            // A null home flag counts as away, and player guids that are not given keep their
            // default.
            IsPlayer1Home = isPlayer1Home != null && isPlayer1Home.Value;

            if (player1Guid != null)
            {
                Player1Guid = player1Guid.Value;
            }

            if (player2Guid != null)
            {
                Player2Guid = player2Guid.Value;
            }
        }
    }
}
