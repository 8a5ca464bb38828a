/*
 * Builds the league table panel: the division's team rows, season countdown, promotion and
 * relegation labels and the instant-promotion hint. Data events drive it. OnNewDivisionInfo stores
 * the division definition and full team list. UpdateTeamList then trims that list into
 * _teamsToShow, copies each team into the base collection's row items and marks unused rows empty.
 * Club info supplies the manager's own public guid, used to force and color the own row; pub info
 * supplies the member guids that color pub mates. Two static locks guard the shown list and the
 * member set and are always nested in that order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using MvvmHelpers;
using Sidelines.App.Domain;
using Sidelines.App.DisplayManager.Base;
using Sidelines.App.Extensions;
using Sidelines.ViewModels;
using Style = Sidelines.App.Domain.Styling;

namespace Sidelines.App.DisplayManager.Home
{
    public class DmLeagueEntries : ElroFenGridItemEntryCollection<DmLeagueEntry>
    {
        /// <summary>
        /// Starts at the small size; SetSmallView and SetBigView only switch between the small and
        /// big counts.
        /// </summary>
        private int _numEntriesToShow = NumEntriesSmall;
        private bool _canShowMore = true;
        private bool _canShowLess;
        private bool _shouldShowInstantPromotionLink;
        private int _instantPromoteInfoThreshold;
        private string _divisionName;
        private string _seasonTimeLeftText;
        private Xamarin.Forms.Color _seasonTimeLeftColor;
        private string _relegationLimitText;
        private string _promotionLimitText;
        private string _relegationLimitDescription;
        private string _promotionLimitDescription;


        /// <summary>
        /// Holds the end deadline of the _current_ season in local time
        /// </summary>
        private DateTime _seasonEndTimeLocal;

        /// <summary>
        /// _teams holds the whole division as last received. _teamsToShow is the filtered,
        /// size-limited copy bound to rows; UpdateTeamList rebuilds it and may extend it with the
        /// own team.
        /// </summary>
        private List<DivisionTeamVm> _teams;
        private List<DivisionTeamVm> _teamsToShow;
        /// <summary>
        /// Both locks are static, so every instance of this class shares them. TeamsToShowLock
        /// guards _teamsToShow and MemberListLock guards _pubMemberGuids.
        /// </summary>
        private static readonly object TeamsToShowLock = new object();

        private static readonly object MemberListLock = new object();

        private const int NumEntriesSmall = 10;
        private const int NumEntriesBig = 25;

        public int NumEntriesToShow
        {
            get => _numEntriesToShow;
            // The callback keeps the show-more and show-less flags in step and rebuilds the rows:
            // 10 gives CanShowMore true and CanShowLess false, and 25 gives the reverse.
            set => SetProperty(ref _numEntriesToShow,
                value,
                nameof(NumEntriesToShow),
                () =>
                {
                    CanShowMore = value < NumEntriesBig;
                    CanShowLess = value > NumEntriesSmall;
                    UpdateTeamList();
                }
            );
        }

        /// <summary>
        /// Filled from a successful club info update; while null, the own-row logic in
        /// IsSelfShownOnTable and EnsureSelfIsShownOnTable stays off.
        /// </summary>
        private Guid? _myPublicManagerGuid = null;
        private ClubInfoVm _clubInfo;
        private DivisionTeamVm _myTeam;

        public bool CanShowMore
        {
            get => _canShowMore;
            set => SetProperty(ref _canShowMore, value, nameof(CanShowMore));
        }

        public bool CanShowLess
        {
            get => _canShowLess;
            set => SetProperty(ref _canShowLess, value, nameof(CanShowLess));
        }

        public bool ShouldShowInstantPromotionLink
        {
            get => _shouldShowInstantPromotionLink;
            set => SetProperty(ref _shouldShowInstantPromotionLink, value, nameof(ShouldShowInstantPromotionLink));
        }

        public int InstantPromoteInfoThreshold
        {
            get => _instantPromoteInfoThreshold;
            set => SetProperty(ref _instantPromoteInfoThreshold, value, nameof(InstantPromoteInfoThreshold));
        }

        public string DivisionName
        {
            get => _divisionName;
            set => SetProperty(ref _divisionName, value, nameof(DivisionName));
        }

        public string SeasonTimeLeftText
        {
            get => _seasonTimeLeftText;
            set => SetProperty(ref _seasonTimeLeftText, value, nameof(SeasonTimeLeftText));
        }

        public Xamarin.Forms.Color SeasonTimeLeftColor
        {
            get => _seasonTimeLeftColor;
            set => SetProperty(ref _seasonTimeLeftColor, value, nameof(SeasonTimeLeftColor));
        }

        public string RelegationLimitText
        {
            get => _relegationLimitText;
            set => SetProperty(ref _relegationLimitText, value, nameof(RelegationLimitText));
        }

        public string PromotionLimitText
        {
            get => _promotionLimitText;
            set => SetProperty(ref _promotionLimitText, value, nameof(PromotionLimitText));
        }

        public string RelegationLimitDescription
        {
            get => _relegationLimitDescription;
            set => SetProperty(ref _relegationLimitDescription, value, nameof(RelegationLimitDescription));
        }

        public string PromotionLimitDescription
        {
            get => _promotionLimitDescription;
            set => SetProperty(ref _promotionLimitDescription, value, nameof(PromotionLimitDescription));
        }


        /// <summary>
        /// Stays true until a division arrives while both its id and the club's division id are
        /// positive. From then on it tells whether the shown table is the manager's own division.
        /// </summary>
        public bool IsOwnLeagueTableActive { get; set; } = true;

        /// <summary>
        /// Pub member guids. The whole set is replaced on each pub update rather than edited, and
        /// it is read under MemberListLock.
        /// </summary>
        private HashSet<Guid> _pubMemberGuids = new HashSet<Guid>();

        /// <summary>
        /// Passes the big-view count (25) to the base collection; the subscriptions made here are
        /// removed again in Cleanup.
        /// </summary>
        public DmLeagueEntries() : base(NumEntriesBig)
        {
            SetSmallView();

            Data.OnMyDivisionChanged += DataOnOnMyDivisionChanged;
            Data.OnPubInfoChanged += DataOnOnPubInfoChanged;
            Data.OnClubInfoChanged += DataOnOnClubInfoChanged;
            Data.OnSmallViewDesired += DataOnOnSmallViewDesired;
        }

        private void DataOnOnSmallViewDesired(object sender, EventArgs e)
        {
            SetSmallView();
        }

        private void DataOnOnClubInfoChanged(object sender, EventArgs e)
        {
            OnClubInfoChanged();
        }

        private void DataOnOnPubInfoChanged(object sender, EventArgs e)
        {
            OnPubInfoChanged();
        }

        private void DataOnOnMyDivisionChanged(object sender, EventArgs e)
        {
            OnNewDivisionInfo(Data?.DivisionVm);
        }

        public IDisposable Cleanup()
        {
            Data.OnMyDivisionChanged -= DataOnOnMyDivisionChanged;
            Data.OnPubInfoChanged -= DataOnOnPubInfoChanged;
            Data.OnClubInfoChanged -= DataOnOnClubInfoChanged;
            Data.OnSmallViewDesired -= DataOnOnSmallViewDesired;
            return this;
        }

        /// <summary>
        /// A missing member list returns early and keeps the previous set. Colors are refreshed
        /// after the lock is released, because SetManagerNameColors takes TeamsToShowLock before
        /// MemberListLock; calling it from inside this lock would reverse that order.
        /// </summary>
        private void OnPubInfoChanged()
        {
            lock (MemberListLock)
            {
                if (Data?.PubInfo?.Members == null)
                {
                    return;
                }

                _pubMemberGuids = Data.PubInfo.Members.Select(m => m.PublicManagerGuid).ToHashSet();
            }

            SetManagerNameColors();
        }

        /// <summary>
        /// Ignores club info whose ResultCode is not Success. Otherwise it stores the info and
        /// refreshes the promotion hint. It then rebuilds the table when the own team is not yet
        /// shown, so EnsureSelfIsShownOnTable can add it, or just recolors when it is.
        /// </summary>
        private void OnClubInfoChanged()
        {
            if (Data?.ClubInfo?.ResultCode == Sidelines.Shared.ResultCode.Success)
            {
                _clubInfo = Data.ClubInfo;
                _myPublicManagerGuid = _clubInfo.MyPublicManagerGuid;
                UpdateInstantPromotionInfo();

                if (!IsSelfShownOnTable())
                {
                    UpdateTeamList();
                }
                else
                {
                    SetManagerNameColors();
                }
            }
        }

        /// <summary>
        /// Acts only at 25 rows. Going through the NumEntriesToShow setter also updates the flags
        /// and rebuilds the list.
        /// </summary>
        public void SetSmallView()
        {
            if (NumEntriesToShow == NumEntriesBig)
            {
                NumEntriesToShow = NumEntriesSmall;
            }
        }

        /// <summary>
        /// Acts only at 10 rows, with the same setter side effects as SetSmallView.
        /// </summary>
        public void SetBigView()
        {
            if (NumEntriesToShow == NumEntriesSmall)
            {
                NumEntriesToShow = NumEntriesBig;
            }
        }

        /// <summary>
        /// Definition of the division last accepted by OnNewDivisionInfo. While it is null,
        /// UpdateTeamList and UpdateInstantPromotionInfo return early.
        /// </summary>
        public Sidelines.Shared.Division DivDef { get; private set; }

        /// <summary>
        /// The threshold is 100 points per season week, so a 4-week season gives 400. The link
        /// needs the own table active, a division that allows promotion, a known own team scoring
        /// at or above the threshold, and no earlier failed promotion or relegation.
        /// </summary>
        private void UpdateInstantPromotionInfo()
        {
            if (DivDef == null || DivDef.Id < 1)
                return;

            InstantPromoteInfoThreshold = 100 * DivDef.SeasonDurationInWeeks;
            bool failedToPromote = (_clubInfo?.HasFailedToPromote ?? false) || _clubInfo?.HasBeenRelegatedBefore == true;
            ShouldShowInstantPromotionLink = IsOwnLeagueTableActive && DivDef.CanPromoteFrom && _myTeam != null &&
                                             _myTeam.Score >= InstantPromoteInfoThreshold && !failedToPromote;
        }

        /// <summary>
        /// Rejects a missing team list, a division id below 1 and ids not found in Division.All,
        /// leaving all previous state in place.
        /// </summary>
        public void OnNewDivisionInfo(DivisionVm divisionVm)
        {
            if (divisionVm?.Teams == null || divisionVm.DivisionId < 1)
            {
                return;
            }

            var divDef = Sidelines.Shared.Division.All.FirstOrDefault(d => d.Id == divisionVm.DivisionId);

            if (divDef == null || divDef.Id < 1)
            {
                return;
            }

            // _myTeam is replaced only by a non-null Data.MyTeam, so a missing value keeps the
            // team from the previous update.
            if (Data.MyTeam != null)
            {
                _myTeam = Data.MyTeam;
            }

            DivDef = divDef;

            // Copies the list, so later changes to the view model's own list do not alter the
            // table until the next division update.
            _teams = new List<DivisionTeamVm>(divisionVm.Teams);
            _seasonEndTimeLocal = Toolkit.ServerUtcTicksToLocalTime(divisionVm.SeasonEndTimeUtcTicks);

            if (_clubInfo?.DivisionId > 0 && divisionVm.DivisionId > 0)
            {
                IsOwnLeagueTableActive = divisionVm.DivisionId == _clubInfo.DivisionId;
            }

            DivisionName = $"Division {divisionVm.DivisionId}";

            UpdateSeasonEndCountdown();

            // The promotion score is 200 per season week, so 4 weeks gives "800". Ids above 6 get
            // a two-line label with "score" on its own line.
            PromotionLimitText = !divDef.CanPromoteFrom ? string.Empty : $"{divDef.SeasonDurationInWeeks * 200}";
            PromotionLimitDescription = !divDef.CanPromoteFrom ? string.Empty : divDef.Id > 6 ? "Promotion" + Environment.NewLine + "score" : "Promotion";

            // The relegation text is the fixed "-1" and appears only where relegation is allowed
            // and the id is 2 or more.
            RelegationLimitText = !divDef.CanRelegateFrom || divDef.Id <= 1 ? string.Empty : $"{-1}";
            RelegationLimitDescription = !DivDef.CanRelegateFrom || DivDef.Id < 2 ? string.Empty : divDef.Id > 6 ? "Relegation" + Environment.NewLine + "score" : "Relegation";

            // Runs after DivDef is assigned, because it returns early while DivDef is null.
            UpdateInstantPromotionInfo();
            UpdateTeamList();
        }

        /// <summary>
        /// 5 minutes left, or a season end already passed, gives "&lt; 10 min" in red. 30 minutes
        /// gives the TimeSinceOrTo text, also red, since red applies below 1440 minutes (one day).
        /// Two days left gives lighter gray.
        /// </summary>
        public void UpdateSeasonEndCountdown()
        {
            var minutesLeft = _seasonEndTimeLocal.Subtract(DateTime.Now).TotalMinutes;
            SeasonTimeLeftText = minutesLeft < 10 ? "< 10 min" : _seasonEndTimeLocal.TimeSinceOrTo();
            SeasonTimeLeftColor = minutesLeft < 60 * 24 ? Style.ColorRed : Style.ColorLighterGray;
        }

        /// <summary>
        /// Needs both a division definition and a non-empty team list; otherwise the current rows
        /// stay as they are.
        /// </summary>
        private void UpdateTeamList()
        {
            if (DivDef == null || _teams.NoItems())
                return;

            lock (TeamsToShowLock)
            {
                // Drops null entries and teams without a manager name, then takes at most the
                // screen-adapted row count, bounded by AtLeast and AtMost with the small and big
                // counts.
                _teamsToShow = new List<DivisionTeamVm>(_teams)
                    .Where(s => s != null && s.ManagerName.IsNotEmpty())
                    .Take(Toolkit.AdaptVertiCountToScreenOnlyUpwards(NumEntriesToShow).AtLeast(NumEntriesSmall)
                        .AtMost(NumEntriesBig)).ToList();
            }

            // Must run before the rows are filled, so an appended own team gets a row.
            EnsureSelfIsShownOnTable();

            var i = 0;

            // i is declared outside the loop so the second loop resumes at the first row without a
            // team. Example: with 25 items and 12 teams, rows 0 to 11 get data and rows 12 to 24
            // are marked empty.
            for (; i < Math.Min(Items.Count, _teamsToShow.Count); i++)
            {
                var item = Items[i];
                var team = _teamsToShow[i];
                item.SetVm(team);
                item.HasData = true;
                item.PublicManagerGuid = team.PublicManagerGuid;
                item.RankText = GetRankText(team.Rank);
                item.ManagerName = team.ManagerName;
                item.SpanPremiumText = team.ShowPremium ? " gem" : string.Empty;
                item.TeamName = team.TeamName;
                // The metal-rank image is hidden through opacity for a rank of 0 or below.
                item.MetalRankImgOpacity = team.ManagerMetalRank > 0 ? 1 : 0;
                item.MetalRankImgSource = Toolkit.GetMetalRankImagePath(team.ManagerMetalRank);
                item.ScoreText = team.Score.ToString();
            }

            // Runs only after every row holds its new team, because the color pass pairs Items and
            // _teamsToShow by index.
            SetManagerNameColors();

            for (; i < Items.Count; i++)
            {
                Items[i].HasData = false;
            }
        }

        /// <summary>
        /// 42 gives "#42". 1234 gives "#1.2k" with one decimal. 12345 gives "#12k" with none. The
        /// decimal separator follows the current culture.
        /// </summary>
        private string GetRankText(int rank)
        {
            if (rank <= 9999)
            {
                if (rank <= 999)
                {
                    return $"#{rank}";
                }
                return $"#{(rank * 0.001):N1}k";
            }

            return $"#{(rank * 0.001):N0}k";

        }

        /// <summary>
        /// Colors rows by priority: own manager orange, pub members cream, any other valid guid
        /// link color, invalid guids white. Self is excluded from the pub test, so the own row
        /// stays orange even when the manager is also a pub member.
        /// </summary>
        private void SetManagerNameColors()
        {
            lock (TeamsToShowLock)
            {
                if (_teamsToShow == null)
                    return;

                for (var i = 0; i < Math.Min(Items.Count, _teamsToShow.Count); i++)
                {
                    var item = _teamsToShow[i];
                    var isSelf = item.PublicManagerGuid.IsValid() && item.PublicManagerGuid == _clubInfo?.MyPublicManagerGuid;

                    bool isPubParticipant;

                    lock (MemberListLock)
                    {
                        isPubParticipant = !isSelf && _pubMemberGuids != null && _pubMemberGuids.Contains(item.PublicManagerGuid);
                    }

                    Items[i].ManagerNameColor = isSelf
                        ? Style.ColorOrange
                        : isPubParticipant
                            ? Style.ColorCream
                            : item.PublicManagerGuid.IsValid()
                                ? Style.LinkColor
                                : Style.ColorWhite;
                }
            }
        }

        /// <summary>
        /// False until club info has supplied a valid own guid and a shown list exists.
        /// </summary>
        private bool IsSelfShownOnTable()
        {
            lock (TeamsToShowLock)
            {
                return _myPublicManagerGuid != null && _myPublicManagerGuid.Value.IsValid() && _teamsToShow != null &&
                   _teamsToShow.Any(t => t.PublicManagerGuid == _myPublicManagerGuid);
            }

        }

        /// <summary>
        /// When the own team is in the division but was cut by the row limit, it is appended at the
        /// end. If the list is exactly NumEntriesToShow long, the last team is removed first so the
        /// count is kept; otherwise the own team becomes an extra row.
        /// </summary>
        private void EnsureSelfIsShownOnTable()
        {
            lock (TeamsToShowLock)
            {
                if (_teamsToShow != null && _teams != null && _myPublicManagerGuid != null &&
                    !_myPublicManagerGuid.Value.NotValid())
                {

                    var selfFromShowing =
                        _teamsToShow.FirstOrDefault(x => x.PublicManagerGuid == _myPublicManagerGuid);
                    if (selfFromShowing == null)
                    {
                        var selfFromAll = _teams.FirstOrDefault(x => x != null && x.PublicManagerGuid == _myPublicManagerGuid);
                        if (selfFromAll != null)
                        {
                            if (_teamsToShow.Any() && _teamsToShow.Count == NumEntriesToShow)
                            {
                                _teamsToShow.RemoveAt(_teamsToShow.Count - 1);
                            }

                            _teamsToShow.Add(selfFromAll);
                        }
                    }
                }
            }
        }
    }
}
