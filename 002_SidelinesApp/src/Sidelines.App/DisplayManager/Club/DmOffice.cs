/*
 * Turns the shared club info into the text, numbers and colour shown on the club office screen.
 * The constructor subscribes OnUpdatedClubInfo to the club info change event. Each run recomputes
 * the display properties under a lock, using the current Data.ClubInfo plus today's match stats
 * from Toolkit. Within this class only OnUpdatedClubInfo writes the properties at the bottom, so
 * they change only when club info changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sidelines.App.DisplayManager.Base;
using Sidelines.App.Domain;
using Sidelines.App.Extensions;
using Sidelines.App.Service;
using Sidelines.Shared;
using Xamarin.Forms;

namespace Sidelines.App.DisplayManager.Club
{
    public class DmOffice : DmBase
    {
        /// <summary>
        /// Serialises OnUpdatedClubInfo so that overlapping runs, if events arrive on several
        /// threads, don't interleave their writes to the display properties.
        /// </summary>
        private readonly object _lock = new object();

        public DmOffice()
        {
            // The handler ignores the event arguments and rereads Data.ClubInfo, so the event only
            // has to signal that something changed.
            Data.OnClubInfoChanged += (sender, args) => OnUpdatedClubInfo();
        }

        private void OnUpdatedClubInfo()
        {
            lock (_lock)
            {
                var clubInfo = Data?.ClubInfo;

                // Stops when club info is null, because the null-conditional makes the comparison
                // null and != false treats that as true. It also stops when IsEmpty reports true
                // for the manager name. In both cases the properties keep their previous values.
                if (clubInfo?.ManagerName.IsEmpty() != false)
                    return;

                NumGamesText = clubInfo.NumGamesPlayed.NiceNumber();
                WinPercentText = $"{clubInfo.WinPercent.ToInt()}%";
                LossPercentText = $"{clubInfo.LossPercent.ToInt()}%";
                // Renaming costs 200 tokens once the free rename has been used and 0 before. A
                // missing stadium counts as not having used its free rename, so the stadium cost
                // is then 0.
                TokenCostRenameTeam = clubInfo.HasUsedFreeTeamRename ? 200 : 0;
                TokenCostRenameStadium = clubInfo.Stadium?.HasUsedFreeStadiumRename == true ? 200 : 0;
                MinNumReservedWages = clubInfo.MinNumReservedWages;
                TotalWages = clubInfo.TotalWages;
                EcoNumber = clubInfo.EconomyRating.ToString();
                EcoColor = GetEcoColor(clubInfo.EconomyRating);

                // A result list that fails to parse or is empty shows "No data". Otherwise each id
                // indexes IdWinDrawLossTexts, and the last ten texts are joined with no separator.
                if (JsonTools.TryFromJson(clubInfo.RecentResultsJson, out List<int> recentResults)
                    && recentResults.Any())
                {
                    string outcomesAggregated = recentResults.TakeLast(10)
                        .Select(r => SharedConsts.Match.IdWinDrawLossTexts[r])
                        .Aggregate((x, y) => x + y);

                    // With more than five results the joined text is split after its fifth
                    // character. If every text is one character, 8 results give five on the first
                    // line and three on the second. The test counts all results, not just the ten
                    // kept.
                    if (recentResults.Count > 5)
                    {
                        Form = outcomesAggregated.Substring(0, 5) +
                            Environment.NewLine +
                            outcomesAggregated.Substring(5, outcomesAggregated.Length - 5);
                    }
                    else
                    {
                        Form = outcomesAggregated;
                    }
                }
                else
                {
                    Form = "No data";
                }

                var dailyMatchStats = Toolkit.GetTodaysMatchStats();

                // Any win, draw or loss today selects the two-line summary; goals alone don't
                // count.
                if (dailyMatchStats.NumDraws + dailyMatchStats.NumLosses + dailyMatchStats.NumWins > 0)
                {
                    // Non-breaking spaces stop a line break between entries. For example, 2 wins,
                    // 1 draw, 0 losses, 5 scored and 3 conceded give "2W 1D 0L" above "5GF 3GA".
                    TodaysStats =
                        $"{dailyMatchStats.NumWins}W \u00A0" +
                        $"{dailyMatchStats.NumDraws}D \u00A0" +
                        $"{dailyMatchStats.NumLosses}L" +
                        $"{Environment.NewLine}" +
                        $"{dailyMatchStats.NumGoalsFor}GF \u00A0" +
                        $"{dailyMatchStats.NumGoalsAgainst}GA";
                }
                else
                {
                    // With no games today, a club that has played before sees the two-line "No
                    // data for today", and a new club sees just "No data".
                    TodaysStats = clubInfo.NumGamesPlayed > 0
                        ? "No data" + Environment.NewLine + "for today"
                        : "No data";
                }

                NumReservedTeamWages = clubInfo.NumReservedWages;
                var plural = "wage".Plur(clubInfo.NumReservedWages);
                // The bracketed figure is TotalWages times the reserved count, so 3 reserved at
                // 1000 gives 3000 before ShortNum formats it. With zero reserved the brackets are
                // left out.
                var totalWageCostLabelled = clubInfo.TotalWages * clubInfo.NumReservedWages;
                ReservedTeamWagesText = $"{clubInfo.NumReservedWages} {plural}" +
                                        (clubInfo.NumReservedWages > 0
                                            ? $" ({totalWageCostLabelled.ShortNum()})"
                                            : string.Empty);
                // The wage budget appears once the club has played a game or has an assistant id
                // above zero.
                ShouldShowWageBudget = clubInfo.NumGamesPlayed > 0 || clubInfo.AssistantId > 0;
            }
        }

        /// <summary>
        /// Maps the economy rating onto five bands: up to 15 red, 16–30 orange, 31–50 yellow, 51–75
        /// yellow-green, above 75 green. A rating of 40 falls through the first two checks and
        /// returns yellow.
        /// </summary>
        private Color GetEcoColor(int ecoRating)
        {
            if (ecoRating <= 15)
                return Styling.ColorRed;

            if (ecoRating <= 30)
                return Styling.ColorOrange;

            if (ecoRating <= 50)
                return Color.Yellow;

            if (ecoRating <= 75)
                return Styling.YellowGreen;

            return Styling.ColorGreen;
        }

        #region Props
        private int _minNumReservedWages;
        public int MinNumReservedWages
        {
            get => _minNumReservedWages;
            set => SetProperty(ref _minNumReservedWages, value);
        }

        private long _totalWages;
        public long TotalWages
        {
            get => _totalWages;
            set => SetProperty(ref _totalWages, value);
        }

        private int _tokenCostRenameTeam;
        public int TokenCostRenameTeam
        {
            get => _tokenCostRenameTeam;
            set => SetProperty(ref _tokenCostRenameTeam, value);
        }

        private int _tokenCostRenameStadium;
        public int TokenCostRenameStadium
        {
            get => _tokenCostRenameStadium;
            set => SetProperty(ref _tokenCostRenameStadium, value);
        }

        private byte _numReservedTeamWages;
        public byte NumReservedTeamWages
        {
            get => _numReservedTeamWages;
            set => SetProperty(ref _numReservedTeamWages, value);
        }

        private bool _shouldShowWageBudget;
        public bool ShouldShowWageBudget
        {
            get => _shouldShowWageBudget;
            set => SetProperty(ref _shouldShowWageBudget, value);
        }

        private string _reservedTeamWagesText;
        public string ReservedTeamWagesText
        {
            get => _reservedTeamWagesText;
            set => SetProperty(ref _reservedTeamWagesText, value);
        }

        private string _numGamesText;
        public string NumGamesText
        {
            get => _numGamesText;
            set => SetProperty(ref _numGamesText, value);
        }

        private string _winPercentText;
        public string WinPercentText
        {
            get => _winPercentText;
            set => SetProperty(ref _winPercentText, value);
        }

        private string _lossPercentText;
        public string LossPercentText
        {
            get => _lossPercentText;
            set => SetProperty(ref _lossPercentText, value);
        }

        private string _form;
        public string Form
        {
            get => _form;
            set => SetProperty(ref _form, value);
        }

        private string _ecoNumber;
        public string EcoNumber
        {
            get => _ecoNumber;
            set => SetProperty(ref _ecoNumber, value);
        }

        private Color _ecoColor;
        public Color EcoColor
        {
            get => _ecoColor;
            set => SetProperty(ref _ecoColor, value);
        }

        private string _todaysStats;
        public string TodaysStats
        {
            get => _todaysStats;
            set => SetProperty(ref _todaysStats, value);
        }
        #endregion
    }
}
