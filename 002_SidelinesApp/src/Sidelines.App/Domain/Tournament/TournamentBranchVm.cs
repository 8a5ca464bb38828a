/*
 * One knockout branch: an id, fixture rounds, participating teams and a playoffs flag. Teams
 * starts empty, but Rounds stays null until assigned.
 */
using System.Collections.Generic;

namespace Sidelines.App.Domain.Tournament
{
    public class TournamentBranchVm
    {
        public short BranchId { get; set; }
        public List<TournamentKnockoutFixtureRoundVm> Rounds { get; set; }
        public List<TournamentKnockoutTeamVm> Teams { get; set; } = new List<TournamentKnockoutTeamVm>();
        public bool IsPlayoffs { get; set; }  
    }
}
