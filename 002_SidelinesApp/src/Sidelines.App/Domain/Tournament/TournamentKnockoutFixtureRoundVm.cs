/*
 * One numbered round of knockout fixtures with a completion flag; Fixtures is null until set.
 */
using System.Collections.Generic;

namespace Sidelines.App.Domain.Tournament
{
  public class TournamentKnockoutFixtureRoundVm
  {
    public int RoundNumber { get; set; }
    public bool IsComplete { get; set; }
    public List<TournamentKnockoutFixtureVm> Fixtures { get; set; }
  }
}
