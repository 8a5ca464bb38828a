/*
 * Builds and shows a popup with a player's mastery percentage in each of four roles (goalkeeper,
 * defence, midfield, attack, position ids 1 to 4), plus a row of role links. When the viewer owns
 * the player and the action menu is enabled, each role that is not the current one and has at
 * least 95 percent mastery becomes a clickable link that calls SetPlayerRoleAsync with that role's
 * id. For the owner, the popup also gets an explanation and a toggle that shows or hides more
 * information. ShowMeritsTab navigates to the merits tab and then closes every open popup.
 */
using System;
using System.Threading.Tasks;
using Sidelines.App.Domain;
using Sidelines.App.Domain.Controls;
using Sidelines.App.Extensions;
using Sidelines.App.Page.Base;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;

namespace Sidelines.App.Builder
{
    public partial class PlayerViewBuilder : ElroFenContentPage
    {
        async Task ShowRoleMastery(bool isMyPlayer, ViewModels.PlayerVm player, bool showActionMenuForMyPlayer)
        {
            // A role is offered only when all of these hold: the viewer owns the player, the
            // action menu is enabled, the role is not the current PositionId, and its percentage
            // is at least 95. For example, DefPct 96 on a player with PositionId 3 makes
            // showLearnDef true, but PositionId 2 makes it false whatever the percentage.
            var isOnGk = player.PositionId == 1;
            var showLearnGk = isMyPlayer && showActionMenuForMyPlayer &&
                              !isOnGk && player.GkPct >= 95;
            var isOnDef = player.PositionId == 2;
            var showLearnDef = isMyPlayer && showActionMenuForMyPlayer &&
                               !isOnDef && player.DefPct >= 95;
            var isOnMid = player.PositionId == 3;
            var showLearnMid = isMyPlayer && showActionMenuForMyPlayer &&
                               !isOnMid && player.MidPct >= 95;
            var isOnAtt = player.PositionId == 4;
            var showLearnAtt = isMyPlayer && showActionMenuForMyPlayer &&
                               !isOnAtt && player.AttPct >= 95;
            // The colour is link colour for a settable role, cream for the current role, and white
            // otherwise. A settable role can never be the current one, so the current role always
            // shows cream. Only settable links get a click handler, and it passes this role's id.
            var lnkGk = ElroFenLink("Goa", null, true, false, 1000)
                .Color(showLearnGk
                    ? Styling.LinkColor
                    : isOnGk
                        ? Styling.ColorCream
                        : Styling.ColorWhite);
            if (showLearnGk) lnkGk.MakeClickable(async () => await SetPlayerRoleAsync(player, 1));
            var lnkDef = ElroFenLink("Def", null, true, false, 1000)
                .Color(showLearnDef
                    ? Styling.LinkColor
                    : isOnDef
                        ? Styling.ColorCream
                        : Styling.ColorWhite);
            if (showLearnDef) lnkDef.MakeClickable(async () => await SetPlayerRoleAsync(player, 2));
            var lnkMid = ElroFenLink("Mid", null, true, false, 1000)
                .Color(showLearnMid
                    ? Styling.LinkColor
                    : isOnMid
                        ? Styling.ColorCream
                        : Styling.ColorWhite);
            if (showLearnMid) lnkMid.MakeClickable(async () => await SetPlayerRoleAsync(player, 3));
            var lnkAtt = ElroFenLink("Att", null, true, false, 1000)
                .Color(showLearnAtt
                    ? Styling.LinkColor
                    : isOnAtt
                        ? Styling.ColorCream
                        : Styling.ColorWhite);
            if (showLearnAtt) lnkAtt.MakeClickable(async () => await SetPlayerRoleAsync(player, 4));

            // The grid has four equal star columns. The header and the name span all cells. The
            // percentage row and the link row both add their cells in the order Gk, Def, Mid, Att,
            // so each percentage lines up with its role link.
            var grd = this
                .Grid(GridLength.Star, GridLength.Star, GridLength.Star, GridLength.Star)
                .AddRow()
                .AddToAllCells(BigHeaderLabel("Role mastery"))
                .AddRow()
                .AddToAllCells(SubBigHeaderLabel(player.FullName))
                .AddAirRow(30)
                .AddRow()
                .Add(
                    BigHeaderLabel($@"{player.GkPct}%", new Thickness(0)).Color(GetRoleSkillColor(player.GkPct)).VertiCenter()
                        .AirBelowSmall())
                .Add(
                    BigHeaderLabel($@"{player.DefPct}%", new Thickness(0)).Color(GetRoleSkillColor(player.DefPct)).VertiCenter()
                        .AirBelowSmall())
                .Add(
                    BigHeaderLabel($@"{player.MidPct}%", new Thickness(0)).Color(GetRoleSkillColor(player.MidPct)).VertiCenter()
                        .AirBelowSmall())
                .Add(
                    BigHeaderLabel($@"{player.AttPct}%", new Thickness(0)).Color(GetRoleSkillColor(player.AttPct)).VertiCenter()
                        .AirBelowSmall())
                .AddRow()
                .Add(lnkGk.HorizCenter().TextHorizCenter().VertiStart())
                .Add(lnkDef.HorizCenter().TextHorizCenter().VertiStart())
                .Add(lnkMid.HorizCenter().TextHorizCenter().VertiStart())
                .Add(lnkAtt.HorizCenter().TextHorizCenter().VertiStart());

            // This uses the same owner and action-menu condition as the learn flags, so the
            // explanation appears exactly when links can be clickable.
            if (isMyPlayer && showActionMenuForMyPlayer)
            {
                var lblAction = Label(
                    $"{player.FirstNameOrAlias} may learn a new role by playing matches in that role.{Environment.NewLine}{Environment.NewLine}Roles he's achieved at least {Styling.LearnRolePct95Pct}% mastery of can be set as his primary role.");
                // The label starts both hidden and invisible. Only the toggle below makes it
                // visible again.
                var lblMoreInformation =
                    Label(
                            $"The selected primary role is displayed in lists like Roster and Market, and is used when choosing a substitute for a player injured during match.{Environment.NewLine}{Environment.NewLine}Match performance is not affected by what role is set as the primary.")
                        .Hide().Invisible();
                var lnkShowMoreInformation = InfoLabelMvm(out var lblShowMoreInformation, out _, "info-circle", null, 0, 2, 0);
                lblShowMoreInformation.Color(Styling.LinkColor).Text = "More information";
                // Each tap flips the label's visibility. The link text then changes to match the
                // new state: an up arrow with "Hide information" while it is shown, and a down
                // arrow with "More information" while it is hidden.
                lnkShowMoreInformation.MakeClickable(() =>
                {
                    lblMoreInformation.IsVisible = !lblMoreInformation.IsVisible;
                    lblShowMoreInformation.Text = lblMoreInformation.IsVisible
                        ? $"Hide information {'\u2191'.ToString()}"
                        : $"{'\u2193'.ToString()} More information";
                });
                grd
                    .AddAirRow(30)
                    .AddRow()
                    .AddToAllCells(lblAction.HorizCenter().TextHorizCenter())
                    .AddAirRow(20)
                    .AddRow()
                    .AddToAllCells(lnkShowMoreInformation.HorizCenter())
                    .AddRow()
                    .AddToAllCells(lblMoreInformation.HorizCenter().TextHorizCenter());
            }

            // The grid is finished, including the optional owner rows, before it is turned into a
            // popup and awaited.
            await Popup(grd.ToPopup());
        }

        async Task ShowMeritsTab()
        {
            // Navigation is awaited first, and the popups are closed only after it completes.
            await App.Page.MeritsTabInProgress.NavigateTo(true, true);
            await Toolkit.CloseAllPopupsAsync(false);
        }
    }
}
