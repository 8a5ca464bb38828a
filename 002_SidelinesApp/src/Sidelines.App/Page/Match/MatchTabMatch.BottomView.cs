/*
 * Switches the page's bottom area between a player-position view and a match-stats frame, builds a
 * match-preferences popup backed by Pref settings, and animates the spectator count label.
 * ShowSelectedBottomViewAsync is the single path that picks and shows a bottom view.
 * ToggleBottomViewAsync flips either the stored preference or a post-match override before calling
 * it. The shared flag _isCurrentlyUpdatingBottomView makes overlapping updates drop out instead of
 * queuing. Control changes are pushed to the main thread through
 * MainThread.InvokeOnMainThreadAsync, and pacing uses Task.Delay.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Sidelines.App.DisplayManager.Match;
using Sidelines.App.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using static Xamarin.Forms.GridLength;
using static Sidelines.App.Extensions.FluentExt;
using Grid = Sidelines.App.Domain.Controls.ElroFenGrid;
using Xfg = Sidelines.App.Extensions.FluentExt;

// ReSharper disable CompareOfFloatsByEqualityOperator

namespace Sidelines.App.Page.Match
{
    public partial class MatchTabMatch : Base.ElroFenContentPage
    {
        /// <summary>
        /// The choice of view comes from overrideShowPlayerView when it is non-null, otherwise from
        /// Pref.IsMatchPlayerViewSelected. The spinner runs only for manual toggles, so automatic
        /// refreshes update silently.
        /// </summary>
        private async Task ShowSelectedBottomViewAsync(
            bool isManualPlayerViewToggle = true,
            bool forcePlayerViewRender = false,
            bool shouldWaitForPlayerViewLoading = true,
            bool? overrideShowPlayerView = null)
        {
            // A call arriving while another is still running returns at once, so that later
            // request is lost rather than queued.
            if (_isCurrentlyUpdatingBottomView)
            {
                return;
            }

            _isCurrentlyUpdatingBottomView = true;
            // The finally block clears the flag even when an awaited step throws; without it every
            // later call would return early forever.
            try
            {
                if (isManualPlayerViewToggle)
                {
                    await SpinnerStartAsync("Reconfiguring...");
                }

                // A non-null override wins over the stored preference, e.g. an override of false
                // shows the stats frame even when Pref selects the player view.
                if (overrideShowPlayerView ?? Pref.IsMatchPlayerViewSelected)
                {
                    // Both operands are evaluated because of the non-short-circuit &. When waiting
                    // is allowed, this polls every 50 ms until _dmPos exists and reports
                    // initialized.
                    if (_dmPos?.IsInitialized != true & shouldWaitForPlayerViewLoading)
                    {
                        while (_dmPos?.IsInitialized != true)
                        {
                            await Task.Delay(50);
                        }
                    }

                    // When waiting was skipped and loading has not finished, neither view is shown
                    // and the current one stays on screen.
                    if (_dmPos?.IsInitialized == true)
                    {
                        // The player view is refreshed before its frame is made visible, so it
                        // appears with current data.
                        _dmPos.UpdatePlayerView(forcePlayerViewRender);

                        await MainThread.InvokeOnMainThreadAsync(() =>
                        {
                            _presenterBottomView.Show(_playerViewWrapperFrame);
                        });
                    }
                }
                else
                {
                    await MainThread.InvokeOnMainThreadAsync(() =>
                    {
                        _presenterBottomView.Show(_frameMatchStats);
                    });
                }

                if (isManualPlayerViewToggle)
                {
                    await SpinnerStopAsync();
                }
            }
            finally
            {
                _isCurrentlyUpdatingBottomView = false;
            }
        }

        /// <summary>
        /// With no post-match override, the stored preference is flipped and reused. With an
        /// override, its negation is shown and then stored, so calls alternate: an override of true
        /// shows stats and becomes false, and the next call shows the player view.
        /// </summary>
        private async void ToggleBottomViewAsync()
        {
            if (_overrideShouldShowPlayerViewPostMatch == null)
            {
                Pref.IsMatchPlayerViewSelected = !Pref.IsMatchPlayerViewSelected;
            }

            await ShowSelectedBottomViewAsync(
                forcePlayerViewRender: true,
                overrideShowPlayerView: _overrideShouldShowPlayerViewPostMatch == null ? null : !_overrideShouldShowPlayerViewPostMatch);

            if (_overrideShouldShowPlayerViewPostMatch != null)
            {
                _overrideShouldShowPlayerViewPostMatch = !_overrideShouldShowPlayerViewPostMatch;
            }
        }

        /// <summary>
        /// Premium raises the slider's upper bound from 200 to 500 percent.
        /// </summary>
        private int GetMyMaxMatchSpeed() => DmClubInfo.HasPremium ? 500 : 200;

        private async Task OnCogClicked()
        {
            var popup = BuildPopupContainer();

            popup.Add(BigHeaderLabel("Match preferences"));

            var maxSpeed = GetMyMaxMatchSpeed();

            // The stored speed is clamped into the slider range, e.g. a stored 350 without premium
            // opens at 200.
            var matchSpeed = Pref.MatchSpeed.AtLeast(25).AtMost(maxSpeed);

            // This label is hidden only when the max speed falls in 401 to 500, so premium users
            // (500) do not see it and others (200) do.
            var premiumSpeedInfoLabel = LabelFromSpans(
                Span("Premium\u00A0")
                    .LinkColor()
                    .MakeClickable(PopupPremiumInfo),
                SpanPremium(),
                Span("\u00A0\u00A0increases max speed to "),
                Span($"{500}%").Orange()).AirAboveSmall().ShowWhen(!GetMyMaxMatchSpeed().IsBetween(401, 500));

            var lblMatchSpeedPct = Label($"{matchSpeed}%");

            // The first lambda relabels on every change; the last stores the value truncated to
            // int and reapplies the base match speed.
            var sliderMatchSpeed = Slider(
                args => lblMatchSpeedPct.Text = $"{args.NewValue}%",
                25,
                maxSpeed,
                matchSpeed,
                value => { Pref.MatchSpeed = (int)value; UpdateBaseMatchSpeed(); });

            popup.Add(Grid(Star)
                .AirBelowBig()
                .AddRow()
                .Add(StackHorizontal.Add(
                        Label("Match speed").AirRight(),
                        lblMatchSpeedPct)
                    .HorizCenter())
                .AddRow()
                .Add(premiumSpeedInfoLabel.HorizCenter().TextHorizCenter())
                .AddRow()
                .Add(sliderMatchSpeed));

            // Opacity is stored as a fraction from 0 to 0.5 and shown as a percentage, e.g. 0.25
            // displays as "25.0%" and the slider starts at 25.
            var lblArrowOpacityPct = Label($"{Pref.MatchPlayerViewArrowOpacity * 100:N1}%");

            var sliderArrowOpacity = Slider(
                    args => lblArrowOpacityPct.Text = $"{args.NewValue}%",
                    0,
                    50,
                    Pref.MatchPlayerViewArrowOpacity * 100,
                    value => Pref.MatchPlayerViewArrowOpacity = value / 100
            );

            popup.Add(Grid(Star)
                .AirBelowHuge()
                .AddRow()
                .Add(StackHorizontal.Add(
                        Label("Player view arrow opacity").AirRight(),
                        lblArrowOpacityPct)
                    .HorizCenter())
                .AddRow()
                .Add(sliderArrowOpacity));

            popup.Add(StackHorizontal.AirBelowSmall().Add(
                Checkbox(Pref.EnableGoalVibration,
                    args => Pref.EnableGoalVibration = args.Value),
                Label("Enable goal vibrations")
                    .VertiCenter()));

            popup.Add(StackHorizontal.AirBelowSmall().Add(
                Checkbox(Pref.DisableGoalFlashing,
                    args => Pref.DisableGoalFlashing = args.Value),
                Label("Disable goal flashing")
                    .VertiCenter()));

            popup.Add(StackHorizontal.AirBelowSmall().Add(
                Checkbox(Pref.PostMatchShowFullScorerLists, args => Pref.PostMatchShowFullScorerLists = args.Value),
                Label("Post-match: show full scorer lists")
                    .VertiCenter()));

            popup.Add(StackHorizontal.AirBelowSmall().Add(
                Checkbox(Pref.PostMatchLeaveTheLightsOn, args => Pref.PostMatchLeaveTheLightsOn = args.Value),
                Label("Post-match: leave the lights on")
                    .VertiCenter()));

            // The rules button is added only if the tactics page appears in time; its rules are
            // loaded once here, not when the button is pressed.
            var result = await Toolkit.WaitFor(() => App.Page.SquadTabTactics != null, "Tactics page not null");

            if (result)
            {
                var validRules = App.Page.SquadTabTactics.LoadValidRules();

                popup.Add(Button(
                        "Edit match rules",
                        () =>
                        {
                            GradientFixToolTutorial(validRules);
                        })
                    .AirAbove());
            }

            await Popup(popup);
        }

        /// <summary>
        /// For live matches the label counts up before showing the exact figure; replays and
        /// spectated matches skip straight to it.
        /// </summary>
        private async void SetAttendanceNumber(int number, short ticketPrice)
        {
            if (!_isReplay && !_isSpectating)
            {
                double fac = 0.025; // factor shrinking speed
                // The step is max(0.002, fac) and fac shrinks by 2% per pass, so the count slows
                // toward the end. For 1000 spectators the first passes show 10, then 35.
                for (double mp = 0.01; mp < 1; mp += Math.Max(0.002, fac)) // multiplier 
                {
                    fac *= 0.98;
                    var displayedSpectators = Math.Ceiling(number * Math.Min(1, mp)).ToInt();
                    await MainThread.InvokeOnMainThreadAsync(
                        () => _lblNumSpectators.Text = displayedSpectators.NiceNumber() + " spectators");
                    await Task.Delay(2);
                }
            }

            var spectatorsText = number.NiceNumber() + " spectators";

            // The loop stops before the multiplier reaches 1, so the exact total is written here.
            Uif(() => { _lblNumSpectators.Text = spectatorsText; });

            // With a paid ticket, the label fades to ticket revenue after 2 s and back to the
            // spectator count 3 s later.
            if (ticketPrice > 0)
            {
                await Task.Delay(2000);

                await MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    await _lblNumSpectators.FadeToAsync(0, StandardFadeTime);
                    _lblNumSpectators.Text = "Ticket sales " + (number * ticketPrice).ShortNum();
                    await _lblNumSpectators.FadeToAsync(1, StandardFadeTime);
                });

                await Task.Delay(3000);

                await MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    await _lblNumSpectators.FadeToAsync(0, StandardFadeTime);
                    _lblNumSpectators.Text = spectatorsText;
                    await _lblNumSpectators.FadeToAsync(1, StandardFadeTime);

                    // Once the page has finished fading out, the label settles at half opacity
                    // instead of full.
                    if (_isDoneFadingOut)
                    {
                        await _lblNumSpectators.FadeToAsync(0.5, RegularFadeOutTimeMs);
                    }
                });
            }
        }
    }
}
