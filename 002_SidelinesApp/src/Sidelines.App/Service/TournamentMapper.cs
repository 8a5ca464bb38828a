/*
 * Converts server tournament data (Tournament3InfoVm and its group, playoff branch and endgame)
 * into the app's TournamentVm display model. MapTournament3Info is the entry point. It picks the
 * group and branch, preferring caller-supplied overrides, and finds the player's own team by
 * public manager guid. It then hands each part to MapGroup or MapBranch, which map the teams and
 * build fixture rounds from teams sorted by seed and then guid. That sort order fixes who plays
 * whom. Per-round scores come from each team's GoalsFor and PenaltiesFor arrays, indexed by round
 * number minus one, and group points come from the first six entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sidelines.App.Domain;
using Sidelines.App.Domain.Tournament;
using Sidelines.App.Extensions;
using Sidelines.ViewModels;

namespace Sidelines.App.Service;

public static class TournamentMapper
{
  /// <summary>
  /// Six group rounds with two fixtures each, given as 1-based positions in a seed-ordered list of
  /// four teams. Round n+3 reverses the pairings of round n (1v2 in round 1, 2v1 in round 4), so
  /// every pair meets twice.
  /// </summary>
  private static readonly List<List<FixtureSetup>> GroupFixtureSetups =
    new List<List<FixtureSetup>>
  {
    // Group round 1 fixtures
    new List<FixtureSetup> {
      new FixtureSetup(1, 2),
      new FixtureSetup(3, 4)
    },
    // Group round 2 fixtures
    new List<FixtureSetup> {
      new FixtureSetup(3, 1),
      new FixtureSetup(4, 2)
    },
    // Group round 3 fixtures
    new List<FixtureSetup> {
      new FixtureSetup(1, 4),
      new FixtureSetup(2, 3)
    },
    // Group round 4 fixtures
    new List<FixtureSetup> {
      new FixtureSetup(2, 1),
      new FixtureSetup(4, 3)
    },
    // Group round 5 fixtures
    new List<FixtureSetup> {
      new FixtureSetup(1, 3),
      new FixtureSetup(2, 4)
    },
    // Group round 6 fixtures
    new List<FixtureSetup> {
      new FixtureSetup(4, 1),
      new FixtureSetup(3, 2)
    }
  };

  public static TournamentVm MapTournament3Info(ClubInfoVm clubInfo,
    Tournament3InfoVm info, Tournament3GroupVm customGroupVm = null,
    Tournament3PlayoffsBranchVm customBranchVm = null)
  {
    // A null info or missing shared info falls through the null-conditional checks too, and the
    // caller gets an empty TournamentVm.
    if (clubInfo == null || string.IsNullOrEmpty(info?.SharedInfo?.Name))
    {
      return new TournamentVm();
    }

    Tournament3SharedInfoVm sharedInfo = info.SharedInfo;

    Tournament3GroupVm groupVm = customGroupVm ?? info.GroupVm;

    Tournament3PlayoffsBranchVm branchVm = customBranchVm ?? info.PlayoffsBranchVm;

    // Null when there is no group or the player is not in it, which leaves IsEliminated false.
    Tournament3TeamVm myTeam =
      groupVm?.Teams?.FirstOrDefault(t => t.PublicManagerGuid == clubInfo.MyPublicManagerGuid);

    // CanJoin needs all six conditions at once. NextRoundNumber is completed rounds plus one, e.g.
    // 3 gives 4. NumGroups uses integer division by four teams per group, e.g. capacity 32 gives
    // 8. The endgame goes through the same MapBranch with isPlayoffs false.
    return new TournamentVm
    {
      Message = info.Message,
      ResultCode = info.ResultCode,
      Name = sharedInfo.Name,
      SignupStartTimeUtcTicks = sharedInfo.SignupStartTimeUtcTicks,
      SignupEndTimeUtcTicks = sharedInfo.SignupEndTimeUtcTicks,
      HasStarted = sharedInfo.HasStarted,
      HasEnded = sharedInfo.HasEnded,
      NextTournamentStartTimeUtcTicks = sharedInfo.NextTournamentStartTimeUtcTicks,
      NumJoined = sharedInfo.NumJoined,
      Capacity = sharedInfo.Capacity,
      HasJoined = info.HasJoined,
      IsSignupOpen = sharedInfo.IsSignupOpen,
      CanJoin = !sharedInfo.HasStarted && sharedInfo.NumJoined < sharedInfo.Capacity &&
                sharedInfo.IsSignupOpen && !info.HasJoined && clubInfo.HasUnlockedTournaments &&
                clubInfo.HasInviteToNextTournament,
      IsEliminated = myTeam != null && (myTeam.EliminatedInRound > 0),
      NextRoundNumber = (byte) (sharedInfo.NumRoundsCompleted + 1),
      NextMatchTimeUtcTicks = sharedInfo.NextMatchTimeUtcTicks,
      NumTeamsRemaining = sharedInfo.NumTeamsRemaining,
      Group = MapGroup(groupVm, sharedInfo.NumRoundsCompleted),
      PlayoffBranch = MapBranch(branchVm, true, sharedInfo.NumRoundsCompleted,
                              sharedInfo.FirstEndgameRoundNumber),
      Endgame = MapBranch(sharedInfo.Endgame, false, sharedInfo.NumRoundsCompleted,
                        sharedInfo.FirstEndgameRoundNumber),
      NumGroups = (short)(sharedInfo.Capacity / 4),
      NumPlayoffBranches = sharedInfo.NumPlayoffBranches
    };
  }

  private static TournamentGroupVm MapGroup(
    Tournament3GroupVm group, byte numRoundsCompleted)
  {
    // Teams becomes an empty list rather than null when the group has none.
    TournamentGroupVm groupVm = new TournamentGroupVm
      { Teams = group?.Teams?.Select(MapTeamForGroup).ToList() ?? new List<TournamentGroupTeamVm>() };

    groupVm.GroupId = group?.GroupId ?? 0;

    // Sorting by SeedGroup and then guid fixes positions 1–4 for the fixture table.
    // CreateRoundsForGroup indexes up to position 4, so a non-empty group needs at least four
    // teams.
    groupVm.Rounds =
      group?.Teams == null || group.Teams.NoItems()
        ? new List<TournamentGroupFixtureRoundVm>()
        : CreateRoundsForGroup(
          group.Teams.OrderBy(t => t.SeedGroup).ThenBy(t => t.PublicManagerGuid).ToList(),
          numRoundsCompleted);

    if (groupVm.Teams != null)
    {
      int rank = 1;
      // Ranking goes by points, then goal difference, then goals scored. LINQ ordering is stable,
      // so fuller ties keep the incoming team order. Only Rank is written, and the list order of
      // groupVm.Teams stays as mapped.
      foreach (TournamentGroupTeamVm team in groupVm.Teams.OrderByDescending(t => t.Points)
                 .ThenByDescending(t => t.GoalsScoredInGroupStage -
                                        t.GoalsConcededInGroupStage)
                 .ThenByDescending(t => t.GoalsScoredInGroupStage))
      {
        team.Rank = rank++;
      }
    }

    return groupVm;
  }

  private static TournamentBranchVm MapBranch(
    Tournament3PlayoffsBranchVm branch, bool isPlayoffs, byte numRoundsCompleted,
    byte firstEndgameRoundNumber)
  {
    // Unlike MapGroup, an empty or missing branch yields null rather than an empty object.
    if (branch?.Teams == null || branch.Teams.NoItems())
      return null;

    TournamentBranchVm branchVm = new TournamentBranchVm();
    branchVm.Teams = branch.Teams?.Select(MapTeamForKnockout).ToList();

    branchVm.IsPlayoffs = isPlayoffs;
    // The endgame always gets BranchId 0. Only playoff branches carry the server's id.
    branchVm.BranchId = isPlayoffs ? branch.BranchId : (short)0;
    branchVm.Rounds = branch.Teams == null || branch.Teams.NoItems()
      ? new List<TournamentKnockoutFixtureRoundVm>()
      : CreateRoundsForKnockout(
        branch.Teams.OrderBy(t => isPlayoffs ? t.SeedPlayoffs : t.SeedEndgame)
          .ThenBy(t => t.PublicManagerGuid).ToList(),
        numRoundsCompleted, isPlayoffs, firstEndgameRoundNumber);

    return branchVm;
  }

  private static List<TournamentGroupFixtureRoundVm> CreateRoundsForGroup(
    List<Tournament3TeamVm> teamsOrdered, byte numRoundsCompleted)
  {
    List<TournamentGroupFixtureRoundVm> ret = new List<TournamentGroupFixtureRoundVm>();

    // All six group rounds are always built, including unplayed ones. A round counts as complete
    // once its number is at most numRoundsCompleted.
    for (byte round = 1; round <= 6; round++)
    {
      TournamentGroupFixtureRoundVm r = new TournamentGroupFixtureRoundVm
      {
        RoundNumber = round,
        IsComplete = round <= numRoundsCompleted,
        Fixtures = new List<TournamentGroupFixtureVm>()
      };
      ret.Add(r);

      foreach (FixtureSetup fixtureSetup in GroupFixtureSetups[round - 1])
      {
        Tournament3TeamVm team1 = teamsOrdered[fixtureSetup.TeamNum1 - 1],
                          team2 = teamsOrdered[fixtureSetup.TeamNum2 - 1];

        r.Fixtures.Add(new TournamentGroupFixtureVm
        {
          Team1PublicMgrId = team1.PublicManagerGuid,
          Team1Score = team1.GoalsFor.Length >= round ? team1.GoalsFor[round - 1] : 0,
          Team2PublicMgrId = team2.PublicManagerGuid,
          Team2Score = team2.GoalsFor.Length >= round ? team2.GoalsFor[round - 1] : 0
        });
      }
    }

    return ret;
  }

  private static List<TournamentKnockoutFixtureRoundVm> CreateRoundsForKnockout(
    List<Tournament3TeamVm> teamsOrdered, byte numRoundsCompleted,
    bool isPlayoffs, byte firstEndgameRoundNumber)
  {
    List<TournamentKnockoutFixtureRoundVm> ret = new List<TournamentKnockoutFixtureRoundVm>();

    // Playoffs start at round 7, right after the six group rounds. When the endgame itself starts
    // at 7, there are no playoff rounds.
    if (isPlayoffs && firstEndgameRoundNumber == 7)
      return ret;

    byte round = isPlayoffs ? (byte)7 : firstEndgameRoundNumber;

    // When the endgame round is known, playoffs stop just before it, e.g. endgame at 10 gives
    // playoff rounds 7–9. Otherwise rounds run up to the next unplayed one, e.g. 8 completed gives
    // up to round 9.
    int roundMax = isPlayoffs && firstEndgameRoundNumber > 0
      ? firstEndgameRoundNumber - 1
      : numRoundsCompleted + 1;

    for (; round <= roundMax; round++)
    {
      // A team plays a round if it was never eliminated or was eliminated in that round or later.
      // One knocked out in round 8 appears in rounds 7 and 8 but not 9. Where keeps the seed
      // order.
      List<Tournament3TeamVm> teamsForThisRound = teamsOrdered.Where(
        t => t.EliminatedInRound == 0 || t.EliminatedInRound >= round).ToList();

      // With one or no teams left there is no fixture, so no round is added.
      if (teamsForThisRound.Count <= 1)
        continue;

      TournamentKnockoutFixtureRoundVm r = new TournamentKnockoutFixtureRoundVm
      {
        RoundNumber = round,
        IsComplete = round <= numRoundsCompleted,
        Fixtures = new List<TournamentKnockoutFixtureVm>()
      };
      ret.Add(r);

      foreach (FixtureSetup fixtureSetup in CreatePlayoffFixtures(teamsForThisRound.Count))
      {
        Tournament3TeamVm team1 = teamsForThisRound[fixtureSetup.TeamNum1 - 1],
                          team2 = teamsForThisRound[fixtureSetup.TeamNum2 - 1];

        r.Fixtures.Add(new TournamentKnockoutFixtureVm
        {
          Team1PublicMgrId = team1.PublicManagerGuid,
          Team1Score = team1.GoalsFor.Length >= round ? team1.GoalsFor[round - 1] : 0,
          Team1PenaltiesGoals = team1.PenaltiesFor.Length >= round ? team1.PenaltiesFor[round - 1] : 0,
          Team2PublicMgrId = team2.PublicManagerGuid,
          Team2Score = team2.GoalsFor.Length >= round ? team2.GoalsFor[round - 1] : 0,
          Team2PenaltiesGoals = team2.PenaltiesFor.Length >= round ? team2.PenaltiesFor[round - 1] : 0
        });
      }
    }

    return ret;
  }

  private static TournamentKnockoutTeamVm MapTeamForKnockout(Tournament3TeamVm team)
  {
    TournamentKnockoutTeamVm teamVm = new TournamentKnockoutTeamVm
    {
      Manager = team.ManagerName,
      PublicManagerGuid = team.PublicManagerGuid,
      Team = team.TeamName,
      DivisionId = team.DivisionId,
      ManagerMetalRank = team.MetalRank,
      IsFiller = team.IsFiller,
      ShowPremium = team.ShowPremium,
      EliminatedInRound = team.EliminatedInRound,
      IsWinner = team.IsWinner,
      IsRunnerUp = team.IsRunnerUp,
      GroupPoints = GetGroupPoints(team.GoalsFor, team.GoalsAgainst)
    };

    return teamVm;
  }


  private static TournamentGroupTeamVm MapTeamForGroup(Tournament3TeamVm team)
  {
    TournamentGroupTeamVm teamVm = new TournamentGroupTeamVm
    {
      Manager = team.ManagerName,
      PublicManagerGuid = team.PublicManagerGuid,
      Team = team.TeamName,
      DivisionId = team.DivisionId,
      ManagerMetalRank = team.MetalRank,
      IsFiller = team.IsFiller,
      ShowPremium = team.ShowPremium,
      Points = GetGroupPoints(team.GoalsFor, team.GoalsAgainst),
      GoalsScoredInGroupStage = team.GoalsFor.Take(6).Sum(x => x),
      GoalsConcededInGroupStage = team.GoalsAgainst.Take(6).Sum(x => x)
    };

    return teamVm;
  }

  private static int GetGroupPoints(byte[] goalsFor, byte[] goalsAgainst)
  {
    int ret = 0;

    // Counts at most six results and reads goalsAgainst at the same index as goalsFor. For
    // example, 2-1, 1-1 and 0-3 give 3 + 1 + 0 = 4.
    for (int i = 0; i < Math.Min(6, goalsFor.Length); i++) 
      ret += GetNumPointsFromResult(goalsFor[i], goalsAgainst[i]);

    return ret;
  }

  private static int GetNumPointsFromResult(int goalsFor, int goalsAgainst)
  {
    if (goalsFor > goalsAgainst)
      return 3;
    if (goalsFor == goalsAgainst)
      return 1;
    return 0;
  }

  /// <summary>
  /// Pairs neighbours in order: 4 teams give (1,2) and (3,4).
  /// </summary>
  private static List<FixtureSetup> CreatePlayoffFixtures(int numTeams)
  {
    List<FixtureSetup> ret = new List<FixtureSetup>();

    for (int teamNum = 1; teamNum <= numTeams; teamNum += 2)
      ret.Add(new FixtureSetup(teamNum, teamNum + 1));

    return ret;
  }
}
