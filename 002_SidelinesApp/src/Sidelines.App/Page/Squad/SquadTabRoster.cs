/*
 * Builds the roster tab of the squad section and hosts the popups and server calls that act on
 * single players. The page shows header ratings, a menu and a player grid; DmRoster feeds the
 * header and menu bindings, and DmPlayerEntries owns the row entries and calls
 * CreatePlayerListAsync whenever the grid must be rebuilt. The grid is built off the main thread
 * and swapped into its container on the main thread. Sack, rename, raise and list actions each
 * look the player up in a fresh list copy, confirm by popup and call the API under a spinner held
 * open by ShouldKeepSpinning, then branch on the result code. The data view popup rebuilds its own
 * content each time a filter link is clicked.
 */
using Sidelines.App.DisplayManager.Roster;
using Sidelines.App.Domain;
using Sidelines.App.Domain.Controls;
using static Sidelines.App.Domain.PlayerMatchRatingHistory;
using Sidelines.App.Extensions;
using Sidelines.App.Page.Base;
using Sidelines.App.Page.Match;
using Sidelines.Shared;
using Sidelines.ViewModels;
using Xamarin.Forms;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Sidelines.App.Page.Squad
{
    /// <summary>
    /// Roster page inside the squad tab container; back navigation leads to the home overview tab,
    /// and the page's views are added to Container in the order CreateInitialLayout calls its
    /// builders.
    /// </summary>
    public class SquadTabRoster : ElroFenContentPage
    {
        /// <summary>
        /// Source for the header ratings, menu enablement, tutorial help text and match button
        /// visibility; every binding to it names a property by string, so those strings must match
        /// its property names.
        /// </summary>
        readonly DmRoster _dmRoster;

        /// <summary>
        /// Holder whose content is swapped each time the player grid is rebuilt; it is assigned by
        /// CreatePlayerListContainer and is therefore null until CreateInitialLayout has run.
        /// </summary>
        StackLayout _containerPlayerGrid;

        /// <summary>
        /// Row entries behind the player grid; each row binds to one entry, and the object itself
        /// drives the visibility of the border after the 18th row.
        /// </summary>
        public DmPlayerEntries DmPlayers { get; }


        /// <summary>
        /// The two display managers are created before CreateInitialLayout because the layout binds
        /// to _dmRoster and wires clicks to DmPlayers; the rebuild callback handed to DmPlayers
        /// writes into _containerPlayerGrid, which exists only once the layout has been built.
        /// </summary>
        public SquadTabRoster() : base(true, true)
        {
            Title = "ROSTER";

            BackPage = App.Page.HomeTabOverview;
            TabContainer = App.Page.SquadTabContainer;


            _dmRoster = new DmRoster();

            DmPlayers = new DmPlayerEntries(CreatePlayerListAsync);


            CreateInitialLayout();

            // Runs on every navigation to the page: a shirt selection left from an earlier visit
            // is dropped so a later name click doesn't act on it, and then the one-time tutorial
            // may be shown.
            OnNavigatedTo += (sender, args) =>
            {
                DmPlayers.ClearCurrentPlayerSelection();

                ConsiderShowingRosterTutorial();
            };
        }


        /// <summary>
        /// Fire-and-forget from the navigation handler; as an async void, nothing awaits it and the
        /// caller never sees its exceptions.
        /// </summary>
        async void ConsiderShowingRosterTutorial()
        {
            if (!Pref.TutorialSquadLineUp)
                return;

            // The flag is cleared before any popup is shown, so the tutorial is spent on the first
            // visit even when the club has played five or more games and no popup appears.
            Pref.TutorialSquadLineUp = false;
            Data.NotifyTutorialFlagsChanged();


            // With ClubInfo null the lifted comparison null < 5 is false, so no popup appears, yet
            // the flag above is already cleared; with 4 games played it shows, with 5 it doesn't.
            if (ClubInfo?.NumGamesPlayed < 5)
            {
                // Moves the popup-closing cutoff seven seconds past now before the tutorial popup
                // opens.
                Toolkit.DontClosePopupsBefore = DateTime.Now.AddSeconds(7);

                // The spinner is stopped first so the tutorial text isn't shown while a loading
                // spinner is still up.
                await SpinnerStopAsync();

                await Popup("Roster", "This is where your line-up is set. " + Environment.NewLine + Environment.NewLine
                                                + "To view a player, click his name." + Environment.NewLine + Environment.NewLine
                                                + "To assign a player a shirt number," + Environment.NewLine
                                                + "first click that shirt number," + Environment.NewLine
                                                + "and then his name." + Environment.NewLine + Environment.NewLine
                                                + "Oh, it seems at least one of your players has an exceptional talent to improve! Who could it be?");
            }
        }


        /// <summary>
        /// Call order sets the top-to-bottom order of the page: header, menu, tutorial hint, player
        /// grid, then the match button.
        /// </summary>
        void CreateInitialLayout()
        {
            CreateHeader();
            CreateMenu();
            CreateNewbieAssignShirtHelpLabels();
            CreatePlayerListContainer();
            CreateGoToMatchButton();
        }


        void CreateHeader()
        {
            // Three equal columns: squad rating on the left, the page title in the middle, line-up
            // rating on the right, each rating value bound by name to _dmRoster with a small
            // caption below it.
            Container.Add(Grid(GridLength.Star, GridLength.Star, GridLength.Star)
                    .AddRow()
                        .Add(StackVertical.Add(SexyLabel().HorizCenter()
                                                          .MapText("HeaderSquadRatingValueText", _dmRoster),
                                               VeryLightGrayLabel("Squad").UpperSmall().HorizCenter()))
                    .Add(BigHeaderLabel("Roster", 0).VertiCenter())
                    .Add(StackVertical.Add(SexyLabel().HorizCenter()
                                                      .MapText("HeaderLineUpRatingValueText", _dmRoster),
                                           VeryLightGrayLabel("Line-up").UpperSmall().HorizCenter())));
        }


        void CreateMenu()
        {
            // Horizontal, centred row of links separated by separators; the upgrade arrow sits
            // right after the squad size link.
            StackLayout menu = StackHorizontal.HorizCenter().AirAboveMedium();

            // Enabled state follows ShouldEnableAutoAssign, so the link can't be tapped while the
            // roster manager says auto-assign isn't available.
            ElroFenLink linkAutoAssign = ElroFenLink("Auto-assign",
                                               AutoAssign)
                                        .UpperSmall()
                                        .MapEnabled("ShouldEnableAutoAssign", _dmRoster);

            // Builds the data view with its defaults (rating metric, any position, wrapped as a
            // popup) and shows it; later filter clicks rebuild its content in place instead of
            // opening new popups.
            ElroFenLink linkDataView = ElroFenLink("Data view",
                                             async () =>
                                             {
                                                 var popup = await BuildDataViewPopupAsync();

                                                 await Popup(popup);
                                             })
                                        .UpperSmall();

            // Text starts empty because the bound SquadSizeAndCapText supplies it; tapping opens
            // the capacity dialog, which decides between limit, token and confirm popups.
            ElroFenLink linkSquadSize = ElroFenLink(string.Empty, ShowIncreaseCapacityDialog)
                                        .UpperSmall()
                                        .MapText("SquadSizeAndCapText", _dmRoster);

            // Green solid icon shrunk three times and nudged down to line up with the link text;
            // visible only while ShowUpgradeSquadSizeIcon is true.
            Label arrowUp = GreenLabel("arrow-alt-circle-up")
                            .FaSolid()
                            .Smaller()
                            .Smaller()
                            .Smaller()
                            .VertiCenter()
                            .MarginTop(1)
                            .AirLeftSmall()
                            .MapVisible("ShowUpgradeSquadSizeIcon", _dmRoster);

            menu.Add(linkAutoAssign, Separator(), linkDataView, Separator(), linkSquadSize, arrowUp);

            Container.Add(menu);
        }


        void CreateNewbieAssignShirtHelpLabels()
        {
            // Tutorial hint whose text and visibility both come from _dmRoster, so it appears and
            // disappears without rebuilding the page.
            Container.Add(HeaderLabel()
                            .Cream()
                            .AirAboveBig()
                            .HorizCenter()
                            .TextHorizCenter()
                            .MapText("TutorialAssignShirtsHelpText", _dmRoster)
                            .MapVisible("ShouldShowTutorialAssignShirtsHelp", _dmRoster));
        }


        void CreatePlayerListContainer()
        {
            // Empty holder placed between the hint and the match button; CreatePlayerListAsync
            // later sets its content to each newly built grid.
            Container.Add(_containerPlayerGrid = StackVertical.AirAboveHuge());
        }


        /// <summary>
        /// Builds the grid on a worker thread via Task.Run, then swaps it into the holder on the
        /// main thread; a rebuild replaces the whole grid rather than patching rows, and rows
        /// refresh themselves through their bindings to entries.
        /// </summary>
        async Task CreatePlayerListAsync()
        {
            ElroFenGrid playerGrid = await Task.Run(CreatePlayerGrid);

            await MainThread.InvokeOnMainThreadAsync(() => _containerPlayerGrid.SetContent(playerGrid));


            // Local builder run by Task.Run; it reads DmPlayers.Items and preferences at build
            // time, so a preference change shows only after the next rebuild.
            ElroFenGrid CreatePlayerGrid()
            {
                // Eight columns with the performance column, seven without; the header and every
                // row add cells under the same Pref.ShowPlayerPerfColumn test, so the cell count
                // per row always matches the column count.
                ElroFenGrid listGrid = Pref.ShowPlayerPerfColumn
                                  ? Grid(GridLength.Auto, GridLength.Auto, GridLength.Auto, GridLength.Star, GridLength.Auto, GridLength.Auto, GridLength.Auto, GridLength.Auto)
                                  : Grid(GridLength.Auto, GridLength.Auto, GridLength.Auto, GridLength.Star, GridLength.Auto, GridLength.Auto, GridLength.Auto);


                // The Shirt header takes the span argument 3, covering the shirt, role and star
                // cells, so Player lands in the fourth, Star-sized column that holds the name.
                listGrid.AddRow()
                        .Add(OrangeLabel("Shirt", false, default, true).UpperSmall(), 3)
                        .Add(OrangeLabel("Player", false, default, true).UpperSmall().AirLeft())
                        .Add(OrangeLabel(Toolkit.IsWideScreen ? "Rating" : "Rtg", false, default, true).UpperSmall().TextHorizCenter().AirLeftSmall().AirRightSmall());

                // Performance header added only when its column exists; it must stay between
                // Rating and Energy to line up with lblPerf in each row.
                if (Pref.ShowPlayerPerfColumn)
                    listGrid.Add(OrangeLabel(Toolkit.IsWideScreen ? "Perf" : "Per", false, default, true).UpperSmall().TextHorizCenter().AirLeftSmall().AirRightSmall());

                listGrid.Add(OrangeLabel(Toolkit.IsWideScreen ? "Energy" : "Ene", false, default, true).UpperSmall().TextHorizCenter().AirLeftSmall().AirRightSmall())
                        .Add(OrangeLabel(Toolkit.IsWideScreen ? "Vita" : "Vit", false, default, true).UpperSmall().TextHorizCenter().AirLeftSmall().AirRightTiny());
                
                // Gap of 5 between the header row and the first player row.
                listGrid.AddAirRow(5);


                // Extra bottom air given to every cell of a player row; the separator rows use
                // half of it as a negative top margin, and with integer division 13 / 2 gives
                // MarginTop(-6).
                const int rowHeight = 13;

                // 1-based count of player rows added so far; it picks where the separator rows go.
                int n = 0;

                // Row order is the order of DmPlayers.Items; each entry yields exactly one grid
                // row plus, after the 11th and 18th entries, a separator row.
                foreach (var item in DmPlayers.Items)
                {
                    n++;

                    // Clickable shirt number that selects this entry's shirt in DmPlayers; shown
                    // only when IsAssignableShirtNumber is true.
                    var lblShirtNumber = ElroFenLinkMvm(() => DmPlayers.SelectShirt(item), true)
                                            .ExtraAir(0, 0, 0, rowHeight)
                                            .MapText(nameof(DmPlayerEntry.ShirtNumberText), item)
                                            .MapColor(nameof(DmPlayerEntry.ShirtColor), item)
                                            .MapVisible(nameof(DmPlayerEntry.IsAssignableShirtNumber), item);

                    // Invisible tap target of 25 by 20 laid over the shirt label in the same cell,
                    // with the same visibility, so a larger area selects the shirt.
                    var boxSelectableShirtNumber = CreateHitbox(lblShirtNumber, heightRequest: 25, widthRequest: 20)
                                                    .ExtraAir(0, 0, 0, rowHeight)
                                                    .MapVisible(nameof(DmPlayerEntry.IsAssignableShirtNumber), item);

                    // Plain, non-clickable shirt text in the same cell, shown under
                    // NotAssignableShirtNumber; the two visibility flags decide which of the shirt
                    // views appears.
                    var lblShirtNumberClosed = Label("").VertiCenter()
                                                        .ExtraAir(0, 0, 0, rowHeight)
                                                        .MapText(nameof(DmPlayerEntry.ShirtNumberText), item)
                                                        .MapVisible(nameof(DmPlayerEntry.NotAssignableShirtNumber), item);

                    // Role name and colour from the entry, hidden while the entry has no data.
                    var lblRole = Label()
                                        .VertiCenter()
                                        .ExtraAir(0, 0, 0, rowHeight)
                                        .MapText(nameof(DmPlayerEntry.RoleName), item)
                                        .MapColor(nameof(DmPlayerEntry.RoleColor), item)
                                        .MapVisible(nameof(DmPlayerEntry.HasData), item);

                    // Star toggled through DmPlayers; colour and visibility come from StarColor
                    // and ShowStar on the entry.
                    var starStatic = ElroFenLinkMvm("star", () => DmPlayers.ToggleStar(item), false)
                                        .FaRegular()
                                        .Smaller()
                                        .AirLeftSmall()
                                        .ExtraAir(0, 0, 0, rowHeight)
                                        .MapColor(nameof(DmPlayerEntry.StarColor), item)
                                        .MapVisible(nameof(DmPlayerEntry.ShowStar), item);

                    // A name tap goes to DmPlayers.ClickedPlayer with both ShowPlayerInfo and
                    // TryGivePlayerRoster; which of the two runs is decided inside ClickedPlayer,
                    // not here.
                    var lblName = ElroFenLinkMvm(() => DmPlayers.ClickedPlayer(item, ShowPlayerInfo, TryGivePlayerRoster), false)
                                            .AirLeft()
                                            .ExtraAir(0, 0, 0, rowHeight)
                                            .MapColor(nameof(DmPlayerEntry.NameColor), item)
                                            .MapText(nameof(DmPlayerEntry.Name), item)
                                            .MapVisible(nameof(DmPlayerEntry.HasPlayer), item);

                    // Plain label sharing the name cell, shown when the entry has no player;
                    // HasPlayer and HasNoPlayer decide which of the two name views appears.
                    var lblNoName = Label()
                                        .VertiCenter()
                                        .AirLeft()
                                        .ExtraAir(0, 0, 0, rowHeight)
                                        .MapColor(nameof(DmPlayerEntry.NameColor), item)
                                        .MapText(nameof(DmPlayerEntry.Name), item)
                                        .MapVisible(nameof(DmPlayerEntry.HasNoPlayer), item);

                    // Small dark frame with formatted misc text, right-aligned over the name cell
                    // and visible only for entries with a player and misc text.
                    var frameMiscInfo = Frame(5, null, null,
                                              Label().AirLeftTiny().AirRightTiny().VertiCenter().MapFormattedText(nameof(DmPlayerEntry.MiscInfoText), item),
                                              Styling.ColorEvenLessTransparentBlack)
                                                        .HorizEnd()
                                                        .ExtraAir(0, 0, 0, rowHeight)
                                                        .MapVisible(nameof(DmPlayerEntry.HasPlayerWithMiscText), item);

                    // Rating, performance, energy and vitality cells all show only when the entry
                    // has a player, so empty rows leave these columns blank.
                    var lblRating = Label().AirRightTiny().AirLeftTiny().VertiCenter().TextHorizCenter()
                                                        .ExtraAir(0, 0, 0, rowHeight)
                                                        .MapText(nameof(DmPlayerEntry.RatingText), item)
                                                        .MapVisible(nameof(DmPlayerEntry.HasPlayer), item);

                    var lblPerf = Label().AirRightTiny().AirLeftTiny().VertiCenter().TextHorizCenter()
                                                        .ExtraAir(0, 0, 0, rowHeight)
                                                        .MapText(nameof(DmPlayerEntry.PerfText), item)
                                                        .MapColor(nameof(DmPlayerEntry.PerfColor), item)
                                                        .MapVisible(nameof(DmPlayerEntry.HasPlayer), item);

                    var lblEnergy = Label().AirRightTiny().AirLeftTiny().VertiCenter().TextHorizCenter()
                                                        .ExtraAir(0, 0, 0, rowHeight)
                                                        .MapText(nameof(DmPlayerEntry.EnergyText), item)
                                                        .MapColor(nameof(DmPlayerEntry.EnergyColor), item)
                                                        .MapVisible(nameof(DmPlayerEntry.HasPlayer), item);

                    var lblVitality = Label().AirRightTiny().AirLeftTiny().VertiCenter().TextHorizCenter()
                                                        .ExtraAir(0, 0, 0, rowHeight)
                                                        .MapText(nameof(DmPlayerEntry.VitalityText), item)
                                                        .MapColor(nameof(DmPlayerEntry.VitalityColor), item)
                                                        .MapVisible(nameof(DmPlayerEntry.HasPlayer), item);

                    // Cells are added left to right: the shirt cell with its hitbox and closed
                    // label stacked in it, role, star, the name cell with its two overlays, then
                    // rating; AddToPrevCell puts views into the cell just added without moving to
                    // the next column.
                    listGrid.AddRow()
                            .Add(lblShirtNumber)
                            .AddToPrevCell(boxSelectableShirtNumber) // Hitbox for lblShirtNumber
                            .AddToPrevCell(lblShirtNumberClosed)
                            .Add(lblRole)
                            .Add(starStatic)
                            .Add(lblName)
                            .AddToPrevCell(lblNoName)
                            .AddToPrevCell(frameMiscInfo)
                            .Add(lblRating);

                    // Perf cell added under the same test as its header, keeping Energy and
                    // Vitality in their columns.
                    if (Pref.ShowPlayerPerfColumn)
                        listGrid.Add(lblPerf);

                    listGrid.Add(lblEnergy)
                            .Add(lblVitality);


                    // After the 11th player row a white separator row is always added; for
                    // example, with 20 entries the separators follow rows 11 and 18.
                    if (n == 11)
                    {
                        // The separator spans all cells and is pulled up by half the row air so it
                        // sits in the gap beneath the 11th row rather than under a full empty row.
                        listGrid.AddRow().AddToAllCells(CreateBorder(Styling.ColorWhite, null, true).VertiCenter().MarginTop(-(rowHeight / 2)));
                    }
                    else if (n == 18)
                    {
                        // Same separator after the 18th row, except its visibility is bound to
                        // ShowRow18Border on DmPlayers.
                        listGrid.AddRow().AddToAllCells(CreateBorder(Styling.ColorWhite, null, true).VertiCenter().MarginTop(-(rowHeight / 2)).MapVisible(nameof(DmPlayerEntries.ShowRow18Border), DmPlayers));
                    }
                }


                // Returned to CreatePlayerListAsync, which hands it to the main thread for
                // display.
                return listGrid;
            }
        }


        /// <summary>
        /// Button to the match finder tab, pushed to the bottom of the page by VertiEndExp and
        /// shown only while ShouldShowGoToMatchButton is true.
        /// </summary>
        void CreateGoToMatchButton()
        {
            Container.Add(Button("To match finder",
                                 async () => await App.Page.MatchTabFindMatch.NavigateTo(), 1500)
                               .AirAbove()
                               .VertiEndExp()
                               .MapVisible("ShouldShowGoToMatchButton", _dmRoster));
        }


        /// <summary>
        /// Confirmation first; only on confirm is the tutorial step closed and the auto-roster call
        /// run under a spinner.
        /// </summary>
        async void AutoAssign()
        {
            await PopupConfirmationAsync("Please confirm", "Auto-assign unused shirts to your players?", async () =>
            {
                // The tutorial flag is cleared once the user confirms, before the server call, so
                // it is cleared whatever the call returns.
                CompleteTutorialAssignRoster();

                // SpinDo runs AutoRoster with the given spinner text; the continuation forces an
                // immediate player list refresh, which in turn can rebuild the grid with the new
                // shirts.
                await this.SpinDo(App.Api.AutoRoster, "Handing out shirts...", async () =>
                {
                    await App.PeriodicRefreshService.RunNow("PeriodicPlayerListRefresh");
                });
            });
        }


        /// <summary>
        /// Clears the assign-roster tutorial flag once and notifies listeners; a null Pref reads as
        /// false through ?? and leaves everything unchanged.
        /// </summary>
        void CompleteTutorialAssignRoster()
        {
            if (Pref?.TutorialAssignRoster ?? false)
            {
                Pref.TutorialAssignRoster = false;
                Data.NotifyTutorialFlagsChanged();
            }
        }


        /// <summary>
        /// Checks run in order: the capacity limit first, then the token balance against the
        /// increase cost, and only then a confirmation, so a club at the limit never sees a token
        /// message.
        /// </summary>
        public async void ShowIncreaseCapacityDialog()
        {
            if (_dmRoster.IsSquadCapacityLimitReached)
            {
                await Popup("At capacity limit", "Your squad capacity is at the limit");
            }
            else if (DmClubInfo.NumTokens < _dmRoster.SquadCapacityIncreaseCost)
            {
                await PopupInsufficientTokens(_dmRoster.SquadCapacityIncreaseCost);
            }
            else
            {
                // The offered capacity is the current one plus one; for a capacity of 25 the
                // prompt reads "Increase squad capacity to 26?" followed by the cost formatted
                // with NiceNumber.
                await PopupConfirmationAsync("Increase capacity?",
                                             $"Increase squad capacity to {_dmRoster.SquadCapacity + 1}?{Environment.NewLine}{Environment.NewLine}" + "Cost: " + _dmRoster.SquadCapacityIncreaseCost.NiceNumber() + " tokens",
                                             async () =>
                                             {
                                                 await this.SpinDo(App.Api.IncreaseSquadCapacity, "Expanding...", async () =>
                                                 {
                                                     // Club info is reloaded before the success popup so
                                                     // the token balance and the bound squad size text
                                                     // show the new values.
                                                     await UpdateClubInfo();

                                                     await PopupSuccess("Capacity increased!");
                                                 });
                                             });
            }
        }


        /// <summary>
        /// Called with the chosen shirt number and player; ShouldKeepSpinning keeps the spinner up
        /// across the popups of the API flow until the success branch clears it.
        /// </summary>
        async void TryGivePlayerRoster(byte newRosterNum, Guid playerGuid)
        {
            Toolkit.ShouldKeepSpinning = true;

            await SpinnerStartAsync("Updating roster...");


            // Server assigns the number; the three refusal codes below each get their own message
            // before the generic result handling.
            AssignRosterResultVm result = await App.Api.AssignRoster(playerGuid, newRosterNum);

            if (result.ResultCode == ResultCode.ActionRequiresNonInjuredPlayer)
            {
                await Popup("Injured player", "The selected player is injured and can therefore not be placed in the line-up");
            }
            else if (result.ResultCode == ResultCode.ActionRequiresNonBannedPlayer)
            {
                // The interpolated 10 is a literal, so the message shows the fixed count of 10
                // yellow cards.
                await Popup("Banned player", $"The selected player is currently banned from matches due to accruing {10} yellow cards, and can not be placed in the line-up");
            }
            else if (result.ResultCode == ResultCode.PlayerForSaleCantBeOnRoster)
            {
                await Popup("Player is for sale", "The selected player is listed for sale and can therefore not be part of the match roster");
            }
            else if (await ContinueWithAsync(result))
            {
                // The local entries are updated from the result instead of reloading the whole
                // list.
                DmPlayers.OnRosterAssigned(newRosterNum, playerGuid, result);

                Toolkit.ShouldKeepSpinning = false;

                await SpinnerStopAsync();
            }
        }


        /// <summary>
        /// Defaults mean the rating metric (102 is idRating below), every position (0) and an outer
        /// popup; filter clicks call this method again with isInitialPopup false and put the result
        /// into the existing stack, so only the outermost call wraps a popup. Every call fetches a
        /// new player list copy.
        /// </summary>
        async Task<StackLayout> BuildDataViewPopupAsync(int skillIdToFilterOn = 102, int positionIdToFilterOn = 0, bool isInitialPopup = true)
        {
            var playerListCopy = await BuildPlayerListCopyAsync();

            // With no players the popup holds only a single message and none of the filter links.
            if (playerListCopy.NoItems())
            {
                return StackVertical.NoAirVisiStyleContainer().Add(Label("Player data unavailable"));
            }

            // Captured by both click handlers, which replace its content with the stack built by
            // the recursive call.
            var stack = StackVertical;

            // Height of each bar and, plus 4, the fixed row height of the all-skills table.
            const byte dotSize = 26;

            // Ids 100 to 107 mark the non-skill metrics; the skill ids 1 to 7 index
            // PlayerVm.Skills directly, and 101 selects the all-skills table instead of bars.
            const int idPerformance = 100;
            const int idSkills = 101;
            const int idRating = 102;
            const int idWages = 103;
            const int idCards = 104;
            const int idAssists = 105;
            const int idGoals = 106;
            const int idGames = 107;

            // A click on the filter already shown does nothing; otherwise the captured parameter
            // is changed, so the next rebuild and the position handler both see the new skill.
            Action<int> clickSkill = async skillId =>
                                     {
                                         if (skillId == skillIdToFilterOn)
                                             return;

                                         skillIdToFilterOn = skillId;

                                         stack.SetContent(await BuildDataViewPopupAsync(skillIdToFilterOn, positionIdToFilterOn, isInitialPopup: false));
                                     };

            // Same pattern for the position filter; both handlers pass the current value of the
            // other filter, so changing one keeps the other.
            Action<int> clickPosition = async positionId =>
                                        {
                                            if (positionId == positionIdToFilterOn)
                                                return;

                                            positionIdToFilterOn = positionId;
                                            
                                            stack.SetContent(await BuildDataViewPopupAsync(skillIdToFilterOn, positionIdToFilterOn, isInitialPopup: false));
                                        };

            // Link for a metric, coloured green when it is the active filter and in the link
            // colour otherwise.
            ElroFenLink CreateSkillLink(int id, string text)
            {
                return ElroFenLink(text, () => clickSkill(id), true, false, 0).UpperSmall()
                                                             .Color(skillIdToFilterOn == id ? Styling.ColorGreen : Styling.LinkColor);
            }



            // Only the performance metric gets a header with a more-info entry leading to
            // BuildPlayerPerformanceInfo.
            if (skillIdToFilterOn == idPerformance)
            {
                stack.Add(BigHeaderGridWithMoreInfo("Data view", BuildPlayerPerformanceInfo));
            }
            else
            {
                stack.Add(BigHeaderLabel("Data view"));
            }




            // Ids 0 to 4 equal their own list index, so positionNameAbbrs[positionId] finds the
            // label, with 0 meaning any position.
            List<byte> positionIds = new List<byte> { 0, 1, 2, 3, 4 };

            List<string> positionNameAbbrs = new List<string> { "Any", "GK", "Def", "Mid", "Att" };

            var stackButtonsPositions = StackHorizontal.HorizCenter();

            foreach (byte positionId in positionIds)
            {
                // The foreach variable is a new one each pass, so each link's lambda passes its
                // own position id.
                var link = ElroFenLink(positionNameAbbrs[positionId], () => clickPosition(positionId), true, false, 0).UpperSmall();

                if (positionId == positionIdToFilterOn)
                    link.Green();

                stackButtonsPositions.Add(link);
            }


            stack.Add(Label("Position").UpperSmall().HorizCenter());

            stack.Add(StackWithSeparatedItems(stackButtonsPositions).AirBelow());




            // First metric row: rating, performance and wages.
            stack.Add(StackWithSeparatedItems(StackHorizontal.HorizCenter()
                                                             .Add(CreateSkillLink(idRating, "Rating"),
                                                                  CreateSkillLink(idPerformance, "Performance"),
                                                                  CreateSkillLink(idWages, "Wages"))).AirBelowTiny());



            // Small solid square, squeezed horizontally and vertically, shown in front of the
            // Cards link as a card icon.
            var lblCardsIcon = Label("square-full").MarginTop(1.25).Smaller().LinkColor().FaSolid().ScaleX(0.55).ScaleY(0.75).VertiCenter().AirRightTiny();

            var btnCards = CreateSkillLink(idCards, "Cards");
            var btnAssists = CreateSkillLink(idAssists, "Assists");
            var btnGoals = CreateSkillLink(idGoals, "Goals");
            var btnGames = CreateSkillLink(idGames, "Games");
            
            // Second metric row: cards with its icon, assists, goals and games.
            stack.Add(StackWithSeparatedItems(StackHorizontal.HorizCenter()
                                                             .Add(StackHorizontal.Add(lblCardsIcon, btnCards),
                                                                  btnAssists,
                                                                  btnGoals,
                                                                  btnGames))
                                                            .AirBelowTiny());




            // Third row: the all-skills table, then skills 1 to 7 labelled with the first three
            // letters of their names, or "??" when no description is found for an id.
            List<(int id, string name)> skillIdAndAbbrs = new List<(int, string)>
            {
                { (idSkills, "Skills") },
                { (1, (SkillDescription.GetBySkillId(1)?.Name ?? "??").SubstrSafe(0, 3)) },
                { (2, (SkillDescription.GetBySkillId(2)?.Name ?? "??").SubstrSafe(0, 3)) },
                { (3, (SkillDescription.GetBySkillId(3)?.Name ?? "??").SubstrSafe(0, 3)) },
                { (4, (SkillDescription.GetBySkillId(4)?.Name ?? "??").SubstrSafe(0, 3)) },
                { (5, (SkillDescription.GetBySkillId(5)?.Name ?? "??").SubstrSafe(0, 3)) },
                { (6, (SkillDescription.GetBySkillId(6)?.Name ?? "??").SubstrSafe(0, 3)) },
                { (7, (SkillDescription.GetBySkillId(7)?.Name ?? "??").SubstrSafe(0, 3)) },
            };


            var stackSkillButtons = StackHorizontal.HorizCenter();

            // Same green marking as the position links, applied for the active skill id.
            foreach ((int id, string skillName) in skillIdAndAbbrs)
            {
                var link = ElroFenLink(skillName, () => clickSkill(id), true, false, 0).UpperSmall();

                if (id == skillIdToFilterOn)
                    link.Green();

                stackSkillButtons.Add(link);
            }


            stack.Add(StackWithSeparatedItems(stackSkillButtons).AirBelowSmall());



            // Match performance history fetched once per build and passed into every average
            // computed below.
            var perfs = Toolkit.GetPlayerMatchRatingHistory().MatchPerformances;


            // Any metric except 101 draws one sorted bar per player; 101 draws the raw skill table
            // in the else branch.
            if (skillIdToFilterOn != idSkills)
            {
                bool isPerf = skillIdToFilterOn == idPerformance;
                bool isCards = skillIdToFilterOn == idCards;
                bool isWage = skillIdToFilterOn == idWages;
                bool isGames = skillIdToFilterOn == idGames;
                bool isAssists = skillIdToFilterOn == idAssists;
                bool isGoals = skillIdToFilterOn == idGoals;


                // The best player's bar takes up 50% of the screen width; the rest are scaled
                // against it.
                int maxBarSizeInPercentOfScreenWidth = 50;

                // Selects the value for the active metric; anything not matched as a metric id
                // falls through to Skills[skillIdToFilterOn], so skill ids 1 to 7 read skill
                // values. For performance this recomputes the average on every call, and it is
                // called for sorting, for the top value and again per row.
                double GetPlayerSkillValue(PlayerVm p)
                {
                    return skillIdToFilterOn == idRating
                         ? DmCustomRating.CustomRatingOrDefault(p)
                         : isPerf
                         ? GetAveragePerformanceRatingExpensive(p, perfs)
                         : isCards
                         ? p.NumYellowCardsAccumulated
                         : isGames
                         ? p.NumGamesCareer
                         : isAssists
                         ? p.NumAssistsCareer
                         : isGoals
                         ? p.NumGoalsCareer
                         : isWage
                         ? p.Salary
                         : p.Skills[skillIdToFilterOn];
                }

                // Position 0 keeps every player; otherwise only matching PositionId values stay,
                // then players are ordered from highest value down.
                var playersSorted = playerListCopy.Where(p => positionIdToFilterOn == 0 || p.PositionId == positionIdToFilterOn).OrderByDescending(GetPlayerSkillValue)
                                                  .ToList();

                // After the descending sort the first player holds the top value; an empty list
                // gives 0, and the loop below then adds no rows.
                double topValue = playersSorted.Count > 0 ? GetPlayerSkillValue(playersSorted[0]) : 0;


                var gridSkillValues = Grid(GridLength.Star, GridLength.Star);

                var boxes = new List<BoxView>();
                var boxWidths = new List<double>();

                foreach (var player in playersSorted)
                {
                    double playerSkillValue = GetPlayerSkillValue(player);

                    // Share of the top value, floored at 0.3 so small bars stay visible; the
                    // divisor is at least 1. With a top of 80, a player at 60 gets 0.75 and a
                    // player at 20 gets 0.3 rather than 0.25.
                    double valueMp = Math.Max(0.3, playerSkillValue * 1.0 / topValue.AtLeast(1));
                    // For example, if 50% of the screen is 200 units, a 0.75 share gives a target
                    // width of 150.
                    double barWidth = Toolkit.WidthAsPercent(maxBarSizeInPercentOfScreenWidth) * valueMp;

                    // Performance bars take their colour from the rating rounded to a byte, as in
                    // the match report; every other metric uses orange.
                    Color barColor = isPerf ? MatchTabReport.GetMatchPerformanceColor(Convert.ToByte(playerSkillValue)) : Styling.ColorOrange;


                    // Bar created at width 0 and right-aligned; the animation below grows it to
                    // its target width.
                    var box = Box(barColor, 0, dotSize, 2).HorizEnd();


                    // When the preference is on, players holding roster numbers 1 to 11 are shown
                    // in cream; everyone else uses the link colour.
                    Color lblNameColor = Pref.HighlightLineUpInDataView
                                         && player.CurrentRosterNumber >= 1
                                         && player.CurrentRosterNumber <= 11
                                       ? Styling.ColorCream
                                       : Styling.LinkColor;
                    
                    // boxes and boxWidths are filled together, so index i in each refers to the
                    // same bar.
                    boxes.Add(box);
                    boxWidths.Add(barWidth);
                    
                    // Name link opens player info with the filtered, sorted list to swipe through;
                    // the value label sits over the bar cell, showing one decimal for performance,
                    // a short number for wages and a whole number otherwise.
                    gridSkillValues.AddRow()
                                    .Add(ElroFenLink(GetDisplayName(player), () => ShowPlayerInfo(player.Guid, 0, playerListCopy, playersSorted)).Color(lblNameColor).TailTruncate())
                                    .Add(box)
                                    .AddToPrevCell(BlackLabel(isPerf
                                                              ? playerSkillValue.NiceNumber(1)
                                                              : isWage
                                                              ? playerSkillValue.ToInt64().ShortNum()
                                                              : playerSkillValue.ToInt().ToString(), true).HorizEnd().VertiCenter().AirRightSmall());

                    // Thin dark line row between players.
                    gridSkillValues.AddRow()
                                    .AddToAllCells(Border(Styling.ColorDarkGray).VertiCenter().AirAboveTiny().AirBelowTiny());
                }

                stack.Add(gridSkillValues.AirAboveHuge());


                // Bars grow one after another on the main thread, and this method awaits the whole
                // loop before it returns the stack.
                await MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    for (int i = 0; i < boxes.Count; i++)
                    {
                        // Each bar goes up in steps of a third of its width, rounded down: for 150
                        // the step is 49, giving 49 and 98, then the final full 150.
                        double widthToCover = boxWidths[i];
                        int stepSize = Convert.ToInt32(Math.Floor(widthToCover * 0.33));

                        for (int j = 1; j < 3; j++)
                        {
                            // Math.Min keeps a step from going past the target width.
                            boxes[i].WidthRequest = Math.Min(stepSize * j, widthToCover);
                            await Task.Delay(1);
                        }

                        boxes[i].WidthRequest = widthToCover;
                    }
                });
            }
            else
            {
                // Fixed 30-unit rows (dotSize + 4) in both grids so each name lines up with its
                // skill row.
                var rowLength = new GridLength(dotSize + 4, GridUnitType.Absolute);
                
                // Names go in a fixed grid on the left and the seven skills in a second grid that
                // scrolls horizontally; rows are added to both in lockstep.
                var gridValues = Grid(GridLength.Auto).HorizStart();
                
                gridValues.AddRow().Add(OrangeLabel("Player").UpperSmall().AirLeftSmall());
                
                var gridSkillValues = Grid(GridLength.Auto, GridLength.Auto, GridLength.Auto, GridLength.Auto, GridLength.Auto, GridLength.Auto, GridLength.Auto);

                gridSkillValues.AddRow();

                // Headers for skills 1 to 7 with inner spacing only, so the first has no left air
                // and the last no right air.
                for (int i = 1; i <= 7; i++)
                {
                    Label lblSkill = OrangeLabel((SkillDescription.GetBySkillId(i)?.Name ?? "??").SubstrSafe(0, 3)).UpperSmall();

                    if (i > 1) lblSkill.AirLeftSmall();
                    if (i < 7) lblSkill.AirRightSmall();

                    gridSkillValues.Add(lblSkill.HorizCenter());
                }

                // Matching air rows keep the two grids' row counts equal, which the stripe check
                // below relies on.
                gridValues.AddAirRow(2);
                gridSkillValues.AddAirRow(2);


                // In the table the filtered list keeps its original order; no sort is applied.
                var playersSorted = playerListCopy.Where(p => positionIdToFilterOn == 0 || p.PositionId == positionIdToFilterOn)
                                                 .ToList();
                
                foreach (var player in playersSorted)
                {
                    Color lblNameColor = Pref.HighlightLineUpInDataView
                                        && player.CurrentRosterNumber >= 1
                                        && player.CurrentRosterNumber <= 11
                                       ? Styling.ColorCream
                                       : Styling.LinkColor;

                    gridValues.AddRow(rowLength);
                    gridSkillValues.AddRow(rowLength);

                    // The parity of the row count alternates with each player row, and because
                    // both grids have the same rows a dark line is added to both on the same rows.
                    if (gridSkillValues.RowDefinitions.Count % 2 == 0)
                    {
                        var bordG = Box(Styling.ColorDarkGray, 1, 1, 0);
                        // The line is added at the current cell before any content in the row and
                        // spans every column, so it runs across the whole row.
                        gridSkillValues.Children.Add(bordG, gridSkillValues.CurrColIdx, gridSkillValues.CurrRowIdx);
                        Xamarin.Forms.Grid.SetColumnSpan(bordG, gridSkillValues.ColumnDefinitions.Count);


                        var bordH = Box(Styling.ColorDarkGray, 1, 1, 0);
                        gridValues.Children.Add(bordH, gridValues.CurrColIdx, gridValues.CurrRowIdx);
                        Xamarin.Forms.Grid.SetColumnSpan(bordH, gridValues.ColumnDefinitions.Count);
                    }


                    gridValues.Add(ElroFenLink(GetDisplayName(player), () => ShowPlayerInfo(player.Guid, 0, playerListCopy, playersSorted)).AirLeftSmall().AirRightMedium().Color(lblNameColor));


                    for (int i = 1; i <= 7; i++)
                    {
                        // Skills are read by ids 1 to 7, the same ids used for the header labels
                        // above.
                        short skillValue = player.Skills[i];

                        Label lblSkillValue = Label(skillValue.ToString()).AirRightSmall().HorizCenter().VertiCenter();

                        if (i > 1) lblSkillValue.AirLeftSmall();

                        gridSkillValues.Add(lblSkillValue);
                    }
                }


                // The name grid stays fixed while only the skill grid scrolls, with its scroll bar
                // always shown.
                var stackGrids = StackHorizontal.Add(gridValues);

                var svSkillGrid = new ScrollView
                {
                    Content = gridSkillValues.AirBelow(),
                    Orientation = ScrollOrientation.Horizontal,
                    HorizontalScrollBarVisibility = ScrollBarVisibility.Always
                };


                stackGrids.Add(svSkillGrid);

                stack.Add(stackGrids.AirAboveHuge());
            }


            // Only the first call wraps the stack in a popup; the rebuilds return a bare stack for
            // SetContent.
            if (isInitialPopup)
                stack = stack.ToPopup();

            return stack;
        }


        /// <summary>
        /// Static help text for the performance metric; n is used only in the closing sentence.
        /// </summary>
        public StackLayout BuildPlayerPerformanceInfo()
        {
            int n = 50;

            var popup = StackVertical.NoAirVisiStyleContainer()
                            .Add(BigHeaderLabel("Performance rating"),
                                 OrangeLabel("Rated match performance", false, default, true),
                                 Label("Players start each match with a rating of 5."),
                                 Label("On significant match interactions, performance is evaluated and rating adjusted."), Air,
                                 Label("The players with the best skill set for the way your matches are played, which changes depending on your chosen line-up and tactics, as well as your opponents' setups, are the ones who will typically perform better over time."), BigAir,
                                 OrangeLabel("Relative performance", false, default, true),
                                 Label("Player performance in a given match also depends on that of the opposing players."), Air,
                                 Label("A strong opponent will shut down your players more effectively, causing lower ratings."), BigAir,
                                 OrangeLabel("Rating when few interactions", false, default, true),
                                 Label("Players not involved much in a particular match will see a rating close to the starting rating."), Air,
                                 Label("I.e. if you're winning 5-0, chances are your defenders didn't see that much action. This doesn't necessarily mean they performed badly."), BigAir,
                                 OrangeLabel("Form, bad days, good days", false, default, true),
                                 Label("Performance can fluctuate from match to match, as interactions and their outcomes change."), Air,
                                 Label("A player's performance is best assessed when he has played a good amount of matches against opponents with different strengths."), Air,
                                 Label($"Average performance rating is calculated from a player's last {n} matches for your club."));


            return popup.ToPopup();
        }

        /// <summary>
        /// A null player gives empty text; wide screens show the full name, others the shortened
        /// name.
        /// </summary>
        string GetDisplayName(PlayerVm player)
        {
            if (player == null)
                return string.Empty;

            return Toolkit.IsWideScreen ? player.FullName : player.ShortenedName;
        }


        /// <summary>
        /// Looks the player up in the given copy and returns quietly if the guid isn't there; the
        /// builder receives this class's rename, raise, list and sack methods as actions, and the
        /// swipe list falls back to the whole copy.
        /// </summary>
        async void ShowPlayerInfo(Guid playerGuid, int roleMastery, List<PlayerVm> playerListCopy, List<PlayerVm> playersToSwipeTo = null)
        {
            var player = playerListCopy.FirstOrDefault(p => p.Guid == playerGuid);

            if (player == null)
                return;

            var popup = await PlayerViewBuilder.BuildAsync(player,
                                                            true,
                                                            true,
                                                            true,
                                                            roleMastery,
                                                            RenamePlayer,
                                                            GivePlayerRaise,
                                                            ListOrUnlistPlayer,
                                                            SackPlayer,
                                                            null,
                                                            null,
                                                            true,
                                                            true,
                                                            null,
                                                            false,
                                                            playersToSwipeTo ?? playerListCopy);

            await Popup(popup);
        }


        /// <summary>
        /// Returns 0 when Toolkit is null or the player appears in no match. Otherwise it averages
        /// the player's rating, cast to int, over every match in perfs that lists him: ratings 6, 7
        /// and 8 give 7.0. The ordering by match time doesn't change the average.
        /// </summary>
        double GetAveragePerformanceRatingExpensive(PlayerVm player, List<MatchPerf> perfs)
        {
            if (Toolkit == null)
                return 0;

            var values = perfs.Where(p => p.MatchPerfEntries != null &&  p.MatchPerfEntries.Any(e => e.PlayerGuid == player.Guid))
                            .OrderByDescending(m => m.MatchTimeUtcTicks)
                            .ToList();

            if (!values.HasItems())
                return 0;

            return values.Select(x => x.MatchPerfEntries).Where(x => x.Any(y => y.PlayerGuid == player.Guid))
                        .Select(x => (int)x.First(y => y.PlayerGuid == player.Guid).Rating)
                        .Average();
        }

        public async void SackPlayer(Guid playerGuid)
        {
            // The guid is looked up in a freshly built player copy; a guid that isn't found ends
            // the method without a message.
            PlayerVm player = (await BuildPlayerListCopyAsync()).FirstOrDefault(p => p.Guid == playerGuid);

            if (player == null)
                return;

            var value = player.ValueLong;

            // value is a local copy passed by ref, so anything the formula writes back stays in
            // that local and never reaches the player.
            var cashback = FormulaService.GetSackCashback(ref value);

            await PopupConfirmationAsync("Sack player?", $"Sack {player.FullName}?{Environment.NewLine}You will gain {cashback.ShortNum()}", async () =>
            {
                // Popups are closed before the spinner starts so the refusal or success popup
                // below isn't stacked on the player view.
                await Toolkit.CloseAllPopupsAsync();

                Toolkit.ShouldKeepSpinning = true;

                await SpinnerStartAsync("Locating boots...");

                SackPlayerVm response = await Api.SackPlayer(playerGuid);

                if (response.ResultCode == ResultCode.SquadCantLoseMorePlayers) // Fail
                {
                    await Popup("Can't sack", "Your squad is already at minimum size.");
                }
                else if (response.ResultCode == ResultCode.PlayerWithRaiseCanNotBeSoldOrSacked) // Fail
                {
                    await Popup("Can't sack yet", $"You must first reset the wage raise of this player");
                }
                else if (response.ResultCode == ResultCode.SquadWouldLoseTooManyPlayersIfListingsSell) // Fail
                {
                    await Popup("Can't sack", "Your squad size would drop below the minimum allowed if your currently listed players sell.");
                }
                else if (response.ResultCode == ResultCode.PlayerCanNotBeSackedYet) // Fail
                {
                    // The retry time is now plus the remaining cooldown hours plus five seconds,
                    // formatted as a short date and time.
                    await Popup("Can't sack yet", $"This player was recently bought and cannot be sacked before {DateTime.Now.AddHours(response.RemainingCooldownInHours).AddSeconds(5).ShortDateTime()}");
                }
                else if (response.ResultCode == ResultCode.PlayerLegendCannotBeSoldOrSacked) // Fail
                {
                    await Popup("Grave mistake prevented", "This legend is unsackable");
                }
                else if (await ContinueWithAsync(response))
                {
                    await UpdateClubInfo();

                    await App.PeriodicRefreshService.RunNow("PeriodicPlayerListRefresh");

                    // The sacked player is removed from favorites after the refresh, and a message
                    // is logged before the success popup.
                    Toolkit.UnFavoritePlayer(player.Guid);

                    await App.MessageService.AddMessageAsync("You sacked " + player.FullName);

                    await PopupSuccess("Player sacked");
                }
            });
        }

        public async void RenamePlayer(Guid playerGuid)
        {
            // Each action loads its own copy, so the checks below use current player data rather
            // than the list the popup was built from.
            var playerListCopy = await BuildPlayerListCopyAsync();

            PlayerVm player = playerListCopy.FirstOrDefault(p => p.Guid == playerGuid);

            if (player == null)
                return;
            

            // A rename is free when the club has a free one pending and costs 200 tokens
            // otherwise; balances below the cost stop here, before the input box opens.
            int costInTokens = ClubInfo.IsNextPlayerRenameFree ? 0 : 200;

            if (costInTokens > 0 && ClubInfo.NumTokens < costInTokens)
            {
                await PopupInsufficientTokens(costInTokens);
                return;
            }


            // Body of the input box: the prompt, the 3 to 16 length rule, the token cost and a
            // caption with the player's name in genitive form.
            var stackSpanCost = StackVertical.Add(Label("Give this player a more suitable name?"), BigAir,
                                                  CreamLabel("Required name length").UpperSmall(),
                                                  Label($"{3} - {16} characters"), BigAir,
                                                  CreamLabel("Rename cost").UpperSmall(),
                                                  TokenIconStack(costInTokens)
                                                   , BigAir,
                                                  CreamLabel(player.FirstNameOrAlias.Genitive() + " new name").UpperSmall());


            // Handler for the input box's OK; it validates, then calls the server and branches on
            // the result code.
            Action<string> confirmNameAndCost = async newName =>
                                                {
                                                    // A null name ends the handler with no message and
                                                    // no request.
                                                    if (newName == null)
                                                        return;

                                                    newName = newName.DefaultTo(string.Empty).Trim();

                                                    // Length is checked after trimming, so "  Al  "
                                                    // becomes "Al", whose length of 2 gets the error
                                                    // popup.
                                                    if (newName.Length < 3 || newName.Length > 16)
                                                    {
                                                        await Popup("Name error", $"The name must contain {3} to {16} characters");

                                                        return;
                                                    }


                                                    // A name equal to the current full name does
                                                    // nothing: no request and no popup.
                                                    if (newName.IsNotEmpty() && newName != player.FullName)
                                                    {
                                                        if (Pref.TutorialRenamePlayer)
                                                        {
                                                            Pref.TutorialRenamePlayer = false;
                                                            Data.NotifyTutorialFlagsChanged();
                                                        }

                                                        // Popups are closed before the spinner so the result
                                                        // popups appear on their own.
                                                        await Toolkit.CloseAllPopupsAsync();

                                                        Toolkit.ShouldKeepSpinning = true;

                                                        await SpinnerStartAsync("You are hereby known as " + newName + "...");

                                                        NameChangeVm response = await App.Api.RenamePlayer(playerGuid, newName);

                                                        if (response.ResultCode == ResultCode.NotEnoughTokens)
                                                        {
                                                            // The server's token refusal shows 200 as the
                                                            // required amount.
                                                            await PopupInsufficientTokens(200);
                                                        }
                                                        else if (response.ResultCode == ResultCode.NameUnacceptable)
                                                        {
                                                            // The server supplies the reason text for an
                                                            // unacceptable name.
                                                            await Popup("Unsupported characters", response.NameUnacceptableReason);
                                                        }
                                                        else if (await ContinueWithAsync(response))
                                                        {
                                                            await UpdateClubInfo();

                                                            await App.PeriodicRefreshService.RunNow("PeriodicPlayerListRefresh");

                                                            await PopupSuccess(newName + " appreciates his new name");
                                                        }
                                                    }
                                                };

            ElroFenInputBox("Rename player",
                body: stackSpanCost,
                okAction: confirmNameAndCost,
                inputBoxText: string.Empty,
                inputBoxPlaceholder: player.FullName,
                okText: "Proceed");
        }


        /// <summary>
        /// Item2 of the formula result is the performance multiplier for the given raise level,
        /// shown as a percent rounded to one decimal; level 0 gives a plain no-incentive text.
        /// </summary>
        void SetPlayerRaisePerfLabels(short raiseLvl, Label perfLabel)
        {
            double matchPerfMp = FormulaService.GetRaisedWageMpAndPerfMp(raiseLvl).Item2;

            bool hasRaise = raiseLvl != 0;

            // The formatted text is built before switching to the UI thread, and Uif only assigns
            // it to the label.
            var richRaiseText = (hasRaise ? LabelFromSpans(Span($"+{matchPerfMp.MultiplierToPercent().Round(1)}%").Green(), Span(" match performance")).FormattedText : null);

            Uif(() =>
            {
                if (hasRaise)
                    perfLabel.FormattedText = richRaiseText;
                else
                    perfLabel.Text = "No incentive - regular wage & perf";
            });
        }

        public async void GivePlayerRaise(Guid playerGuid)
        {
            // Guards in order: the player must be in the fresh copy, must not be listed for sale,
            // and the club needs at least 1 cash.
            var playerListCopy = await BuildPlayerListCopyAsync();

            PlayerVm player = playerListCopy.FirstOrDefault(p => p.Guid == playerGuid);

            if (player == null)
                return;

            if (player.IsForSale())
            {
                await Popup("Player is for sale", "This action is not available for players listed on the market.");

                return;
            }

            if (DmClubInfo.AvailableCash < 1)
            {
                await PopupInsufficientCash(1);
                return;
            }


            // Shared by the raise, reset and paid-reset flows, which each rewrite it after a
            // success so the open view shows the current incentive.
            var perfLabel = Label().HorizCenter();

            SetPlayerRaisePerfLabels(player.RaiseLvl, perfLabel);


            // On success the local copy is updated instead of reloading: level up by one, the
            // server's new salary, and 30 league matches before a free reset, matching the
            // 30-match rule in the raise text.
            Func<Task> confirmRaise = async () =>
                                      {
                                          Toolkit.ShouldKeepSpinning = true;

                                          await SpinnerStartAsync("Updating contract...");

                                          SalaryChangedResponseVm response = await App.Api.RaiseSalary(playerGuid);

                                          if (response.ResultCode == ResultCode.NotEnoughCash)
                                              await PopupInsufficientCash(1);
                                          else if (response.ResultCode == ResultCode.ActionUnavailableOnMarketedPlayers)
                                              await Popup("Player is for sale", "This action is not available for players listed on the market.");
                                          else if (response.ResultCode == ResultCode.RaiseMaxWagesReached)
                                              await Popup("Wage too high", $"Raise may not increase wage above {SharedConsts.Player.Raise.MaxWagesBeforeRaise.ShortNum()}.");
                                          else if (await ContinueWithAsync(response, true))
                                          {
                                              player.RaiseLvl++;

                                              player.Salary = response.NewSalary;

                                              player.NumLeagueMatchesLeftBeforeRaiseFree = 30;

                                              SetPlayerRaisePerfLabels(player.RaiseLvl, perfLabel);


                                              await PopupSuccess($"{player.FirstNameOrAlias} is very happy with the raise!");

                                              // Called after the success popup, with 2 as its
                                              // argument.
                                              await Toolkit.KeepLastNPopupsUseAfterAllNewPopupsAsync(2);
                                          }
                                      };


            // Free reset: level back to 0 and the server's salary, then every popup closes before
            // the success message.
            Func<Task> resetRaise = async () =>
                                    {
                                        Toolkit.ShouldKeepSpinning = true;

                                        await SpinnerStartAsync("Updating contract...");

                                        SalaryChangedResponseVm response = await Api.ResetRaises(playerGuid);

                                        if (response.ResultCode == ResultCode.ActionUnavailableOnMarketedPlayers)
                                            await Popup("Player is for sale", "This action is not available for players listed on the market.");
                                        else if (await ContinueWithAsync(response, true))
                                        {
                                            player.RaiseLvl = 0;

                                            player.Salary = response.NewSalary;

                                            SetPlayerRaisePerfLabels(0, perfLabel);

                                            await Toolkit.CloseAllPopupsAsync();

                                            await PopupSuccess(player.FirstNameOrAlias + " is super sad, and will have to sell that Lambo he just bought...");
                                        }
                                    };


            // Nothing to undo at level 0. While league matches remain before a free reset, a paid
            // reset is offered; with none remaining the free reset is confirmed.
            Func<Task> undoRaise = async () =>
                                   {
                                       if (player.RaiseLvl < 1)
                                           return;

                                       if (player.NumLeagueMatchesLeftBeforeRaiseFree > 0)
                                       {
                                           // Price from the formula for the current salary and
                                           // matches left; the popup text describes it as that
                                           // many times the current wage.
                                           long paidResetCost = FormulaService.GetPricePaidRaiseReset(player.Salary, player.NumLeagueMatchesLeftBeforeRaiseFree);

                                           // Paid reset, run from the button in the popup below; a
                                           // cash refusal reports the computed price as the amount
                                           // needed.
                                           Action resetRaisePaid = async () =>
                                                                   {
                                                                       Toolkit.ShouldKeepSpinning = true;

                                                                       await SpinnerStartAsync("Updating contract...");

                                                                       SalaryChangedResponseVm response = await Api.ResetRaisesPaid(playerGuid);

                                                                       if (response.ResultCode == ResultCode.ActionUnavailableOnMarketedPlayers)
                                                                           await Popup("Player is for sale", "This action is not available for players listed on the market.");
                                                                       else if (response.ResultCode == ResultCode.NotEnoughCash)
                                                                           await PopupInsufficientCash(paidResetCost);
                                                                       else if (await ContinueWithAsync(response, true))
                                                                       {
                                                                           player.RaiseLvl = 0;

                                                                           player.Salary = response.NewSalary;

                                                                           SetPlayerRaisePerfLabels(0, perfLabel);

                                                                           await Toolkit.CloseAllPopupsAsync();

                                                                           await PopupSuccess("Raise reset");
                                                                       }
                                                                   };

                                           // The text picks "match" or "matches" by count: with 1
                                           // left it reads "another 1 league match".
                                           await Popup(StackVertical.Add(BigHeaderLabel("Reset not yet free"),
                                                                         Label($"This player needs another {player.NumLeagueMatchesLeftBeforeRaiseFree} " + "league " + (player.NumLeagueMatchesLeftBeforeRaiseFree == 1 ? "match" : "matches") + " before his wage raise can be reset for free.").AirBelow(),
                                                                         Label($"Alternatively, it can be reset now at a cost equal to {player.NumLeagueMatchesLeftBeforeRaiseFree}x his current wage ({paidResetCost.ShortNum()}).").AirBelowBig(),
                                                                         Button("Reset Raise for " + paidResetCost.ShortNum(), resetRaisePaid, 1500))
                                                                    .ToPopup());
                                       }
                                       else
                                       {
                                           await PopupConfirmationAsync("Reset wage?", "Revert all raises given to " + player.FirstNameOrAlias + "?", resetRaise);
                                       }
                                   };

            
            // Red undo link in the header corner; ShowWhen gets a bool worked out once while the
            // view is built, so a raise granted from this view doesn't reveal it until the view is
            // opened again.
            var btnUndo = ElroFenLink("undo", async () => await undoRaise(), false, false, 1000, Styling.ColorRed).HorizEnd()
                                                                                                                .FaSolid()
                                                                                                                .VertiCenter()
                                                                                                                .MarginTop(2)
                                                                                                                .ShowWhen(player.RaiseLvl > 0);

            var view = StackVertical
                        .Add(Grid(GridLength.Star).AirBelowSmall()
                                                  .AddRow()
                                                      .Add(BigHeaderLabel("Raise wage", 0).HorizCenter().TextHorizCenter())
                                                      .AddToPrevCell(btnUndo))
                        .Add(SubBigHeaderLabel(player.FullName).MarginTop(0))
                        .Add(CreamLabel("Current wage incentive").AirAboveBig().HorizCenter())
                        .Add(perfLabel)
                        .Add(Button("Raise wage", async () =>
                                                  {
                                                      // Shows the effect of one raise level: Item2 as the
                                                      // performance gain in green and Item1 as the wage
                                                      // increase in red, each as a percent to one decimal.
                                                      var raiseInfo = LabelFromSpans(Span(player.FirstNameOrAlias + " will gain "),
                                                                                     Span($"+{FormulaService.GetRaisedWageMpAndPerfMp(1).Item2.MultiplierToPercent().Round(1)}% ").Green(),
                                                                                     Span("match performance." + Environment.NewLine + "His wage will increase by "),
                                                                                     Span($"{FormulaService.GetRaisedWageMpAndPerfMp(1).Item1.MultiplierToPercent().Round(1)}%").Red(),
                                                                                     Span("." + Environment.NewLine + Environment.NewLine
                                                                                          + $"A player's raises can be reset for no cost 30 or more league matches after his last raise.{Environment.NewLine}{Environment.NewLine}"
                                                                                          + "Raises must be reset before a player can be listed for sale."));

                                                      await PopupConfirmationAsync("Grant raise", raiseInfo, confirmRaise, "Grant raise");
                                                  }, 1000).AirAboveBig());


            await Popup(view.ToPopup());
        }
        

        public async void ListOrUnlistPlayer(PlayerVm player)
        {
            // Goes on only if a freshly built copy still has this player's guid; the passed
            // PlayerVm is then used as it is.
            if ((await BuildPlayerListCopyAsync()).All(p => p.Guid != player.Guid))
                return;


            // A listed player gets the unlist confirmation and the method returns; the listing
            // flow below runs only for players not for sale.
            if (player.IsForSale())
            {
                await PopupConfirmationAsync("Unlist player?", "Remove " + player.FullName + " from the market?", async () =>
                {
                    Toolkit.ShouldKeepSpinning = true;

                    await SpinnerStartAsync("Removing listing...");

                    BasicResponseVm response = await Api.UnlistPlayerForSale(player.Guid);

                    if (await ContinueWithAsync(response, true))
                    {
                        await UpdateClubInfo();

                        await App.PeriodicRefreshService.RunNow("PeriodicPlayerListRefresh");

                        await Toolkit.CloseAllPopupsAsync();

                        await App.MessageService.AddMessageAsync("You removed " + player.FullName + " from the market.");

                        await PopupSuccess(player.FullName + " is no longer for sale.");
                    }
                });

                return;
            }


            // Skill 9 below 75 only adds the red advice label further down; it doesn't block
            // listing.
            bool listable = player.Skills[9] >= 75;


            Label lblChosenPrice = Label();


            // The bounds come from the formula for the player's value, and the suggested price is
            // the value itself.
            long minListingPrice = FormulaService.GetMinSalePrice(player.ValueLong);
            long suggestedPrice = player.ValueLong;
            long maxListingPrice = FormulaService.GetMaxSalePrice(player.ValueLong);


            // Declared first because the slider's own callback refers to the slider when opening
            // manual entry.
            Slider sliderListingPrice = null;

            // The start value is the last used ratio times this player's suggested price, so a
            // player valued 500,000 after a previous 1.2 ratio starts at 600,000.
            sliderListingPrice = Slider((obj) =>
                                        {
                                            Uif(() =>
                                            {
                                                // Slider values are clamped to the listing bounds
                                                // before anything is shown or stored.
                                                var priceAgreedOn = obj.NewValue.AtMost(maxListingPrice).AtLeast(minListingPrice);

                                                // The ratio is saved in preferences on every change;
                                                // for example 1,200,000 against a suggestion of
                                                // 1,000,000 stores 1.2.
                                                double scaleRelativeToSuggested = priceAgreedOn / suggestedPrice;

                                                Pref.LastUsedListingPriceMpOverSuggested = scaleRelativeToSuggested;

                                                // Ratios within 0.1% of 1 show no suffix; 1.2 shows
                                                // "(+20.00%)" and 0.9 shows "(-10.00%)".
                                                string appendingInfoText =
                                                    scaleRelativeToSuggested > 1.001
                                                ? $"(+{(scaleRelativeToSuggested - 1) * 100:N2}%)"
                                                : scaleRelativeToSuggested < 0.999
                                                ? $"(-{(1 - scaleRelativeToSuggested) * 100:N2}%)"
                                                : string.Empty;

                                                // The price span can be tapped to type a price, and
                                                // two non-breaking spaces keep the percent suffix
                                                // apart from it.
                                                lblChosenPrice.FormattedText = LabelFromSpans(Span("Listing price: "),
                                                                                              Span($"{Convert.ToInt64(priceAgreedOn).ShortNum()}\u00A0\u00A0").LinkColor().MakeClickable(() => InputListingPriceManually(sliderListingPrice, minListingPrice, maxListingPrice)),
                                                                                              Span(appendingInfoText ?? "").VeryLightGray()).FormattedText;
                                            });
                                        }, minListingPrice, maxListingPrice).Value(Pref.LastUsedListingPriceMpOverSuggested * suggestedPrice);


            var btnBack = Button("Cancel", async () => await Toolkit.CloseLastPopupAsync(), 1500);
            var btnPostForSale = Button("Proceed", async () =>
                                                   {
                                                        // The slider is read on the main thread and clamped
                                                        // again before use.
                                                        long priceLong = await MainThread.InvokeOnMainThreadAsync(() => Convert.ToInt64(sliderListingPrice.Value.AtMost(maxListingPrice).AtLeast(minListingPrice)));

                                                        // The checks run in order, so 50,000 is rejected as
                                                        // outside the accepted range even if the minimum is
                                                        // lower; the fixed range is 100,000 to
                                                        // 999,999,999,999.
                                                        if (priceLong < 1)
                                                        {
                                                            await Popup("Unknown price", "Chosen price is not a recognizable positive number");
                                                            return;
                                                        }

                                                        if (priceLong < 100000 || priceLong > 999999999999)
                                                        {
                                                            await Popup("Invalid price", "Chosen price is outside accepted price range");
                                                            return;
                                                        }

                                                        if (priceLong < minListingPrice)
                                                        {
                                                            await Popup("Invalid price", "Chosen price is below minimum");
                                                            return;
                                                        }

                                                        if (priceLong > maxListingPrice)
                                                        {
                                                            await Popup("Invalid price", "Chosen price is above maximum");
                                                            return;
                                                        }

                                                        // All popups close before the final confirmation,
                                                        // whose confirm button reads "Perfect!".
                                                        await Toolkit.CloseAllPopupsAsync(true);

                                                        await PopupConfirmationAsync("Confirm market listing", player.FullName + " will be listed on the market for " + priceLong.ShortNum(), async () =>
                                                        {
                                                            Toolkit.ShouldKeepSpinning = true;

                                                            await SpinnerStartAsync("Listing for sale...");

                                                            ListPlayerForSaleVm response = await Api.ListPlayerForSale(player.Guid, priceLong);

                                                            // Each known refusal gets its own popup; anything
                                                            // else goes to ContinueWithAsync.
                                                            if (response.ResultCode == ResultCode.FeatureNotUnlocked)
                                                            {
                                                                await Popup("Feature not unlocked", "A merit must be completed to unlock this feature");
                                                            }
                                                            else if (response.ResultCode == ResultCode.SquadCantLoseMorePlayers)
                                                            {
                                                                await Popup("Squad at minimum size", "Your squad is already at minimum size.");
                                                            }
                                                            else if (response.ResultCode == ResultCode.PlayerWithRaiseCanNotBeSoldOrSacked)
                                                            {
                                                                await Popup("Can't list yet", $"You must first reset the wage raise of this player");
                                                            }
                                                            else if (response.ResultCode == ResultCode.SquadWouldLoseTooManyPlayersIfListingsSell)
                                                            {
                                                                await Popup("Squad near min size", "Your squad size would drop below the minimum allowed if your currently listed players sell.");
                                                            }
                                                            else if (response.ResultCode == ResultCode.PlayerCanNotBeResoldYet)
                                                            {
                                                                await Popup("Can't resell yet", $"This player was recently bought and cannot be resold before {DateTime.Now.AddHours(response.ResellCooldownInHours).AddSeconds(5).ShortDateTime()}");
                                                            }
                                                            else if (response.ResultCode == ResultCode.PlayerLegendCannotBeSoldOrSacked)
                                                            {
                                                                await Popup("Grave mistake prevented", "This legend cannot be sold");
                                                            }
                                                            else if (response.ResultCode == ResultCode.PlayerRatingIsTooLowForMarket)
                                                            {
                                                                // Club info is reloaded first so the message shows
                                                                // the current minimum rating for listing.
                                                                await UpdateClubInfo();

                                                                await Popup("Skill too low", $"Players with a skill below {ClubInfo?.MinRatingToListOnMarket} can not be listed on the market");
                                                            }
                                                            else if (await ContinueWithAsync(response, true))
                                                            {
                                                                await UpdateClubInfo();

                                                                await App.PeriodicRefreshService.RunNow("PeriodicPlayerListRefresh");


                                                                await Toolkit.CloseAllPopupsAsync();

                                                                // The logged message includes the listing fee
                                                                // percent from the shared constants.
                                                                await App.MessageService.AddMessageAsync($"You listed {player.FullName} for sale at {priceLong.ShortNum()}{Environment.NewLine}The {SharedConsts.Market.ListForSaleCostPercentOfPrice}% listing fee has been paid.");

                                                                Toolkit.UnFavoritePlayer(player.Guid);

                                                                await PopupSuccess(player.FullName + " has been listed on the market for " + priceLong.ShortNum());
                                                            }
                                                        }, "Perfect!");
                                                   }, 1500);


            // Advice label shown only for a low skill 9; otherwise an empty placeholder keeps the
            // layout.
            View lblChangeVal = listable ? Placeholder : RedLabel("It might be hard to sell players very low on " + PlayerViewBuilder.GetSkillName(9).ToLowerSafe() + ". " + $"Consider raising it to {75}+ in the Spa.").AirAboveBig();

            var stackButtons = StackHorizontal.Add(btnBack.AirRightTiny(), btnPostForSale.AirLeftTiny());

            var view = StackVertical.Add(BigHeaderLabel("List " + player.ShortenedName + " for sale"),
                                                CreamLabel("Pricing recommendation").UpperSmall(),
                                                VeryLightGrayLabel("Minimum price: " + minListingPrice.ShortNum()),
                                                GreenLabel("Suggested price: " + suggestedPrice.ShortNum()),
                                                VeryLightGrayLabel("Maximum price: " + maxListingPrice.ShortNum()),
                                                BigAir,
                                                CreamLabel("Market listing fee").UpperSmall(),
                                                Label($"{SharedConsts.Market.ListForSaleCostPercentOfPrice}% of chosen price"),
                                                Label("Non-refundable").Bold(),
                                                BigAir,    
                                                CreamLabel("Listing duration").UpperSmall(),
                                                Label($"{48} hours"),
                                                lblChangeVal,
                                                lblChosenPrice.AirAboveBig(),
                                                sliderListingPrice,
                                                stackButtons.AirAboveHuge());

            var popup = view.ToPopup();

            await Popup(popup);
        }

        /// <summary>
        /// Opens a price entry popup on the UI thread; does nothing without a slider.
        /// </summary>
        void InputListingPriceManually(Slider sliderListingPrice, long minPrice, long maxPrice)
        {
            Uif(async () =>
            {
                if (sliderListingPrice == null)
                    return;

                var entryListingPrice = Entry("E.g. 100 000, 650k or 12.5m", returnType: ReturnType.Done);

                // A parsed price is applied only when it falls within min and max, so the slider's
                // change handler then updates the label and the stored ratio; empty, unparseable
                // or out-of-range input is dropped without a message, and the popup closes in
                // every case.
                Action confirm = () =>
                                 {
                                     if (entryListingPrice.Text.DefaultTo(string.Empty).Trim().IsNotEmpty())
                                     {
                                         var priceLong = TryParsePriceText(entryListingPrice.Text);

                                         if (priceLong >= minPrice && priceLong <= maxPrice)
                                         {
                                             sliderListingPrice.Value(priceLong);
                                         }
                                     }

                                     Toolkit.CloseLastPopupAsync();
                                 };

                var btnCancel = Button("Cancel", () => Toolkit.CloseLastPopupAsync(), 1500).Red();
                var btnConfirm = Button("Proceed", confirm, 1500).Green();


                var stackButtons = StackHorizontal.Add(btnCancel.AirRightTiny(), btnConfirm.AirLeftTiny());


                var stack = StackVertical.Add(BigHeaderLabel("Enter listing price"), entryListingPrice.AirBelowBig(), stackButtons)
                                        .ToPopup();

                await Popup(stack);

                // Focus is requested 250 ms after the popup call returns.
                await Task.Delay(250);

                entryListingPrice.Focus();
            });
        }

        /// <summary>
        /// Turns text such as "650k", "12.5m" or "100 000" into a whole number; input that can't be
        /// read gives 0.
        /// </summary>
        public long TryParsePriceText(string priceStr)
        {
            try
            {
                // Lowercases, drops trailing dots and commas and removes spaces, so "100 000"
                // becomes "100000".
                priceStr = priceStr.DefaultTo(string.Empty).ToLower().TrimEnd('.', ',').Trim().ReplaceSafe(" ", string.Empty);

                // Multiplier set by the first suffix found, in the order k, m, b: "650k" uses
                // 1,000 and "12.5m" uses 1,000,000.
                int m = priceStr.Contains("k") || priceStr.Contains("K") ? 1000 : priceStr.Contains("m") || priceStr.Contains("M") ? 1000000 : priceStr.Contains("b") || priceStr.Contains("B") ? 1000000000 : 1;

                // All suffix letters are removed before the number is read.
                priceStr = priceStr.ReplaceSafe("m", string.Empty).ReplaceSafe("M", string.Empty);
                priceStr = priceStr.ReplaceSafe("b", string.Empty).ReplaceSafe("B", string.Empty);
                priceStr = priceStr.ReplaceSafe("k", string.Empty).ReplaceSafe("K", string.Empty);

                priceStr = priceStr.DefaultTo(string.Empty).TrimEnd('.', ',').Trim().ReplaceSafe(" ", string.Empty);

                // Tries the text as is in the current culture, then with dots turned to commas,
                // then commas to dots; in a comma-decimal culture "12.5" fails first and "12,5"
                // then reads as 12.5. If all three fail, TryParse leaves tmp at 0 and the
                // multiplier is skipped.
                if (double.TryParse(priceStr, NumberStyles.Float, CultureInfo.CurrentCulture, out var tmp) || double.TryParse(priceStr.ReplaceSafe(".", ","), NumberStyles.Float, CultureInfo.CurrentCulture, out tmp) || double.TryParse(priceStr.ReplaceSafe(",", "."), NumberStyles.Float, CultureInfo.CurrentCulture, out tmp))
                {
                    tmp *= m;
                }

                // The result is clamped to the long range before conversion.
                if (tmp > long.MaxValue)
                    tmp = long.MaxValue;
                else if (tmp < long.MinValue)
                    tmp = long.MinValue;

                // Convert.ToInt64 rounds to the nearest whole number, so "12.5m" returns
                // 12,500,000.
                return Convert.ToInt64(tmp);
            }
            catch
            {
                // Any exception while parsing gives 0, which the caller's range check then
                // rejects.
                return 0;
            }
        }
    }
}
