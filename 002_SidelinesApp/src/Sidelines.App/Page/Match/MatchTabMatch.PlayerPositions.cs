/*
 * Builds the match page's player-position view, one for each side, showing the team in possession
 * as rows of players from attack to goalkeeper. The formation's line sizes split players into
 * goalkeeper, defender, midfielder and attacker rows by shirt number. Each player cell binds its
 * text, colours and dribble hint to properties on _dmPos, named by DmPlayerPositions for the side
 * and shirt. The rows sit over a large faint arrow, and the finished layout is handed to the home
 * or away view on the main thread. SetDisplayedPlayerView then shows one of the two.
 */
using Sidelines.App.Domain;
using Sidelines.App.Domain.Controls;
using Sidelines.App.DisplayManager.Match;
using Sidelines.App.Extensions;
using Sidelines.App.Page.Base;
using Sidelines.ViewModels;
using Sidelines.ViewModels.InitData;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Sidelines.App.Page.Match
{
    public partial class MatchTabMatch : ElroFenContentPage
    {
        #region ========================================================================================================
        #region                                       ========== GLOBAL MANIP ==========
        #region ================================================================================ SUPER OVERRIDE

        /// <summary>
        /// Disposal runs on every disappearance of the page, not only when it is finally removed.
        /// </summary>
        protected override void OnDisappearing()
        {
            Dispose();
        }

        #endregion ============================================================================ SUPER OVERRIDE
        #region ================================================================================ FORMATION
        /// <summary>
        /// An unknown id falls back to the first formation, so the result is null only when the
        /// formation list is empty.
        /// </summary>
        FormationVm GetFormation(
            int formationId)
        {
            return InitData.Formations.FirstOrDefault(f => f.Id == formationId) ?? InitData.Formations.FirstOrDefault();
        }

        /// <summary>
        /// Rows are added from top to bottom, and the order differs by side. For home, the rows run
        /// away goalkeeper, then home attackers, midfielders, defenders and the home goalkeeper.
        /// For away, they run home goalkeeper, then away defenders, midfielders, attackers and the
        /// away goalkeeper.
        /// </summary>
        async Task CreatePlayerPosStackAsync(
             bool isHome,
             FormationVm formation)
        {
            var playerGrid = StackVertical;

            if (isHome)
            {
                // The top goalkeeper row is always built with isHome false, which gives it the
                // bottom margin and the exchange and more-info controls in CreatePlayerFrameGrid.
                // The bottom goalkeeper row is always built with true, which gives it the top
                // margin and orange border.
                playerGrid.Add(CreatePlayerFrameGrid(false, _match.AwayPlayers.Where(p => IsRosterNoGoalKeeper(p.Shirt)).ToList(), isGk: true));

                // A null formation makes every outfield filter return false, so these rows become
                // empty grids.
                playerGrid.Add(CreatePlayerFrameGrid(true, _match.HomePlayers.Where(p => IsRosterNoAttacker(p.Shirt, formation)).ToList()).HorizCenter().MarginTop(
                    PlayerGridMarginBetweenLines));
                playerGrid.Add(CreatePlayerFrameGrid(true, _match.HomePlayers.Where(p => IsRosterNoMidfielder(p.Shirt, formation)).ToList()).HorizCenter().MarginTop(
                    PlayerGridMarginBetweenLines));
                playerGrid.Add(CreatePlayerFrameGrid(true, _match.HomePlayers.Where(p => IsRosterNoDefender(p.Shirt, formation)).ToList()).HorizCenter().MarginTop(
                    PlayerGridMarginBetweenLines));
                playerGrid.Add(CreatePlayerFrameGrid(true, _match.HomePlayers.Where(p => IsRosterNoGoalKeeper(p.Shirt)).ToList(), isGk: true).HorizCenter().MarginTop(
                    PlayerGridMarginBetweenLines));
            }
            else
            {
                playerGrid.Add(CreatePlayerFrameGrid(false, _match.HomePlayers.Where(p => IsRosterNoGoalKeeper(p.Shirt)).ToList(), isGk: true));

                // Reverse flips the left-to-right order of each away outfield row.
                playerGrid.Add(CreatePlayerFrameGrid(false, _match.AwayPlayers.Where(p => IsRosterNoDefender(p.Shirt, formation)).Reverse().ToList()).HorizCenter().MarginTop(
                    PlayerGridMarginBetweenLines));
                playerGrid.Add(CreatePlayerFrameGrid(false, _match.AwayPlayers.Where(p => IsRosterNoMidfielder(p.Shirt, formation)).Reverse().ToList()).HorizCenter().MarginTop(
                    PlayerGridMarginBetweenLines));
                playerGrid.Add(CreatePlayerFrameGrid(false, _match.AwayPlayers.Where(p => IsRosterNoAttacker(p.Shirt, formation)).Reverse().ToList()).HorizCenter().MarginTop(
                    PlayerGridMarginBetweenLines));
                playerGrid.Add(CreatePlayerFrameGrid(true, _match.AwayPlayers.Where(p => IsRosterNoGoalKeeper(p.Shirt)).ToList(), isGk: true).HorizCenter().MarginTop(
                    PlayerGridMarginBetweenLines));
            }

            var lblArrows = VeryLightGrayLabel("\uF102").FaSolid().Opacity(.175).FontSize(250).HorizCenter().VertiCenter();
            // The arrow is turned 180 degrees for the away view so it points the other way.
            lblArrows.Rotation = isHome ? 0 : 180;

            // The player stack goes into the same cell after the arrow, so it is drawn on top of
            // it.
            var wrapperGridFrame = Grid(GridLength.Star).AddRow().Add(lblArrows).AddToPrevCell(playerGrid);

            // The arrow label is kept in a field next to the view that receives the layout, and
            // both are set on the main thread.
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                if (isHome)
                {
                    _lblPlayerViewArrowHome = lblArrows;
                    _playerViewHome.SetContent(wrapperGridFrame);
                }
                else
                {
                    _lblPlayerViewArrowAway = lblArrows;
                    _playerViewAway.SetContent(wrapperGridFrame);
                }
            });
        }

        /// <summary>
        /// Goalkeepers get a single text button, while outfield players get a round marker with a
        /// name underneath.
        /// </summary>
        ElroFenGrid CreatePlayerCircleAndName(
            bool isHome,
            TinyMatchPlayerVm player,
            int numPlayersSharingWidth,
            bool isGk = false)
        {
            if (isGk)
            {
                // The click handler passes shirt 1, which matches the shirt number that
                // IsRosterNoGoalKeeper treats as the goalkeeper.
                var gkButton = ElroFenLinkMvm(() => OnPlayerClickedAsync(1, isHome))
                    .UpperSmall().HorizCenter().TextHorizCenter().VertiCenter()
                    .MapText(DmPlayerPositions.GetPlayerNamePropName(isHome, player.Shirt), _dmPos)
                    .MapColor(DmPlayerPositions.GetBackgroundColorPropName(isHome, player.Shirt), _dmPos)
                    .WrapInShadow(6, .1, 1, 1, Styling.ColorWhite);

                return Grid(GridLength.Star).AddRow().Add(gkButton);
            }

            const double MIN_GRID_WIDTH = 50;

            // The side margin shrinks as the row fills, and rows with fewer than three players are
            // treated as three. For example, four players give 50 / 4 = 12.5, while one or two
            // players give 50 / 3 ≈ 16.7.
            double radius = (MIN_GRID_WIDTH / numPlayersSharingWidth.AtLeast(3));

            var playerGrid = Grid(GridLength.Auto).MarginLeft(radius).MarginRight(radius).MakeClickable(() => OnPlayerClickedAsync(player.Shirt, isHome));

            var circle = Frame(99, content: Label("", null, false, default, true).Color(Styling.ColorBlack).HorizCenter().TextHorizCenter().VertiCenter()
                        .MapText(DmPlayerPositions.GetPlayerPositionPropName(isHome, player.Shirt), _dmPos), backgroundColor: Styling.ColorBlack)
                        .AirBelowTiny()
                        .MapBgColor(DmPlayerPositions.GetBackgroundColorPropName(isHome, player.Shirt), _dmPos);

            // Width and height are set to the same value so the frame is square.
            circle.HeightRequest = circle.WidthRequest = 37.5; 

            var name = Label().HorizCenter().TextHorizCenter().VertiCenter().UpperSmall()
                        .MapText(DmPlayerPositions.GetPlayerNamePropName(isHome, player.Shirt), _dmPos);

            // The placeholder text is replaced by the binding. The label shares the marker's cell
            // and shows only while its bound visibility property is true.
            var dribbleTarget = Label("-- player dribbles this direction --", null, false, default, true).VertiCenter().FullHorizCenter()
                    .Smaller().UpperSmall().Color(Styling.ColorBlack).MarginBottom(.5)
                    .MapText(DmPlayerPositions.GetPlayerDribbleTargetPropName(isHome, player.Shirt), _dmPos)
                    .MapVisible(DmPlayerPositions.GetPlayerDribbleTargetIsVisiblePropName(isHome, player.Shirt), _dmPos);

            // Row one holds the marker with the dribble label over it, and row two holds the
            // shadowed name.
            var vertLabels = playerGrid.AddRow()
                .Add(circle).AddToPrevCell(dribbleTarget);

            vertLabels.AddRow().Add(name.WrapInShadow(4, .3, 1, 1));

            return playerGrid;
        }

        #endregion ============================================================================ GLOBAL MANIP
        #endregion                                    ========== GLOBAL MANIP ==========
        #region ================================================================================ INIT VIEWS


        #endregion ============================================================================ INIT VIEWS
        #region ================================================================================ LAYOUT VIEWS

        void SetDisplayedPlayerView(
            bool isHome)
        {
            // Exactly one of the two views is visible after this runs.
            Uif(() =>
            {
                _playerViewHome.ShowWhen(isHome);
                _playerViewAway.ShowWhen(!isHome);
            });
        }
        #endregion ============================================================================ LAYOUT VIEWS
        #endregion ==================================================================================================


        #region ========================================================================================================
        #region                                       ========== LOCAL MANIP ==========
        #region ================================================================================ FORMATIONS
        /// <summary>
        /// The goalkeeper is shirt 1 whatever the formation.
        /// </summary>
        bool IsRosterNoGoalKeeper(
            int rosterNo)
            => rosterNo == 1;

        bool IsRosterNoDefender(
            int rosterNo,
            FormationVm formation)
        {
            if (formation == null)
            {
                return false;
            }

            int previousNumPlayersInLine = formation.NumGoalkeepers;
            // Defenders take the shirts right after the goalkeepers; with 1 goalkeeper and 4
            // defenders, that is shirts 2 to 5.
            return rosterNo > previousNumPlayersInLine && rosterNo <= previousNumPlayersInLine + formation.NumDefenders;
        }

        bool IsRosterNoMidfielder(
            int rosterNo,
            FormationVm formation)
        {
            if (formation == null)
            {
                return false;
            }

            // With 1 goalkeeper, 4 defenders and 4 midfielders, midfielders are shirts 6 to 9.
            int previousNumPlayersInLine = formation.NumGoalkeepers + formation.NumDefenders;
            return rosterNo > previousNumPlayersInLine && rosterNo <= previousNumPlayersInLine + formation.NumMidfielders;
        }

        bool IsRosterNoAttacker(
            int rosterNo,
            FormationVm formation)
        {
            if (formation == null)
            {
                return false;
            }

            int previousNumPlayersInLine = formation.NumGoalkeepers + formation.NumDefenders + formation.NumMidfielders;
            // In the same 4-4-2 example, attackers are shirts 10 and 11. Shirts above the total of
            // all lines match no row.
            return rosterNo > previousNumPlayersInLine && rosterNo <= previousNumPlayersInLine + formation.NumAttackers;
        }

        #endregion ============================================================================ FORMATIONS
        #region ================================================================================ NAV

        ElroFenGrid CreatePlayerFrameGrid(
            bool isHome,
            List<TinyMatchPlayerVm> players,
            bool isGk = false)
        {
            // An empty list yields an empty star grid, so the row still takes a slot in the stack.
            if (players.NoItems())
            {
                return Grid(GridLength.Star);
            }

            // A goalkeeper row uses one star column so its cell spans the width, while outfield
            // rows get one auto-sized column per player.
            var cols = new List<GridLength>();

            if (isGk)
            {
                cols.Add(GridLength.Star);
            }
            else
            {
                foreach (var player in players)
                {
                    cols.Add(GridLength.Auto);
                }
            }

            var grid = Grid(cols).AddRow();

            foreach (var player in players)
            {
                // The player count drives the spacing inside CreatePlayerCircleAndName. The 5-unit
                // gap goes below the top goalkeeper and above the bottom goalkeeper, facing the
                // outfield rows.
                grid.Add(CreatePlayerCircleAndName(isHome, player, players.Count, isGk).MarginBottom(isGk && !isHome ? 5 : 0).MarginTop(isGk && isHome ? 5 : 0));
            }

            // The overlays below are stacked into the goalkeeper's cell, which is the grid's only
            // column in this case.
            if (isGk && !isHome)
            {
                // Tapping the link builds a legend that explains each highlight colour used in the
                // player view.
                var moreInfoExchangeButton = MoreInfoLink(() => StackVertical.Add(
                        BigHeaderLabel("Player view"),
                        Label("Displays the players of the team with possession. Names are clickable.").AirBelowBig(),
                        Label("Bright green").Green().UpperSmall(), Label("This player has the ball").AirBelow(),
                        Label("Dark green").UpperSmall().Color(Styling.MoreDimmedColorGreen), Label("The target of a pass, shot or header").AirBelow(),
                        Label("Yellow").UpperSmall().Color(Styling.Yellow), Label("Corner taker").AirBelow(),
                        Label("Purple").UpperSmall().Color(Styling.ColorPurple), Label("Dribble attempt").AirBelow(),
                        Label("Red").Red().UpperSmall(), Label("Effort on goal!").AirBelowBig(),
                        Label("Note: This view does not accurately communicate the distance between players, player movement, or live positions")), null)
                      .MarginTop(0).MarginBottom(5).VertiCenter().AirRightSmall().HorizEnd().Opacity(.4);

                // A faint cream border is aligned to the end of the top goalkeeper's cell.
                grid.AddToPrevCell(
                    CreateBorder(Styling.ColorCream,
                        LayoutOptions.End).Opacity(.15));

                // Both this link and the hitbox-wrapped one below call ToggleBottomViewAsync, and
                // neither uses a click cooldown.
                grid.AddToPrevCell(
                    ElroFenLink("exchange-alt", ToggleBottomViewAsync, true, false, 1000)
                    .Opacity(.4).NoClickCooldown()
                    .VertiCenter().AirLeftSmall().MarginBottom(4).FaSolid());

                grid.AddToPrevCell(
                    CreateHitbox(
                        ElroFenLink("exchange-alt", ToggleBottomViewAsync, true, false, 1000)
                        .Opacity(.4).NoClickCooldown()
                        .VertiCenter().AirLeftSmall().MarginBottom(4).FaSolid(), 25, 20));

                // Added last, the more-info link sits above the other overlays in the cell.
                grid.AddToPrevCell(moreInfoExchangeButton);

            }
            else if (isGk && isHome)
            {
                // The bottom goalkeeper row gets a faint orange border aligned to the start of its
                // cell.
                grid.AddToPrevCell(
                    CreateBorder(Styling.ColorOrange,
                        LayoutOptions.Start).Opacity(.15));
            }

            return grid;
        }
        #endregion ============================================================================ NAV
        #region ================================================================================ NAV
        #endregion ============================================================================ NAV
        #endregion                                    ========== LOCAL MANIP ==========
        #endregion ==================================================================================================


    }
}
