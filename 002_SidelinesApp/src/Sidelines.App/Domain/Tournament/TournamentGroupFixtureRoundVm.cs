/*
 * One numbered round of group fixtures with a completion flag; Fixtures is null until set.
 */
using System.Collections.Generic;

namespace Sidelines.App.Domain.Tournament
{
  public class TournamentGroupFixtureRoundVm
  {
    public int RoundNumber { get; set; }
    public bool IsComplete { get; set; }
    public List<TournamentGroupFixtureVm> Fixtures { get; set; }
  }
}
