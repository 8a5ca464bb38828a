/*
 * A group fixture extended with each team's penalty shoot-out goals.
 */
namespace Sidelines.App.Domain.Tournament
{
  public class TournamentKnockoutFixtureVm : TournamentGroupFixtureVm
  {
    public int Team1PenaltiesGoals { get; set; }
    public int Team2PenaltiesGoals { get; set; }
  }
}
