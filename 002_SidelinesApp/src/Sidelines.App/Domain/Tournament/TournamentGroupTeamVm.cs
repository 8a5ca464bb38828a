/*
 * A team's row in a tournament group: manager and team names, manager rank, position, points, and
 * group-stage goals for and against, plus guid, division, premium and filler flags; implements
 * ITeamVm.
 */
using System;

namespace Sidelines.App.Domain.Tournament
{
    public class TournamentGroupTeamVm : ITeamVm
    {
        public string Manager { get; set; }
        public byte ManagerMetalRank { get; set; }
        public string Team { get; set; }
        public int Rank { get; set; }
        public int Points { get; set; }
        public int GoalsScoredInGroupStage { get; set; }
        public int GoalsConcededInGroupStage { get; set; }
        public Guid PublicManagerGuid { get; set; }
        public byte DivisionId { get; set; }
        public bool ShowPremium { get; set; }
        public bool IsFiller { get; set; }
    }
}
