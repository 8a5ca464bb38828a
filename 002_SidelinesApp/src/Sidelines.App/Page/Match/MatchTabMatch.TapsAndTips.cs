/*
 * Shows match-tab popups: an animated division-rank popup, a rules popup and a premium info box,
 * plus a slider handler that shows a percentage. TapDivision waits until open popups have closed,
 * shows a label starting at the home or away division rank, steps it one place at a time toward
 * the team's own rank, appends the division, then closes every popup.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AppCenter.Crashes;
using Microsoft.Extensions.Logging;
using MvvmHelpers;
using MvvmHelpers.Interfaces;
using Plugin.InAppBilling;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Sidelines.App.Extensions;
using Sidelines.App.Page.Base;
using Sidelines.App.Service;
using Sidelines.Shared;
using Sidelines.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Button = Xamarin.Forms.Button;
using Color = Xamarin.Forms.Color;
using ContentPage = Xamarin.Forms.ContentPage;
using Grid = Xamarin.Forms.Grid;
using Picker = Xamarin.Forms.Picker;
using Point = System.Drawing.Point;
using Point2D = Xamarin.Forms.Point;
using Rectangle = System.Drawing.Rectangle;

namespace Sidelines.App.Page.Match
{
    public partial class MatchTabMatch : ElroFenContentPage
    {
        private async Task TapDivision()
        {
            var myRank = Data?.MyTeam?.Rank ?? 0;

            // Unranked teams (a missing rank counts as 0) and tournament, weekly or friendly
            // matches get no popup.
            if (Toolkit == null
                || _match == null
                || _match.IsTournamentMatch
                || _match.IsWeekly
                || _match.IsFriendly
                || myRank < 1
                || ClubInfo == null)
            {
                return;
            }

            var displayedRank = _match.IsPlayingAtHome ? _match.HomeDivisionRank : _match.AwayDivisionRank;
            if (displayedRank < 1)
            {
                return;
            }

            var lblLeaguePos = BigHeaderLabel($"#{displayedRank}", new Thickness(10)).Cream();

            var popupRows = BuildPopupContainer().Add(
                BigHeaderLabel(ClubInfo.TeamName, new Thickness(5)).HorizCenter(),
                lblLeaguePos);

            await Toolkit.WaitUntilAllPopupsClosed();

            await Popup(popupRows);

            await Task.Delay(150);

            // Clamped to at least 1 so the divisions below never divide by zero.
            var placesDiff = Math.Abs(displayedRank - myRank).AtLeast(1);
            var divisionText = $"D{ClubInfo.DivisionId}";

            // A gap of 300 or more places skips the animation and jumps straight to the final
            // rank.
            if (placesDiff < 300)
            {
                var hoisting = (myRank > displayedRank ? 1 : -1);
                // Integer maths, for example 30 places gives 750/30 = 25 ms, and 100 places gives
                // 7 ms, then 7 / (100/10) = 0, which the delay raises to 1 ms.
                var delayAnimation = (750 / placesDiff).AtLeast(2).AtMost(25);

                if (placesDiff > 50)
                {
                    delayAnimation /= placesDiff / 10;
                }

                // The label shows the value before each step, so the final rank only appears in
                // the update after the loop.
                while (displayedRank != myRank)
                {
                    await MainThread.InvokeOnMainThreadAsync(() => lblLeaguePos.FormattedText = $"#{displayedRank}");
                    displayedRank = displayedRank + hoisting;
                    await Task.Delay(delayAnimation.AtLeast(1));

                    var diff = Math.Abs(displayedRank - myRank);

                    // The last ten steps slow down: the extra pause grows as the remaining gap
                    // shrinks.
                    if (diff <= 10)
                    {
                        await Task.Delay((RegularFadeOutTimeMs - diff * 5).AtLeast(1));
                    }
                }
            }
            else
            {
                displayedRank = myRank;
            }

            await MainThread.InvokeOnMainThreadAsync(() => lblLeaguePos.FormattedText = $"#{displayedRank} {divisionText}");

            // just to display the wonderful rank
            await Task.Delay(1000);
            await Toolkit.CloseAllPopupsAsync(false);
        }

        private async void GradientFixToolTutorial(List<MatchRuleVm> validRules)
        {
            await Toolkit.CloseAllPopupsAsync(true);
            await Popup(App.Page.SquadTabTactics.BuildRulesPopup(validRules, true).ToPopup());
        }

        private async void PopupPremiumInfo()
        {
            await PopupPremiumInfoBoxAsync(false);
        }

        private void TapArrowOpacity(object sender, ValueChangedEventArgs args, Label lblArrowOpacityPct)
        {
            // The value is formatted with one decimal, so a slider value of 42.35 shows as "42.4%
            // ".
            lblArrowOpacityPct.Text = $"{args.NewValue * 0.01 * 100:N1}% ";
        }
    }
}
