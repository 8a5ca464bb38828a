/*
 * Keeps the roster grid in step with the player list and the club's tactics. A new player list
 * copy is swapped in under an async lock. Either that swap or a club info change rewrites every
 * row: rows 1-18 follow the shirts, later rows list players without such a shirt by custom rating,
 * and spare rows are cleared. The view-building callback runs after the rows are filled, when more
 * rows are needed or the performance column preference has changed. Shirt selection, star toggling
 * and player clicks act on the filled rows. A roster assignment is applied locally first, then the
 * rows are rewritten and a player list refresh is run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Nito.AsyncEx;
using Sidelines.App.DisplayManager.Base;
using Sidelines.App.Extensions;
using Sidelines.Shared;
using Sidelines.ViewModels;
using Sidelines.ViewModels.InitData;
using Xamarin.Forms;
using Style = Sidelines.App.Domain.Styling;

namespace Sidelines.App.DisplayManager.Roster
{
    /// <summary>
    /// The roster grid: one row per shirt 1-18 (11 in the line-up, 7 substitutes), then one row per player without such a shirt
    /// </summary>
    public class DmPlayerEntries : ElroFenGridItemEntryCollection<DmPlayerEntry>
    {
        private const int NumLineUpShirts = 11;
        /// <summary>
        /// Also the row count given to the base and the index where the rows without a shirt begin.
        /// </summary>
        private const int NumRosterShirts = 18;

        private readonly Func<Task> _createViewFunc;
        /// <summary>
        /// Serializes the list swap, the grid rewrite and roster assignments, which run as async
        /// void handlers and can interleave at their awaits.
        /// </summary>
        private readonly AsyncLock _asyncLock = new AsyncLock();
        /// <summary>
        /// Replaced whole when a new copy arrives; OnRosterAssigned changes only the shirt numbers
        /// of its players in place.
        /// </summary>
        private List<PlayerVm> _players = new List<PlayerVm>();
        /// <summary>
        /// Players in the order the rows show them, handed to showPlayerInfo next to the full list.
        /// </summary>
        private List<PlayerVm> _playersInGridOrder = new List<PlayerVm>();
        private FormationVm _formation;
        /// <summary>
        /// The shirt chosen for an assignment, or 0 when none is chosen.
        /// </summary>
        private byte _selectedShirt;
        /// <summary>
        /// The performance column preference the view was last built with. It is null until the
        /// first build, so the first rewrite always builds the view.
        /// </summary>
        private bool? _isViewBuiltWithPerfColumn;
        private bool _showRow18Border;

        /// <summary>
        /// Set after the first complete rewrite; it stays false while tactics or players are
        /// missing.
        /// </summary>
        public bool HasReceivedLineUpData { get; private set; }

        /// <summary>
        /// True when at least one row for a player without a shirt follows row 18.
        /// </summary>
        public bool ShowRow18Border
        {
            get => _showRow18Border;
            set => SetProperty(ref _showRow18Border, value, nameof(ShowRow18Border));
        }

        /// <summary>
        /// Line-up players in each outfield role, worked out from shirt numbers and the current
        /// formation.
        /// </summary>
        public IEnumerable<PlayerVm> DefendersInLineUp => GetLineUpPlayersInRole(SharedConsts.Position.Defender);
        public IEnumerable<PlayerVm> MidfieldersInLineUp => GetLineUpPlayersInRole(SharedConsts.Position.Midfielder);
        public IEnumerable<PlayerVm> AttackersInLineUp => GetLineUpPlayersInRole(SharedConsts.Position.Attacker);

        public DmPlayerEntries(Func<Task> createViewFunc) : base(NumRosterShirts)
        {
            _createViewFunc = createViewFunc;

            // A club info change rewrites the rows with the current list, because tactics and
            // formation come from the club.
            Data.OnNewPlayerListCopyAvailable += (sender, args) => OnNewPlayerListCopyAvailable();
            Data.OnClubInfoChanged += (sender, args) => UpdateEntries();
        }

        private async void OnNewPlayerListCopyAvailable()
        {
            // The copy is built before the lock is taken. A result with no items leaves the
            // current list and rows as they are.
            var playerList = await BuildPlayerListCopyAsync();
            if (playerList.NoItems())
                return;

            using (await _asyncLock.LockAsync())
            {
                _players = playerList;
            }

            // Called after the lock is released, because UpdateEntries takes the same AsyncLock,
            // which is not reentrant.
            UpdateEntries();
        }

        private async void UpdateEntries()
        {
            using (await _asyncLock.LockAsync())
            {
                var tactics = Data?.ClubInfo?.Tactics;
                // Without tactics or players nothing is touched, and HasReceivedLineUpData keeps
                // its value.
                if (tactics == null || _players.NoItems())
                    return;

                // An unknown formation id keeps the previous formation instead of clearing it.
                _formation = App.DmInitData?.InitDataObj?.Formations?.FirstOrDefault(f => f.Id == tactics.FormationId) ?? _formation;

                // Players with shirt 0 or a shirt above 18 go below the shirt rows, highest custom
                // rating first.
                var unshirted = _players
                    .Where(p => p.CurrentRosterNumber < 1 || p.CurrentRosterNumber > NumRosterShirts)
                    .OrderByDescending(p => DmCustomRating.CustomRatingOrDefault(p))
                    .ToList();

                // For example, 22 players of whom 18 hold shirts 1-18 give 4 players without a
                // shirt and 22 rows.
                var rowCount = NumRosterShirts + unshirted.Count;
                // The view is rebuilt when the grid must grow or the perf column preference has
                // changed. A grid with more rows than needed does not force a rebuild; its spare
                // rows are cleared below.
                var mustBuildView = Items.Count < rowCount || _isViewBuiltWithPerfColumn != Pref.ShowPlayerPerfColumn;
                _isViewBuiltWithPerfColumn = Pref.ShowPlayerPerfColumn;

                await RequireItemCountAsync(rowCount, null);

                var perfs = Toolkit.GetPlayerMatchRatingHistory()?.MatchPerformances;
                var playersInGridOrder = new List<PlayerVm>();

                for (var i = 0; i < Items.Count; i++)
                {
                    var entry = Items[i];
                    // Row i holds shirt i+1 for the first 18 rows. Later rows carry shirt 0 and
                    // take unshirted[i - 18], so i = 20 gives unshirted[2].
                    var shirt = i < NumRosterShirts ? (byte)(i + 1) : (byte)0;
                    var player = shirt > 0
                        ? _players.FirstOrDefault(p => p.CurrentRosterNumber == shirt)
                        : i - NumRosterShirts < unshirted.Count ? unshirted[i - NumRosterShirts] : null;

                    // Rows past the last player without a shirt are cleared. A shirt row with no
                    // player is still filled and shows an empty shirt.
                    if (shirt == 0 && player == null)
                    {
                        ClearEntry(entry);
                        continue;
                    }

                    if (player != null)
                    {
                        playersInGridOrder.Add(player);
                    }

                    FillEntry(entry, shirt, player, tactics, perfs);
                }

                // Swapped in whole, so a click handler outside the lock sees either the old list
                // or the complete new one.
                _playersInGridOrder = playersInGridOrder;
                ShowRow18Border = unshirted.Any();
                HasReceivedLineUpData = true;

                // The callback is awaited while the lock is still held, so no other rewrite or
                // assignment runs during the build.
                if (mustBuildView && _createViewFunc != null)
                {
                    await _createViewFunc();
                }
            }
        }

        /// <summary>
        /// Marks a spare row as empty: no shirt, no player and every visibility flag false. Its
        /// texts and colors are left as they were.
        /// </summary>
        private void ClearEntry(DmPlayerEntry entry)
        {
            entry.ShirtNumber = 0;
            entry.PlayerGuid = Guid.Empty;
            entry.HasData = false;
            entry.HasPlayer = false;
            entry.HasNoPlayer = false;
            entry.IsAssignableShirtNumber = false;
            entry.NotAssignableShirtNumber = false;
            entry.ShowStar = false;
            entry.HasPlayerWithMiscText = false;
        }

        /// <summary>
        /// Writes one row. player may be null for a shirt nobody wears, which gives a "-" name and
        /// returns before the player columns are written.
        /// </summary>
        private void FillEntry(DmPlayerEntry entry, byte shirt, PlayerVm player, TacticsInfoVm tactics, List<Domain.PlayerMatchRatingHistory.MatchPerf> perfs)
        {
            entry.ShirtNumber = shirt;
            entry.PlayerGuid = player?.Guid ?? Guid.Empty;
            entry.HasData = true;

            // Shirt 7 shows "07", and rows without a shirt show "-".
            entry.ShirtNumberText = shirt > 0 ? shirt.ToString("00") : "-";
            entry.IsAssignableShirtNumber = shirt > 0;
            entry.NotAssignableShirtNumber = shirt == 0;
            // Green marks the selected shirt; UpdateShirtColors recolors the rows when the
            // selection changes.
            entry.ShirtColor = shirt > 0 && shirt == _selectedShirt ? Style.ColorGreen : Style.LinkColor;

            entry.RoleName = shirt > 0 ? GetRoleNameLineUpShirt(shirt, _formation) : string.Empty;
            // Line-up shirts 1-11 get cream; substitutes and rows without a shirt get lighter
            // gray.
            entry.RoleColor = shirt is > 0 and <= NumLineUpShirts ? Style.ColorCream : Style.ColorLighterGray;

            entry.HasPlayer = player != null;
            entry.HasNoPlayer = player == null;

            if (player == null)
            {
                entry.Name = "-";
                entry.NameColor = Style.ColorLighterGray;
                entry.ShowStar = false;
                entry.HasPlayerWithMiscText = false;
                return;
            }

            var isFavorite = Pref.FavoritePlayerGuids?.Contains(player.Guid) == true;
            // The preference decides whether the star shows at all, and its color tells favorites
            // apart.
            entry.ShowStar = Pref.EnableRosterStars;
            entry.StarColor = isFavorite ? Style.LinkColor : Style.ColorLightGray;

            entry.Name = Pref.EnableRosterFullNames ? player.FullName : player.ShortenedName;
            // Injured, banned or listed players are dimmed.
            entry.NameColor = player.NumGamesInjured > 0 || player.NumGamesBanned > 0 || player.IsForSale() ? Style.ColorLighterGray : Style.ColorWhite;

            var miscInfo = BuildMiscInfoText(player, tactics);
            entry.MiscInfoText = miscInfo;
            entry.HasPlayerWithMiscText = miscInfo.Spans.Any();

            entry.RatingText = DmCustomRating.CustomRatingOrDefault(player).NiceNumber();

            var perf = GetAveragePerformance(player, perfs);
            // Ratings 6 and 8 average 7.0, shown green. An average of 4.5 is red. No ratings give
            // 0, shown as a white "-".
            entry.PerfText = perf > 0 ? perf.ToString("N1") : "-";
            entry.PerfColor = perf >= 7 ? Style.ColorGreen : perf > 0 && perf < 5 ? Style.ColorRed : Style.ColorWhite;

            // Energy and vitality come from Skills indexes 8 and 9, and are 0 when the array is
            // null or too short.
            var energy = player.Skills?.Length > 8 ? player.Skills[8] : 0;
            var vitality = player.Skills?.Length > 9 ? player.Skills[9] : 0;
            entry.EnergyText = energy.ToString();
            entry.EnergyColor = GetEnergyOrVitalityColor(energy);
            entry.VitalityText = vitality.ToString();
            entry.VitalityColor = GetEnergyOrVitalityColor(vitality);
        }

        // Injury, ban, market listing and (if chosen in the options) captain and set piece takers
        private FormattedString BuildMiscInfoText(PlayerVm player, TacticsInfoVm tactics)
        {
            var spans = new List<Span>();

            if (Pref.EnableRosterExtraRoles)
            {
                if (tactics.CaptainPlayerGuid == player.Guid)
                    spans.Add(Span("C").Cream());
                if (tactics.PenaltyTakerPlayerGuid == player.Guid)
                    spans.Add(Span("PK").Cream());
                if (tactics.CornerTakerPlayerGuid == player.Guid)
                    spans.Add(Span("CK").Cream());
            }

            if (player.NumGamesInjured > 0)
                spans.Add(Span($"i{player.NumGamesInjured}").Red());
            if (player.NumGamesBanned > 0)
                spans.Add(Span($"b{player.NumGamesBanned}").Red());
            if (player.IsForSale())
                spans.Add(Span("for sale").LinkColor());

            // Parts are joined by single spaces, for example "C i2 for sale". No parts give an
            // empty string, so HasPlayerWithMiscText is false.
            var formattedString = new FormattedString();
            for (var i = 0; i < spans.Count; i++)
            {
                if (i > 0)
                    formattedString.Spans.Add(Span(" "));
                formattedString.Spans.Add(spans[i]);
            }

            return formattedString;
        }

        /// <summary>
        /// Averages this player's rating over the given matches, counting at most his first entry
        /// in each match and skipping matches with null entries. Returns 0 when he has no rating.
        /// </summary>
        private static double GetAveragePerformance(PlayerVm player, List<Domain.PlayerMatchRatingHistory.MatchPerf> perfs)
        {
            var ratings = (perfs ?? new List<Domain.PlayerMatchRatingHistory.MatchPerf>())
                .Where(m => m?.MatchPerfEntries != null)
                .SelectMany(m => m.MatchPerfEntries.Where(e => e.PlayerGuid == player.Guid).Take(1))
                .Select(e => (double)e.Rating)
                .ToList();

            return ratings.Any() ? ratings.Average() : 0;
        }

        /// <summary>
        /// 90 and up is green, 75-89 yellow-green, 50-74 orange and below 50 red; for example, 80
        /// is yellow-green.
        /// </summary>
        public Color GetEnergyOrVitalityColor(int value)
        {
            if (value >= 90)
                return Style.ColorGreen;

            if (value >= 75)
                return Style.YellowGreen;

            if (value >= 50)
                return Style.ColorOrange;

            return Style.ColorRed;
        }

        // Shirt 1 is the goalkeeper; the formation's defenders, midfielders and attackers take the next shirts in that order; 12-18 are substitutes
        public string GetRoleNameLineUpShirt(int shirtNumber, FormationVm formation)
        {
            switch (GetPositionIdOfLineUpShirt(shirtNumber, formation))
            {
                case SharedConsts.Position.Goalkeeper: return "GK";
                case SharedConsts.Position.Defender: return "DEF";
                case SharedConsts.Position.Midfielder: return "MID";
                case SharedConsts.Position.Attacker: return "ATT";
            }

            // Reached when the position lookup gives 0. Shirts 12-18 read SUB; any other shirt, or
            // a line-up shirt with no formation, gives an empty string.
            return shirtNumber > NumLineUpShirts && shirtNumber <= NumRosterShirts ? "SUB" : string.Empty;
        }

        /// <summary>
        /// Maps a shirt to a position by running totals of the formation's counts. With 1
        /// goalkeeper, 4 defenders and 4 midfielders, shirt 1 is GK, 2-5 DEF, 6-9 MID and 10-11
        /// ATT. Returns 0 outside 1-11 or without a formation.
        /// </summary>
        private static int GetPositionIdOfLineUpShirt(int shirtNumber, FormationVm formation)
        {
            if (shirtNumber < 1 || shirtNumber > NumLineUpShirts || formation == null)
                return 0;

            if (shirtNumber <= formation.NumGoalkeepers)
                return SharedConsts.Position.Goalkeeper;

            if (shirtNumber <= formation.NumGoalkeepers + formation.NumDefenders)
                return SharedConsts.Position.Defender;

            if (shirtNumber <= formation.NumGoalkeepers + formation.NumDefenders + formation.NumMidfielders)
                return SharedConsts.Position.Midfielder;

            return SharedConsts.Position.Attacker;
        }

        private IEnumerable<PlayerVm> GetLineUpPlayersInRole(int positionId)
        {
            // Both fields are read once so the query uses one list and one formation; the query
            // runs without the async lock.
            var players = _players;
            var formation = _formation;

            // Materialized with ToList, so swapping _players later does not change which players
            // the result holds.
            return players
                .Where(p => p.CurrentRosterNumber is >= 1 and <= NumLineUpShirts && GetPositionIdOfLineUpShirt(p.CurrentRosterNumber, formation) == positionId)
                .ToList();
        }

        public void ClearCurrentPlayerSelection()
        {
            _selectedShirt = 0;
            UpdateShirtColors();
        }

        public void SelectShirt(DmPlayerEntry entry)
        {
            // Rows without a shirt cannot be selected.
            if (entry == null || entry.ShirtNumber < 1)
                return;

            // Clicking the selected shirt again clears the selection; any other shirt becomes the
            // selected one.
            _selectedShirt = _selectedShirt == entry.ShirtNumber ? (byte)0 : entry.ShirtNumber;
            UpdateShirtColors();
        }

        private void UpdateShirtColors()
        {
            // Only filled shirt rows are recolored; cleared rows and rows without a shirt keep
            // their colors.
            foreach (var entry in Items.Where(e => e.HasData && e.ShirtNumber > 0))
            {
                entry.ShirtColor = entry.ShirtNumber == _selectedShirt ? Style.ColorGreen : Style.LinkColor;
            }
        }

        /// <summary>
        /// Flips the favorite state through Toolkit and recolors only this row's star, without
        /// rewriting the grid.
        /// </summary>
        public void ToggleStar(DmPlayerEntry entry)
        {
            if (entry == null || entry.PlayerGuid == Guid.Empty)
                return;

            if (Pref.FavoritePlayerGuids?.Contains(entry.PlayerGuid) == true)
            {
                Toolkit.UnFavoritePlayer(entry.PlayerGuid);
                entry.StarColor = Style.ColorLightGray;
            }
            else
            {
                Toolkit.FavoritePlayer(entry.PlayerGuid);
                entry.StarColor = Style.LinkColor;
            }
        }

        // With a shirt selected, a click on a player gives him that shirt; otherwise it shows the player
        public void ClickedPlayer(DmPlayerEntry entry, Action<Guid, int, List<PlayerVm>, List<PlayerVm>> showPlayerInfo, Action<byte, Guid> tryGivePlayerRoster)
        {
            if (entry == null || entry.PlayerGuid == Guid.Empty)
                return;

            // A selected shirt turns the click into an assignment. The selection is cleared first,
            // and a click on that shirt's own holder only clears it.
            if (_selectedShirt > 0)
            {
                var shirt = _selectedShirt;
                ClearCurrentPlayerSelection();

                if (entry.ShirtNumber != shirt)
                {
                    tryGivePlayerRoster?.Invoke(shirt, entry.PlayerGuid);
                }

                return;
            }

            // Copies of both lists are passed, so the receiver holds lists of its own.
            showPlayerInfo?.Invoke(entry.PlayerGuid, 0, new List<PlayerVm>(_players), new List<PlayerVm>(_playersInGridOrder));
        }

        // The player takes the shirt; its former holder takes the player's former shirt. The new captain and set piece takers come with the result
        public async void OnRosterAssigned(byte newRosterNum, Guid playerGuid, AssignRosterResultVm result)
        {
            // The swap is applied locally under the lock. Moving a player from shirt 14 to shirt 3
            // gives the former holder of 3 shirt 14, and a player without a shirt hands his shirt
            // number, such as 0, to the former holder.
            using (await _asyncLock.LockAsync())
            {
                var player = _players.FirstOrDefault(p => p.Guid == playerGuid);
                if (player != null)
                {
                    var formerHolder = _players.FirstOrDefault(p => p.CurrentRosterNumber == newRosterNum && p.Guid != playerGuid);
                    if (formerHolder != null)
                    {
                        formerHolder.CurrentRosterNumber = player.CurrentRosterNumber;
                    }

                    player.CurrentRosterNumber = newRosterNum;
                }

                var tactics = Data?.ClubInfo?.Tactics;
                // The ids are read as captain, penalty taker and corner taker, in that order;
                // fewer than three leave the tactics unchanged.
                if (tactics != null && result?.NewCaptainPenaltyCornerIds?.Length >= 3)
                {
                    tactics.CaptainPlayerGuid = result.NewCaptainPenaltyCornerIds[0];
                    tactics.PenaltyTakerPlayerGuid = result.NewCaptainPenaltyCornerIds[1];
                    tactics.CornerTakerPlayerGuid = result.NewCaptainPenaltyCornerIds[2];
                }
            }

            // The rows are rewritten after the lock is released, then a player list refresh is
            // run.
            UpdateEntries();

            await App.PeriodicRefreshService.RunNow("PeriodicPlayerListRefresh");
        }
    }
}
