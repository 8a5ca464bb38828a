/*
 * One group fixture: two teams, each identified by public manager guid, with each team's score.
 */
using System;

namespace Sidelines.App.Domain.Tournament
{
  public class TournamentGroupFixtureVm
  {
    public Guid Team1PublicMgrId { get; set; }
    public int Team1Score { get; set; }
    public Guid Team2PublicMgrId { get; set; }
    public int Team2Score { get; set; }
  }
}
