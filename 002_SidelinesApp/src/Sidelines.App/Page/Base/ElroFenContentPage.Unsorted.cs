/*
 * Provides the shared toolkit for pages derived from this class. It covers shortcuts to app-wide
 * services, a temporary notification panel, popups and confirmations, a loading spinner that
 * nested callers can share, navigation and back-button handling, error reporting for server
 * responses, and factories that build styled Xamarin.Forms views. Notifications write into panel
 * views that the constructor creates, serialize on _notifyLock, and hide when a shared expiry time
 * passes. Spinner calls cooperate through Toolkit.ShouldKeepSpinning: an outer operation sets it
 * so that inner SpinnerStopAsync calls leave the dialog open, then clears it before its own final
 * stop. SpinDo chains spinner, request, error handling and continuation through ContinueWithAsync
 * and HandleError.
 */
using Sidelines.ViewModels;
using System.Collections.Generic;
using System.Threading.Tasks;
using Sidelines.App.Domain.Controls;
using Xamarin.Forms;
using System;
using System.Linq;
using Sidelines.ViewModels.InitData;
using Acr.UserDialogs;
using Sidelines.App.Builder;
using Sidelines.App.Domain;
using Sidelines.App.Extensions;
using Sidelines.App.Page.Match;
using System.Diagnostics;
using Sidelines.App.DisplayManager.Global;
using Sidelines.App.Service;
using Xamarin.Essentials;
using static Xamarin.Forms.GridLength;
#pragma warning disable XF0022
namespace Sidelines.App.Page.Base;

public abstract partial class ElroFenContentPage {
    /// <summary>
    /// Every shortcut below reads through AndroidHooks.App on each access, so it reflects what App
    /// holds at that moment rather than a value captured when the page was built.
    /// </summary>
    protected App App => AndroidHooks.App;
    protected Sidelines.App.Service.ApiService Api => App.Api;
    protected Sidelines.App.Service.DataService Data => App.Data;
    protected Sidelines.App.Service.Toolkit Toolkit => App.Toolkit;
    protected Sidelines.App.Service.PreferencesService Pref => App.Pref;
    protected DmClubInfo DmClubInfo => App.DmClubInfo;
    protected DmCustomRating DmCustomRating => App.DmCustomRating;
    /// <summary>
    /// The null-conditional chains make ClubInfo, InitData and Tactics null until the matching data
    /// manager exists and has loaded its object, so callers must check for null.
    /// </summary>
    protected ClubInfoVm ClubInfo => App.DmClubInfo?.ClubInfoObj;
    protected InitDataVm InitData => App.DmInitData?.InitDataObj;
    protected TacticsInfoVm Tactics => App.DmClubInfo?.ClubInfoObj?.Tactics;
    protected Sidelines.App.Service.LocalCache LocalCache => App.LocalCache;
    protected PlayerViewBuilder PlayerViewBuilder => App.PlayerViewBuilder;
    protected ManagerViewBuilder ManagerViewBuilder => App.ManagerViewBuilder;

    /// <summary>
    /// Returns an empty list rather than null when no player data manager exists, so callers such
    /// as GetOrLoadPlayerDataOrShowErrorAsync can query the result directly.
    /// </summary>
    protected async Task<List<PlayerVm>> BuildPlayerListCopyAsync() {
        return App.DmPlayers == null
            ? new List<PlayerVm>()
            : await App.DmPlayers.BuildPlayerListCopyInnerAsync();
    }
}

public partial class ElroFenContentPage {
    public void NotifyDebug(string text, double durationInSeconds = 4) {
    }

    public void NotifyIsUiThread(string logTextPrefix=null) {
    }

    public void NotifyElapsed(Stopwatch watch) {
    }

    /// <summary>
    /// Adds the extension to the current expiry under the lock that Notify uses, so the running
    /// MonitorNotifyPanelLifetime loop keeps polling longer. For example, 3 s left plus 2 gives 5
    /// s. It extends from the old expiry, not from now, so calling it after the panel has already
    /// been cleared does not bring the panel back.
    /// </summary>
    protected async void ExtendNotifyDuration(double numSecondsExtension) {
        using (await _notifyLock.LockAsync()) {
            _notifyPanelInfoExpiryTimeUtc = _notifyPanelInfoExpiryTimeUtc.AddSeconds(numSecondsExtension);
        }
    }

    /// <summary>
    /// Shows a caller-built view in the centre cell of the notification panel. Pages built with
    /// hasView false have no panel, hence the early return. The lock makes colour, content and
    /// expiry change together when notifications overlap. Exceptions inside are swallowed, so a
    /// failing notification never reaches the caller.
    /// </summary>
    public async void Notify(StackLayout stack, double durationInSeconds = 1, bool useGreenBorders = false) {
        if (!_hasView) {
            return;
        }

        using (await _notifyLock.LockAsync()) {
            try {
                // Sets the expiry before the panel is shown; it is the value
                // MonitorNotifyPanelLifetime polls. The field is static, so the latest Notify on
                // any page decides when the panel is hidden.
                _notifyPanelInfoExpiryTimeUtc = DateTime.UtcNow.AddSeconds(durationInSeconds);

                await MainThread.InvokeOnMainThreadAsync(() => {
                    // Both border boxes get the same colour: green when requested, otherwise
                    // orange. This overload has no red option.
                    _notifyBorderBoxLower
                        .BgColor(useGreenBorders
                            ? Styling.ColorGreen
                            : Styling.ColorOrange);

                    _notifyBorderBoxUpper
                        .BgColor(useGreenBorders
                            ? Styling.ColorGreen
                            : Styling.ColorOrange);

                    // Clears the side cells so that debug timestamps left by an earlier text
                    // notification do not stay beside the new content.
                    _notifyCellLeft
                        ?.Clear();

                    _notifyCellCenter
                        ?.SetContent(stack
                            .VertiCenter());

                    _notifyCellRight
                        ?.Clear();

                    _notifyGrid
                        ?.Show();
                });

                // Called after the panel is visible. The method is async void and returns at its
                // first await, so the lock is released while it keeps polling.
                MonitorNotifyPanelLifetime();
            } catch (Exception) {
                // ignored
            }
        }
    }

    /// <summary>
    /// Builds a green check icon (or customIconName) followed by the text, then hands the stack to
    /// the StackLayout overload with green borders and a default 3 s life. ShouldKeepSpinning is
    /// cleared first because SpinnerStopAsync does nothing while that flag is set. This way a
    /// success notice also dismisses a spinner left open by an enclosing operation.
    /// </summary>
    public void NotifySuccess(string text, double durationInSeconds = 3, bool includeDismissLink = false, string customIconName = null) {
        if (!_hasView) {
            return;
        }

        StackLayout stack = StackVertical;
        // "\xa0" is a non-breaking space; two of them separate icon and text without allowing a
        // line break between them.
        stack
            .Add(LabelFromSpans(Span(customIconName ?? "check-circle").FaSolid().Green(), Span("\xa0\xa0"), Span(text))
                .HorizCenter()
                .TextHorizCenter());

        if (includeDismissLink) {
            // The dismiss link only hides the panel. The expiry stays as it was, and the monitor
            // loop's later ClearNotification hides the already hidden panel again.
            stack
                .Add(ElroFenLink("Dismiss", () => Uif(() => _notifyGrid?.Hide()))
                    .HorizCenter()
                    .AirAboveSmall());
        }

        Toolkit.ShouldKeepSpinning = false;
        SpinnerStopAsync();

        Notify(stack, durationInSeconds, true);
    }

    /// <summary>
    /// Text notification, orange by default. Green wins over red when both flags are set. Short
    /// notices lose the dismiss link: the default 1 s, or anything below 2.1 s, shows none, while 3
    /// s keeps it. With isDebug, labels built from the current tick count fill the side cells.
    /// </summary>
    public async void Notify(string text, double durationInSeconds = 1, bool includeDismissLink = true, bool isDebug = false, bool useGreenBorders = false, bool useRedBorders = false) {
        if (!_hasView) {
            return;
        }

        if (durationInSeconds < 2.1) {
            includeDismissLink = false;
        }

        using (await _notifyLock.LockAsync()) {
            try {
                // All views are built off the main thread; only the assignment into the panel
                // cells runs inside InvokeOnMainThreadAsync.
                View left = isDebug
                    ? OrangeLabel(DateTime.UtcNow.Ticks.ToString().SubstrSafe(15))
                        .AirLeftSmall()
                        .AirRightSmall()
                        .TextHorizCenter()
                        .HorizCenter()
                        .ClickThrough()
                        .Promote()
                    : Placeholder;

                View right = isDebug
                    ? OrangeLabel(DateTime.UtcNow.Ticks.ToString().SubstrSafe(15))
                        .AirLeftSmall()
                        .AirRightSmall()
                        .TextHorizCenter()
                        .HorizCenter()
                        .ClickThrough()
                        .Promote()
                        .Invisible()
                    : Placeholder;

                // The dismiss link is always built; it is shown only when includeDismissLink
                // survived the duration check above.
                StackLayout center = StackVertical
                    .Add(OrangeLabel(text)
                            .HorizCenter()
                            .TextHorizCenter()
                            .ClickThrough()
                            .Promote(),
                        ElroFenLink("Dismiss", () => Uif(() => _notifyGrid?.Hide()))
                            .AirAboveSmall()
                            .HorizCenter()
                            .ShowWhen(includeDismissLink));

                _notifyPanelInfoExpiryTimeUtc = DateTime.UtcNow.AddSeconds(durationInSeconds);

                await MainThread.InvokeOnMainThreadAsync(() => {
                    // The nested conditional checks useGreenBorders first, then useRedBorders, and
                    // falls back to orange. For example, both flags true gives green.
                    _notifyBorderBoxLower
                        .BgColor(useGreenBorders
                            ? Styling.ColorGreen
                            : useRedBorders
                                ? Styling.ColorRed
                                : Styling.ColorOrange);

                    _notifyBorderBoxUpper
                        .BgColor(useGreenBorders
                            ? Styling.ColorGreen
                            : useRedBorders
                                ? Styling.ColorRed
                                : Styling.ColorOrange);

                    _notifyCellLeft
                        ?.SetContent(left);

                    _notifyCellCenter
                        ?.SetContent(center
                            .VertiCenter());

                    _notifyCellRight
                        ?.SetContent(right);

                    _notifyGrid
                        ?.Show();
                });

                MonitorNotifyPanelLifetime();
            } catch (Exception) {
                // ignored
            }
        }
    }

    /// <summary>
    /// Popup with title, caller body, a text entry and Cancel/OK buttons. OK passes the entry's
    /// current text to okAction and only then closes the popup, so okAction runs while the popup is
    /// still open; Cancel just closes. inputMaxLength applies only when positive, so the default -1
    /// leaves length open. Both buttons use a 1500 ms click cooldown. Being async void, callers
    /// cannot await it.
    /// </summary>
    protected async void ElroFenInputBox(string title, StackLayout body, Action<string> okAction, string inputBoxPlaceholder = "", string inputBoxText = "", bool inputBoxAirAbove = true, string okText = "OK", string cancelText = "Cancel", bool isNumericOnly = false, bool useRedAndGreenButtons = false, int inputMaxLength = -1, bool focusInput = true) {
        Entry entry = Entry(inputBoxPlaceholder, null, ReturnType.Done, isNumericOnly, null, inputBoxText);

        if (inputMaxLength > 0) {
            entry.MaxLength = inputMaxLength;
        }

        ElroFenNeoButton btnCancel = Button(cancelText,
            async () => await Toolkit.CloseLastPopupAsync(false), 1500);
        ElroFenNeoButton btnOk = Button(okText,
            async () => {
                okAction(entry.Text);
                await Toolkit.CloseLastPopupAsync(false);
            }, 1500);

        // Without this flag both buttons keep the default look from Button; the flag colours
        // Cancel red and OK green.
        if (useRedAndGreenButtons) {
            btnCancel
                .Red();

            btnOk
                .Green();
        }

        StackLayout actionStack = StackHorizontal
            .Add(btnCancel.AirRightTiny(), btnOk.AirLeftTiny());

        StackLayout container = StackVertical
            .Add(BigHeaderLabel(title), body, inputBoxAirAbove ? HugeAir : Placeholder, entry.AirAboveTiny().AirBelowHuge(), actionStack);

        await Popup(container.ToPopup());

        if (focusInput) {
            // After Popup returns, waits 400 ms and then focuses the entry on the main thread
            // through Uif, without waiting for that call to finish.
            await Task.Delay(400);

            Uif(() => entry.Focus());
        }
    }

    protected Task PopupPremiumInfoBoxAsync(bool allowNavigation) {
        return Popup(BuildPremiumInfoBox(allowNavigation)
            .ToPopup());
    }

    /// <summary>
    /// Builds the premium perks panel: a header row with a gem icon between two header labels, one
    /// bullet row per perk, a heart row and a closing note. allowNavigation is only passed on to
    /// the custom rating explanation.
    /// </summary>
    protected StackLayout BuildPremiumInfoBox(bool allowNavigation) {
        StackLayout stack = StackVertical
            .NoAirVisiStyleContainer();

        stack
            .Add(StackHorizontal.HorizCenter().NoAirVisiStyleContainer()
                .Add(BigHeaderLabel("Sidelines", 0),
                    LabelFromSpans(SpanPremium().FontSize(17))
                        .AirLeft().AirRight()
                        .MarginTop(5), BigHeaderLabel("Premium", 0)
                )
            );

        stack
            .Add(BigAir);

        stack
            .Add(StackHorizontal.NoAirVisiStyleContainer()
                .Add(BulletPoint(), Label($"Max match speed increased to {500}%")));

        stack
            .Add(StackHorizontal.NoAirVisiStyleContainer()
                .Add(BulletPoint(), Label($"Claim all pending merit rewards button")));

        stack
            .Add(StackHorizontal.NoAirVisiStyleContainer()
                .Add(BulletPoint(), Label($"Auto-accept & deliver challenges (option)")));

        stack
            .Add(StackHorizontal.NoAirVisiStyleContainer()
                .Add(BulletPoint(), Label($"Custom Rating").AirRightSmall())
                .Add(MoreInfoLink(() => PlayerViewBuilder.CreateAboutCustomRatingStack(allowNavigation)).Smaller().Smaller())
            );

        stack
            .Add(StackHorizontal.NoAirVisiStyleContainer()
                .Add(BulletPoint(), Label($"{6} extra match rules")));

        stack
            .Add(StackHorizontal.NoAirVisiStyleContainer()
                .Add(BulletPoint(), Label($"Premium badge (option)")));

        // The percentage shown is computed from the 1.2 multiplier by MultiplierToPercent and
        // rounded to one decimal.
        stack
            .Add(StackHorizontal.NoAirVisiStyleContainer()
                .Add(BulletPoint(), Label($"+{1.2.MultiplierToPercent().Round(1)}% tokens in token offers")));

        stack
            .Add(StackHorizontal.NoAirVisiStyleContainer()
                .Add(BulletPoint(), Label($"+100% daily free tokens")));

        stack
            .Add(SmallAir);

        stack
            .Add(StackHorizontal.NoAirVisiStyleContainer()
                .Add(RedLabel("heart", false, new Thickness(), false, false)
                        .Smaller()
                        .Smaller()
                        .Smaller()
                        .Smaller()
                        .MarginTop(2.5)
                        .MarginRight(-.5)
                        .FaSolid()
                        .VertiCenter()
                        .AirRightSmall(),

                    Label("Support the game's development")));

        stack
            .Add(CreamLabel("Any new perks will automatically be included")
                .AirAboveBig());

        return stack;
    }

    /// <summary>
    /// Looks in a copy of the loaded player list first. Only on a miss does it show a spinner and
    /// ask LocalCache. A non-success code or missing player shows an error popup, yet the method
    /// still returns result.Player as given, so callers must handle null.
    /// </summary>
    protected async Task<PlayerVm> GetOrLoadPlayerDataOrShowErrorAsync(Guid playerGuid) {
        PlayerVm player = (await BuildPlayerListCopyAsync())?.FirstOrDefault(p => p.Guid == playerGuid);

        if (player != null) {
            return player;
        }

        await SpinnerStartAsync("Fetching player data...");

        PlayerLookupVm result = await LocalCache.GetOrLoadPlayerVmAsync(playerGuid);

        await SpinnerStopAsync();

        if (result.ResultCode != Sidelines.Shared.ResultCode.Success || result.Player == null) {
            await Popup("Oh no", "Data unavailable...");
        }

        return result.Player;
    }

    /// <summary>
    /// Gate for server responses. Success optionally vibrates and returns true. Any other code
    /// clears ShouldKeepSpinning so that SpinnerStopAsync really closes the spinner, lets
    /// HandleError show feedback, and returns false; SpinDo uses that false to skip its
    /// continuation.
    /// </summary>
    protected async Task<bool> ContinueWithAsync(BasicResponseVm result, bool vibrateOnSuccess = true) {
        if (result.ResultCode != Sidelines.Shared.ResultCode.Success) {
            Toolkit.ShouldKeepSpinning = false;
            await SpinnerStopAsync();
            await HandleError(result);
            return false;
        }

        if (vibrateOnSuccess) {
            Toolkit.VibrateResponseSuccess();
        }

        return true;
    }

    /// <summary>
    /// Both PopupAction overloads return a closure that opens the popup when invoked, for example
    /// as a link's click action. The popup task is not awaited.
    /// </summary>
    protected Action PopupAction(string title, string text = null) => () => {
        Popup(title, text);
    };

    protected Action PopupAction(string title, View body) => () => {
        Popup(StackVertical
            .Add(BigHeaderLabel(title)
                .MarginBottom(15), body)
            .ToPopup());
    };

    protected Task Popup(string title) {
        return Popup(title, null);
    }

    protected Task PopupSuccess(string text) {
        return Popup("Success!", text);
    }

    protected Task PopupError(string text) {
        return Popup("Oh no!", text);
    }

    /// <summary>
    /// For a title-only popup (null or empty text), the title's bottom margin shrinks from 15 to 5
    /// so the box does not end in a large gap.
    /// </summary>
    protected Task Popup(string title, string text) {
        Label titleLabel = BigHeaderLabel(title)
            .MarginBottom(15);

        StackLayout container = BuildPopupContainer().Add(titleLabel);

        if (text.IsNotEmpty()) {
            container.Add(Label(text)
                .HorizCenter()
                .TextHorizCenter());
        } else {
            titleLabel.MarginBottom(5);
        }

        return Popup(container);
    }

    /// <summary>
    /// All popup paths end here. LastTimeOpenedPopup feeds CanWorkAsync, which holds back work for
    /// about a second after a popup opens. Two progress bars of height h share a two-column row,
    /// the second rotated 180 degrees; both are handed to Toolkit.ShowPopup with the content.
    /// Afterwards the spinning flag is cleared and the spinner stopped, so opening a popup also
    /// ends any spinner.
    /// </summary>
    protected async Task Popup(StackLayout stack) {
        Toolkit.LastTimeOpenedPopup = DateTime.Now;

        const int h = 2;

        ElroFenProgress p1 = ElroFenProgress(null, null, h);
        ElroFenProgress p2 = ElroFenProgress(null, null, h);
        p2.Rotation = 180;

        ElroFenGrid g = Grid(Star, Star)
            .AddRow()
            .Add(p1)
            .Add(p2);

        // The bar row extends 10 units beyond the stack on left, right and top. The top offset is
        // -10 + h, i.e. -8 with h = 2.
        g.Margin = new Thickness(-10, -10 + h, -10, 10);
        g.Opacity = .5;

        // Inserted at index 0, so the bar row sits above all content the caller added.
        stack.Insert(0, g);

        await Toolkit.ShowPopup(stack, p1, p2);

        Toolkit.ShouldKeepSpinning = false;

        await SpinnerStopAsync();
    }

    protected StackLayout BuildPopupContainer() {
        return XamarinElementExtensions.BuildPopupContainer();
    }

    /// <summary>
    /// Shows the cost next to DmClubInfo.NumTokens, plus a link to the accountant tab. The link
    /// navigates first and then closes every popup; if that tab page has not been created, tapping
    /// it does nothing.
    /// </summary>
    protected Task PopupInsufficientTokens(int cost) {
        StackLayout stack = StackVertical;

        stack
            .Add(BigHeaderLabel("Insufficient tokens"));

        stack
            .Add(TokenIconStackWithText("Cost:", cost)
                .HorizCenter());

        stack
            .Add(TokenIconStackWithText("Tokens on hand:", DmClubInfo.NumTokens)
                .HorizCenter());

        stack
            .Add(BigAir);

        stack
            .Add(ElroFenLink("Visit the accountant", async () => {
                if (App.Page.ClubTabAccountant != null) {
                    await App.Page.ClubTabAccountant.NavigateTo();
                    await Toolkit.CloseAllPopupsAsync(false);
                }
            })
                .HorizCenter());

        return Popup(stack.ToPopup());
    }

    protected Task PopupInsufficientCash(long cost) {
        StackLayout stack = BuildPopupContainer();

        stack
            .Add(BigHeaderLabel("Insufficient funds"));

        stack
            .Add(CashIconStackWithText("Cost:", cost, null, true, false)
                .HorizCenter());

        // Says "Unreserved cash:" when part of the money is reserved, e.g. raw 1000 and available
        // 800; when the two match it says "Cash:". Either way the amount shown is AvailableCash.
        string cashLabel = DmClubInfo.AvailableCash < DmClubInfo.RawCash
            ? "Unreserved cash:"
            : "Cash:";

        stack
            .Add(CashIconStackWithText(cashLabel, DmClubInfo.AvailableCash, null, true, false)
                .HorizCenter());

        stack
            .Add(BigAir);

        stack
            .Add(ElroFenLink("Visit the accountant", async () => {
                if (App.Page.ClubTabAccountant != null) {
                    await App.Page.ClubTabAccountant.NavigateTo();
                    await Toolkit.CloseAllPopupsAsync(false);
                }
            })
                .HorizCenter());

        return Popup(stack);
    }

    /// <summary>
    /// Forwards to Toolkit; SpinDo uses it to enforce a minimum spin time.
    /// </summary>
    public Task DelayUntilUtc(DateTime utcTime) {
        return Toolkit.DelayUntilUtc(utcTime);
    }

    /// <summary>
    /// Makes this page the visible one, either as App.MainPage or as the current tab of its
    /// TabContainer. While a match is being entered, only MatchTabMatch may navigate; any other
    /// call shows a notice and stops. The Toolkit flags for current page, pub, tournament and
    /// maintenance are set before the switch, so code reacting to it already sees them.
    /// </summary>
    public async Task NavigateTo(bool showSpinner = true, bool delayUpdates = true) {
        if (Toolkit.IsEnteringMatch && this is not MatchTabMatch) {
            Notify("Navigation canceled: entering match");
            return;
        }

        Toolkit.LastPageOrTabSwitchTime = DateTime.Now;
        Toolkit.CurrentPage = this;
        Toolkit.IsInPub = this is Pub;
        Toolkit.IsOnTournamentPage = this is TournamentPage;
        Toolkit.IsOnMaintenancePage = this is MaintenancePage;

        if (showSpinner) {
            GC.Collect(); // perhaps doing better memory management won't make forced GC needed - anyway we're probably waiting for server response
        }

        bool isNotOnTabbedPage = false;
        bool isOnWrongTabbedPage = false;

        // TabContainer and App.MainPage are read on the main thread into locals; the same two
        // values then steer both the preparation step and the switch below.
        await MainThread.InvokeOnMainThreadAsync(() => {
            isNotOnTabbedPage = TabContainer == null;
            isOnWrongTabbedPage = TabContainer != null && App.MainPage != TabContainer;
        });

        // Preparation runs only when the root page must change. Switching between tabs already on
        // screen skips the extra delay, the spinner and NotifySmallViewsDesired. Setting
        // ShouldKeepSpinning keeps the spinner up through SpinnerStopAsync calls made while the
        // new page loads, until the stop at the end of this method.
        if (isNotOnTabbedPage || isOnWrongTabbedPage) {
            if (delayUpdates) {
                Toolkit.DelayWorkExtended();
            }

            if (showSpinner) {
                Toolkit.ShouldKeepSpinning = true;
                await SpinnerStartAsync(String.Empty);
            }

            Data?.NotifySmallViewsDesired();
        }

        await MainThread.InvokeOnMainThreadAsync(() => {
            if (isNotOnTabbedPage) {
                // Outside a tab container the page replaces MainPage itself, and telemetry is sent
                // only when that actually changes. Tab switches always report below.
                if (App.MainPage != this) {
                    App.MainPage = this;
                    Toolkit.Tele("Navigate to " + GetType().Name + " " + Title);
                }
            } else {
                if (isOnWrongTabbedPage) {
                    App.MainPage = TabContainer;
                }

                if (TabContainer.CurrentPage != this) {
                    TabContainer.CurrentPage = this;
                }

                Toolkit.Tele("Tab to " + Title);
            }
        });

        // OnNavigatedTo is raised with null sender and args after the switch, so handlers cannot
        // rely on either.
        OnNavigatedTo?.Invoke(null, null);

        // Stops the spinner whenever showSpinner is true, even if this call did not start one, so
        // a spinner opened by the caller also closes here.
        if (showSpinner) {
            Toolkit.ShouldKeepSpinning = false;
            await SpinnerStopAsync();
        }

        // The null checks make this a no-op before the app and the refresh service exist.
        App?.PeriodicRefreshService?.ConsiderRestart();
    }

    /// <summary>
    /// Turns a failed response into user feedback. Codes 10 and 270 skip the switch and produce
    /// nothing. 630 vibrates and shows an unsupported-request popup. 520 shows a forced-update
    /// popup and exits the app once it closes. All other codes stay silent during maintenance;
    /// otherwise a customResultCode of 0 or more takes precedence over the response. Without one,
    /// Failure gets a generic retry message, and remaining codes show the server message or
    /// Toolkit's description of the code.
    /// </summary>
    protected async Task HandleError(BasicResponseVm result, int customResultCode = -1) {
        if (result.ResultCode is not (10 or 270)) {
            // client side error
            switch (result.ResultCode) {
                case 630: {
                    Toolkit.VibrateError();
                    await Popup("Oh no!", $"The game server received an unsupported request from your app.{Environment.NewLine}{Environment.NewLine}Please try updating if the issue persists.");
                    return;
                }
                
                case 520: {
                    // force user to update
                    StackLayout stackLayout = StackVertical
                        .Add(BigHeaderLabel("App update needed")
                            , Label("Click below to update to the latest version!", null, false, new Thickness())
                                .TextHorizCenter()
                                .HorizCenter()
                            , StackHorizontal
                                .Add(InfoLink(ElroFenLink(
                                        "No update visible in Play?",
                                        async () => await Popup("Play update", "If Play store shows the 'Play' button instead of 'Update', try hit back and then find Sidelines in Play again.")),
                                    "info-circle",
                                    null,
                                    0, 2, 0)
                                )
                                .AirAboveBig()
                                .HorizCenter()
                            , Button("Update app",
                                    async () => await Toolkit.OpenMarketAsync())
                                .AirAbove());

                    // DontClosePopupsBefore stops HandleBackPressed from closing this popup during
                    // its first 4 seconds.
                    Toolkit.DontClosePopupsBefore = DateTime.Now.AddSeconds(4);
                    await Popup(stackLayout.ToPopup());

                    // Polls every 100 ms until no popup remains, then exits, so dismissing this
                    // popup in any way ends the app.
                    while (await Toolkit.HasPopupsAsync()) {
                        await Task.Delay(100);
                    }

                    Toolkit.ExitApplication();
                    break;
                }
                
                default: {
                    if (!Data.IsMaintenance) {
                        // The default -1 skips this branch; any value from 0 upward is reported
                        // instead of result.ResultCode.
                        if (customResultCode > -1) {
                            if (customResultCode == Sidelines.Shared.ResultCode.IsMaintenance) {
                                Notify("Maintenance", 3);
                            } else {
                                await Popup($"Status code {customResultCode}", $"If this problem persists, please send this code to support@game.example.{Environment.NewLine}Sorry for the inconvenence!!");
                            }
                        } else if (result.ResultCode == Sidelines.Shared.ResultCode.Failure) {
                            Toolkit.VibrateError();
                            await Popup("Oh no!", $"A request could not be completed.{Environment.NewLine}{Environment.NewLine}This could be caused by server maintenance, a bug, or loss of connection.{Environment.NewLine}{Environment.NewLine}Please retry the operation in a few seconds!");
                        } else {
                            Toolkit.VibrateError();

                            if (result.Message.IsNotEmpty()) {
                                await Popup("Oh no", $"Status code {result.ResultCode}: {result.Message}");
                            } else {
                                await Popup("Oh no", $"Status code {result.ResultCode}: {Toolkit.GetResultCodeDescription(result.ResultCode)}");
                            }
                        }
                    }

                    break;
                }
            }
        }
    }

    /// <summary>
    /// ScrollView is null on pages built with wrapInScrollView false, so both scroll helpers return
    /// without action there.
    /// </summary>
    protected async Task ScrollToTop(bool animate = false) {
        await MainThread.InvokeOnMainThreadAsync(async () => {
            if (ScrollView == null) {
                return;
            }

            await ScrollView.ScrollToAsync(0, 0, animate);
        });
    }

    protected async Task ScrollToEnd(bool animate = false) {
        await MainThread.InvokeOnMainThreadAsync(async () => {
            if (ScrollView == null) {
                return;
            }

            // Scrolls to the last visible child of Container. The count check handles an empty
            // container; at least one child must be visible for Last to find a match.
            if (Container.Children is {Count: > 0}) {
                await ScrollView.ScrollToAsync(Container.Children.Last(x => x.IsVisible), ScrollToPosition.End, animate);
            }
        });
    }

    /// <summary>
    /// The scroll is queued through Uif and not awaited; the element is aligned with the start of
    /// the viewport.
    /// </summary>
    protected void ScrollTo(View element, bool animate = true) {
        Uif(() => {
            ScrollView.ScrollToAsync(element, ScrollToPosition.Start, animate);
        });
    }

    protected bool IsUi() {
        return MainThread.IsMainThread;
    }

    /// <summary>
    /// On the main thread Xamarin.Essentials runs the action inline; from any other thread it is
    /// queued and this method returns at once. The returned task is discarded, so exceptions thrown
    /// by the action do not reach the caller.
    /// </summary>
    protected void Uif(Action action) {
        MainThread
            .InvokeOnMainThreadAsync(action);
    }

    /// <summary>
    /// A null App.Page or page yields false without touching the UI thread.
    /// </summary>
    protected async Task<bool> IsOnPageSafeAsync(ElroFenContentPage page) {
        var result = App.Page != null && page != null;

        if (result) {
            result = await page.IsOnThisPageAsync();
        }

        return result;
    }

    /// <summary>
    /// Runs on the main thread because it reads MainPage and CurrentPage. Returns false while the
    /// app is not visible. Inside a tab container it compares the current tab by Title, so two tabs
    /// sharing a title both count as this page. Otherwise it compares App.MainPage with this
    /// instance.
    /// </summary>
    public async Task<bool> IsOnThisPageAsync() {
        return await MainThread.InvokeOnMainThreadAsync(() => {
            if (Toolkit == null || !AndroidHooks.IsAppVisible()) {
                return false;
            }

            if (TabContainer?.CurrentPage != null) {
                return App.MainPage == TabContainer && TabContainer.CurrentPage.Title == Title;
            }

            return App.MainPage == this;
        });
    }

    /// <summary>
    /// Returns one cached completed task instead of allocating a new one per call.
    /// </summary>
    protected Task<bool> True() {
        return _trueTask;
    }

    /// <summary>
    /// Decides whether background work may touch this page now, checking rules in order. Booting or
    /// an active ForceCanWorkUntil window allows work. Searching for, entering or showing a match
    /// blocks it. A showing spinner allows work once the last popup is over 1 s old. Otherwise
    /// DelayWorkUntil must have passed, and both time on the tab and time since the last popup must
    /// exceed 1 s. Example: a popup opened 0.5 s ago gives false even with a spinner up.
    /// </summary>
    protected async Task<bool> CanWorkAsync() {
        // Awaiting a completed task continues synchronously; nothing is deferred.
        await Task.CompletedTask;

        if (App.IsBooting || Toolkit.ForceCanWorkUntil > DateTime.Now) {
            return true;
        }

        if (Toolkit.IsLookingForMatch || Toolkit.IsEnteringMatch || Toolkit.IsShowingMatch) {
            return false;
        }

        double secSincePop = Toolkit.LastTimeOpenedPopup.SecondsSince(1);

        if (secSincePop > 1 && HasSpinner()) {
            return true;
        }

        return DateTime.Now > Toolkit.DelayWorkUntil
               && Toolkit.GetTimeOnCurrentTabInSec() > 1
               && secSincePop > 1;
    }

    /// <summary>
    /// Runs checks in priority order: a temporary back lock, then a sticky popup that may not close
    /// yet, then closing the topmost popup (which uses up the press), then match search or entry.
    /// Only after all of them does it navigate. It is async void and started from
    /// OnBackButtonPressed without waiting.
    /// </summary>
    private async void HandleBackPressed() {
        if (DateTime.UtcNow < Toolkit.DontAllowBackBeforeUtc) {
            Notify("Back temporarily disabled", 1.5);
            return;
        }

        if (await Toolkit.HasPopupsAsync() && DateTime.Now < Toolkit.DontClosePopupsBefore) {
            Notify("Back unavailable: a sticky popup is open", 1.5);

            return;
        }

        if (await Toolkit.CloseLastPopupAsync(false)) {
            // CreateNewManagerPage is told about the press only when it is the main page and a
            // popup was just closed.
            if (App.MainPage == App.Page.CreateNewManagerPage) {
                App.Page.CreateNewManagerPage.UserHitBackButton();
            }

            return;
        }

        if (Toolkit.IsLookingForMatch || Toolkit.IsEnteringMatch) {
            Notify("Back unavailable: finding or playing match", 1.5);
            return;
        }

        Toolkit.Tele("BACK");

        await MainThread.InvokeOnMainThreadAsync(async () => {
            // The active page is the current tab when MainPage is a tab container, otherwise
            // MainPage itself. Its BackPage decides where back leads, not this instance's.
            ElroFenContentPage appMain = App.MainPage is ElroFenTabContainer tabContainer
                ? tabContainer.CurrentPage as ElroFenContentPage
                : App.MainPage as ElroFenContentPage;

            if (appMain?.BackPage != null) {
                // already the page that would be backpage is open, indicating there is nowhere else to go
                if (appMain.BackPage == this) {
                    Notify("Back is currently unavailable", 1.5);
                    return;
                }

                // Leaving via back clears IsShowingMatch before navigating, so CanWorkAsync no
                // longer blocks on it.
                if (Toolkit.IsShowingMatch) {
                    Toolkit.IsShowingMatch = false;
                }

                await appMain.BackPage.NavigateTo();
            } else if (App.Page?.HomeTabOverview != null && appMain != null
                                                         && appMain is not InitPage && appMain != App.Page.HomeTabOverview
                                                         && appMain != App.Page.TeamIntroductionPage
                                                         && !Toolkit.IsOnMaintenancePage) {
                // Without a BackPage, back goes to HomeTabOverview unless the active page is the
                // init page, the overview itself or the team introduction page, or maintenance is
                // shown.
                await App.Page.HomeTabOverview.NavigateTo();
            } else {
                Notify("Hit Back twice quickly to Exit", 1.5);
                // Opens a 1.5 s window in which a second back press minimizes the app through
                // OnBackButtonPressed. The field is static, so whichever page receives the second
                // press honours it.
                _backShouldExitUntil = DateTime.Now.AddSeconds(1.5);
            }
        });
    }

    /// <summary>
    /// Always returns true so the platform never handles back itself. A press either minimizes
    /// during the double-press window or goes to HandleBackPressed.
    /// </summary>
    protected override bool OnBackButtonPressed() {
        if (_backShouldExitUntil > DateTime.Now) {
            MainThread.InvokeOnMainThreadAsync(AndroidHooks.MinimizeApp);
        } else {
            HandleBackPressed();
        }

        return true;
    }

    protected Task UpdateClubInfo() {
        return Data.UpdateClubInfo();
    }

    protected Task SpinnerStartAsync() => SpinnerStartAsync("Loading...");

    /// <summary>
    /// False when no spinner has been created yet.
    /// </summary>
    protected bool HasSpinner() => _spinnerDialog?.IsShowing ?? false;

    /// <summary>
    /// Also extends ForceCanWorkUntil to at least one second from now, so CanWorkAsync lets work
    /// through while the spinner opens. Each call creates a loading dialog with a black mask and
    /// stores it in _spinnerDialog, which SpinnerStopAsync disposes. The 2 ms delay yields so the
    /// dialog can appear; any exception is swallowed.
    /// </summary>
    protected async Task SpinnerStartAsync(string loadingText) {
        try {
            if (Toolkit != null) {
                Toolkit.ForceCanWorkUntil = Toolkit.ForceCanWorkUntil
                    .AtLeast(DateTime.Now.AddSeconds(1));
            }

            _spinnerDialog = UserDialogs.Instance.Loading(loadingText, null, null, true, MaskType.Black);
            await Task.Delay(2);
        } catch {
            // ignored
        }
    }

    /// <summary>
    /// Does nothing while ShouldKeepSpinning is set, which lets an outer operation keep one spinner
    /// across inner start/stop pairs. To close such a spinner, clear the flag first, as
    /// ContinueWithAsync and SpinDo do.
    /// </summary>
    protected async Task SpinnerStopAsync() {
        if (Toolkit?.ShouldKeepSpinning ?? false) {
            return;
        }

        try {
            await Task.Delay(2);
            _spinnerDialog?.Dispose();
        } catch {
            // ignored
        }
    }

    /// <summary>
    /// Unlike the generic overloads, these two leave ShouldKeepSpinning untouched, and the final
    /// stop runs only after the task completes normally.
    /// </summary>
    protected async Task SpinDo(string spinText, Task task) {
        await SpinnerStartAsync(spinText);
        await task;
        await SpinnerStopAsync();
    }

    protected async Task SpinDo(string spinText, Func<Task> task) {
        await SpinnerStartAsync(spinText);
        await task();
        await SpinnerStopAsync();
    }

    /// <summary>
    /// Adapts a plain Action continuation to the Func&lt;T, Task&gt; overload; the action runs only
    /// when the response succeeded.
    /// </summary>
    protected async Task SpinDo<T>(Func<Task<T>> task, string spinText, Action continueWith = null, int minSpinTimeMs = 0) where T : BasicResponseVm {
        await SpinDo(task, spinText, _ => {
            continueWith?.Invoke();
            return Task.CompletedTask;
        }, minSpinTimeMs);
    }

    /// <summary>
    /// Same adaptation for a parameterless async continuation; a null continuation becomes a
    /// completed task.
    /// </summary>
    protected async Task SpinDo<T>(Func<Task<T>> task, string spinText, Func<Task> continueWith = null, int minSpinTimeMs = 0) where T : BasicResponseVm {
        await SpinDo(task, spinText, _ => {
            return continueWith?.Invoke() ?? Task.CompletedTask;
        }, minSpinTimeMs);
    }

    [System.Runtime.CompilerServices.OverloadResolutionPriority(1)] // a parameterless 'async delegate' fits all three overloads: it gets the awaited one
    protected async Task SpinDo<T>(Func<Task<T>> task, string spinText, Func<T, Task> continueWith = null, int minSpinTimeMs = 0) where T : BasicResponseVm {
        // The flag keeps the spinner up through inner stops in both task and continuation.
        // minSpinTimeMs counts from just after the spinner starts: 800 ms with a 300 ms request
        // waits about 500 ms more, while a slower request adds no wait. The continuation runs only
        // for a successful result, still under the spinner; failures are reported by
        // ContinueWithAsync.
        Toolkit.ShouldKeepSpinning = true;
        await SpinnerStartAsync(spinText);
        DateTime delayUntilUtc = DateTime.UtcNow.AddMilliseconds(minSpinTimeMs);
        T result = await task();
        await DelayUntilUtc(delayUntilUtc);

        if (await ContinueWithAsync(result) && continueWith != null) {
            await continueWith(result);
        }

        Toolkit.ShouldKeepSpinning = false;
        await SpinnerStopAsync();
    }
}

public partial class ElroFenContentPage {
    protected ElroFenGrid Grid(IReadOnlyList<GridLength> columnWidths) {
        return Grid(columnWidths.ToArray());
    }

    /// <summary>
    /// One star column holding a zero-size placeholder, which gives a valid grid with nothing
    /// visible.
    /// </summary>
    protected ElroFenGrid EmptyGrid() {
        return Grid(Star)
            .AddRow()
            .Add(Placeholder);
    }

    /// <summary>
    /// Each width becomes one column, in order. Null columnWidths yields a grid with no column
    /// definitions. Rows are added afterwards with AddRow.
    /// </summary>
    protected ElroFenGrid Grid(params GridLength[] columnWidths) {
        ElroFenGrid result = new ElroFenGrid();

        if (columnWidths != null) {
            foreach (GridLength columnWidth in columnWidths) {
                result.ColumnDefinitions.Add(new ColumnDefinition {Width = columnWidth});
            }
        }

        return result;
    }

    /// <summary>
    /// The fixed-arity overloads only wrap their arguments in lists for the list version below.
    /// </summary>
    protected ElroFenGrid SexyNumberGrid(string topRowCell1, View bottomRowCell1, List<Color?> customTopRowCellTextColors = null) {
        return SexyNumberGrid(
            new List<string> {
                topRowCell1
            }, new List<View> {
                bottomRowCell1
            }, customTopRowCellTextColors
        );
    }

    protected ElroFenGrid SexyNumberGrid(string topRowCell1, string topRowCell2, View bottomRowCell1, View bottomRowCell2, List<Color?> customTopRowCellTextColors = null) {
        return SexyNumberGrid(
            new List<string> {
                topRowCell1, topRowCell2
            }, new List<View> {
                bottomRowCell1, bottomRowCell2
            }, customTopRowCellTextColors
        );
    }

    protected ElroFenGrid SexyNumberGrid(string topRowCell1, string topRowCell2, string topRowCell3, View bottomRowCell1, View bottomRowCell2, View bottomRowCell3, List<Color?> customTopRowCellTextColors = null) {
        return SexyNumberGrid(
            new List<string> {
                topRowCell1, topRowCell2, topRowCell3
            }, new List<View> {
                bottomRowCell1, bottomRowCell2, bottomRowCell3
            }, customTopRowCellTextColors
        );
    }

    protected ElroFenGrid SexyNumberGrid(string topRowCell1, string topRowCell2, string topRowCell3, string topRowCell4, View bottomRowCell1, View bottomRowCell2, View bottomRowCell3, View bottomRowCell4, List<Color?> customTopRowCellTextColors = null) {
        return SexyNumberGrid(
            new List<string> {
                topRowCell1, topRowCell2, topRowCell3, topRowCell4
            }, new List<View> {
                bottomRowCell1, bottomRowCell2, bottomRowCell3, bottomRowCell4
            }, customTopRowCellTextColors
        );
    }

    protected Label SexyLabel(string text = "") {
        return BigHeaderLabel(text, 0)
            .White()
            .VertiCenter();
    }

    /// <summary>
    /// Two-row grid with one star column per top cell, so the columns share the width equally. Top
    /// texts use SexyLabel; an entry in the colour list overrides that index, while null entries or
    /// a shorter list keep white. For example, colours [null, red] with three cells colour only the
    /// second. Each bottom view is aligned to the top of its cell and centred.
    /// </summary>
    protected ElroFenGrid SexyNumberGrid(List<string> topRowCells, List<View> bottomRowCells, List<Color?> customTopRowCellTextColors = null) {
        ElroFenGrid grid = Grid(topRowCells.Select(_ => Star).ToArray());
        grid.AddRow();

        for (var i = 0; i < topRowCells.Count; i++) {
            string cell = topRowCells[i];
            Label label = SexyLabel(cell);

            if (customTopRowCellTextColors?.Count > i) {
                if (customTopRowCellTextColors[i] != null) {
                    label.Color(customTopRowCellTextColors[i].Value);
                }
            }

            grid.Add(label);
        }

        grid.AddRow();

        foreach (View cell in bottomRowCells) {
            cell.VertiStart()
                .HorizCenter();

            switch (cell) {
                // ElroFenLink is tested before Label: a link gets upper-small centred text but
                // keeps its own colour, a label also turns light gray, and any other view is added
                // unchanged.
                case ElroFenLink l:
                    l.UpperSmall()
                        .TextHorizCenter();
                    break;
                case Label label:
                    label.Color(Styling.ColorLighterGray)
                        .UpperSmall()
                        .TextHorizCenter();
                    break;
            }

            grid.Add(cell);
        }

        return grid;
    }

    /// <summary>
    /// Each of these properties builds a new view on every read, so one property can appear several
    /// times in a layout. Spacing 0 leaves gaps to the spacer boxes below.
    /// </summary>
    protected StackLayout StackVertical => new() {
        Orientation = StackOrientation.Vertical,
        Spacing = 0
    };

    protected StackLayout StackHorizontal => new() {
        Orientation = StackOrientation.Horizontal,
        Spacing = 0
    };

    /// <summary>
    /// The spacer heights rise in order: 0, 1, 2, 5, 10, 15, 20 and 30.
    /// </summary>
    protected BoxView NoAir => new() {
        HeightRequest = 0
    };

    protected BoxView NanoAir => new() {
        HeightRequest = 1
    };

    protected BoxView TinyAir => new() {
        HeightRequest = 2
    };

    protected BoxView SmallAir => new() {
        HeightRequest = 5
    };

    protected BoxView Air => new() {
        HeightRequest = 10
    };

    protected BoxView MediumAir => new() {
        HeightRequest = 15
    };

    protected BoxView BigAir => new() {
        HeightRequest = 20
    };

    protected BoxView HugeAir => new() {
        HeightRequest = 30
    };

    /// <summary>
    /// One-unit line that fills the width and aligns to the end by default, with 3.5 units above
    /// and below when includeMargins is set.
    /// </summary>
    protected BoxView CreateBorder(System.Drawing.Color? color = null, LayoutOptions? verti = null, bool includeMargins = true) {
        return new BoxView {
            BackgroundColor = color ?? Styling.ColorLessLightGray,
            HeightRequest = 1,
            VerticalOptions = verti ?? LayoutOptions.End,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            Margin = includeMargins ? new Thickness(0, 3.5, 0, 3.5) : new Thickness()
        };
    }

    protected FormattedString KeyValueString(string key, string value) {
        return new FormattedString {
            Spans = {
                Span(key, true),
                Span($@": {value}")
            }
        };
    }

    /// <summary>
    /// The label text is an icon name shown through the FaRegular font. The other icon helpers
    /// below follow the same pattern with FaRegular or FaSolid.
    /// </summary>
    protected Label BulletPoint(Color? color = null) {
        return Label("dot-circle").FaRegular()
            .AirRightSmall()
            .Color(color ?? Styling.ColorOrange)
            .MarginTop(6)
            .FontSize(10);
    }

    protected Label EmptyCheckmark() {
        return Label("circle").FaRegular()
            .Color(Styling.ColorWhite)
            .AirRight()
            .MarginTop(3);
    }

    protected Label CheckedCheckmark() {
        return Label("check-circle").FaSolid()
            .Color(Styling.ColorGreen)
            .AirRight()
            .MarginTop(3);
    }

    protected Label UpArrow() {
        return Label("arrow-alt-circle-up").FaSolid()
            .Color(Styling.ColorGreen)
            .VertiCenter()
            .AirRight()
            .MarginTop(2);
    }

    /// <summary>
    /// The colon and space are part of the bold key span; the value keeps the default white unless
    /// valueColor is given.
    /// </summary>
    protected Label KeyValueLabel(string key, string value, Color? valueColor = null) {
        Span keySpan = Span($@"{key}: ", true);
        Span valueSpan = Span($@"{value}");

        if (valueColor.HasValue) {
            valueSpan.Color(valueColor.Value);
        }

        return new Label {
            FormattedText = new FormattedString {
                Spans = {keySpan, valueSpan}
            }
        };
    }

    protected Label CashIcon() {
        return Label("money-bill-alt")
                .VertiCenter()
                .FaRegular()
            .Color(Styling.ColorGreen)
            .AirRightSmall()
            .MarginTop(2);
    }

    protected Label CashText(long amount = 0, Color? amountColor = null) {
        return Label(amount.ShortNum())
            .VertiCenter()
            .Color(amountColor ?? Styling.ColorGreen);
    }

    /// <summary>
    /// The Mvm variants return their amount labels through out parameters so callers can update
    /// them later. The labels start at 0 and are enlarged with Bigger.
    /// </summary>
    protected StackLayout CashIconMvm(out Label cashAmountLabel) {
        cashAmountLabel = CashText(0).Bigger();

        return StackHorizontal
            .Add(CashIcon(), cashAmountLabel);
    }

    protected StackLayout CashIconTokenIconMvm(out Label cashAmountLabel, out Label tokenAmountLabel) {
        cashAmountLabel = CashText(0).Bigger();
        tokenAmountLabel = TokenText(0).Bigger();

        return StackHorizontal
            .Add(CashIcon(), cashAmountLabel.AirRight(), TokenIcon(), tokenAmountLabel);
    }

    /// <summary>
    /// A given fontSize applies to both icon and amount; otherwise each keeps its own size.
    /// </summary>
    protected StackLayout CashIconStack(long amount, Color? amountColor = null, int? fontSize = null) {
        Label i = CashIcon();
        Label l = CashText(amount, amountColor);

        if (fontSize != null) {
            i.FontSize(fontSize.Value);
            l.FontSize(fontSize.Value);
        }

        return StackHorizontal
            .HorizStart()
            .Add(i, l);
    }

    protected StackLayout CashIconStackWithText(string text, long amount = 0, System.Drawing.Color? amountColor = null, bool bold = true, bool creamColor = false) {
        return StackHorizontal
            .Add(Label(text, null, false, new Thickness(), bold)
                    .AirRightSmall()
                    .Color(creamColor ? Styling.ColorCream : Styling.ColorWhite),
                CashIconStack(amount, amountColor));
    }

    protected Label TokenIcon() {
        return Label("coins")
                .VertiCenter()
                .FaSolid()
            .AirRightSmall()
            .Color(Styling.ColorOrange)
            .MarginTop(2)
            .FontSize(14); // awesome font sized way smaller than other fonts
    }

    /// <summary>
    /// Formats with "N0", i.e. group separators and no decimals. The double overload uses "N1", so
    /// 1234.56 becomes 1,234.6 in a culture grouping with commas.
    /// </summary>
    protected Label TokenText(long amount, Color? amountColor = null) {
        return Label(amount.ToString("N0"))
            .VertiCenter()
            .Color(amountColor ?? Styling.ColorOrange);
    }

    protected Label TokenText(double amount, Color? amountColor = null) {
        return Label(amount.ToString("N1"))
            .VertiCenter()
            .Color(amountColor ?? Styling.ColorOrange);
    }

    protected StackLayout TokenIconMvm(out Label tokenAmountLabel) {
        tokenAmountLabel = TokenText(0).Bigger();

        return StackHorizontal
            .Add(TokenIcon(), tokenAmountLabel);
    }

    protected StackLayout TokenIconStack(long amount, Color? amountColor = null, int? fontSize = null) {
        Label i = TokenIcon();
        Label l = TokenText(amount, amountColor);

        if (fontSize != null) {
            i.FontSize(fontSize.Value);
            l.FontSize(fontSize.Value);
        }

        return StackHorizontal
            .HorizStart()
            .Add(i, l);
    }

    protected StackLayout TokenIconStackWithText(string text, long amount = 0, System.Drawing.Color? amountColor = null, bool bold = true) {
        return StackHorizontal
            .Add(Label(text, null, false, new Thickness(), bold)
                    .AirRightSmall(),
                TokenIconStack(amount, amountColor));
    }

    /// <summary>
    /// Bold selects "fontbold", otherwise "fontstandard". Size is 15 plus the adjustment, so -2
    /// gives 13.
    /// </summary>
    protected Span Span(string text = "", bool bold = false, double fontSizeAdjustment = 0, Color? color = null, double letterSpacing = 0) {
        return new Span {
            Text = text,
            FontFamily = bold ? "fontbold" : "fontstandard",
            FontSize = 15 + fontSizeAdjustment,
            TextColor = color ?? Styling.ColorWhite,
            CharacterSpacing = letterSpacing
        };
    }

    protected Span MakeClickable(Span span, Action onClickAction) {
        return span.MakeClickable(onClickAction);
    }

    /// <summary>
    /// Returns transparent zeros that pad text up to minLength, taking width without showing. For
    /// example, "7" with minLength 3 gives "00". Text at or over the length gives an empty span,
    /// and null counts as length 0.
    /// </summary>
    protected Span PaddingSpan(string text, int minLength) {
        return new Span {
            Text = (text?.Length ?? 0) >= minLength ? string.Empty : new string('0', minLength - (text?.Length ?? 0)),
            TextColor = Color.Transparent
        };
    }

    protected Span HeaderSpan(string text = "", Color? textColor = null) {
        return new Span {
            Text = text,
            TextColor = textColor ?? Styling.ColorOrange,
            FontFamily = "fontbold",
            FontSize = 17
        };
    }

    protected Span SpanPremium() {
        return Span("gem").FaSolid()
            .Color(Styling.ColorOrange).FontSize(10);
    }

    protected Label LabelPremium() {
        return Label("gem")
                .VertiCenter()
                .MarginTop(4)
                .FaSolid()
            .FontSize(10)
            .Color(Styling.ColorOrange);
    }

    /// <summary>
    /// Null spans are dropped, so callers can pass optional spans inline.
    /// </summary>
    protected ElroFenLabel LabelFromSpans(IList<Span> spans) {
        var formattedString = new FormattedString();

        formattedString.Spans
            .AddRange(spans.Where(s => s != null));

        return new ElroFenLabel {
            FormattedText = formattedString
        }.VertiCenter();
    }

    protected ElroFenLabel LabelFromSpans(params Span[] spans) {
        return LabelFromSpans(spans.ToList());
    }

    /// <summary>
    /// Ranks 1 to 5, 7 and 8 get their own image. Any other rank, 6 included, gets the rank 1 image
    /// at opacity 0: it takes the same height but stays invisible.
    /// </summary>
    protected Image MetalRankImage(int rank, int height = 20) {
        switch (rank) {
            case 1:
                return new Image {Source = Toolkit.Resource(Toolkit.GetMetalRankImagePath(1)), HeightRequest = height, VerticalOptions = LayoutOptions.Center, Margin = new Thickness(0, 0, 0, 1)};
            case 2:
                return new Image {Source = Toolkit.Resource(Toolkit.GetMetalRankImagePath(2)), HeightRequest = height, VerticalOptions = LayoutOptions.Center, Margin = new Thickness(0, 0, 0, 1)};
            case 3:
                return new Image {Source = Toolkit.Resource(Toolkit.GetMetalRankImagePath(3)), HeightRequest = height, VerticalOptions = LayoutOptions.Center, Margin = new Thickness(0, 0, 0, 1)};
            case 4:
                return new Image {Source = Toolkit.Resource(Toolkit.GetMetalRankImagePath(4)), HeightRequest = height, VerticalOptions = LayoutOptions.Center, Margin = new Thickness(0, 0, 0, 1)};
            case 5:
                return new Image {Source = Toolkit.Resource(Toolkit.GetMetalRankImagePath(5)), HeightRequest = height, VerticalOptions = LayoutOptions.Center, Margin = new Thickness(0, 0, 0, 1)};
            case 7:
                return new Image {Source = Toolkit.Resource(Toolkit.GetMetalRankImagePath(7)), HeightRequest = height, VerticalOptions = LayoutOptions.Center, Margin = new Thickness(0, 0, 0, 1)};
            case 8:
                return new Image {Source = Toolkit.Resource(Toolkit.GetMetalRankImagePath(8)), HeightRequest = height, VerticalOptions = LayoutOptions.Center, Margin = new Thickness(0, 0, 0, 1)};
            default:
                return new Image {Source = Toolkit.Resource(Toolkit.GetMetalRankImagePath(1)), HeightRequest = height, Opacity = 0, VerticalOptions = LayoutOptions.Center, Margin = new Thickness(0, 0, 0, 1)};
        }
    }

    /// <summary>
    /// Returns null outside 1 to 3, so callers must not add the result unchecked.
    /// </summary>
    protected Image MedalImage(int rank, double height = 27.5) {
        if (rank is < 1 or > 3) {
            return null;
        }

        return new Image {
            Source = Toolkit.Resource(Toolkit.GetMedalImagePath(rank)),
            HeightRequest = height,
            VerticalOptions = LayoutOptions.Center,
            Margin = new Thickness(0, 2, 0, 0)
        };
    }

    protected Label OrangeHeaderLabel(string text = "", Thickness margin = new(), bool snipEnd = false, int? fontSize = null) {
        return HeaderLabel(text, margin, snipEnd, Styling.ColorOrange, fontSize);
    }

    /// <summary>
    /// The -20 top margin cancels most of the 25-unit bottom margin a preceding BigHeaderLabel
    /// carries by default.
    /// </summary>
    protected Label SubBigHeaderLabel(string text = "") {
        return HeaderLabel(text)
            .Cream()
            .MarginTop(-20)
            .Bigger()
            .HorizCenter()
            .TextHorizCenter();
    }

    protected Label WhiteHeaderLabel(string text = "") {
        return HeaderLabel(text)
            .Color(Styling.ColorWhite);
    }

    protected Label CreamHeaderLabel(string text = "") {
        return HeaderLabel(text)
            .Color(Styling.ColorCream);
    }

    /// <summary>
    /// snipEnd picks tail truncation instead of word wrap. Colour defaults to orange and size to
    /// 17.
    /// </summary>
    protected Label HeaderLabel(string text = "", Thickness margin = new(), bool snipEnd = false, Color? textColor = null, int? fontSize = null) {
        return new Label {
            Text = text,
            TextColor = textColor ?? Styling.ColorOrange,
            FontFamily = "fontbold",
            FontSize = fontSize ?? 17,
            Margin = margin,
            LineBreakMode = snipEnd ? LineBreakMode.TailTruncation : LineBreakMode.WordWrap
        };
    }

    /// <summary>
    /// A null margin means 25 units below. Callers pass 0, which converts to an all-zero Thickness,
    /// to drop it.
    /// </summary>
    protected Label BigHeaderLabel(string text = "", Thickness? margin = null) {
        return new Label {
            Text = text,
            TextColor = Styling.ColorOrange,
            FontFamily = "fontheader",
            FontSize = 30,
            Margin = margin ?? new Thickness(0, 0, 0, 25),
            HorizontalOptions = LayoutOptions.Center,
            HorizontalTextAlignment = TextAlignment.Center
        };
    }

    protected Label BigPopupHeaderLabel(string text = "") {
        return BigHeaderLabel(text).MarginBottom(20);
    }

    /// <summary>
    /// One header cell holds the big title, the optional left link layered over it, and a question
    /// icon at the end that opens a popup from moreInfoStack. That stack is built only when tapped.
    /// A null leftSideLink is replaced by a placeholder.
    /// </summary>
    protected ElroFenGrid BigHeaderGridWithMoreInfo(string headerText, Func<StackLayout> moreInfoStack, ElroFenLink leftSideLink = null) {
        leftSideLink
            ?.FontSize(20)
            .VertiCenter();

        return Grid(Star)
            .MarginBottom(25)
            .AddRow()
            .Add(BigHeaderLabel(headerText, 0))
            .AddToPrevCell((View)leftSideLink ?? Placeholder)
            .AddToPrevCell(ElroFenLink("question-circle",
                            async () => await Popup(moreInfoStack()), true, false, 1000, null)
                        .FaSolid()
                        .FontSize(20)
                        .VertiCenter()
                    .MarginTop(3)
                    .HorizEnd(), null, 1, 1
            );
    }

    /// <summary>
    /// An explicit fontSize beats both flags; otherwise useSmallerFont (14) wins over useLargerFont
    /// (16), with 15 as default. showAsFa overrides bold. Null text becomes empty.
    /// </summary>
    protected Label Label(string text = "", Color? textColor = null, bool useSmallerFont = false, Thickness margin = new(),
        bool bold = false, bool useLargerFont = false, int? fontSize = null, bool showAsFa = false) {
        return new Label {
            Text = text ?? string.Empty,
            TextColor = textColor ?? Styling.ColorWhite,
            FontFamily = showAsFa ? Styling.FaSolid : bold ? "fontbold" : "fontstandard",
            FontSize = fontSize ?? (useSmallerFont ? 14 : useLargerFont ? 16 : 15),
            Margin = margin
        };
    }

    /// <summary>
    /// Splits on the separator, drops empty pieces and highlights every odd-indexed piece. "Win |5|
    /// games" gives ["Win ", "5", " games"], so "5" is green and bold. Because empty pieces are
    /// removed, a leading separator shifts the parity: "|5| games" gives ["5", " games"], and "5"
    /// stays white.
    /// </summary>
    protected Label LabelWithPromotedKeywords(string text, string separator = "|", Color? keywordColor = null, bool enableBolding = true) {
        var spans = new List<Span>();

        string[] words = text.Split(separator, StringSplitOptions.RemoveEmptyEntries);

        for (var i = 0; i < words.Length; i++) {
            Color color = i % 2 != 0 ? keywordColor ?? Styling.ColorGreen : Styling.ColorWhite;
            bool bold = enableBolding && i % 2 != 0;

            spans.Add(Span(words[i], bold)
                .Color(color));
        }

        return LabelFromSpans(spans.ToArray());
    }

    protected Label LightGrayLabel(string text = "", bool useSmallerFont = false, Thickness margin = new(),
        bool bold = false, bool useLargerFont = false) {
        return Label(text, Styling.ColorLightGray, useSmallerFont, margin, bold, useLargerFont);
    }

    protected Label VeryLightGrayLabel(string text = "", bool useSmallerFont = false, Thickness margin = new(),
        bool bold = false, bool useLargerFont = false) {
        return Label(text, Styling.ColorVeryLightGray, useSmallerFont, margin, bold, useLargerFont);
    }

    protected Label BlackLabel(string text = "", bool bold = false) {
        return Label(text, Styling.ColorBlack, false, new Thickness(), bold);
    }

    protected Label GreenLabel(string text = "", bool useSmallerFont = false, Thickness margin = new(),
        bool bold = false, bool useLargerFont = false) {
        return Label(text, Styling.ColorGreen, useSmallerFont, margin, bold, useLargerFont);
    }

    protected Label CreamLabel(string text = "", bool useSmallerFont = false, Thickness margin = new(),
        bool bold = false, bool useLargerFont = false, bool clickableLinksEnabled = false) {
        Label label = Label(text, Styling.ColorCream, useSmallerFont, margin, bold, useLargerFont);
        label.InputTransparent = clickableLinksEnabled; // lets taps through to the links beneath
        return label;
    }

    protected Label RedLabel(string text = "", bool useSmallerFont = false, Thickness margin = new(),
        bool bold = false, bool useLargerFont = false) {
        return Label(text, Styling.ColorRed, useSmallerFont, margin, bold, useLargerFont);
    }

    protected Label OrangeLabel(string text = "", bool useSmallerFont = false, Thickness margin = new(),
        bool bold = false, bool useLargerFont = false) {
        return Label(text, Styling.ColorOrange, useSmallerFont, margin, bold, useLargerFont);
    }

    /// <summary>
    /// Zero-size box for places that need a view but should show nothing; a new one is built on
    /// every read.
    /// </summary>
    protected BoxView Placeholder => new() {
        WidthRequest = 0,
        HeightRequest = 0
    };

    protected ElroFenProgress ElroFenProgress(System.Drawing.Color? progressColor = null, System.Drawing.Color? bgColorGray = null, double height = 2) {
        return new ElroFenProgress(progressColor ?? Styling.ColorOrange, height, bgColorGray);
    }

    /// <summary>
    /// Defaults to transparent black with zero margin and padding; the border colour is set only
    /// when given.
    /// </summary>
    protected Frame Frame(int cornerRadius = 0, Thickness? margin = null, Thickness? padding = null, View content = null, Color? backgroundColor = null, Color? borderColor = null) {
        var result = new Frame {
            BackgroundColor = backgroundColor ?? Styling.ColorTransparentBlack,
            CornerRadius = cornerRadius,
            Margin = margin ?? new Thickness(0),
            Padding = padding ?? new Thickness(0),
            Content = content
        };

        if (borderColor.HasValue) {
            result.BorderColor = borderColor.Value;
        }

        return result;
    }

    protected Image Image(string imageFileName, double height, Thickness? margin = null) {
        var result = new Image {
            Source = Toolkit.Resource(imageFileName),
            HeightRequest = height
        };

        if (margin.HasValue) {
            result.Margin = margin.Value;
        }

        return result;
    }

    /// <summary>
    /// Vibrates on focus. Items and selection are left to the caller.
    /// </summary>
    protected Picker DropdownMvm(string title) {
        var result = new Picker {
            Title = title,
            TitleColor = Styling.LinkColor,
            TextColor = Styling.LinkColor,
            FontSize = 15,
            Margin = new Thickness(-5)
        };

        result.Focused += (sender, args) => {
            Toolkit.VibrateRequestReceived();
        };

        return result;
    }

    /// <summary>
    /// Items and SelectedIndex are set before SelectedIndexChanged is subscribed, so the initial
    /// selection neither vibrates nor calls onChanged. Later changes do both.
    /// </summary>
    protected Picker Dropdown(string title = null, int selectedIndex = 0, Action onChanged = null, bool horizCenterText = false, params string[] entries) {
        var result = new Picker {
            Title = title,
            TitleColor = Styling.LinkColor,
            TextColor = Styling.LinkColor,
            FontSize = 15
        };

        result.Items.AddRange(entries);
        result.SelectedIndex = selectedIndex;

        result.Margin = new Thickness(-5);

        if (horizCenterText) {
            result.HorizontalTextAlignment = TextAlignment.Center;
        }

        result.SelectedIndexChanged += (_, _) => {
            Toolkit.VibrateRequestReceived();
            onChanged?.Invoke();
        };

        result.Focused += (_, _) => {
            Toolkit.VibrateRequestReceived();
        };

        return result;
    }

    /// <summary>
    /// Wraps the synchronous action for the async version. Being async void, it cannot be awaited.
    /// </summary>
    protected async void PopupConfirmation(string title, string text, Action actionOnConfirm, string proceedText = "Yes",
        string cancelText = "Cancel", bool centerText = true, bool fastMode = false) {
        await PopupConfirmationAsync(title, text, async () => {
            await Task.CompletedTask;
            actionOnConfirm();
        }, proceedText, cancelText, centerText, fastMode);
    }

    /// <summary>
    /// The buttons start as null so that each handler can reference both. Any click puts both on a
    /// 20 s cooldown, so a second tap cannot reach either while the popup closes; NoClickCooldown
    /// replaces the default per-button cooldown. Unless fastMode, Proceed sets ShouldKeepSpinning
    /// before closing the popup and running the action, so the popup path and the action's own
    /// stops leave the spinner up until it is cleared after the action.
    /// </summary>
    protected async Task PopupConfirmationAsync(string title, Label label, Func<Task> actionOnConfirm, string proceedText = "Yes",
        string cancelText = "Cancel", bool centerText = true, bool fastMode = false) {
        StackLayout stack = StackVertical;

        stack.Add(BigPopupHeaderLabel(title));

        if (label != null) {
            if (centerText) {
                label.FullHorizCenter();
            }

            stack.Add(label.AirBelowHuge());
        }

        ElroFenNeoButton cancelButton = null;
        ElroFenNeoButton proceedButton = null;

        cancelButton = Button(cancelText,
                async () => {
                    cancelButton.StartCooldownSec(20);
                    proceedButton.StartCooldownSec(20);
                    await Toolkit.CloseLastPopupAsync(true);
                }, 1500)
            .NoClickCooldown()
            .Red();

        proceedButton = Button(proceedText,
                async () => {
                    cancelButton.StartCooldownSec(20);
                    proceedButton.StartCooldownSec(20);

                    if (!fastMode) {
                        Toolkit.ShouldKeepSpinning = true;
                        await SpinnerStartAsync("Processing...");
                    }

                    await Toolkit.CloseLastPopupAsync(true);

                    if (actionOnConfirm != null) {
                        await actionOnConfirm();
                    }

                    if (!fastMode) {
                        Toolkit.ShouldKeepSpinning = false;
                        await SpinnerStopAsync();
                    }
                }, 1500)
            .NoClickCooldown()
            .Green();

        stack.Add(Grid(Star, Star)
            .AddRow()
            .Add(cancelButton.AirRightTiny())
            .Add(proceedButton.AirLeftTiny()));

        await Popup(stack.ToPopup());
    }

    /// <summary>
    /// Empty text means the popup has no body label, only the title and buttons.
    /// </summary>
    protected Task PopupConfirmationAsync(string title, string text, Func<Task> actionOnConfirm, string proceedText = "Yes",
        string cancelText = "Cancel", bool centerText = true, bool fastMode = false) {
        return PopupConfirmationAsync(title, text.IsEmpty() ? null : Label(text), actionOnConfirm, proceedText, cancelText, centerText, fastMode);
    }

    /// <summary>
    /// Mvm links flash on click but keep their colour (DontRecolorOnClick); the text overload
    /// without text starts empty for later binding.
    /// </summary>
    protected ElroFenLink ElroFenLinkMvm(string text, Action onClickAction = null, bool bold = false) {
        return ElroFenLink(text, onClickAction, true, bold).DontRecolorOnClick();
    }

    protected ElroFenLink ElroFenLinkMvm(Action onClickAction = null, bool bold = false) {
        return ElroFenLink("", onClickAction, true, bold).DontRecolorOnClick();
    }

    /// <summary>
    /// allowNav false returns the link disabled through EnableWhen.
    /// </summary>
    protected ElroFenLink ElroFenLink(string text = "", Action onClickAction = null, bool shouldFlashOnClick = true, bool bold = false, int clickDisableDurationMs = 1000, System.Drawing.Color? customColor = null, bool allowNav = true) {
        return new ElroFenLink(text, onClickAction, shouldFlashOnClick, null, bold, clickDisableDurationMs, customColor).EnableWhen(allowNav);
    }

    protected ElroFenNeoButton Button(Action onClickAction = null, int clickCooldownMs = 1500) {
        return new ElroFenNeoButton(string.Empty, onClickAction, clickCooldownMs);
    }

    /// <summary>
    /// Null text becomes empty. The default click cooldown is 1500 ms.
    /// </summary>
    protected ElroFenNeoButton Button(string text, Action onClickAction = null, int clickCooldownMs = 1500) {
        return new ElroFenNeoButton(text ?? string.Empty, onClickAction, clickCooldownMs);
    }

    private StackLayout BoxWithOrangeLeftBorder(params View[] contents) {
        return BoxWithColoredLeftBorder(Styling.ColorOrange, contents);
    }

    /// <summary>
    /// A coloured 4 by 22 bar, followed by a vertically centred column of the non-null contents.
    /// </summary>
    private StackLayout BoxWithColoredLeftBorder(Color color, params View[] contents) {
        StackLayout result = StackHorizontal
            .Add(new BoxView {
                BackgroundColor = color,
                WidthRequest = 4,
                HeightRequest = 22,
                Margin = new Thickness(3, 7, 10, 5)
            });


        var subStack = StackVertical
            .VertiCenter();

        foreach (View content in contents.Where(x => x != null)) {
            subStack
                .Add(content);
        }

        result
            .Add(subStack);

        return result;
    }

    /// <summary>
    /// Non-null contents, then a 10-unit spacer, then a 2-unit line at 35% opacity that fills the
    /// width.
    /// </summary>
    protected StackLayout BoxWithBottomBorder(Color? borderColor = null, params View[] contents) {
        StackLayout result = StackVertical;

        foreach (View content in contents.Where(x => x != null)) {
            result.Add(content);
        }

        result.Add(Air);

        BoxView border = new BoxView {
            BackgroundColor = borderColor ?? Styling.ColorOrange,
            HeightRequest = 2,
            Opacity = .35
        }.HorizFillExp();

        result.Add(border);

        return result;
    }

    /// <summary>
    /// Returns the icon-plus-text grid (icon column Auto, text column Star) and hands both labels
    /// out, so the caller can set the text and change the icon later.
    /// </summary>
    protected ElroFenGrid InfoLabelMvm(out Label lblInfo, out Label lblIconName, string iconName = "info-circle",
        Color? iconColor = null, double iconMarginLeft = 0, double iconMarginTop = 2, double iconMarginRight = 0, int? fontSize = null) {
        lblInfo = Label(string.Empty, fontSize: fontSize).VertiCenter();
        lblIconName = Label(iconName, fontSize: fontSize);

        ElroFenGrid child = Grid(Auto, Star)
            .AddRow()
            .Add(lblIconName.Bigger().FaSolid()
                    .Color(iconColor ?? Styling.ColorOrange)
                    .AirRight()
                    .Margin(iconMarginLeft, iconMarginTop, iconMarginRight, 0)
                    .ExtraAir()
                    .VertiCenter(), null, 1, 1)
            .Add(lblInfo, null, 1, 1);

        return child;
    }

    protected ElroFenGrid InfoLabel(string text, Color? textColor = null, string iconName = "info-circle",
        Color? iconColor = null, double iconMarginLeft = 0, double iconMarginTop = 2, double iconMarginRight = 0, int? fontSize = null) {
        return Grid(Auto, Star)
            .AddRow()
            .Add(Label(iconName, fontSize: fontSize).FaSolid()
                    .Color(iconColor ?? Styling.ColorOrange)
                    .AirRight()
                    .Margin(iconMarginLeft, iconMarginTop, iconMarginRight, 0)
                    .ExtraAir()
                    .VertiCenter(), null, 1, 1)
            .Add(Label(text, fontSize: fontSize)
                    .Color(textColor ?? Styling.ColorWhite)
                    .VertiCenter(), null, 1, 1);
    }

    /// <summary>
    /// Same icon-plus-text layout as InfoLabel, but as a centred horizontal stack, so the pair is
    /// only as wide as its content.
    /// </summary>
    protected StackLayout InfoLabelCentered(string text, Color? textColor = null, string iconName = "info-circle",
        Color? iconColor = null, double iconMarginLeft = 0, double iconMarginTop = 2, double iconMarginRight = 0, int? fontSize = null) {
        return StackHorizontal
            .HorizCenter()
            .Add(Label(iconName, fontSize: fontSize)
                        .FaSolid()
                        .Color(iconColor ?? Styling.ColorOrange)
                        .AirRight()
                        .Margin(iconMarginLeft, iconMarginTop, iconMarginRight, 0)
                        .ExtraAir()
                        .VertiCenter()
                , Label(text, fontSize: fontSize)
                    .Color(textColor ?? Styling.ColorWhite)
                    .VertiCenter()
            );
    }

    protected ElroFenGrid InfoLink(ElroFenLink link, string iconName = "info-circle",
        Color? iconColor = null, double iconMarginLeft = 0, double iconMarginTop = 2, double iconMarginRight = 0, int? fontSize = null) {
        return Grid(Auto, Star)
            .AddRow()
            .Add(Label(iconName, fontSize: fontSize).FaSolid()
                    .Color(iconColor ?? Styling.ColorOrange)
                    .AirRight()
                    .Margin(iconMarginLeft, iconMarginTop, iconMarginRight, 0)
                    .ExtraAir()
                    .VertiCenter(), null, 1, 1
            )
            .Add(link
                    .VertiCenter(), null, 1, 1
            );
    }

    /// <summary>
    /// Question-mark icon link that awaits onClick; MoreInfoLinkSmall shrinks it twice.
    /// </summary>
    protected ElroFenLink MoreInfoLink(Func<Task> onClick) {
        return ElroFenLink("question-circle", async () => await onClick(), true, false)
                .FaSolid()
                .Bigger()
            .MarginTop(2);
    }

    protected ElroFenLink MoreInfoLinkSmall(Func<Task> onClick) {
        return MoreInfoLink(onClick)
            .Smaller()
            .Smaller();
    }

    /// <summary>
    /// The popup contents are built at click time inside the standard popup container.
    /// additionalOnClickActions runs after Popup returns.
    /// </summary>
    protected ElroFenLink MoreInfoLink(Func<StackLayout> buildPopupContentsWithExplanationAction, Action additionalOnClickActions = null) {
        return ElroFenLink("question-circle", async () => {
                    await Popup(
                        BuildPopupContainer().SetContent(buildPopupContentsWithExplanationAction()));

                    additionalOnClickActions?.Invoke();
                })
                .FaSolid()
                .Bigger()
            .MarginTop(2);
    }

    /// <summary>
    /// The label starts hidden. Tapping the title calls Invisible() and then Show() on it, hides
    /// the title and fades the label in. It is one-way: nothing shows the title again.
    /// </summary>
    protected ElroFenGrid AdvancedInfoSection(string advancedInfo, string customTitle = null) {
        Label lblMoreInfo = Label(advancedInfo).Hide();

        ElroFenGrid lnkShowMoreInformation = InfoLabel(customTitle ?? "More information", Styling.LinkColor);

        lnkShowMoreInformation.MakeClickable(() => {
            Uif(async () => {
                lblMoreInfo.Invisible().Show();
                lnkShowMoreInformation.Hide();
                await lblMoreInfo.FadeIn();
            });
        });

        return Grid(Star)
            .AddRow()
            .Add(lnkShowMoreInformation)
            .AddRow()
            .Add(lblMoreInfo);
    }

    /// <summary>
    /// compactMode omits the lock header. The first merit matching meritSelectionFunc becomes a
    /// clickable "[ title ]" span, with the target amount appended when
    /// IsAmountInSubDescriptionOnly is set. If no merit matches, or the fetch returns null, a
    /// generic text is shown instead.
    /// </summary>
    protected async Task<ElroFenGrid> FeatureNotUnlockedAsync(Func<MeritVm, bool> meritSelectionFunc, bool compactMode = false) {
        StackLayout stack;

        if (compactMode) {
            stack = StackVertical;
        } else {
            stack = StackVertical
                .Add(StackHorizontal.AirBelowSmall().HorizCenter()
                    .Add(Label("lock").FaSolid().MarginTop(2).AirRight(), OrangeLabel("Feature not yet unlocked")));
        }

        List<MeritVm> merits = await App.MeritFetcher.GetMeritsAsync(true);
        MeritVm merit = merits?.FirstOrDefault(meritSelectionFunc);

        if (merit != null) {
            ElroFenLabel label = LabelFromSpans(
                    Span("Complete "),
                    Span(merit.IsAmountInSubDescriptionOnly
                                ? $"[ {merit.Title} | {merit.TargetAmount.ShortNum()} ]"
                                : $"[ {merit.Title} ]")
                        .Color(Styling.LinkColor)
                        .MakeClickable(async () => {
                            // Reloads the merit by Id and assigns it to the captured variable, so
                            // later taps start from the refreshed object.
                            merit = await App.MeritFetcher.GetMeritAsync(merit.Id);
                            StackLayout bareMerit = await App.MeritFetcher.BuildMeritBarebonesAsync(merit, false, true);
                            await Popup(bareMerit.ToPopup());
                        }),
                    Span(" to unlock!"))
                .HorizCenter()
                .TextHorizCenter();

            stack.Add(label);
        } else {
            stack.Add(Label("A merit is required to unlock this feature. Visit the Merits page to learn more.")
                .TextHorizCenter()
                .HorizCenter()
            );
        }

        return Grid(Star)
            .AddRow()
            .Add(stack);
    }

    /// <summary>
    /// Inserts a separator at each odd index while the child count grows. [A, B, C] becomes [A, |,
    /// B, C] at i = 1 and [A, |, B, |, C] at i = 3; the loop stops at i = 5 with count 5.
    /// </summary>
    protected StackLayout StackWithSeparatedItems(StackLayout horizStack) {
        for (var i = 1; i < horizStack.Children.Count; i += 2) {
            horizStack.Insert(i, Separator());
        }

        return horizStack;
    }

    protected Label Separator() {
        return Label("|")
            .Bold()
            .AirLeftSmall()
            .AirRightSmall()
            .MarginBottom(3)
            .Color(Styling.ColorLightGray)
            .VertiCenter();
    }

    /// <summary>
    /// Pairs linkNames[i] with onClickActions[i], so the action list must be at least as long as
    /// the names. Separators go between links, not after the last.
    /// </summary>
    protected StackLayout LinkMenu(List<string> linkNames, List<Action> onClickActions, bool noMenuItemClickCooldown = false) {
        StackLayout result = StackHorizontal
            .HorizCenter();

        for (var i = 0; i < linkNames.Count; i++) {
            string linkName = linkNames[i];
            Action onClickAction = onClickActions[i];

            ElroFenLink label = ElroFenLink(linkName, onClickAction)
                .UpperSmall();

            if (noMenuItemClickCooldown) {
                label.NoClickCooldown();
            }

            result
                .Add(label);

            if (i < linkNames.Count - 1) {
                result.Add(Separator());
            }
        }

        return result;
    }

    protected BoxView Border(Color? color = null, double height = 1, Thickness margin = new()) {
        return new BoxView {
            BackgroundColor = color ?? Styling.ColorLessLightGray,
            HeightRequest = height,
            Margin = margin
        };
    }

    /// <summary>
    /// A background colour is set only when given, and a corner radius only above 0.
    /// </summary>
    protected BoxView Box(Color? bgColor = null, double width = 1, double height = 1, double cornerRadius = 0) {
        BoxView result = new() {
            WidthRequest = width,
            HeightRequest = height
        };

        if (bgColor.HasValue) {
            result.BackgroundColor = bgColor.Value;
        }

        if (cornerRadius > 0) {
            result.CornerRadius = new CornerRadius(cornerRadius);
        }

        return result;
    }

    /// <summary>
    /// One Auto cell with layers: a gray box of filledBarWidth, the filled box of the same width
    /// (custom or gray), the barBgColor box of barWidth, and bold black text on top. Children added
    /// later draw over earlier ones.
    /// </summary>
    protected ElroFenGrid Bar(double barWidth, string barText, System.Drawing.Color barBgColor, double filledBarWidth, double barHeight = 26, double barCornerRadius = 2, System.Drawing.Color? customBgColor = null) {
        ElroFenGrid result = Grid(Auto);

        BoxView boxFilled = Box(customBgColor ?? Styling.ColorEvenLessLightGray, filledBarWidth, barHeight, barCornerRadius);
        BoxView box = Box(barBgColor, barWidth, barHeight, barCornerRadius);

        result
            .AddRow()
            .AddToAllCells(Box(Styling.ColorEvenLessLightGray, filledBarWidth, barHeight, barCornerRadius).HorizStart())
            .AddToAllCells(boxFilled.HorizStart())
            .AddToAllCells(box.HorizStart())
            .AddToAllCells(BlackLabel(barText, true).VertiCenter().AirLeftSmall());

        return result;
    }

    /// <summary>
    /// Corner radius is half of size, which makes the square frame round.
    /// </summary>
    protected Frame Circle(float size, Color? borderColor = null, Color? bgColor = null) {
        var frame = new Frame {
            HeightRequest = size,
            WidthRequest = size,
            HorizontalOptions = LayoutOptions.Start,
            VerticalOptions = LayoutOptions.Start,
            CornerRadius = size / 2,
            Margin = 0,
            Padding = 0
        };

        if (borderColor != null) {
            frame.BorderColor = borderColor.Value;
        }

        if (bgColor != null) {
            frame.BackgroundColor = bgColor.Value;
        }

        return frame;
    }

    /// <summary>
    /// The circle's side is the text length times the font size, so "12" at the default 15 gives
    /// 30. It defaults to translucent black, and the label is layered over it in the same cell.
    /// </summary>
    protected ElroFenGrid CircleWithText(string text, double? fontSize = null, System.Drawing.Color? circleColor = null, Color? textColor = null) {
        ElroFenGrid grid = Grid(Auto)
            .HorizCenter()
            .VertiCenter()
            .AddRow();

        Label label = Label(text, textColor ?? Styling.ColorWhite, false, new Thickness(), true)
            .HorizCenter()
            .VertiCenter();

        label.FontSize = fontSize ?? 15;

        var circle = new BoxView {
            HeightRequest = text.Length * label.FontSize,
            WidthRequest = text.Length * label.FontSize,
            CornerRadius = 99,
            Color = circleColor ?? Color.FromHex("#77000000")
        };

        grid
            .Add(0, 0, circle, 1, 1, null)
            .Add(0, 0, label, 1, 1, null);

        return grid;
    }

    /// <summary>
    /// Builds a selection list: header, optional info texts in orange-bordered boxes (empty strings
    /// become small gaps), a hidden red reason label, then one entry per option, an optional footer
    /// and a cancel link. The cancel link appears only when both cancelAction and cancelText are
    /// given.
    /// </summary>
    protected StackLayout Selector(string selectNewValueText, List<SelectListOption> selectOptions, Action<int> onSelectedIntNewValue,
        Action<Guid> onSelectedGuidNewValue = null, string cancelText = null, Action cancelAction = null, List<string> informationTexts = null,
        StackLayout footer = null) {
        StackLayout selectorList = StackVertical.HorizFillExp();

        Label header = HeaderLabel(selectNewValueText)
            .MarginBottom(20)
            .HorizCenterExp();

        selectorList
            .Add(header);

        if (informationTexts != null) {
            foreach (string informationText in informationTexts) {
                if (informationText.IsNotEmpty()) {
                    selectorList.Add(BoxWithOrangeLeftBorder(Label(informationText)));
                } else {
                    selectorList.Add(Placeholder.AirBelowTiny().AirAboveTiny());
                }
            }

            selectorList.Add(HugeAir);
        }

        Label optionNotSelectableInfo = RedLabel()
            .TextHorizCenter()
            .AirBelow()
            .HorizCenterExp()
            .Hide();

        selectorList
            .Add(optionNotSelectableInfo);

        for (var i = 0; i < selectOptions.Count; i++) {
            SelectListOption thisOption = selectOptions[i];

            StackLayout thisStack = StackVertical;

            // Unselectable options only show their reason, if any. Selectable ones call the Guid
            // callback when GuidKey is set, otherwise the int callback; such options therefore
            // need onSelectedGuidNewValue. Afterwards the reason label and the whole list are
            // hidden.
            ElroFenLink link = ElroFenLink(thisOption.DisplayName, () => {
                    if (!thisOption.IsSelectable) {
                        if (thisOption.ReasonNotSelectable.IsNotEmpty()) {
                            optionNotSelectableInfo.Text = thisOption.ReasonNotSelectable;
                            optionNotSelectableInfo.Show();
                        }
                    } else {
                        if (thisOption.GuidKey != Guid.Empty) {
                            onSelectedGuidNewValue(thisOption.GuidKey);
                        } else {
                            onSelectedIntNewValue(thisOption.IntKey);
                        }

                        optionNotSelectableInfo.Hide();
                        selectorList.Hide();
                    }
                }, thisOption.IsSelectable)
                .HorizCenterExp()
                .BoldWhen(thisOption.Bold);

            if (!thisOption.IsSelectable) {
                link.RedLink();
            }

            thisStack.Add(link);

            // With an extra description, the whole option block becomes clickable with the same
            // logic as the link and shows the description below it.
            if (thisOption.ExtraDescription.IsNotEmpty()) {
                thisStack
                    .HorizFillExp()
                    .TransparentBlack()
                    .MakeClickable(() => {
                        if (!thisOption.IsSelectable) {
                            if (thisOption.ReasonNotSelectable.IsNotEmpty()) {
                                optionNotSelectableInfo.Text = thisOption.ReasonNotSelectable;
                                optionNotSelectableInfo.Show();
                            }
                        } else {
                            if (thisOption.GuidKey != Guid.Empty) {
                                onSelectedGuidNewValue(thisOption.GuidKey);
                            } else {
                                onSelectedIntNewValue(thisOption.IntKey);
                            }

                            optionNotSelectableInfo.Hide();
                            selectorList.Hide();
                        }
                    });

                thisStack.Add(
                    Label(thisOption.ExtraDescription)
                        .HorizCenterExp()
                );
            }

            // BigAir separates options but is not added after the last one.
            if (i < selectOptions.Count - 1) {
                thisStack
                    .Add(BigAir);
            }

            selectorList
                .Add(thisStack);
        }

        if (footer != null) {
            selectorList
                .Add(footer);
        }

        if (cancelAction != null && cancelText.IsNotEmpty()) {
            selectorList
                .Add(ElroFenLink(cancelText, cancelAction)
                    .HorizCenterExp().MarginTop(15));
        }

        return selectorList;
    }

    /// <summary>
    /// Numeric mode switches to the numeric keyboard and turns off spell check and prediction.
    /// maxLength 0 leaves the length open. The background is white at alpha 40 out of 255.
    /// </summary>
    protected Entry Entry(string placeholderText, Action onTextChanged = null, ReturnType? returnType = null, bool isNumericOnly = false, double? width = null, string text = null, int maxLength = 0) {
        var result = new Entry {
            FontSize = 15,
            TextColor = Styling.ColorOrange,
            Placeholder = placeholderText,
            PlaceholderColor = Styling.ColorOrange,
            BackgroundColor = System.Drawing.Color.FromArgb(40, 255, 255, 255),
            IsPassword = false,
            IsSpellCheckEnabled = !isNumericOnly,
            IsTextPredictionEnabled = !isNumericOnly,
            Text = text ?? string.Empty
        };

        if (maxLength > 0) {
            result.MaxLength = maxLength;
        }

        if (width.HasValue) {
            result.WidthRequest = width.Value;
        }

        if (isNumericOnly) {
            result.Keyboard = Keyboard.Numeric;
        }

        if (returnType.HasValue) {
            result.ReturnType = returnType.Value;
        }

        if (onTextChanged != null) {
            result.TextChanged += (_, _) => onTextChanged();
        }

        return result;
    }

    protected CheckBox Checkbox(bool isChecked, Action<CheckedChangedEventArgs> onCheckChanged, Thickness margin = new()) {
        var result = new CheckBox {
            IsChecked = isChecked,
            Margin = margin,
            Color = Styling.ColorOrange
        };

        if (onCheckChanged != null) {
            result.CheckedChanged += (_, args) => onCheckChanged(args);
        }

        result.Margin = new Thickness(-6, 1, 1, 0);

        return result;
    }

    /// <summary>
    /// The start value is clamped into range: min 0, max 10 and currentValue 15 give 10.
    /// onValueChanged fires on every movement, onValueChosen once on release with the final value.
    /// </summary>
    protected Slider Slider(Action<ValueChangedEventArgs> onValueChanged, double min, double max, double currentValue = 0, Action<double> onValueChosen = null) {
        var slider = new Slider {
            ThumbColor = Styling.ColorOrange,
            Maximum = max,
            Minimum = min,
            Value = currentValue.AtLeast(min).AtMost(max),
            Margin = new Thickness(-15, 0, -15, 0)
        };

        if (onValueChanged != null) {
            slider.ValueChanged += (_, args) => {
                onValueChanged(args);
            };
        }

        if (onValueChosen != null) {
            slider.DragCompletedCommand = new Command(() => {
                onValueChosen(slider.Value);
            });
        }

        return slider;
    }

    protected Frame BoxHeader(string title, string moreText, Action moreAction, bool tailTruncateMainText = true) {
        return BoxHeader(title, out Label _, ElroFenLink(moreText, moreAction, tailTruncateMainText), null);
    }

    /// <summary>
    /// Use BoxHeaderMvm() or optionally BoxHeader().
    /// </summary>
    protected Frame BoxHeader(string title, out Label lblTitle, ElroFenLink moreLink = null, Label moreLabel = null, bool tailTruncateMainText = true, bool centerMainText = true, Color? overrideMainTextColor = null, bool singleColumn = true, bool upperCaseTitle = true) {
        // Title label in orange at size 15, optionally uppercased, recoloured, tail-truncated and
        // centred.
        lblTitle = OrangeHeaderLabel(title)
            .FontSize(15)
            .VertiCenter();

        if (upperCaseTitle) {
            lblTitle.TextTransform = TextTransform.Uppercase;
        }

        if (overrideMainTextColor.HasValue) {
            lblTitle
                .Color(overrideMainTextColor.Value);
        }

        if (tailTruncateMainText) {
            lblTitle
                .TailTruncate();
        }

        if (centerMainText) {
            lblTitle
                .HorizCenter()
                .TextHorizCenter();
        }

        // In single-column mode the more link or label is layered into the title cell at its end.
        // Two columns put it in its own Auto column instead.
        ElroFenGrid c = singleColumn
            ? Grid(Star)
            : Grid(Star, Auto);

        // header
        c
            .AddRow()
            .Add(lblTitle);

        // info link
        if (moreLink != null) {
            if (singleColumn) {
                c
                    .AddToPrevCell(moreLink
                        .HorizEnd()
                        .VertiCenter()
                        .AirRightTiny());
            } else {
                c
                    .Add(moreLink
                        .HorizEnd()
                        .VertiCenter()
                        .AirRightTiny());
            }

            // A transparent 25 by 20 hitbox in the link's cell triggers the link's ClickAsync,
            // enlarging the tap target.
            c
                .AddToPrevCell(CreateHitbox(moreLink)
                    .HorizEnd()
                    .VertiCenter()
                    .AirRightTiny());
        } else if (moreLabel != null) {
            if (singleColumn) {
                c
                    .AddToPrevCell(moreLabel
                        .HorizEnd()
                        .VertiCenter()
                        .AirRightTiny());
            } else {
                c
                    .Add(moreLabel
                        .HorizEnd()
                        .VertiCenter()
                        .AirRightTiny());
            }
        } else if (!singleColumn) {
            // With two columns but neither link nor label, a placeholder fills the second cell.
            c
                .Add(Placeholder);
        }

        // smooth frame
        return c
            .ToSmoothFrame(Xamarin.Forms.Color.FromHex("#1affeeee"));
    }

    /// <summary>
    /// Starts with an empty title that the caller fills through lblTitle.
    /// </summary>
    protected Frame BoxHeaderMvm(out Label lblTitle, ElroFenLink moreLink = null, bool tailTruncateMainText = true, bool upperCaseTitle = true) {
        return BoxHeader(string.Empty, out lblTitle, moreLink, null, tailTruncateMainText, true, null, true, upperCaseTitle);
    }

    protected Frame BoxHeader(string title, ElroFenLink moreLink = null, Label moreLabel = null, bool tailTruncateMainText = true, bool centerMainText = true, Color? overrideMainTextColor = null, bool singleColumn = true, bool upperCaseTitle = true) {
        return BoxHeader(title, out Label _, moreLink, moreLabel, tailTruncateMainText, centerMainText, overrideMainTextColor, singleColumn, upperCaseTitle);
    }

    protected BoxView CreateHitbox(ElroFenLink linkToTrigger, int widthRequest = 25, int heightRequest = 20) {
        return CreateHitbox(linkToTrigger.ClickAsync, widthRequest, heightRequest);
    }

    /// <summary>
    /// Transparent clickable box aligned to the start; no background colour is set, since Box gets
    /// null.
    /// </summary>
    private BoxView CreateHitbox(Action clickAction, int width = 25, int height = 20) {
        double w = width;
        double h = height;

        return Box(null, w, h, 0)
            .HorizStart()
            .MakeClickable(clickAction);
    }

    /// <summary>
    /// Static tournament help text; the button closes every open popup, not only this one.
    /// </summary>
    protected StackLayout BuildTournamentInfoStack() {
        StackLayout stack = StackVertical;

        stack.Add(BigHeaderLabel("Tournaments"));

        stack.Add(OrangeLabel("How do I play a tournament match?", false, new Thickness(), true));
        stack.Add(Label("Before a tournament starts, qualified managers are invited to join.").AirBelow());
        stack.Add(Label("Once the tournament starts, participating teams are divided into groups of 4, and 6 rounds of fixtures are set up.").AirBelow());
        stack.Add(Label("These rounds are played on a schedule."));
        stack.Add(Label("When a match is set to play, your match will automatically start, using the roster and tactics you have at that point.").AirBelowBig());

        stack.Add(OrangeLabel("Do I have to be online?", false, new Thickness(), true));
        stack.Add(Label("If you're online at that time, you'll automatically enter the match, otherwise a replay will be recorded for you.").AirBelow());
        stack.Add(Label("If your team is not match ready, basic auto-fixing will be attempted, however if unsuccessful you will lose by walkover, so ensure your team is ready in time!").AirBelowBig());

        stack.Add(OrangeLabel("Will I earn merit or sponsorship progress?", false, new Thickness(), true));
        stack.Add(Label("Except for tournament specific merits, tournament matches don't count toward merits like scoring hat-tricks or winning 5-0."));
        stack.Add(Label("Sponsorship progress is not affected by tournament matches.").AirBelowBig());

        stack.Add(OrangeLabel("What about my players?", false, new Thickness(), true));
        stack.Add(Label("Tournament matches use the current (at kick-off) player energy, skills, stats and injury status, but don't change them (read-only).").AirBelowBig());

        stack.Add(OrangeLabel("Group ranking for teams with the same points", false, new Thickness(), true));
        stack.Add(Label("If two teams have the same amount of points, the one with the better goal diff (scored - conceded) is ranked higher. If still equal, the one with the most goals scored is ranked higher.").AirBelowBig());

        stack.Add(OrangeLabel("What is the playoff stage?", false, new Thickness(), true));
        stack.Add(Label("In tournaments with 128 teams or more, group winners and runner-ups will play each other in parallell elimination stages named playoff branches.").AirBelow());
        stack.Add(Label("The last team standing in each playoff branch qualifies for the global endgame.").AirBelow());

        stack.Add(Button("Close popup",
            async () => await Toolkit.CloseAllPopupsAsync(false)).AirAboveBig());

        return stack;
    }
}
