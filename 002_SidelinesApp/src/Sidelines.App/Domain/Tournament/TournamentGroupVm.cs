/*
 * A tournament group's teams and fixture rounds; both lists start empty, so an unset group reads
 * as having none.
 */
using System.Collections.Generic;

namespace Sidelines.App.Domain.Tournament
{
    public class TournamentGroupVm
    {
        public short GroupId { get; set; }
        public List<TournamentGroupTeamVm> Teams { get; set; } = new List<TournamentGroupTeamVm>();
        public List<TournamentGroupFixtureRoundVm> Rounds { get; set; } = new List<TournamentGroupFixtureRoundVm>();
    }
}
