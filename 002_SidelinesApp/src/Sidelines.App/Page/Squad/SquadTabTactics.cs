/*
 * Builds the squad "Tactics" page. The page shows set-piece roles and playstyles, the formation
 * and match rules, and a pitch with one shirt circle per roster slot. Club-info, player-list and
 * match-rule events trigger rebuilds. Each rebuild makes its views inside Task.Run and swaps them
 * into fixed container stacks on the main thread. Every edit to tactics or rules is sent through
 * Api. Rule edits work on a copy of App.Pref.MatchRules, save it, store the setup the server
 * returns in the prefs, then rebuild the formation-and-rules grid and reopen the rules popup.
 * Rules are addressed by their index in the full prefs list, while the UI lists only rules with
 * RuleId above zero, so positions are mapped between the two lists.
 */
using Acr.UserDialogs;
using Newtonsoft.Json.Linq;
using Sharpnado.Shadows;
using Sidelines.App.Domain;
using Sidelines.App.Domain.Controls;
using static Sidelines.App.Domain.Styling;
using Sidelines.App.Extensions;
using Sidelines.App.Page.Base;
using Sidelines.App.Service;
using Sidelines.ViewModels;
using Sidelines.ViewModels.InitData;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization.Formatters;
using System.Threading.Tasks;
using Microsoft.AppCenter.Crashes;
using Sidelines.Shared;
using Xamarin.Forms;
using Application = Xamarin.Forms.Application;
using Color = Xamarin.Forms.Color;
using MainThread = Xamarin.Essentials.MainThread;
using Point = Xamarin.Forms.Point;

namespace Sidelines.App.Page.Squad
{
    /// <summary>
    /// Page with three rebuildable sections held in StackLayout containers. Their content is
    /// replaced wholesale through SetContent, never edited in place.
    /// </summary>
    public class SquadTabTactics : ElroFenContentPage
    {
        /// <summary>
        /// Formation chosen by the last UpdateView run. It is the club's FormationId match in
        /// InitData.Formations, or the first formation when none matches. The formation label and
        /// the pitch layout both read it.
        /// </summary>
        private FormationVm _formation;
        private readonly StackLayout _containerPlayerPositions;
        private readonly StackLayout _containerGridSettings;
        private readonly StackLayout _containerGridFormationAndRules;
        /// <summary>
        /// Hidden at construction. Only UpdateShowToMatchButtonAsync reveals it, once the club has
        /// played at least one game.
        /// </summary>
        private readonly ElroFenNeoButton _btnGoToMatch;
        /// <summary>
        /// First free-text parameter entry of the rule configuration popup built most recently. It
        /// is reset to null at the start of each build, so it stays null when a rule has only
        /// dropdown parameters. OnRuleIdToAddChosenAsync uses it to move keyboard focus.
        /// </summary>
        private Xamarin.Forms.Entry _ruleConfigFirstEntry;

        /// <summary>
        /// Builds the fixed skeleton only. The section contents appear once the Data events below
        /// fire and the rebuild methods fill the containers.
        /// </summary>
        public SquadTabTactics() : base(true, true)
        {
            Title = "TACTICS";
            TabContainer = App.Page.SquadTabContainer;
            BackPage = App.Page.HomeTabOverview;

            // The child order here is the on-screen order: header, settings grid, formation/rules
            // grid, an expanding spacer, then the pitch and the match-finder button at the bottom.
            Container.Add(BigHeaderLabel("Tactics"),

                _containerGridSettings = StackVertical,

                _containerGridFormationAndRules = StackVertical,
                Placeholder.VertiEndExp(),

                _containerPlayerPositions = StackVertical,

                _btnGoToMatch = Button("To match finder", async () =>
                    await App.Page.MatchTabFindMatch.NavigateTo(), 1500)
                .AirAboveHuge().Hide());


            // UpdateView is awaited first because it refreshes _formation. The formation-and-rules
            // grid built next then shows the formation that belongs to the new club info.
            Data.OnClubInfoChanged += async (s, a) =>
            {
                await UpdateView();
                await UpdateFormationAndRulesGridAsync();
            };

            // A new player copy changes names and shirts on the pitch and in the role links, but
            // not the formation/rules grid.
            Data.OnNewPlayerListCopyAvailable += async (s, a) =>
            {
                await UpdateView();
            };

            // Rule changes only touch the rule count and the rules popup, so only that grid is
            // rebuilt.
            Data.OnMatchRulesReceived += async (s, a) =>
            {
                await UpdateFormationAndRulesGridAsync();
            };
        }

        /// <summary>
        /// Returns a fresh help stack each time it is called. BuildMatchRulesStack passes the
        /// method itself to MoreInfoLink as the content for the "more info" link.
        /// </summary>
        private StackLayout OnMatchRulesHelpClicked() =>
            StackVertical.Add(
                BigHeaderLabel("Match Rules"),
                OrangeLabel("Can I change players or tactics during a match?", false, default, true),
                Label("Yes, using pre-defined rules."),
                Air,
                Label("Live changes are currently not supported since the managers in a match are not forced to watch the match in sync."),
                BigAir,
                OrangeLabel("Rule processing and effect duration", false, default, true),
                Label("Each rule may execute once per match, at or soon after its set trigger depending on ongoing match events."),
                Air,
                Label("Rules not yet executed are checked in the order they are listed here."),
                Air,
                Label("Rule-driven changes to line-up and tactics are reverted after the match when possible."),
                BigAir,
                AdvancedInfoSection("If you change tactics or line-up in the 50th minute, and the other manager is currently viewing the 60th minute, your change would alter match events he has already seen.", "Why is sync required for live changes?"));

        /// <summary>
        /// Rebuilds the settings grid and the pitch from ClubInfo, InitData and a fresh player list
        /// copy. It returns silently while club data or the formation list is not ready, and keeps
        /// the old UI when no players come back.
        /// </summary>
        private async Task UpdateView()
        {
            // A squad size below 1 or an empty Formations list means the club data is not usable
            // yet. Building now would yield an empty pitch.
            if (ClubInfo == null || ClubInfo.MaxNumPlayersInSquad < 1 || InitData?.Formations?.HasItems() != true)
            {
                return;
            }

            bool hasPlayerList = false;
            ElroFenGrid settingsGrid = EmptyGrid();
            StackLayout playerPositionGrid = StackVertical;

            // The lookups and builders wait and poll, so they run off the UI thread. Results are
            // passed out through captured locals and only attached to the page afterwards on the
            // main thread.
            await Task.Run(async () =>
            {
                // If the stored FormationId is unknown, for example 0, the first formation in
                // InitData is used as a fallback.
                _formation = InitData.Formations?.FirstOrDefault(f =>
                    f.Id == ClubInfo.Tactics.FormationId) ?? InitData.Formations.FirstOrDefault();

                // This copy only decides whether the rebuild goes ahead. BuildSettingsGridAsync
                // and BuildPlayerPositionsAsync each take their own copy.
                var players = await BuildPlayerListCopyAsync();

                if (players.HasItems())
                {
                    hasPlayerList = true;

                    settingsGrid = await BuildSettingsGridAsync();

                    playerPositionGrid = await BuildPlayerPositionsAsync(_formation);
                }
            });

            // With no players, the containers keep their previous content instead of being
            // cleared.
            if (!hasPlayerList)
            {
                Toolkit.LogWarningText("Tactics updateview !hasPlayerList");
                return;
            }

            // Both containers and the button visibility change in one main-thread step, so the
            // settings and the pitch appear together.
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                _containerGridSettings.SetContent(settingsGrid);
                _containerPlayerPositions.SetContent(playerPositionGrid);
                UpdateShowToMatchButtonAsync();
            });
        }

        /// <summary>
        /// Shows the match-finder button when the club has played at least one game and the
        /// preference allows it. A null ClubInfo makes the lifted comparison false, which hides the
        /// button.
        /// </summary>
        public void UpdateShowToMatchButtonAsync()
        {
            var shouldShow = ClubInfo?.NumGamesPlayed > 0 && Pref.ShowGoToMatchButtonAtTacticsPage;

            Uif(() => _btnGoToMatch.ShowWhen(shouldShow));
        }

        /// <summary>
        /// Builds the grid in the background from _formation and App.Pref.MatchRules, then swaps it
        /// in on the main thread. Callers that change _formation or the rules must do so before
        /// calling this.
        /// </summary>
        private async Task UpdateFormationAndRulesGridAsync()
        {
            // Keep current UI visible while building to avoid blank transition.
            var grid = await Task.Run(BuildFormationAndRulesGrid);

            await MainThread.InvokeOnMainThreadAsync(() =>
                _containerGridFormationAndRules.SetContent(grid));
        }

        /// <summary>
        /// Public builder for the pitch view. Attacker, midfielder, defender and goalkeeper rows
        /// sit stacked top to bottom inside one frame. When customPlayerList is given it replaces
        /// the club's player copy for every shirt lookup. isMyPlayers and
        /// includeGamesGoalsTransferStats are passed through to the player detail popup.
        /// </summary>
        public async Task<StackLayout> BuildPlayerPositionsAsync(FormationVm formation,
            List<PlayerVm> customPlayerList = null, bool isMyPlayers = true, bool includeGamesGoalsTransferStats = true)
        {
            // Shirt role names come from App.Page.SquadTabRoster.DmPlayers, so the build waits for
            // that object. A null formation or a timed-out wait yields an empty stack.
            if (formation == null ||
                !await Toolkit.WaitFor(() => App.Page?.SquadTabRoster?.DmPlayers != null,
                    "Tactics player grid builder needs roster dmplayers", 100, 15, true))
            {
                return StackVertical;
            }

            var playerListCopy = await BuildPlayerListCopyAsync();

            // this is the stack with attackers, midfielders, defenders, goaltender
            var grid = StackVertical.VertiFillExp();

            // this is the stack with all team members
            StackLayout teamContainer = StackVertical.VertiEnd();
            // The widest line sets the shirt width for every multi-player row. For 4-4-2 the value
            // is 4, so each shirt gets 25% of the width, even in the two-man attack.
            var maxPlayersInGroup = Math.Max(formation.NumDefenders, Math.Max(formation.NumMidfielders, formation.NumAttackers));

            // Shirts are numbered back to front from 11. For 4-4-2 the attackers get Range(10, 2),
            // which is shirts 10 and 11.
            teamContainer.Add(CreatePlayerLabels(formation, maxPlayersInGroup, true, false, playerListCopy,
                customPlayerList, isMyPlayers, includeGamesGoalsTransferStats, Enumerable.Range(11 - formation.NumAttackers + 1, formation.NumAttackers).ToArray()));

            // Midfielders sit just below the attackers. For 4-4-2 the start is 11 - 2 - 4 + 1 = 6,
            // giving shirts 6 to 9.
            teamContainer.Add(CreatePlayerLabels(formation, maxPlayersInGroup, false, false, playerListCopy, customPlayerList,
                isMyPlayers, includeGamesGoalsTransferStats, Enumerable.Range(11 - formation.NumAttackers - formation.NumMidfielders + 1, formation.NumMidfielders).ToArray()));

            // Defenders come next. For 4-4-2 the start is 11 - 2 - 4 - 4 + 1 = 2, giving shirts 2
            // to 5. Shirt 1 is left for the goalkeeper, as long as the three lines add up to 10.
            teamContainer.Add(CreatePlayerLabels(formation, maxPlayersInGroup, false, false, playerListCopy, customPlayerList,
                isMyPlayers, includeGamesGoalsTransferStats, Enumerable.Range(11 - formation.NumAttackers - formation.NumMidfielders - formation.NumDefenders + 1, formation.NumDefenders).ToArray()));

            // Goalkeeper row with shirt 1 only. A single-shirt row takes 100% width in
            // CreatePlayerLabels.
            teamContainer.Add(CreatePlayerLabels(formation, maxPlayersInGroup, false, true, playerListCopy, customPlayerList,
                isMyPlayers, includeGamesGoalsTransferStats, 1));

            // The frame sits at the bottom of the expanding grid, which keeps the goalkeeper next
            // to the page bottom on tall screens.
            grid.Add(teamContainer
                .ToSmoothFrame(null, false, 2)
                .VertiEndExp());

            return grid;
        }

        /// <summary>
        /// Builds one horizontal row with a shirt circle per roster number. Each circle shows the
        /// role name from DmPlayers and the short name of the player wearing that shirt, or an
        /// empty name for a vacant shirt. Every shirt is tappable: a filled shirt opens a player
        /// popup, an empty one opens a notice.
        /// </summary>
        private StackLayout CreatePlayerLabels(FormationVm formation, int maxNumPlayersInARow, bool isAttackerLine, bool isGoalkeeperLine,
            List<PlayerVm> playerListCopy, List<PlayerVm> customPlayerList = null, bool isMyPlayers = true, bool includeGamesGoalsTransferStats = true,
            params int[] rosterNumbers)
        {
            StackLayout selectorStack = StackHorizontal.HorizCenterExp();

            foreach (var rosterNumber in rosterNumbers)
            {
                // no player for the rosterNumber could hide behind a vacant shirt or the not-yet-on-loan / selling player
                PlayerVm player = (customPlayerList ?? playerListCopy)
                    .FirstOrDefault(p => p.CurrentRosterNumber == rosterNumber);

                var name = player?.VeryShortenedName ?? string.Empty;

                // The role depends on both the shirt number and the formation, so the same shirt
                // can show different roles after a formation change.
                string role = App.Page.SquadTabRoster.DmPlayers.GetRoleNameLineUpShirt(rosterNumber, formation);

                // The attacker row gets a smaller top margin (10) than the other rows (20). Only
                // the goalkeeper row gets a bottom margin (10). On tall screens these become 25,
                // 50 and 25.
                double sidesMargin = isAttackerLine ? 10 : 20;
                double bottomMargin = isGoalkeeperLine ? 10 : 0;

                if (Toolkit.IsTallScreen)
                {
                    // increse all margins
                    sidesMargin *= 2.5;
                    bottomMargin *= 2.5;
                }

                // Integer division: with 4 as the widest line each shirt gets 100 / 4 = 25
                // percent, and with 3 it gets 33. A lone shirt always gets 100.
                var widthPercentage = rosterNumbers.Length == 1 ? 100 : 100 / maxNumPlayersInARow;

                var container = StackVertical;
                container.WidthRequest = Toolkit.WidthAsPercent(widthPercentage);
                container.Margin = new Thickness(0, sidesMargin, 0, bottomMargin);
                container.HorizontalOptions = LayoutOptions.Center;

                // The circle shows the role, not the shirt number. The shirt number only shows in
                // the "Unassigned shirt" popup.
                container.Add(CircleWithText(role, 15, circleColor: ColorOrange, textColor: Color.Black));

                container.Add(Label(name.TrimSafe(), null, false, default, true).NoWrap().HorizCenter().AirLeftSmall().AirRightSmall().NoWrap());

                // The player captured here comes from the copy taken when the pitch was built. The
                // popup shows that snapshot until the next rebuild.
                if (player != null)
                {
                    container.MakeClickable(async () =>
                    {
                        StackLayout playerStack;

                        // While looking for or entering a match, the player popup is built without
                        // the roster actions (rename, raise, list and sack) and with the action
                        // flag set to false.
                        if (Toolkit.IsLookingForMatch || Toolkit.IsEnteringMatch)
                        {
                            playerStack = await PlayerViewBuilder.BuildAsync(player, isMyPlayers, false, includeGamesGoalsTransferStats, 0,
                                null, null, null, null, null, null, true, true, null, false, null, null, false, -1, null);
                        }
                        else
                        {
                            playerStack = await PlayerViewBuilder.BuildAsync(player, isMyPlayers, true, includeGamesGoalsTransferStats, 0,
                                App.Page.SquadTabRoster.RenamePlayer, App.Page.SquadTabRoster.GivePlayerRaise, App.Page.SquadTabRoster.ListOrUnlistPlayer,
                                App.Page.SquadTabRoster.SackPlayer, null, null, true, true, null, false, null, null, true, -1, null);
                        }

                        await Popup(playerStack);
                    });
                }
                else
                {
                    // A vacant shirt still responds to taps and names the shirt number, for
                    // example "Shirt 7 will be here".
                    container.MakeClickable(async () =>
                        await Popup("Unassigned shirt", $"Shirt {rosterNumber} will be here"));
                }

                selectorStack.Add(container);
            }

            return selectorStack;
        }

        /// <summary>
        /// Builds the three-column grid of set-piece roles and playstyles. Before building it waits
        /// for three things: the match to finish, the roster line-up data, and Tactics. If either
        /// timed wait fails it returns a blank one-column grid, and the page keeps running.
        /// </summary>
        private async Task<ElroFenGrid> BuildSettingsGridAsync()
        {
            // Polls once per second with no upper limit, so this build stays pending for as long
            // as a match is being entered or shown.
            while (Toolkit.IsEnteringMatch || Toolkit.IsShowingMatch) // don't delete needed for dmPlayers to be available during matchinteractivity
            {
                await Task.Delay(1000);
            }

            // Without line-up data the set-piece names and selectors would be built from
            // incomplete roster state.
            if (!await Toolkit.WaitFor(() => App.Page.SquadTabRoster?.DmPlayers?.HasReceivedLineUpData == true, "SquadTabTactics needs roster.dmplayers", 100, 30, false))
            {
                return Grid(GridLength.Star);
            }

            if (!await Toolkit.WaitFor(() => Tactics != null, "SquadTabTactics needs (ClubInfo.)Tactics", 100, 20, true))
            {
                return Grid(GridLength.Star);
            }

            // The same copy feeds both the displayed names and the three selectors opened from
            // this grid. A selector therefore lists the players as they were when the grid was
            // built.
            var playerListCopy = await BuildPlayerListCopyAsync();

            // Three equal columns hold, in order: captain, penalties and corners; then defenders,
            // midfielders and attackers.
            ElroFenGrid settingsGrid = Grid(GridLength.Star, GridLength.Star, GridLength.Star);

            // AddToAllCells spreads the section header across all three columns of the new row.
            settingsGrid.AddRow().AddToAllCells(BoxHeader("Roles"));
            settingsGrid.AddAirRow(10);

            // Titles pitch roles
            settingsGrid.AddRow();

            settingsGrid.Add(OrangeLabel("Captain").UpperSmall().HorizCenter().TextHorizCenter());
            settingsGrid.Add(OrangeLabel("Penalties").UpperSmall().HorizCenter().TextHorizCenter());
            settingsGrid.Add(OrangeLabel("Corners").UpperSmall().HorizCenter().TextHorizCenter());

            settingsGrid.AddRow();

            // Each link shows the current holder's short name, or "Unassigned" when the stored
            // Guid matches no player in the copy. Tapping it opens a selector popup over the same
            // copy.
            settingsGrid.Add(ElroFenLink(GetSetPieceTakerName(playerListCopy, Tactics.CaptainPlayerGuid),
                async () => await Popup(BuildCaptainSelector(playerListCopy).ToPopup()))
                .HorizCenter().TextHorizCenter());
            settingsGrid.Add(ElroFenLink(GetSetPieceTakerName(playerListCopy, Tactics.PenaltyTakerPlayerGuid),
                   async () => await Popup(BuildPenaltyTakerSelector(playerListCopy).ToPopup()))
                   .HorizCenter().TextHorizCenter());
            settingsGrid.Add(ElroFenLink(GetSetPieceTakerName(playerListCopy, Tactics.CornerTakerPlayerGuid),
                   async () => await Popup(BuildCornerTakerSelector(playerListCopy).ToPopup()))
                   .TailTruncate().HorizCenter().TextHorizCenter());

            settingsGrid.AddAirRow(30); // resets breakpoint for remaining cols when column has merged points

            if (Toolkit.IsWideScreen)
                settingsGrid.AddAirRow(30);

            settingsGrid.AddRow();

            settingsGrid.AddToAllCells(BoxHeader("Playstyle"));
            settingsGrid.AddAirRow(10);

            settingsGrid.AddRow();

            settingsGrid.Add(OrangeLabel("Defenders").UpperSmall().HorizCenter().TextHorizCenter());
            settingsGrid.Add(OrangeLabel("Midfielders").UpperSmall().HorizCenter().TextHorizCenter());
            settingsGrid.Add(OrangeLabel("Attackers").UpperSmall().HorizCenter().TextHorizCenter());

            settingsGrid.AddRow();

            // The second argument is the positionId sent to Api.SetPlaystyle: 2 for defenders, 3
            // for midfielders, 4 for attackers.
            settingsGrid.Add(BuildPlaystyleLink(Tactics.DefenderPlaystyleId, 2, "Defender").HorizCenter().TextHorizCenter());
            settingsGrid.Add(BuildPlaystyleLink(Tactics.MidfielderPlaystyleId, 3, "Midfielder").HorizCenter().TextHorizCenter());
            settingsGrid.Add(BuildPlaystyleLink(Tactics.AttackerPlaystyleId, 4, "Attacker").HorizCenter().TextHorizCenter());

            settingsGrid.AddAirRow(30); // resets breakpoint for remaining cols when column has merged points
            if (Toolkit.IsWideScreen)
                settingsGrid.AddAirRow(30);

            return settingsGrid;
        }

        /// <summary>
        /// Builds the two-column formation/match-rules grid synchronously. It is run through
        /// Task.Run by UpdateFormationAndRulesGridAsync.
        /// </summary>
        private ElroFenGrid BuildFormationAndRulesGrid()
        {
            // The count shows only rules with RuleId above zero. Entries with RuleId 0 in the
            // prefs are ignored here and in the rules popup.
            var validRules = LoadValidRules();

            ElroFenGrid grid = Grid(GridLength.Star, GridLength.Star);

            grid.AddRow().AddToAllCells(BoxHeader("Formation & Rules"));
            grid.AddAirRow(10);

            grid.AddRow();

            grid.Add(OrangeLabel("Formation").UpperSmall().HorizCenter().TextHorizCenter());
            grid.Add(OrangeLabel("Match rules").UpperSmall().HorizCenter().TextHorizCenter());

            grid.AddRow();

            // Falls back to "Unassigned" before UpdateView has set _formation.
            grid.Add(ElroFenLink(_formation?.Name ?? "Unassigned", async () => await Popup(BuildFormationSelector().ToPopup())).HorizCenter().TextHorizCenter());
            // Plural by count: 1 gives "1 rule", while 0 or 3 give "0 rules" and "3 rules".
            grid.Add(ElroFenLink($"{validRules.Count} rule{(validRules.Count == 1 ? "" : "s")}",
                async () => await Popup(BuildRulesPopup(validRules).ToPopup())).HorizCenter().TextHorizCenter());

            grid.AddAirRow(30); // resets breakpoint for remaining cols when column has merged points
            if (Toolkit.IsWideScreen)
                grid.AddAirRow(30);

            return grid;
        }

        /// <summary>
        /// Returns a link labelled with the current playstyle description. The first tap clears the
        /// playstyles tutorial flag and notifies listeners, then opens the selector for the given
        /// position.
        /// </summary>
        private Xamarin.Forms.Label BuildPlaystyleLink(byte playstyleId, byte positionId, string positionName) => ElroFenLink(GetPlaystyleName(playstyleId),
                         async () =>
                         {
                             if (Pref.TutorialTacticsPlaystyles)
                             {
                                 Pref.TutorialTacticsPlaystyles = false;
                                 Data.NotifyTutorialFlagsChanged();
                             }

                             await Popup(GetPlaystyleSelector(positionId, positionName, GetSelectOptionsPlaystyle()).ToPopup());
                         });

        /// <summary>
        /// Yields an empty string when the id matches no known playstyle, so the link text is blank
        /// instead of failing.
        /// </summary>
        private string GetPlaystyleName(int id) => Sidelines.Shared.Playstyle.All.FirstOrDefault(l => l.Id == id)?.Description ?? string.Empty;

        /// <summary>
        /// The selector passes the chosen option's IntKey, which is a playstyle Id, to
        /// OnPlaystyleSelected as a byte along with the position.
        /// </summary>
        private StackLayout GetPlaystyleSelector(byte positionId, string positionName, List<SelectListOption> selectOptions) => Selector("Select " + positionName.ToLowerSafe() + " playstyle",
            selectOptions,
            playStyleId => OnPlaystyleSelected(positionId, (byte)playStyleId),
            informationTexts: new List<string>
            {
                "A focus on offense instructs the team to take bigger risks and attempt to create more goal chances.",
                string.Empty,
                "Select a more defensive focus to use shorter, safer passes and prioritize keeping possession."
            });

        /// <summary>
        /// Turns each known playstyle into an option keyed by its Id. The extra text shows the
        /// offense and passing-precision multipliers as rounded percentages, with a plus sign on
        /// positive values.
        /// </summary>
        private List<SelectListOption> GetSelectOptionsPlaystyle() =>
            (from lvl in Sidelines.Shared.Playstyle.All
             select new SelectListOption
             {
                 IntKey = lvl.Id,
                 DisplayName = lvl.Description,
                 ExtraDescription =
                     $"{lvl.OffenseFocusMultiplier.MultiplierToPercent().Round(1).PrefixPositiveNumberWithPlus()}% offense oriented" + Environment.NewLine +
                     $"{lvl.PassingPrecisionMultiplier.MultiplierToPercent().Round(1).PrefixPositiveNumberWithPlus()}% passing precision"
             }).ToList();

        /// <summary>
        /// Looks the Guid up in the given copy, so a holder missing from that copy also reads
        /// "Unassigned".
        /// </summary>
        private string GetSetPieceTakerName(List<PlayerVm> playerListCopy, Guid playerGuid) => playerListCopy
            .FirstOrDefault(p => p.Guid == playerGuid)?.ShortenedName ?? "Unassigned";

        /// <summary>
        /// Only shirts 1 to 11 that are not injured or banned can be picked, in shirt order. Each
        /// option carries the player Guid, and its label joins shirt and full name with two
        /// non-breaking spaces so they stay on one line.
        /// </summary>
        private StackLayout BuildCaptainSelector(List<PlayerVm> playerListCopy) => Selector("Select a new captain",
                playerListCopy
                    .Where(p => p.CurrentRosterNumber >= 1 && p.CurrentRosterNumber <= 11 && p.NumGamesInjured < 1 && p.NumGamesBanned < 1)
                    .OrderBy(p => p.CurrentRosterNumber)
                    .Select(p => new SelectListOption(-1, p.Guid, $"{p.CurrentRosterNumber}\u00A0\u00A0{p.FullName}", null)).ToList(),
                null,
                OnCaptainSelected);

        /// <summary>
        /// Same candidate rules as the captain selector: starting shirts 1 to 11, fit and not
        /// banned. Selection goes to OnPenaltyTakerSelected.
        /// </summary>
        private StackLayout BuildPenaltyTakerSelector(List<PlayerVm> playerListCopy) => Selector("Select a new penalty taker",
                playerListCopy
                    .Where(p => p.CurrentRosterNumber >= 1 && p.CurrentRosterNumber <= 11 && p.NumGamesInjured < 1 && p.NumGamesBanned < 1)
                    .OrderBy(p => p.CurrentRosterNumber)
                    .Select(p => new SelectListOption(-1, p.Guid, $"{p.CurrentRosterNumber}\u00A0\u00A0{p.FullName}", null)).ToList(),
                null,
                OnPenaltyTakerSelected);

        /// <summary>
        /// Same candidate rules as the captain selector. Selection goes to OnCornerTakerSelected.
        /// </summary>
        private StackLayout BuildCornerTakerSelector(List<PlayerVm> playerListCopy) => Selector("Select a new corner taker",
                playerListCopy
                    .Where(p => p.CurrentRosterNumber >= 1 && p.CurrentRosterNumber <= 11 && p.NumGamesInjured < 1 && p.NumGamesBanned < 1)
                    .OrderBy(p => p.CurrentRosterNumber)
                    .Select(p => new SelectListOption(-1, p.Guid, $"{p.CurrentRosterNumber}\u00A0\u00A0{p.FullName}", null)).ToList(),
                null,
                OnCornerTakerSelected);

        /// <summary>
        /// Lists every formation. Formations missing from Tactics.UnlockedFormationIds are shown
        /// but cannot be selected and carry an unlock hint.
        /// </summary>
        private StackLayout BuildFormationSelector()
        {
            // The unlock help block is added only when at least one formation is still locked. Its
            // link opens the merits page and then closes all popups.
            StackLayout infoContainer = InitData.Formations.Any(f => !Tactics.UnlockedFormationIds.Contains(f.Id))
            ? StackVertical.Add(OrangeLabel("How do I unlock more formations?").HorizCenter(),
                LabelFromSpans(
                    Span("Check out the "),
                    Span("Tactician").LinkColor().MakeClickable(async () =>
                        {
                            await App.Page.MeritsTabInProgress.NavigateTo();
                            await Toolkit.CloseAllPopupsAsync(false);
                        }),
                    Span(" merit!")).HorizCenter())
            : null;

            // The chosen IntKey is a formation Id and is passed on as a byte.
            return Selector("Select a new formation",
                InitData.Formations
                    .Select(f => new SelectListOption
                    {
                        IntKey = f.Id,
                        DisplayName = f.Name,
                        IsSelectable = Tactics.UnlockedFormationIds.Contains(f.Id),
                        ReasonNotSelectable = "Check out the 'Tactician' merit on the Merits page to learn how to unlock this formation!"
                    }).ToList(),
                id => OnFormationSelected((byte)id),
                null,
                null,
                null,
                null,
                infoContainer.AirAboveHuge());
        }

        /// <summary>
        /// Public so the same popup can be opened from elsewhere. When isOpenedDuringMatch is true,
        /// a red notice at the top says changes apply from the next match. Otherwise a null child
        /// sits in that slot.
        /// </summary>
        public StackLayout BuildRulesPopup(List<MatchRuleVm> validRules, bool isOpenedDuringMatch = false) =>
           StackVertical.Add(BigHeaderLabel("Match rules"),
                               isOpenedDuringMatch 
                               ? StackHorizontal
                               .HorizCenter()
                               .Add(InfoLabel("Changes take effect next match", Sidelines.App.Domain.Styling.ColorRed, "info-circle", Sidelines.App.Domain.Styling.ColorRed))
                               .AirBelowHuge()
                               : null,
                               BuildSubByShirtOrRatingGrid().AirBelowHuge(),
                               BuildMatchRulesStack(validRules));

        /// <summary>
        /// Copies every prefs rule with RuleId above zero through
        /// MatchRuleService.CloneAndPopulate, keeping the prefs order. Position i in this list maps
        /// to prefs index ToPrefRuleIndex(i).
        /// </summary>
        public List<MatchRuleVm> LoadValidRules()
        {
            var validRules = new List<MatchRuleVm>();

            foreach (var rule in App.Pref.MatchRules.Where(x => x.RuleId > 0))
            {
                validRules.Add(MatchRuleService.CloneAndPopulate(rule));
            }

            return validRules;
        }

        /// <summary>
        /// Maps a position among valid rules to its index in App.Pref.MatchRules, skipping entries
        /// with RuleId 0. Example: for prefs [id 3, id 0, id 5], validIdx 1 returns 2. The first
        /// entry uses up validIdx (1 becomes 0), the zero entry is skipped, and the third matches.
        /// Returns -1 when validIdx is beyond the valid rules.
        /// </summary>
        private int ToPrefRuleIndex(int validIdx)
        {
            var prefIdx = 0;
            foreach (var rule in App.Pref.MatchRules)
            {
                // The && short-circuits, so validIdx only counts down on valid rules.
                if (rule.RuleId > 0 && validIdx-- == 0)
                    return prefIdx;
                prefIdx++;
            }
            return -1;
        }

        /// <summary>
        /// Builds the list of rule cards plus either a "New rule" button or a limit notice. Each
        /// card has buttons for lower priority, pause/resume, edit and delete, and each button acts
        /// on the rule's prefs index.
        /// </summary>
        private StackLayout BuildMatchRulesStack(List<MatchRuleVm> validRules)
        {
            // Premium clubs may keep 12 rules, other clubs 6.
            var maxNumRules = DmClubInfo.HasPremium ? 12 : 6;
            var numRules = validRules.Count;
            var resultContainer = StackVertical.Add(
                BoxHeader("Match rules", MoreInfoLink(OnMatchRulesHelpClicked, null)).AirBelowMedium());

            // If there are more valid rules than the limit, only the first maxNumRules are drawn.
            var rulesToDraw = Math.Min(maxNumRules, numRules);
            for (var i = 0; i < rulesToDraw; i++)
            {
                // The buttons below act on App.Pref.MatchRules, so they get the prefs index, not
                // the position in validRules.
                var idx = ToPrefRuleIndex(i);
                var rule = validRules[i];
                var ruleListGrid = Grid(
                    GridLength.Star,
                    GridLength.Auto,
                    GridLength.Auto,
                    GridLength.Auto,
                    GridLength.Auto).AddRow();

                ruleListGrid.Add(OrangeLabel(rule.ShortText).TailTruncate());
                // The last drawn card gets a placeholder instead of the down arrow, which keeps
                // the five columns lined up.
                if (i < rulesToDraw - 1)
                {
                    var lowerPriorityLink = ElroFenLink("arrow-down", async () => await LowerRulePriorityAsync(idx))
                        .FaSolid()
                        .MarginTop(2)
                        .MarginRight(6);

                    ruleListGrid.Add(lowerPriorityLink.HorizEnd())
                        .AddToPrevCell(CreateHitbox(lowerPriorityLink, widthRequest: 25, heightRequest: 20).HorizEnd());
                }
                else
                {
                    ruleListGrid.Add(Placeholder);
                }

                // Red means paused. The flash colour is the opposite state's colour, as feedback
                // on a tap.
                var toggleLink = ElroFenLink("pause", async () => await ToggleRulePaused(idx)).FaSolid().MarginTop(2).AirRightSmall();
                toggleLink.Color(rule.IsDisabled ? ColorRed : ColorVeryLightGray);
                toggleLink.FlashColor(rule.IsDisabled ? ColorVeryLightGray : ColorRed);
                ruleListGrid.Add(toggleLink.HorizEnd())
                    .AddToPrevCell(CreateHitbox(toggleLink, widthRequest: 25, heightRequest: 20).HorizEnd());

                // Editing reopens the configure popup with this rule's id, its prefs index as the
                // overwrite target, and its current parameters for prefilling.
                var editLink = ElroFenLink("edit", async () => await Popup(BuildConfigureRulePopup(rule.RuleId, idx, rule.Parameters))).FaSolid();
                ruleListGrid.Add(editLink.HorizEnd())
                    .AddToPrevCell(CreateHitbox(editLink, widthRequest: 25, heightRequest: 20).HorizEnd());

                // The "|" characters are removed from the long text before it goes into the
                // plain-text confirmation. The card itself shows the text through
                // LabelWithPromotedKeywords.
                var deleteLink = ElroFenLink("times-circle", async () => await RequestRuleDeletionConfirmationAsync(idx,
                        rule.ShortText, rule.LongTextWithValues().ReplaceSafe("|", string.Empty)))
                    .RedLink().FaSolid();

                ruleListGrid.Add(deleteLink.HorizEnd())
                    .AddToPrevCell(CreateHitbox(deleteLink, widthRequest: 25, heightRequest: 20).HorizEnd())
                    .AddAirRow(5)
                    .AddRow()
                    .AddToAllCells(LabelWithPromotedKeywords(rule.LongTextWithValues()));

                resultContainer.Add(ruleListGrid.ToSmoothFrame(ColorDarkGray, false, 0).AirBelowMedium());
            }

            // When the rule count is exactly at the limit, or above it, the info label replaces
            // the "New rule" button.
            if (numRules < maxNumRules)
            {
                if (validRules.Any())
                {
                    resultContainer.Add(Air);
                }

                resultContainer.Add(Button("New rule", async () => await Popup(BuildAddRulePopup()), 1500));
            }
            else
            {
                // The premium limit is mentioned only to non-premium clubs that should see premium
                // content.
                var msg = !DmClubInfo.HasPremium && DmClubInfo.ShouldShowPremiumContent ? "Max rule count reached. Premium max: 12" : "Max rule count reached.";

                resultContainer.Add(InfoLabel(msg));
            }

            return resultContainer;
        }

        /// <summary>
        /// Lists every rule definition from MatchRuleService by short text, keyed by RuleId.
        /// Picking one hands the id to OnRuleIdToAddChosenAsync.
        /// </summary>
        private StackLayout BuildAddRulePopup()
        {
            var ruleSelectOptions = new List<SelectListOption>();

            foreach (var ruleDefinition in MatchRuleService.RuleDefinitions)
            {
                var option = new SelectListOption
                {
                    DisplayName = ruleDefinition.ShortText,
                    IntKey = ruleDefinition.RuleId
                };

                ruleSelectOptions.Add(option);
            }

            return StackVertical.Add(
                Selector("Select a rule", ruleSelectOptions, async (int ruleId) => await OnRuleIdToAddChosenAsync(ruleId))).ToPopup();
        }

        /// <summary>
        /// Swaps the rule list popup for a configuration popup for the chosen rule. If the new
        /// popup has a free-text entry, focus goes to it.
        /// </summary>
        private async Task OnRuleIdToAddChosenAsync(int iRuleId)
        {
            // prev popup (rule selector) should be closed before opening a new one.
            await Toolkit.CloseLastPopupAsync();

            // The selector hands over an int. Values that do not fit in a byte become 0.
            var ruleId = byte.TryParse(iRuleId.ToString(), out byte intKey) ? intKey : (byte)0;

            await Popup(BuildConfigureRulePopup(ruleId));

            // _ruleConfigFirstEntry was set by the BuildConfigureRulePopup call just above, so it
            // belongs to the popup now open.
            if (_ruleConfigFirstEntry != null)
            {
                // required artificial delay until popup is rendered and text entry can gain focus
                await Task.Delay(250);
                Uif(() => _ruleConfigFirstEntry.Focus());
            }
        }

        /// <summary>
        /// Wraps a picker in a frame with a faint white border (alpha 40 of 255) and 7 units of
        /// vertical padding.
        /// </summary>
        private Frame CreateDropdownWrapper(Picker dropdown)
        {
            var dropdownWrapper = Frame();
            dropdownWrapper.BorderColor = System.Drawing.Color.FromArgb(40, 255, 255, 255);
            dropdownWrapper.Content = dropdown;
            dropdownWrapper.Padding = new Thickness(0, 7, 0, 7);

            return dropdownWrapper;
        }

        /// <summary>
        /// Builds the popup that creates or edits a rule. There is one row per parameter: a
        /// playstyle dropdown, a formation dropdown or a numeric entry. Every change writes the
        /// value into a new rule, refreshes its description and shows either Save or an error
        /// depending on MatchRuleValidator. An indexToOverwrite of -1 adds a new rule. Any other
        /// value is a prefs index to replace, and currentParameterValues then prefills the inputs.
        /// </summary>
        private StackLayout BuildConfigureRulePopup(byte ruleId, int indexToOverwrite = -1, params byte[] currentParameterValues)
        {
            // The rule always starts from empty parameters. Existing values are only applied
            // through the prefill steps below, so the edited rule is a new object.
            var newRule = MatchRuleService.Create(ruleId, false, new byte[] { });

            // An unknown ruleId gives an empty stack instead of a popup.
            if (newRule == null)
                return StackVertical;

            var longTextWithColoredKeywords = LabelWithPromotedKeywords(newRule.LongText);

            // Save stays hidden until a parameter change passes validation, so an untouched form
            // cannot be saved.
            ElroFenNeoButton btnSave = Button("Save", async () => await SaveRuleAsync(newRule, indexToOverwrite), 1500).Hide();
            Label errorRuleLooksInvalid = RedLabel("Rule does not yet look valid").Hide();

            StackLayout container = StackVertical.Add(
                BigHeaderLabel(newRule.ShortText),
                longTextWithColoredKeywords);
            
            if(newRule.DetailedInfo.IsNotEmpty())
            {
                container.Add(Label(newRule.DetailedInfo).AirAbove());
            }

            // Inputs are 120 wide when the rule has any dropdown and 60 when it has only numeric
            // entries. All inputs in the popup share the same width.
            var spaceBetweenDropdownAndDescription = (newRule.FormationDropdownIndexes.HasItems() || newRule.PlaystyleDropdownIndexes.HasItems()) ? 120 : 60;

            // These links are created only for the "or more" row. The local function and the click
            // handlers test them for null before use.
            _ruleConfigFirstEntry = null;
            ElroFenLink orMorePlusLink = null;
            ElroFenLink orMoreToggleIcon = null;

            int numPickers = 0;

            // The "exactly/or more" parameter has no row of its own and is toggled by the links
            // next to the first entry. Example: three ParamNames with IdxOrMoreGoals 2 give two
            // rows.
            var numberOfGridBlocks = newRule.ParamNames.Count
                                     - (newRule.IdxOrMoreGoals > 0 ? 1 : 0);

            var inputSelectorGrid = Grid(GridLength.Auto, GridLength.Auto, GridLength.Auto).RowSpacing(10);

            // Throughout, SetParam is called with a one-based position (idx + 1), while Parameters
            // is read zero-based.
            for (int idx = 0; idx < numberOfGridBlocks; idx++)
            {
                // Each handler captures its own copy, so every handler writes to its own
                // parameter.
                var idxCopy = idx;

                View entryOrDropdown;

                // When the rule has an or-more toggle, it always sits beside the first row's
                // entry.
                var isTopLeftEntryForOrMore = (idx == 0 && newRule.IdxOrMoreGoals > 0);

                // numPickers counts the dropdowns built so far. It decides which tactic value a
                // playstyle picker defaults to.
                if (newRule.PlaystyleDropdownIndexes?.Contains((byte)idx) == true)
                {
                    numPickers++;

                    var playstyleNames = Sidelines.Shared.Playstyle.All.Select(p => p.Description).ToArray();

                    var playstyleDropdown = Dropdown("Select playstyle", 0, null, true, playstyleNames);

                    playstyleDropdown.WidthRequest = spaceBetweenDropdownAndDescription;

                    // The handler ignores -1 (no selection) and any index past the playstyle list.
                    playstyleDropdown.SelectedIndexChanged += (_, __) =>
                    {
                        Toolkit.VibrateRequestReceived();

                        if (playstyleDropdown.SelectedIndex > -1 && Sidelines.Shared.Playstyle.All.Count > playstyleDropdown.SelectedIndex)
                        {
                            var style = Sidelines.Shared.Playstyle.All[playstyleDropdown.SelectedIndex];

                            // The stored value is the playstyle Id, not the dropdown index.
                            newRule.SetParam((byte)(idxCopy + 1), style.Id);

                            longTextWithColoredKeywords.FormattedText = LabelWithPromotedKeywords(newRule.LongTextWithValues()).FormattedText;

                            var isValid = Sidelines.Shared.MatchRuleValidator.Validate(newRule.RuleId,
                                newRule.Parameters);

                            btnSave.ShowWhen(isValid);
                            errorRuleLooksInvalid.ShowWhen(!isValid);
                        }
                    };

                    // With a single playstyle no selection is forced, so the parameter stays unset
                    // until the user picks.
                    if (playstyleNames.Length > 1)
                    {
                        // Setting index 1 and then 0 makes the change handler run for index 0,
                        // even when the picker already sits there. The parameter, the description
                        // and the Save state are then set without any user action.
                        playstyleDropdown.SelectedIndex = 1; // see https://stackoverflow.com/questions/14552749/is-itemselected-not-triggered-by-index-in-the-combobox
                        playstyleDropdown.SelectedIndex = 0;

                        // When editing, the stored playstyle Id is shown at index Id - 1.
                        // Otherwise the default follows the count of pickers so far: the 1st takes
                        // the defender playstyle, the 2nd the midfielder's and later ones the
                        // attacker's, each at Id - 1. For example, DefenderPlaystyleId 3 selects
                        // index 2.
                        if (indexToOverwrite > -1 &&
                            currentParameterValues.Length > idx &&
                            currentParameterValues[idx] > 0)
                        {
                            playstyleDropdown.SelectedIndex = currentParameterValues[idx] - 1;
                        }
                        else if (ClubInfo?.Tactics != null)
                        {
                            // default to ATK, MID, DEF
                            playstyleDropdown.SelectedIndex = -1 + numPickers switch
                            {
                                2 => ClubInfo.Tactics.MidfielderPlaystyleId,
                                1 => ClubInfo.Tactics.DefenderPlaystyleId,
                                _ => ClubInfo.Tactics.AttackerPlaystyleId
                            };
                        }
                    }

                    entryOrDropdown = CreateDropdownWrapper(playstyleDropdown);
                }
                else if (newRule.FormationDropdownIndexes?.Contains((byte)idx) == true)
                {
                    numPickers++;

                    // Only unlocked formations are offered. entryIds maps each dropdown index back
                    // to its formation Id.
                    var formations = InitData.Formations.Where(f => Tactics.UnlockedFormationIds.Contains(f.Id)).ToList();

                    var entryIds = formations.Select(f => f.Id).ToList();
                    var formationNames = formations.Select(f => f.Name).ToArray();

                    var formationDropdown = Dropdown("Select formation", 0, null, true, formationNames);

                    formationDropdown.WidthRequest = spaceBetweenDropdownAndDescription;

                    // Stores the formation Id found through entryIds. Indexes outside that list
                    // are ignored.
                    formationDropdown.SelectedIndexChanged += (_, __) =>
                    {
                        Toolkit.VibrateRequestReceived();

                        if (formationDropdown.SelectedIndex > -1 && formationDropdown.SelectedIndex < entryIds.Count)
                        {
                            int intKey = entryIds[formationDropdown.SelectedIndex];

                            newRule.SetParam((byte)(idxCopy + 1), (byte)intKey);

                            longTextWithColoredKeywords.FormattedText = LabelWithPromotedKeywords(newRule.LongTextWithValues()).FormattedText;

                            var isValid = Sidelines.Shared.MatchRuleValidator.Validate(newRule.RuleId,
                                newRule.Parameters);

                            btnSave.ShowWhen(isValid);
                            errorRuleLooksInvalid.ShowWhen(!isValid);
                        }
                    };

                    if (formationNames.Length > 1)
                    {
                        // Defaults are applied only when the club has a formation (Id 1 or more).
                        // Otherwise nothing is selected and the parameter stays unset.
                        if (ClubInfo.Tactics?.FormationId >= 1)
                        {
                            formationDropdown.SelectedIndex = 1; // see https://stackoverflow.com/questions/14552749/is-itemselected-not-triggered-by-index-in-the-combobox
                            formationDropdown.SelectedIndex = 0;

                            if (indexToOverwrite > -1 &&
                                currentParameterValues.Length > idx &&
                                currentParameterValues[idx] > 0)
                            {
                                // A stored formation that is no longer unlocked is not found. The
                                // picker then stays on the first formation.
                                var formationIdx = entryIds.FindIndex(x => x == currentParameterValues[idx]);

                                if (formationIdx > -1)
                                {
                                    formationDropdown.SelectedIndex = formationIdx;
                                }
                            }
                            else
                            {
                                // For a new rule the club's current formation is preselected, if
                                // it is unlocked.
                                var formationIdx = entryIds.FindIndex(x => x == ClubInfo.Tactics.FormationId);

                                if (formationIdx > -1)
                                {
                                    formationDropdown.SelectedIndex = formationIdx;
                                }
                            }
                        }
                    }

                    entryOrDropdown = CreateDropdownWrapper(formationDropdown);
                }
                else
                {
                    // Every entry but the last gets a Next key and the last one gets Done.
                    var entry = Entry(string.Empty, null,
                        idx < numberOfGridBlocks - 1
                            ? ReturnType.Next
                            : ReturnType.Done,
                        true, spaceBetweenDropdownAndDescription, null, 0).TextHorizCenter();

                    // Only the first free-text entry is kept for focusing, even if later ones
                    // exist.
                    if (_ruleConfigFirstEntry == null)
                        _ruleConfigFirstEntry = entry;

                    entryOrDropdown = entry;
                    entry.TextChanged += (_, __) =>
                    {
                        // Text that is not a byte, such as empty text, "abc" or "300", stores 0,
                        // which the validator then judges.
                        byte.TryParse(entry.Text, out var overrideParamByte);

                        newRule.SetParam((byte)(idxCopy + 1), overrideParamByte);

                        longTextWithColoredKeywords.FormattedText = LabelWithPromotedKeywords(newRule.LongTextWithValues()).FormattedText;

                        var isValid = Sidelines.Shared.MatchRuleValidator.Validate(newRule.RuleId,
                            newRule.Parameters);

                        btnSave.ShowWhen(isValid);
                        errorRuleLooksInvalid.ShowWhen(!isValid);
                    };

                    // Builds the text link and the exchange icon. Both flip the or-more parameter
                    // between 0 and 1 and relabel the text link as "exactly" (0) or "or more" (1).
                    if (isTopLeftEntryForOrMore)
                    {
                        // type icons vs text option between 'exactly' and 'or more'
                        orMorePlusLink = ElroFenLink(string.Empty, () =>
                        {
                            if (orMorePlusLink == null || orMoreToggleIcon == null)
                            {
                                return;
                            }

                            // Any non-zero value counts as "or more", so a flip always lands on 0
                            // or 1.
                            var orMore = newRule.Parameters[newRule.IdxOrMoreGoals] != 0 ? 0 : 1;
                            newRule.SetParam((byte)(1 + newRule.IdxOrMoreGoals), (byte)orMore);

                            UpdateAndShowRuleDescripton();

                        }, false, false, 0).MarginBottom(3).AirLeftMedium();

                        orMoreToggleIcon = ElroFenLink("exchange-alt", () =>
                        {
                            if (orMorePlusLink == null || orMoreToggleIcon == null)
                            {
                                return;
                            }

                            var orMore = newRule.Parameters[newRule.IdxOrMoreGoals] != 0 ? 0 : 1;
                            newRule.SetParam((byte)(1 + newRule.IdxOrMoreGoals), (byte)orMore);

                            UpdateAndShowRuleDescripton();

                        }, false, false, 0).FaSolid().MarginBottom(2).Smaller().Smaller();


                        // When prefill values are given, the toggle takes the stored or-more
                        // value. UpdateAndShowRuleDescripton then shows its label right away.
                        if (currentParameterValues.Length > newRule.IdxOrMoreGoals)
                        {
                            newRule.SetParam((byte)(1 + newRule.IdxOrMoreGoals), currentParameterValues[newRule.IdxOrMoreGoals]);
                        }

                        UpdateAndShowRuleDescripton();
                    }

                    // A stored 0 counts as unset and is not prefilled.
                    if (indexToOverwrite > -1 &&
                        currentParameterValues.Length > idx &&
                        currentParameterValues[idx] > 0)
                    {
                        // An entry at the or-more index is skipped so the toggle value is not
                        // copied into the entry text.
                        var isIdxTopLeftEntryForOrMoreOrExactlyToggle = idx > 0 && idx == newRule.IdxOrMoreGoals;

                        if (!isIdxTopLeftEntryForOrMoreOrExactlyToggle)
                        {
                            newRule.SetParam((byte)(1 + idx), currentParameterValues[idx]);
                            entry.Text =
                                currentParameterValues[idx].ToString(); // sets the entry to existing data from rule
                        }
                    }
                    
                    // Local function shared by both toggle links. It labels the text link from the
                    // current or-more value and redraws the description. An or-more value other
                    // than 1 reads "exactly".
                    void UpdateAndShowRuleDescripton()
                    {
                        if (orMorePlusLink == null || orMoreToggleIcon == null)
                        {
                            return;
                        }

                        // Values other than 1 read as "exactly" here, while the click handlers
                        // treat any non-zero value as "or more".
                        var orMore = newRule.Parameters[newRule.IdxOrMoreGoals];
                        orMorePlusLink.Text =  orMore == 1 ? "or more" : "exactly";

                        longTextWithColoredKeywords.FormattedText = LabelWithPromotedKeywords(newRule.LongTextWithValues()).FormattedText;
                    }
                }

                // Each row has three cells: the parameter label, the input, and either the or-more
                // toggles or a placeholder.
                if (entryOrDropdown != null)
                {
                    var prefixTextSpans = new List<Span>();
                    // The label comes from ParamNames at the loop index. Optional parameters get a
                    // grey "Optional" tag from IdxFirstOptional onward, and a line break at
                    // exactly that index.
                    prefixTextSpans.Add(Span(newRule.ParamNames[idx]).Green());

                    // first optional parameter
                    if (newRule.IdxFirstOptional > 0)
                    {
                        // add line break if it's this entry
                        if (idx == newRule.IdxFirstOptional)
                        {
                            prefixTextSpans.Add(Span(Environment.NewLine));
                        }

                        // make all optional params after this gray in color
                        if (idx >= newRule.IdxFirstOptional)
                        {
                            prefixTextSpans.Add(Span("Optional").Color(ColorVeryLightGray).FontSize(13));
                        }
                    }

                    inputSelectorGrid.AddRow().Add(LabelFromSpans(prefixTextSpans.ToArray()).VertiCenter().TextVertiCenter().AirRightMedium());

                    if (isTopLeftEntryForOrMore)
                    {
                        inputSelectorGrid.Add(entryOrDropdown.VertiCenter());
                        inputSelectorGrid.Add(StackHorizontal.Add(orMorePlusLink.VertiCenter(), orMoreToggleIcon.VertiCenter().AirLeft()));
                    }
                    else
                    {
                        inputSelectorGrid.Add(entryOrDropdown.VertiCenter());
                        inputSelectorGrid.Add(Placeholder);
                    }
                }
            }

            // The error label and the Save button come after the inputs. Their visibility was set
            // by the change handlers fired during prefill.
            container.Add(inputSelectorGrid.AirAboveHuge());

            container.Add(errorRuleLooksInvalid.AirAboveBig());

            container.Add(btnSave.AirAboveBig());

            return container.ToPopup();
        }

        /// <summary>
        /// Validates again, writes the rule into a copy of App.Pref.MatchRules, and saves the whole
        /// setup. On success it stores the setup and save time the server returns, closes the
        /// popups, rebuilds the grid and reopens the rules popup.
        /// </summary>
        private async Task SaveRuleAsync(MatchRuleVm rule, int indexToOverwrite)
        {
            if (!MatchRuleValidator.Validate(rule.RuleId, rule.Parameters))
                return;

            // The copy is a new list, so the prefs list only changes through the server's answer
            // below.
            var newMatchRules = new List<MatchRuleVm>(App.Pref.MatchRules);

            // indexToOverwrite is a prefs index from ToPrefRuleIndex. A value of -1 or an
            // out-of-range value appends the rule instead.
            if (indexToOverwrite > -1 && indexToOverwrite < newMatchRules.Count)
            {
                // update existing rule
                newMatchRules[indexToOverwrite] = rule;
            }
            else
            {
                newMatchRules.Add(rule);
            }

            var newSetup = new MatchRulesSetupVm
            {
                Rules = newMatchRules
            };

            // Keeps the spinner from being replaced by the background spinning of the grid
            // rebuild, as described for OnFormationSelected.
            Toolkit.ShouldKeepSpinning = true;
            await SpinnerStartAsync("Saving changes...");
            var result = await Api.SaveMatchRules(newSetup);

            // The spinner is stopped only inside this branch.
            if (await ContinueWithAsync(result, true))
            {
                // The prefs are set from the server's setup, not from newMatchRules.
                if (JsonTools.TryFromJson<MatchRulesSetupVm>(result.UpdatedSetupJson, out var updatedSetup))
                {
                    App.Pref.MatchRules = updatedSetup.Rules;
                    App.Pref.MatchRulesSetupSaveTimeUtcTicks = result.UtcTicks;

                    await Toolkit.CloseAllPopupsAsync(true);

                    // Wait for the pref to be updated, before updating the UI
                    var waitCount = 0;
                    // Runs exactly 40 passes. Each pass waits 25 ms only while the prefs count
                    // differs from the server setup's count, so the loop waits at most about one
                    // second.
                    do
                    {
                        if (App.Pref.MatchRules.Count != updatedSetup.Rules.Count)
                        {
                            await Task.Delay(25);
                        }

                        waitCount++;
                    } while (waitCount < 40);

                    // The grid is rebuilt before the popup reopens, so the rule count on the page
                    // matches the popup.
                    await UpdateFormationAndRulesGridAsync();
                    await Popup(BuildRulesPopup(LoadValidRules()).ToPopup());
                }
                else
                {
                    await Popup("Oh no", "Rule saving may have failed");
                }

                await SpinnerStopAsync();
            }
        }

        /// <summary>
        /// Moves the rule at a prefs index one place down. It swaps with the next rule that has
        /// RuleId above zero, skipping RuleId 0 entries, and saves like SaveRuleAsync.
        /// </summary>
        private async Task LowerRulePriorityAsync(int ruleIdx)
        {
            var newMatchRules = new List<MatchRuleVm>(App.Pref.MatchRules);

            // The last prefs entry has nothing below it, so it cannot move.
            if (ruleIdx < 0 || ruleIdx > newMatchRules.Count - 2)
            {
                return;
            }

            // Example: for prefs [A, id 0, B] and ruleIdx 0, the search from 1 finds B at 2, and A
            // and B swap. Nothing happens if no valid rule follows.
            var lowestPriorityRuleIdx = newMatchRules.FindIndex(ruleIdx + 1, x => x.RuleId > 0);
            if (lowestPriorityRuleIdx < 0)
            {
                return;
            }
            var tmpRule = newMatchRules[ruleIdx];
            newMatchRules[ruleIdx] = newMatchRules[lowestPriorityRuleIdx];
            newMatchRules[lowestPriorityRuleIdx] = tmpRule;

            var newSetup = new MatchRulesSetupVm
            {
                Rules = newMatchRules
            };

            Toolkit.ShouldKeepSpinning = true;
            await SpinnerStartAsync("Saving changes...");
            var result = await Api.SaveMatchRules(newSetup);

            if (await ContinueWithAsync(result, true))
            {
                if (JsonTools.TryFromJson<MatchRulesSetupVm>(result.UpdatedSetupJson, out var updatedSetup))
                {
                    App.Pref.MatchRules = updatedSetup.Rules;
                    App.Pref.MatchRulesSetupSaveTimeUtcTicks = result.UtcTicks;

                    await Toolkit.CloseAllPopupsAsync(true);

                    // Wait for the pref to be updated, before updating the UI
                    var waitCount = 0;
                    do
                    {
                        if (App.Pref.MatchRules.Count != updatedSetup.Rules.Count)
                        {
                            await Task.Delay(25);
                        }

                        waitCount++;
                    } while (waitCount < 40);

                    await UpdateFormationAndRulesGridAsync();
                    await Popup(BuildRulesPopup(LoadValidRules()).ToPopup());
                }
                else
                {
                    await Popup("Oh no", "Action failed");
                }

                await SpinnerStopAsync();
            }
        }

        /// <summary>
        /// Flips IsDisabled on the rule at a prefs index and saves the setup. The spinner reads
        /// "Disabling" or "Enabling" to match the new state.
        /// </summary>
        private async Task ToggleRulePaused(int ruleIdx)
        {
            var newMatchRules = new List<MatchRuleVm>(App.Pref.MatchRules);

            // A ruleIdx of -1 from ToPrefRuleIndex ends here without a change.
            if (ruleIdx < 0 || ruleIdx >= newMatchRules.Count)
            {
                return;
            }

            // commit from this point on, doing the lots of async/delay stuff that happens (which may take 3+ sec etc.)
            var newIsDisabledState = !newMatchRules[ruleIdx].IsDisabled;
            newMatchRules[ruleIdx].IsDisabled = newIsDisabledState;

            var newSetup = new MatchRulesSetupVm
            {
                Rules = newMatchRules
            };

            // The deadline is set before the API call, so the spinner shows for at least half a
            // second even when the save answers quickly.
            var delayUntilUtc = DateTime.UtcNow.AddSeconds(0.5);

            Toolkit.ShouldKeepSpinning = true;

            if (newIsDisabledState)
            {
                await SpinnerStartAsync("Disabling rule...");
            }
            else
            {
                await SpinnerStartAsync("Enabling rule...");
            }

            var result = await Api.SaveMatchRules(newSetup);
            await DelayUntilUtc(delayUntilUtc);

            if (await ContinueWithAsync(result, true))
            {
                if (JsonTools.TryFromJson<MatchRulesSetupVm>(result.UpdatedSetupJson, out var updatedSetup))
                {
                    App.Pref.MatchRules = updatedSetup.Rules;
                    App.Pref.MatchRulesSetupSaveTimeUtcTicks = result.UtcTicks;

                    await Toolkit.CloseAllPopupsAsync(true);

                    // Wait for the pref to be updated, before updating the UI
                    var waitCount = 0;
                    do
                    {
                        if (App.Pref.MatchRules.Count != updatedSetup.Rules.Count)
                        {
                            await Task.Delay(25);
                        }

                        waitCount++;
                    } while (waitCount < 40);

                    await UpdateFormationAndRulesGridAsync();
                    await Popup(BuildRulesPopup(LoadValidRules()).ToPopup());
                }
                else
                {
                    await Popup("Oh no", "Rule update may have failed");
                }

                await SpinnerStopAsync();
            }
        }

        private async Task RequestRuleDeletionConfirmationAsync(int ruleIdx, string ruleName, string longTextWithValues)
        {
            // Nothing is removed until the user confirms. The removal then works on a fresh copy
            // of the prefs taken at that moment.
            await PopupConfirmationAsync("Delete rule?",
                ruleName + Environment.NewLine + Environment.NewLine + longTextWithValues,
                async () =>
                {
                    var newMatchRules = new List<MatchRuleVm>(App.Pref.MatchRules);

                    // Checks the prefs index against the list as it is after confirmation.
                    if (ruleIdx < 0 || ruleIdx >= newMatchRules.Count)
                    {
                        return;
                    }

                    // commit from this point on, doing the lots of async/delay stuff that happens (which may take 3+ sec etc.)
                    newMatchRules.RemoveAt(ruleIdx);

                    var newSetup = new MatchRulesSetupVm
                    {
                        Rules = newMatchRules
                    };

                    Toolkit.ShouldKeepSpinning = true;
                    await SpinnerStartAsync("Saving changes...");
                    var result = await Api.SaveMatchRules(newSetup);

                    if (await ContinueWithAsync(result, true))
                    {
                        if (JsonTools.TryFromJson<MatchRulesSetupVm>(result.UpdatedSetupJson, out var updatedSetup))
                        {
                            App.Pref.MatchRules = updatedSetup.Rules;
                            App.Pref.MatchRulesSetupSaveTimeUtcTicks = result.UtcTicks;

                            await Toolkit.CloseAllPopupsAsync(true);

                            // Wait for the pref to be updated, before updating the UI
                            var waitCount = 0;
                            do
                            {
                                if (App.Pref.MatchRules.Count != updatedSetup.Rules.Count)
                                {
                                    await Task.Delay(25);
                                }

                                waitCount++;
                            } while (waitCount < 40);

                            await UpdateFormationAndRulesGridAsync();
                            await Popup(BuildRulesPopup(LoadValidRules()).ToPopup());
                        }
                        else
                        {
                            await Popup("Oh no", "Rule deletion may have failed");
                        }

                        await SpinnerStopAsync();
                    }
                }, "Yes", "Cancel");
        }

        /// <summary>
        /// Builds the "Injury substitutions" section. Its checkbox chooses between subbing by
        /// rating and by lowest bench shirt, and the info link opens the policy explanation.
        /// </summary>
        private ElroFenGrid BuildSubByShirtOrRatingGrid()
        {
            // The checkbox starts from ClubInfo. When ClubInfo is null it starts unchecked.
            var checkbox = Checkbox(ClubInfo?.SelectReserveByRating == true, async (checkedChangedEventArgs) =>
            {
                await SpinnerStartAsync("Saving...");

                try
                {
                    var response = await App.Api.SelectReserveByRating(checkedChangedEventArgs.Value);

                    if (await ContinueWithAsync(response, true))
                    {
                        // The local value changes only after the server accepts it. The checkbox
                        // keeps its new visual state either way.
                        ClubInfo.SelectReserveByRating = checkedChangedEventArgs.Value;

                        await Popup("Preference saved");
                    }
                }
                finally
                {
                    // The finally block stops the spinner even when the API call throws.
                    await SpinnerStopAsync();
                }
            }).MarginLeft(-4);

            return Grid(GridLength.Auto, GridLength.Star).AddRow().AddToAllCells(BoxHeader("Injury substitutions", MoreInfoLink(CreateSubHighestRatingInsteadOfLowestShirtPopup, null))
                .AirBelowSmall()).AddRow().Add(checkbox).Add(Label("Choose subs by rating instead of shirt").VertiCenter());
        }

        /// <summary>
        /// Help content for the substitution policy, passed to MoreInfoLink as a factory.
        /// </summary>
        private StackLayout CreateSubHighestRatingInsteadOfLowestShirtPopup() => StackVertical.Add(
            BigHeaderLabel("Substitution policy"),
            Label("On injury, the lowest shirt number, same position player on the bench (shirts #12 to #18) is substituted in by default."),
            Air,
            Label("This lets you control exactly what player gets subbed in on injury by giving higher priority subs lower shirt numbers."),
            Air,
            Label("If you prefer to not manage the order of your subs, you can have the game automatically sub in the highest rated same position player."),
            Air,
            AdvancedInfoSection("If no sub in the same position exists, the closest possible position is used, e.g. a midfielder is subbed in for an injured defender if no defenders are on the bench.", null));

        /// <summary>
        /// async void because the selector calls it as a Guid callback. It closes the selector,
        /// does nothing for the current captain, then saves through the API and refreshes club info
        /// on success.
        /// </summary>
        private async void OnCaptainSelected(Guid playerId)
        {
            await Toolkit.CloseLastPopupAsync(false);

            if (playerId == Tactics.CaptainPlayerGuid)
            {
                return;
            }

            await SpinnerStartAsync("Saving...");
            var result = await Api.SetCaptain(playerId);

            // Players listed for sale are refused with their own message before the general result
            // handling.
            if (result.ResultCode == ResultCode.PlayerForSaleCantBeOnRoster)
            {
                await Popup("Player is for sale", "The selected player is listed for sale and can therefore not be part of the match roster");
            }
            else if (await ContinueWithAsync(result, true))
            {
                await UpdateClubInfo();
            }

            await SpinnerStopAsync();
        }

        /// <summary>
        /// Same flow as OnCaptainSelected, for the penalty taker.
        /// </summary>
        private async void OnPenaltyTakerSelected(Guid playerId)
        {
            await Toolkit.CloseLastPopupAsync(false);

            if (playerId == Tactics.PenaltyTakerPlayerGuid)
            {
                return;
            }

            await SpinnerStartAsync("Saving...");
            var result = await Api.SetPenaltyTaker(playerId);

            if (result.ResultCode == ResultCode.PlayerForSaleCantBeOnRoster)
            {
                await Popup("Player is for sale", "The selected player is listed for sale and can therefore not be part of the match roster");
            }
            else if (await ContinueWithAsync(result, true))
            {
                await UpdateClubInfo();
            }

            await SpinnerStopAsync();
        }

        /// <summary>
        /// Same flow as OnCaptainSelected, for the corner taker.
        /// </summary>
        private async void OnCornerTakerSelected(Guid playerId)
        {
            await Toolkit.CloseLastPopupAsync(false);

            if (playerId == Tactics.CornerTakerPlayerGuid)
            {
                return;
            }

            await SpinnerStartAsync("Saving...");
            var result = await Api.SetCornerTaker(playerId);

            if (result.ResultCode == ResultCode.PlayerForSaleCantBeOnRoster)
            {
                await Popup("Player is for sale", "The selected player is listed for sale and can therefore not be part of the match roster");
            }
            else if (await ContinueWithAsync(result, true))
            {
                await UpdateClubInfo();
            }

            await SpinnerStopAsync();
        }

        /// <summary>
        /// Closes all popups, skips an unchanged formation, saves it, and refreshes club info.
        /// UpdateClubInfo raises the events that rebuild the grids.
        /// </summary>
        private async void OnFormationSelected(byte formationId)
        {
            await Toolkit.CloseAllPopupsAsync(false);

            if (formationId == Tactics.FormationId)
            {
                return;
            }
            Toolkit.ShouldKeepSpinning = true; // assures the spinner isn't replaced by update grid background spinning (observed)

            await SpinnerStartAsync("Saving...");
            var result = await Api.SetFormation(formationId);

            if (await ContinueWithAsync(result, true))
            {
                await UpdateClubInfo();
                // The formation changes the roles of shirts, so listeners of the player list are
                // told to rebuild.
                Data.NotifyPlayerListChanged();
                // The keep-spinning flag and the spinner are reset only on success.
                Toolkit.ShouldKeepSpinning = false;

                await SpinnerStopAsync();
            }
        }

        /// <summary>
        /// Closes all popups, then SpinDo saves the playstyle for the position under a spinner and
        /// runs UpdateClubInfo afterwards.
        /// </summary>
        private async void OnPlaystyleSelected(byte positionId, byte playstyleId)
        {
            await Toolkit.CloseAllPopupsAsync(false);

            await SpinDo(() => Api.SetPlaystyle(positionId, playstyleId), "Saving...", UpdateClubInfo);
        }
    }
}
