/*
 * A team in a knockout branch: manager and team names, group points, the round it went out in,
 * runner-up and winner flags, plus identity and display flags; implements ITeamVm.
 */
using System;

namespace Sidelines.App.Domain.Tournament
{
    public class TournamentKnockoutTeamVm : ITeamVm
    {
        public string Manager { get; set; }
        public byte ManagerMetalRank { get; set; }
        public string Team { get; set; }
        public int GroupPoints { get; set; }
        public byte EliminatedInRound { get; set; }
        public Guid PublicManagerGuid { get; set; }
        public byte DivisionId { get; set; }
        public bool ShowPremium { get; set; }
        public bool IsRunnerUp { get; set; }
        public bool IsWinner { get; set; }
        public bool IsFiller { get; set; }
    }
}
