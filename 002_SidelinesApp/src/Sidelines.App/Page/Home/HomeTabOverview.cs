/*
 * Builds the home tab page as one vertical column of widgets: the name and version header, the
 * cash, token and timer panel, the animated ball menu, the tutorial, the two pub widgets, the two
 * sponsor challenge widgets, the rising widget, the tournament widget and the recent transfers
 * feed. Most widgets are built once and then change only through bindings by property name to five
 * data-source objects created in the constructor. The constructor creates those sources, InitAsync
 * adds the widgets in display order and then subscribes to navigation and Data events, and
 * disposal undoes the same subscriptions and cleans up the sources. The tournament widget is the
 * exception: UpdateTournamentWidgetAsync rebuilds it whole and swaps it into a placeholder
 * whenever club info or tournament data change, or after a reveal action. On the first navigation
 * the menu options slide and fade into place, and public methods let other code register periodic
 * timer jobs and refresh the transfer feed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using Sharpnado.Shadows;
using Sidelines.App.Domain.Controls;
using Sidelines.App.Domain.Tournament;
using Sidelines.App.DisplayManager.Home;
using Sidelines.App.Extensions;
using Sidelines.App.Page.Base;
using Sidelines.App.Service;
using Sidelines.Shared;
using Sidelines.ViewModels;
using Xamarin.Forms;
using static Sidelines.App.Domain.Styling;
using static Sidelines.App.Extensions.FluentExt;
using Color = Xamarin.Forms.Color;
using Frame = Xamarin.Forms.Frame;

namespace Sidelines.App.Page.Home
{
    /// <summary>
    /// Page for the home tab. Any widget that must change after construction either binds to one of
    /// the data-source fields or, for the tournament box, is rebuilt as a whole.
    /// </summary>
    public class HomeTabOverview : ElroFenContentPage
    {
        /// <summary>
        /// Set the first time the new-version notice is shown, so a page instance shows it at most
        /// once even if the first-visit block runs again.
        /// </summary>
        private bool _hasDisplayedOldVersionNotice;

        /// <summary>
        /// Empty vertical stack created inline in InitAsync. UpdateTournamentWidgetAsync replaces
        /// its content with SetContent, and it stays null until InitAsync reaches it, which is why
        /// every use goes through ?.
        /// </summary>
        private StackLayout? _stackTournamentWidget;

        /// <summary>
        /// Lazily filled caches for TryGetNeedBronzeOrInviteLabelAsync. Once a matching merit is
        /// found it is reused on later rebuilds; while none is found the merits are fetched again
        /// on each call.
        /// </summary>
        private MeritVm? _meritUnlockTournaments;
        private MeritVm? _meritGetTournamentInvite;

        /// <summary>
        /// Cleared on the first OnNavigateTo so the debug timing notice, the menu fade-in and the
        /// old-version check run only on the first visit.
        /// </summary>
        private bool _isInitialVisit = true;
        /// <summary>
        /// Becomes true only at the end of FadeInBallMenu, after its waits and after the menu
        /// animations have been started.
        /// </summary>
        public bool HasBeenLoadedAndNavigatedTo { get; private set; }

        /// <summary>
        /// Filled in creation order by CreateBallMenuOption. FadeInBallMenu reads it by index, so
        /// the order of option creation in CreateMainMenu decides each option's animation offset:
        /// Squad 0, Merits 1, Match 2, Market 3, Club 4, Options 5, Info 6.
        /// </summary>
        private List<ElroFenLink> _menuOptions = new List<ElroFenLink>();
        /// <summary>
        /// These three are assigned in CreateMainMenu, which InitAsync calls from the constructor,
        /// so they are set before any navigation handler reads them.
        /// </summary>
        private ImageButton _logoMenu = null!;
        private Label _lblClubExclamation = null!;
        private Label _lblMeritsExclamation = null!;

        /// <summary>
        /// Created in the constructor, not in InitAsync, because the header row places it and
        /// OnNavigateTo later recolours this same instance red when the app version is old.
        /// </summary>
        private readonly ElroFenLink _lnkVersionNumber;

        /// <summary>
        /// Binding sources for the widgets. Each is cleaned up and disposed in
        /// OnElroFenContentPageDisposing.
        /// </summary>
        private readonly DmOverview _dm;
        private readonly DmChallenge _dmChallenge;
        private readonly DmOverviewD1Rising _dmRising;
        private readonly DmPubWidgetEntries _dmPubWidgetEntries;
        private readonly DmRecentTransferEntries _dmRecentTransferEntries;

        /// <summary>
        /// The data sources are created before CreateVersionNumberLink and InitAsync because both
        /// bind views to them through MapVisible and MapText.
        /// </summary>
        public HomeTabOverview() : base(true, true)
        {
            Title = "HOME";

            // Ties this page to the home tab container taken from App.Page.
            TabContainer = App.Page.HomeTabContainer;

            _dm = new DmOverview();
            _dmChallenge = new DmChallenge();
            _dmRising = new DmOverviewD1Rising();
            _dmPubWidgetEntries = new DmPubWidgetEntries();
            _dmRecentTransferEntries = new DmRecentTransferEntries();
            _lnkVersionNumber = CreateVersionNumberLink();
            // InitAsync is async void and is not awaited. It runs synchronously up to its first
            // real await in CreateSponsorChallengeNotUnlockedWidgetNewAsync, so the constructor
            // can return before the rest of the content is added and before the event
            // subscriptions exist.
            InitAsync();
        }

        /// <summary>
        /// Assembles every widget in one call and subscribes to events only afterwards, so the
        /// handlers never see the null! fields unset.
        /// </summary>
        private async void InitAsync()
        {
            // The argument order is the on-screen top-to-bottom order. The spacer height depends
            // on Toolkit.IsTallScreen, and _stackTournamentWidget is assigned inline so later
            // rebuilds have a fixed slot below the rising widget.
            Container.Add(
                CreatePlayLinkManagerTeamNameAndVersionLine(),
                CreateCashTokensAndTimersPanel(),
                CreateMainMenu(),
                Toolkit.IsTallScreen ? HugeAir : NoAir,
                CreateTutorialStack(),
                CreatePubWidgetNoPub(),
                CreatePubWidgetInPub(),
                CreateSponsorChallengeWidget(),
                await CreateSponsorChallengeNotUnlockedWidgetNewAsync(),
                CreateD1RisingWidget(),
                _stackTournamentWidget = StackVertical,
                CreateRecentTransfersWidget()
            );

            // These four subscriptions are removed in the same form in
            // OnElroFenContentPageDisposing; any handler added here needs a matching removal
            // there.
            OnNavigatedTo += OnOnNavigatedTo;
            Data.OnNewMessage += DataOnOnNewMessage;
            Data.OnClubInfoChanged += OnShouldUpdateTournamentWidget;
            Data.OnTournamentChanged += OnShouldUpdateTournamentWidget;
        }

        /// <summary>
        /// Both club-info and tournament changes trigger a full rebuild of the tournament box,
        /// because its join and access rows depend on DmClubInfo.ClubInfoObj as well as on
        /// Data.Tournament.
        /// </summary>
        private void OnShouldUpdateTournamentWidget(object sender, EventArgs e)
        {
            // The async rebuild is handed to Toolkit.LogExec instead of being awaited in this
            // event handler.
            Toolkit.LogExec(UpdateTournamentWidgetAsync);
        }

        private void DataOnOnNewMessage(object sender, EventArgs e)
        {
            // Re-evaluates the club exclamation mark each time Data reports a new message.
            CheckIfShouldIndicateNewMessages();
        }

        private void OnOnNavigatedTo(object sender, EventArgs e)
        {
            // Forwards the page's OnNavigatedTo event to OnNavigateTo.
            OnNavigateTo();
        }

        /// <summary>
        /// Tears down in the reverse sense of the constructor and InitAsync: each data source is
        /// cleaned up and disposed, and every handler subscribed in InitAsync is removed.
        /// </summary>
        protected override void OnElroFenContentPageDisposing()
        {
            _dm?.Cleanup().Dispose();
            _dmChallenge.Cleanup().Dispose();
            _dmRising.Cleanup().Dispose();
            _dmPubWidgetEntries.Cleanup().Dispose();
            _dmRecentTransferEntries.Cleanup().Dispose();
            OnNavigatedTo -= OnOnNavigatedTo;
            Data.OnNewMessage -= DataOnOnNewMessage;
            Data.OnClubInfoChanged -= OnShouldUpdateTournamentWidget;
            Data.OnTournamentChanged -= OnShouldUpdateTournamentWidget;
        }

        /// <summary>
        /// Version link, shown only while _dm.ShouldShowVersionNumber is true. A click goes through
        /// OnClickVersionNumber, which picks the market or the changes page.
        /// </summary>
        private ElroFenLink CreateVersionNumberLink()
        {
            // The label text is a hard-coded literal, not read from the package at runtime.
            return ElroFenLink("v3.48", OnClickVersionNumber)
                .Smaller()
                .Opacity(0.5)
                .AirRightTiny()
                .MapVisible("ShouldShowVersionNumber", _dm);
        }

        /// <summary>
        /// Header strip: a single star column where AddToPrevCell stacks the name stack, the
        /// right-aligned version link and the store link in the same cell, wrapped in a tinted
        /// frame.
        /// </summary>
        private Frame CreatePlayLinkManagerTeamNameAndVersionLine()
        {
            return Grid(GridLength.Star)
                .AddRow()
                .Add(CreateManagerAndTeamNameStack())
                .AddToPrevCell(_lnkVersionNumber.HorizEnd())
                .AddToPrevCell(CreateGooglePlayLink())
                .ToSmoothFrame(Color.FromHex("#1affeeee"))
                .AirBelowTiny();
        }

        /// <summary>
        /// Store link rendered through FaBrand and shown only while _dm.ShouldShowGooglePlayLink is
        /// true. A click awaits Toolkit.OpenMarketAsync.
        /// </summary>
        private ElroFenLink CreateGooglePlayLink()
        {
            return ElroFenLink("google-play", async () => await Toolkit.OpenMarketAsync())
                .FaBrand()
                .Opacity(0.5)
                .Smaller()
                .Smaller()
                .MarginTop(3)
                .AirLeftTiny()
                .MapVisible("ShouldShowGooglePlayLink", _dm);
        }

        /// <summary>
        /// Shows the club exclamation mark when Toolkit.HasNewMessages is true and hides it
        /// otherwise. It is called from the Data.OnNewMessage handler.
        /// </summary>
        private void CheckIfShouldIndicateNewMessages()
        {
            Uif(() => _lblClubExclamation.ShowWhen(Toolkit.HasNewMessages));
        }

        /// <summary>
        /// Runs on every navigation to the page. The first visit adds one-off work, and every visit
        /// resets tournament state, refreshes the message indicator and may show the tutorial hint.
        /// </summary>
        private void OnNavigateTo()
        {
            if (_isInitialVisit)
            {
                _isInitialVisit = false;
                // Debug notice reporting init and OnCreate durations in seconds, each rounded to
                // one decimal.
                NotifyDebug($"Init: {InitPage.GetInitTimeInSec().Round(1)} sec. OnCreate: {AndroidHooks.OnCreateTimeSpent.TotalSeconds.Round(1)} sec.");
                // Started without awaiting. FadeInBallMenu waits for any spinner to finish before
                // it animates.
                FadeInBallMenu();

                // The old-version notice needs both a first visit and Toolkit.IsAppVersionOld, and
                // the flag keeps it from repeating.
                if (Toolkit.IsAppVersionOld && !_hasDisplayedOldVersionNotice)
                {
                    _hasDisplayedOldVersionNotice = true;

                    StackLayout newVersionStack = StackVertical
                        .Add(
                            Label("A new version is available!")
                                .UpperSmall()
                                .HorizCenter()
                                .AirAboveSmall(),
                            StackHorizontal
                                .HorizCenter()
                                .AirAbove()
                                .Add(
                                    InfoLink(ElroFenLink("No update visible in Google Play?", async () =>
                                        {
                                            // Lengthens the visible notification by 10 before
                                            // opening the help popup.
                                            ExtendNotifyDuration(10);
                                            await Popup(
                                                "Play update",
                                                "If Google Play shows the 'Play' button instead of 'Update', try hit Back and then find the Sidelines app in Google Play again.");
                                        }),
                                        "info-circle",
                                        iconMarginRight: 2
                                    )
                                )
                        ).Add(
                            Button("Update", async () => await Toolkit.OpenMarketAsync(), 1500)
                                .AirAbove()
                        );

                    // Shows the notice stack with the arguments 6 and false.
                    Notify(newVersionStack, 6, false);

                    // The version link turns red at full opacity. Its click then opens the market,
                    // because OnClickVersionNumber checks the same IsAppVersionOld flag.
                    Uif(() =>
                    {
                        _lnkVersionNumber.Color(Color.Red).Opacity(1);
                    });
                }
            }

            // The non-short-circuit |= makes both reset calls run even when the first one returns
            // true. With ||, TournamentResetBranch would be skipped whenever the group reset
            // reported a change.
            bool tournamentChanged = Data.TournamentResetGroup();
            tournamentChanged |= Data.TournamentResetBranch();

            // A change raises Data.NotifyTournamentChanged, which reaches
            // OnShouldUpdateTournamentWidget through the subscription made in InitAsync and
            // rebuilds the tournament box.
            if (tournamentChanged)
            {
                Data.NotifyTournamentChanged();
            }

            Uif(() =>
            {
                // Sets the exclamation visibility directly, so a message that arrived while
                // another page was shown is reflected on return.
                _lblClubExclamation.IsVisible = Toolkit.HasNewMessages;
            });

            // While the tutorial is on its first step, the prompt repeats on every visit.
            if (_dm.Tutorial.IsOnFirstStep)
            {
                NotifySuccess("Follow the Tutorial below to progress");
            }
        }

        /// <summary>
        /// Ball menu: a three-column Auto grid with option links in the outer columns and the logo
        /// in the middle. Every option starts invisible and is revealed later by FadeInBallMenu.
        /// </summary>
        private ElroFenGrid CreateMainMenu()
        {
            // The negative margin pulls the outer options towards the logo, and the positive one
            // pushes Match and Market outward.
            var spacing = -5;
            var spacing2 = 5;

            _logoMenu = CreateMenuLogo();

            // The list is recreated before any option is built, because CreateBallMenuOption
            // appends to it and FadeInBallMenu indexes it from 0.
            _menuOptions = new List<ElroFenLink>();

            var menu = Grid(GridLength.Auto, GridLength.Auto, GridLength.Auto)
                .SomeRowSpacing();

            menu.HorizontalOptions = LayoutOptions.CenterAndExpand;

            // Squad runs a pre-navigation step first: the periodic player-list refresh job runs if
            // it is due, with the page spinner shown around it. The step is skipped when
            // App.PeriodicRefreshService is null.
            var option11 = CreateBallMenuOption("Squad", () => App.Page.SquadTabRoster, async () =>
            {
                if (App.PeriodicRefreshService != null)
                {
                    await App.PeriodicRefreshService.RunIfDue("PeriodicPlayerListRefresh", SpinnerStartAsync, SpinnerStopAsync);
                }
            })
                .TextHorizEnd()
                .MarginRight(spacing)
                .MapEnabled("ShouldEnableMenuOptionSquad", _dm);

            // Squad, Merits, Match and Market are enabled through _dm flags, so they can appear
            // while still inactive.
            var option15 = CreateBallMenuOption("Merits", () => App.Page.MeritsTabInProgress)
                .AirRightSmall()
                .MapEnabled("ShouldEnableMenuOptionMerits", _dm);

            var option13 = CreateBallMenuOption("Match", () => App.Page.MatchTabFindMatch)
                .TextHorizEnd()
                .MarginRight(spacing2)
                .MapEnabled("ShouldEnableMenuOptionMatch", _dm);

            var option22 = CreateBallMenuOption("Market", () => App.Page.MarketPage)
                .MarginLeft(spacing2)
                .MapEnabled("ShouldEnableMenuOptionMarket", _dm);

            // Club has no enabled binding; its colour is bound to MenuOptionClubColor on the
            // tutorial object instead.
            var option31 = CreateBallMenuOption("Club", () => App.Page.ClubTabOffice)
                .TextHorizEnd()
                .MapColor("MenuOptionClubColor", _dm.Tutorial);

            var option33 = CreateBallMenuOption("Options", () => App.Page.SettingsPage)
                .MarginLeft(spacing);

            // Info is placed in the full-width last row and nudged upward by the negative top
            // margin.
            var option41 = CreateBallMenuOption("Info", () => App.Page.InfoTabInfo)
                .HorizCenter()
                .MarginTop(-15);

            // The club exclamation starts both invisible and hidden.
            // CheckIfShouldIndicateNewMessages and OnNavigateTo drive its visibility, and
            // FadeInBallMenu animates it.
            _lblClubExclamation = CreamLabel("!", clickableLinksEnabled: true);
            _lblClubExclamation.TextVertiCenter().VertiCenter().Invisible().AirLeftSmall().Hide();

            // Unlike the club mark, the merits exclamation's visibility is bound to
            // _dm.ShouldShowMeritExclamation.
            _lblMeritsExclamation = CreamLabel("!", clickableLinksEnabled: true);
            _lblMeritsExclamation.TextVertiCenter().VertiCenter().Invisible().MapVisible("ShouldShowMeritExclamation", _dm);

            // Each exclamation label sits in a horizontal stack beside its option, so it moves
            // with that option in the grid.
            StackLayout leftStack = StackHorizontal;
            leftStack.Add(option15, _lblMeritsExclamation);
            leftStack.MarginLeft(spacing);

            StackLayout clubStack = StackHorizontal.HorizEnd();
            clubStack.Add(option31, _lblClubExclamation);
            clubStack.MarginRight(spacing);

            // Rows: Squad, logo and Merits in row 0, with the logo in column 1 using the span
            // arguments 1 and 3. Row 1 holds Match and Market, row 2 Club and Options, and row 3
            // spans Info across all cells.
            menu
                .AddRow()
                .Add(0, 0, option11)
                .Add(0, 1, _logoMenu, 1, 3)
                .Add(0, 2, leftStack)

                .AddRow()
                .Add(1, 0, option13)
                .Add(1, 2, option22)

                .AddRow()
                .Add(2, 0, clubStack)
                .Add(2, 2, option33)

                .AddRow()
                .AddToAllCells(option41);

            return menu;
        }

        /// <summary>
        /// 70 by 70 transparent logo button. Its image file is chosen at build time by
        /// FormulaService.IsChristmas, so the choice holds until the page is rebuilt.
        /// </summary>
        private ImageButton CreateMenuLogo()
        {
            ImageButton logo = new ImageButton
            {
                WidthRequest = 70,
                HeightRequest = 70,
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Source = Toolkit.Resource(FormulaService.IsChristmas() ? "LogoRoundTransparentXmas8.png" : "LogoRoundTransparent.png"),
                IsOpaque = true
            };

            // Gives the image button an accessible name through Xamarin.Forms
            // AutomationProperties.
            AutomationProperties.SetName(logo, "Game logo");

            return logo;
        }

        /// <summary>
        /// Rising widget: a header with an info popup, the target description and progress text, a
        /// progress bar, and a claim button with a cash reward preview. Every dynamic part binds to
        /// _dmRising, and the whole widget shows only while its ShouldShow is true.
        /// </summary>
        private StackLayout CreateD1RisingWidget()
        {
            ElroFenLink moreInfoLink = MoreInfoLink(async () =>
            {
                StackLayout stack = StackVertical
                    .Add(
                        BigPopupHeaderLabel("Rising to the top"),
                        Label("Conquering D1 is a challenge tougher than most!"),
                        Air,
                        Label("Managers are not expected to easily achieve this, but must work to gradually improve week by week."),
                        SmallAir,
                        Label("Performing well in D1 requires a stronger than ever focus on income, wage control, player talent and skill distribution, training, tactics and rules, and more."),
                        Air,
                        Label("Can you rise to the challenge?")
                    );

                await Popup(stack.ToPopup());
            });

            Frame boxHeader = BoxHeader("Rising to the top", moreInfoLink);

            // InfoLabelMvm hands back its caption label through out so it can be bound afterwards.
            // The second out label is discarded.
            ElroFenGrid infoLabel1 = InfoLabelMvm(out Label lblTargetDescriptionCaption, out Label _, "bullseye", ColorCream, 0, 1, 0);
            lblTargetDescriptionCaption.MapText(nameof(_dmRising.TargetDescription), _dmRising);
            Label lblTargetCaption = Label();
            // MapText's return value is kept as the label that the grid adds below.
            lblTargetCaption = lblTargetCaption.MapText(nameof(_dmRising.TargetProgressText), _dmRising);

            ElroFenProgress progress = ElroFenProgress(ColorOrange, height: 5);
            progress.MapProgress(nameof(_dmRising.ProgressPercent), _dmRising);

            // The claim button runs ClaimNextRisingD1Reward and is enabled only while
            // _dmRising.CanClaimReward is true.
            ElroFenNeoButton btnClaim = Button("Claim reward", ClaimNextRisingD1Reward)
                .MapColor(nameof(_dmRising.ClaimButtonTextColor), _dmRising)
                .MapEnabled(nameof(_dmRising.CanClaimReward), _dmRising);

            // The cash icon and amount share NextCashRewardTextColor, so they change colour
            // together.
            Label cashImage1 = CashIcon()
                .Smaller()
                .Smaller()
                .MapColor(nameof(_dmRising.NextCashRewardTextColor), _dmRising);

            Label cashText1 = CashText()
                .Smaller()
                .MapText(nameof(_dmRising.NextCashRewardText), _dmRising)
                .MapColor(nameof(_dmRising.NextCashRewardTextColor), _dmRising);

            StackLayout risingWidget =
                StackVertical
                    .Add(
                        boxHeader,
                        Grid(GridLength.Star)
                            .AddRow()
                            .Add(infoLabel1.VertiCenter())
                            .AddToPrevCell(lblTargetCaption.AirRightSmall().VertiCenter().HorizEnd())
                            .AddAirRow(15)
                            .AddRow()
                            .Add(progress.AirBelow())
                            .AddRow()
                            .Add(btnClaim)
                            .AddToPrevCell(
                                StackHorizontal.Add(cashImage1, cashText1)
                                    .VertiCenter()
                                    .HorizEnd()
                                    .AirRightSmall())
                            .ToSmoothFrame())
                    .AirAboveSuperHuge()
                    .MapVisible("ShouldShow", _dmRising);

            return risingWidget;
        }

        /// <summary>
        /// Tutorial block: a red help button, a header with an end link, the current step text, an
        /// early-steps hint and a progress bar. All of it is bound to _dm.Tutorial and shown only
        /// while TutorialShouldShow is true.
        /// </summary>
        private StackLayout CreateTutorialStack()
        {
            // Once HasCompletedTutorial is true the confirmation prompt is skipped, and declining
            // the prompt leaves everything unchanged.
            ElroFenLink btnEnd = ElroFenLink("End tutorial", async () =>
            {
                bool confirmed = _dm.Tutorial.HasCompletedTutorial ||
                                 await Toolkit.RequestConfirmation("Finish the tutorial?");
                if (!confirmed) return;

                // Disables the tutorial in preferences, tells Data the tutorial flags changed, and
                // sends progress 255 to the API, in that order.
                Pref.DisableTutorial = true;
                Data.NotifyTutorialFlagsChanged();
                Api.SetTutorialProgress(255);
            })
                .MapVisible("TutorialCanBeDismissed", _dm.Tutorial);

            // The last argument is computed once from TutorialCanBeDismissed while the header is
            // built and is not bound, unlike the end link's visibility.
            Frame boxHeader = BoxHeader("Quick Tutorial", out Label lbl, btnEnd, null, true, !_dm.Tutorial.TutorialCanBeDismissed);
            lbl.MapText("TutorialTitle", _dm.Tutorial);

            Label lblExtraInfo = RedLabel("'Match' and the other menu options above unlock by continuing this Tutorial 👍")
                .HorizCenter().TextHorizCenter().AirAbove();

            // The hint under the step text shows only while TutorialShouldShowEarlyStepsExtraInfo
            // is true.
            lblExtraInfo = lblExtraInfo.MapVisible("TutorialShouldShowEarlyStepsExtraInfo", _dm.Tutorial);

            // Help button: it opens a popup explaining tutorial steps and offers a clickable icon
            // span that leads to the pub chat.
            ElroFenNeoButton btnStuck = Button("Help - I am stuck", () =>
                {
                    Popup(StackVertical
                        .Add(
                            BigPopupHeaderLabel("How to get started"),
                            Label(
                                $"First of all, welcome to Sidelines! :){Environment.NewLine}{Environment.NewLine}Below this button you clicked is a Tutorial 👍{Environment.NewLine}This popup explains what that's about.{Environment.NewLine}{Environment.NewLine}The Tutorial consists of several steps.{Environment.NewLine}Each step teaches something, and requires you to do something.{Environment.NewLine}When you perform what a step asks, the Tutorial continues to the next step\u00A0\u00A0✔{Environment.NewLine}{Environment.NewLine}Complete all the steps in the Tutorial to unlock the essentials and get your club ready!{Environment.NewLine}It takes only a few minutes.{Environment.NewLine}"),
                            LabelFromSpans(
                                Span("If you get stuck and don't know how to continue the Tutorial, click the\u00A0\u00A0"),
                                Span("comments").FaSolid().LinkColor()
                                    .MakeClickable(async () =>
                                    {
                                        // Enables pub auto-scroll and closes every popup before
                                        // navigating, so the pub page opens with this popup gone.
                                        Pref.ThePubEnableAutoScroll = true;

                                        await Toolkit.CloseAllPopupsAsync(true);
                                        await App.Page.Pub.NavigateTo();
                                    }),
                                Span($"\u00A0\u00A0below the Tutorial box to chat with others and get help!{Environment.NewLine}{Environment.NewLine}Good luck and have fun! 👊")
                            ),
                            Button("Close popup", () => Toolkit.CloseLastPopupAsync(true), 1500)
                                .AirAboveBig()
                        ).ToPopup());
                }, 1500)
                .Red();

            return StackVertical
                .Add(
                    btnStuck
                        .AirBelowBig()
                        .MapVisible("ShouldShowStuckButton", _dm.Tutorial),
                    boxHeader,
                    StackVertical
                        .Add(
                            CreamLabel()
                                .MapText("TutorialStepText", _dm.Tutorial)
                                .HorizCenter()
                                .TextHorizCenter(),
                            lblExtraInfo,
                            ElroFenProgress(height: 2)
                                .AirAboveBig()
                                .MapProgress("TutorialProgress", _dm.Tutorial)
                        )
                        .ToSmoothFrame()
                ).AirAboveSuperHuge()
                .MapVisible("TutorialShouldShow", _dm.Tutorial);
        }

        /// <summary>
        /// Version link click: with an old app version it opens the market; otherwise it navigates
        /// to the info changes tab.
        /// </summary>
        private async void OnClickVersionNumber()
        {
            if (Toolkit.IsAppVersionOld)
            {
                await Toolkit.OpenMarketAsync();
            }
            else
            {
                await App.Page.InfoTabChanges.NavigateTo();
            }
        }

        /// <summary>
        /// Widget for managers without a pub: the first line of the pub info text plus find, create
        /// and hide links. It shows while _dm.ShouldShowNoPubWidget is true.
        /// </summary>
        private StackLayout CreatePubWidgetNoPub()
        {
            StackLayout linksRow = StackHorizontal.Add(
                ElroFenLink("Find a pub", async () => await App.Page.FindPubPage.NavigateTo()).UpperSmall(),
                Separator(),
                ElroFenLink("Create a pub", async () => await App.Page.CreatePubPage.NavigateTo()).UpperSmall(),
                Separator(),
                ElroFenLink("Hide this widget", async () =>
                {
                    // The hide choice is stored in preferences, and App.Data.NotifyPubChatChanged
                    // is raised before the popup explains how to restore the widget.
                    Pref.HidePubWidget = true;
                    App.Data.NotifyPubChatChanged();

                    await Popup("Widget hidden", "Visit the Options page to restore it");
                }).UpperSmall());

            // Splitting on Environment.NewLine keeps only the first line of Texts.Pub.Info; text
            // with no line break is used whole.
            Frame pubBox = StackVertical
                .Add(
                    Label(Texts.Pub.Info.Split(Environment.NewLine).FirstOrDefault())
                        .TextHorizCenter()
                        .AirBelow(),
                    linksRow
                        .HorizCenter())
                .ToSmoothFrame();

            return StackVertical
                .Add(BoxHeader("The pub"), pubBox)
                .AirAboveSuperHuge()
                .MapVisible("ShouldShowNoPubWidget", _dm);
        }

        /// <summary>
        /// Widget for managers in a pub: the header shows the bound pub name, and its icon link
        /// opens the pub with auto-scroll on.
        /// </summary>
        private StackLayout CreatePubWidgetInPub()
        {
            ElroFenLink linkGoInPub = ElroFenLink("comments", async () =>
                {
                    Pref.ThePubEnableAutoScroll = true;
                    await App.Page.Pub.NavigateTo();
                })
                .Bigger()
                .FaSolid();

            Frame widgetHeader = BoxHeader("Pub name loading...", out Label lblPubName, linkGoInPub);
            lblPubName.MapText(nameof(_dm.PubName), _dm);

            // Two columns, Auto for names and Star for messages. The number of rows is fixed by
            // how many items _dmPubWidgetEntries holds when the page is built.
            ElroFenGrid pubEntriesGrid = Grid(GridLength.Auto, GridLength.Star);

            foreach (DmPubWidgetEntry dmPubWidgetEntry in _dmPubWidgetEntries.Items)
            {
                // Each row binds to its own entry, and both labels hide while the entry's HasData
                // is false, so unused rows take no visible space.
                pubEntriesGrid.AddRow()
                    .Add(Label(string.Empty, null, false, new Thickness(), true).MapText(nameof(dmPubWidgetEntry.Name), dmPubWidgetEntry).MapColor(nameof(dmPubWidgetEntry.Color), dmPubWidgetEntry).MapVisible(nameof(dmPubWidgetEntry.HasData), dmPubWidgetEntry))
                    .Add(Label().MarginLeft(7.5).TailTruncate().MapVisible(nameof(dmPubWidgetEntry.HasData), dmPubWidgetEntry).MapFormattedText(nameof(dmPubWidgetEntry.Text), dmPubWidgetEntry));
            }

            return StackVertical
                .Add(
                    widgetHeader,
                    pubEntriesGrid.ToSmoothFrame()
                )
                .AirAboveSuperHuge()
                .MapVisible("ShouldShowInPubWidget", _dm);
        }

        /// <summary>
        /// Recent transfers feed: one framed entry per item of _dmRecentTransferEntries at build
        /// time, each showing player, position and rating, price, and from-team to to-team.
        /// </summary>
        private StackLayout CreateRecentTransfersWidget()
        {
            Frame boxHeader = BoxHeader("Recent transfers");

            ElroFenGrid grid = Grid(GridLength.Star);

            foreach (DmRecentTransferEntry dm in _dmRecentTransferEntries.Items)
            {
                // The player GUID is bound onto the link so the click handler reads whatever
                // player the entry currently shows.
                ElroFenLink lnkPlayer = ElroFenLink(string.Empty, null, true, true)
                    .MapPlayerGuid(nameof(dm.PlayerGuid), dm)
                    .MapText(nameof(dm.PlayerName), dm);

                lnkPlayer.MakeClickable(async () =>
                {
                    // The player popup opens only when the load returns a non-null view model.
                    if (await GetOrLoadPlayerDataOrShowErrorAsync(lnkPlayer.PlayerGuid) is { } playerVm)
                    {
                        StackLayout playerView = await PlayerViewBuilder.BuildAsync(playerVm);
                        await Popup(playerView);
                    }
                });

                StackLayout stackTransfer = StackHorizontal.HorizCenter().Add(
                    lnkPlayer,
                    Separator(),
                    LabelFromSpans(
                        Span().MapText(nameof(dm.PositionName), dm),
                        Span(" "),
                        Span().MapText(nameof(dm.RatingText), dm)
                    ).VertiCenter(),
                    Separator(),
                    StackHorizontal.Add(CashIcon().AirRightSmall(), CashText().MapText(nameof(dm.PriceText), dm))
                );

                Label lblTransferSummary = LabelFromSpans(
                        Span().MapText(nameof(dm.TeamFrom), dm),
                        Span(" long-arrow-alt-right ").FaSolid().Color(ColorCream),
                        Span().MapText(nameof(dm.TeamTo), dm)
                    ).HorizCenter()
                    .TextHorizCenter()
                    .VertiCenter();

                // An entry with no data is hidden, and its opacity follows the entry's Opacity
                // property.
                Frame feedEntryFrame = StackVertical
                    .Add(stackTransfer, lblTransferSummary)
                    .ToSmoothFrame()
                    .MapVisible(nameof(dm.HasData), dm)
                    .MapOpacity(nameof(dm.Opacity), dm);

                grid
                    .AddRow()
                    .Add(feedEntryFrame);
            }

            return StackVertical
                .Add(
                    boxHeader,
                    grid
                )
                .AirAboveSuperHuge()
                .MapVisible("ShouldShowRecentTransfersWidget", _dm);
        }

        /// <summary>
        /// Public refresh hook for the transfer feed. The bound entries update the existing rows in
        /// place.
        /// </summary>
        public void UpdateRecentTransfersFeed()
        {
            _dmRecentTransferEntries?.Update();
        }

        /// <summary>
        /// Team name and manager name share the header cell, and each has its own opacity and
        /// visibility flags on _dm, which the periodic job from
        /// AddManagerTeamNameRotationTimerAsync updates through UpdateTeamAndManagerName.
        /// </summary>
        private StackLayout CreateManagerAndTeamNameStack()
        {
            Label lblTeamName = OrangeHeaderLabel()
                .FontSize(17)
                .VertiCenter()
                .HorizCenter()
                .MapText(nameof(_dm.TeamName), _dm)
                .MapOpacity(nameof(_dm.TeamNameOpacity), _dm)
                .MapVisible(nameof(_dm.ShouldShowTeamName), _dm);

            // The manager name and premium marker bind to DmClubInfo rather than _dm.
            Label lblManagerName = OrangeHeaderLabel()
                .FontSize(17)
                .VertiCenter()
                .HorizCenter()
                .MapText(nameof(DmClubInfo.ManagerName), DmClubInfo);

            ElroFenLabel lblPremium = LabelFromSpans(SpanPremium().FontSize(13))
                .AirLeftSmall()
                .MarginTop(3.3)
                .MapVisible(nameof(DmClubInfo.HasPremium), DmClubInfo);

            StackLayout managerLine = StackHorizontal
                .Add(
                    lblManagerName,
                    lblPremium
                )
                .MapOpacity(nameof(_dm.ManagerNameOpacity), _dm)
                .MapVisible(nameof(_dm.ShouldShowManagerName), _dm);

            StackLayout stack = StackHorizontal.VertiCenter().HorizCenter().Add(
                lblTeamName,
                managerLine
            );

            return stack;
        }

        /// <summary>
        /// Top panel: cash, league position and tokens in one row, then two timer rows for sponsor
        /// with training and stadium with scouting, each preceded by a spacer and border row.
        /// </summary>
        private Frame CreateCashTokensAndTimersPanel()
        {
            Label lblMoneyBillAlt = GreenLabel("money-bill-alt")
                .FaRegular()
                .VertiCenter()
                .MarginTop(2)
                .AirRightSmall();

            // The plain cash label and the cash link show the same text under the opposite flags
            // NoReservedWages and HasReservedWages, so the amount is clickable only when some cash
            // is reserved for wages.
            Label lblCashAmount = GreenLabel()
                .TailTruncate()
                .VertiCenter()
                .MapText(nameof(_dm.CashAmountText), _dm)
                .MapVisible(nameof(_dm.NoReservedWages), _dm);

            ElroFenLink lnkCashAmount = ElroFenLink(string.Empty, async () =>
                {
                    await ShowReservedCashInfoAsync();
                })
                .GreenLink()
                .TailTruncate()
                .VertiCenter()
                .MapText(nameof(_dm.CashAmountText), _dm)
                .MapVisible(nameof(_dm.HasReservedWages), _dm);

            StackLayout cashStack = StackHorizontal.Add(
                lblMoneyBillAlt,
                lblCashAmount,
                lnkCashAmount
            );

            Label lblOrangeCoin = OrangeLabel("coins")
                .FaSolid()
                .Smaller()
                .VertiCenter()
                .AirRightSmall()
                .MarginTop(2);

            Label lblNumTokens = OrangeLabel()
                .TailTruncate()
                .VertiCenter()
                .MapText(nameof(DmClubInfo.NumTokensText), DmClubInfo);

            StackLayout tokenStack = StackHorizontal.Add(
                lblOrangeCoin,
                lblNumTokens
            );

            // Every view in a timer row, including its spacer and border, carries that row's
            // visibility flag, so the whole row collapses together when the flag is false.
            ElroFenGrid mainGrid = Grid(GridLength.Auto, GridLength.Star, GridLength.Auto)
                .AddRow()
                .AddToAllCells(Box(null, 1, 10).MapVisible(nameof(_dm.ShowSponsorAndTrainingRow), _dm))
                .AddToAllCells(CreateBorder(ColorDarkGray).MapVisible(nameof(_dm.ShowSponsorAndTrainingRow), _dm))

                .AddRow()
                .Add(OrangeLabel("Sponsor").UpperSmall().Bold().MarginTop(1.5).VertiCenter().AirRight().MapVisible(nameof(_dm.ShowSponsorAndTrainingRow), _dm))
                .Add(Label().MapText(nameof(_dm.SponsorStatusText), _dm).MapVisible(nameof(_dm.ShowSponsorAndTrainingRow), _dm))
                .AddToPrevCell(Label().MapText(nameof(_dm.TrainingFreeEtaText), _dm).HorizEnd().MapVisible(nameof(_dm.ShowSponsorAndTrainingRow), _dm))
                .Add(OrangeLabel("\u00A0Training").UpperSmall().Bold().MarginTop(1.5).VertiCenter().AirLeft().MapVisible(nameof(_dm.ShowSponsorAndTrainingRow), _dm))

                .AddRow()
                .AddToAllCells(Box(null, 1, 10).MapVisible(nameof(_dm.ShowStadiumAndScoutingRow), _dm))
                .AddToAllCells(CreateBorder(ColorDarkGray).MapVisible(nameof(_dm.ShowStadiumAndScoutingRow), _dm))

                .AddRow()
                .Add(OrangeLabel("Stadium").UpperSmall().Bold().MarginTop(1.5).VertiCenter().AirRight().MapVisible(nameof(_dm.ShowStadiumAndScoutingRow), _dm))
                .Add(Label().MapText(nameof(_dm.StadiumCountdownText), _dm).MapVisible(nameof(_dm.ShowStadiumAndScoutingRow), _dm))
                .AddToPrevCell(Label().MapText(nameof(_dm.ScoutingCountdownText), _dm).HorizEnd().MapVisible(nameof(_dm.ShowStadiumAndScoutingRow), _dm))
                .Add(OrangeLabel("Scouting").UpperSmall().Bold().MarginTop(1.5).VertiCenter().AirLeft().MapVisible(nameof(_dm.ShowStadiumAndScoutingRow), _dm))
                ;

            // AddToPrevCell overlays the cash stack, the centred league position and the
            // right-aligned tokens in one star cell, and the second row holds the timer grid.
            Frame box = Grid(GridLength.Star)
                .AddRow()
                    .Add(cashStack.AirLeftTiny())
                    .AddToPrevCell(CreamLabel(string.Empty, margin: new Thickness(), clickableLinksEnabled: true)
                        .MapText(nameof(_dm.LeaguePositionText), _dm)
                        .HorizCenter()
                        .TextHorizCenter())
                    .AddToPrevCell(tokenStack.AirRightTiny().HorizEnd())
                .AddRow()
                    .AddToAllCells(mainGrid)
                .ToSmoothFrame()
                .AirBelowBig();

            return box;
        }

        /// <summary>
        /// Rebuilds the whole tournament box from Data.Tournament: the views are built inside
        /// Task.Run and then swapped into _stackTournamentWidget. It can call itself again from the
        /// reveal handlers.
        /// </summary>
        private async Task UpdateTournamentWidgetAsync()
        {
            // Returns early without club info, because the join and access rows below dereference
            // DmClubInfo.ClubInfoObj.
            if (DmClubInfo.ClubInfoObj == null)
            {
                return;
            }

            TournamentVm? tournament = Data.Tournament;

            // Without a tournament the slot is set to Placeholder instead of keeping stale
            // content.
            if (tournament == null)
            {
                Uif(() =>
                {
                    _stackTournamentWidget?.SetContent(Placeholder);
                });

                return;
            }

            (StackLayout stackResult, Frame boxHeaderResult) = await Task.Run(async () =>
            {
                // Captures the tournament read above, so one rebuild works on a single snapshot
                // even if Data.Tournament changes meanwhile.
                StackLayout stack = StackVertical;

                // Three columns, Star, Auto and Star: winner side, trophy column and runner-up
                // side.
                ElroFenGrid mainGrid = Grid(GridLength.Star, GridLength.Auto, GridLength.Star);

                if (!tournament.HasEnded)
                {
                    // The header pair is chosen in order: started gives a round or stage and the
                    // next match time; signup not yet open with a future start gives the signup
                    // start time; signup open with a future end gives the signup end time;
                    // anything else gives the group draw at the next match time.
                    string labelText1;
                    string labelText2;

                    if (tournament.HasStarted)
                    {
                        // Without Endgame it reads "Round" plus the next round number. With
                        // Endgame, 2 remaining teams give "Final", 4 give "Semi final", 8 give
                        // "Quarter final", and a count such as 6 falls back to the round label.
                        labelText1 =
                            tournament.Endgame == null
                                ? $"Round {tournament.NextRoundNumber.NiceNumber()}"
                                : tournament.NumTeamsRemaining switch
                                {
                                    2 => "Final",
                                    4 => "Semi final",
                                    8 => "Quarter final",
                                    _ => $"Round {tournament.NextRoundNumber.NiceNumber()}"
                                };

                        labelText2 = Toolkit.ServerUtcTicksToLocalTime(tournament.NextMatchTimeUtcTicks)
                            .RoundToNearestHourIfClose()
                            .ShortDateTime();
                    }
                    else if (!tournament.IsSignupOpen && Toolkit.IsServerTimeUtcProbablyInTheFuture(tournament.SignupStartTimeUtcTicks))
                    {
                        labelText1 = "Signup opens";
                        labelText2 = Toolkit.ServerUtcTicksToLocalTime(tournament.SignupStartTimeUtcTicks).RoundToNearestHourIfClose().ShortDateTime();
                    }
                    else if (tournament.IsSignupOpen && Toolkit.IsServerTimeUtcProbablyInTheFuture(tournament.SignupEndTimeUtcTicks))
                    {
                        labelText1 = "Signup open until";
                        labelText2 = Toolkit.ServerUtcTicksToLocalTime(tournament.SignupEndTimeUtcTicks).RoundToNearestHourIfClose().ShortDateTime();
                    }
                    else
                    {
                        labelText1 = "Group draw";
                        labelText2 = Toolkit.ServerUtcTicksToLocalTime(tournament.NextMatchTimeUtcTicks).RoundToNearestHourIfClose().ShortDateTime();
                    }

                    stack.Add(OrangeLabel(labelText1).UpperSmall().TextHorizCenter().HorizCenter().AirBelowTiny());
                    stack.Add(Label(labelText2).TextHorizCenter().HorizCenter().AirBelowBig());
                }
                else
                {
                    // An ended tournament has no header pair, only a small spacer.
                    stack.Add(SmallAir);
                }

                // A winner can exist only after the end, and only when some endgame team is marked
                // IsWinner; a missing Endgame or team list counts as no winner.
                bool showWinner = tournament.HasEnded && (tournament.Endgame?.Teams?.Any(t => t.IsWinner) ?? false);
                Label lblTrophy = Label("trophy")
                    .FaSolid()
                    .Color(Xamarin.Forms.Color.Goldenrod)
                    .FontSize(40)
                    .VertiCenter()
                    .HorizCenter()
                    .TextHorizCenter();

                // Results stay revealed while the stored reveal time is later than now.
                // RevealFinalResult sets it to now plus 4 days, so a reveal made now lasts until
                // then.
                bool revealResults = showWinner && Pref.RevealTournamentFinalResultUntilUtcTicks > DateTime.UtcNow.Ticks;

                // When results are revealed, the labels read Winner and Runner-up and the trophy
                // gets span 4 instead of 3, matching the extra manager-name row added below.
                mainGrid.AddRow()
                    .Add(Label(showWinner && revealResults ? "Winner" : "1st prize").UpperSmall().HorizCenter())
                    .Add(mainGrid.CurrRowIdx, 1, lblTrophy, 1, showWinner && revealResults ? 4 : 3)
                    .Add(mainGrid.CurrRowIdx, 2, Label(showWinner && revealResults ? "Runner-up" : "2nd prize").UpperSmall().HorizCenter());

                TournamentKnockoutTeamVm? winner = null;
                TournamentKnockoutTeamVm? runnerUp = null;

                if (tournament.HasEnded && tournament.Endgame?.Teams != null)
                {
                    // With duplicates, the first team flagged winner and the first flagged
                    // runner-up are used.
                    winner = tournament.Endgame.Teams.FirstOrDefault(t => t.IsWinner);
                    runnerUp = tournament.Endgame.Teams.FirstOrDefault(t => t.IsRunnerUp);

                    // The names row appears only when both teams exist and results are revealed;
                    // otherwise the winner stays hidden behind the prize labels.
                    if (winner != null && runnerUp != null && revealResults)
                    {
                        // These local functions capture winner and runnerUp for the click
                        // handlers. The last argument passed to ShowManagerAsync is 0.
                        async void ShowManager1()
                        {
                            await ManagerViewBuilder.ShowManagerAsync(winner.PublicManagerGuid, winner.Manager, winner.Team, winner.ShowPremium, winner.DivisionId, 0);
                        }

                        async void ShowManager2()
                        {
                            await ManagerViewBuilder.ShowManagerAsync(runnerUp.PublicManagerGuid, runnerUp.Manager, runnerUp.Team, runnerUp.ShowPremium, runnerUp.DivisionId, 0);
                        }

                        // A null manager name shows "n/a", and the link is clickable only when the
                        // team name is not empty.
                        ElroFenLink lnkPlayer1 = ElroFenLink(winner.Manager ?? "n/a");
                        if (winner.Team.IsNotEmpty()) lnkPlayer1.MakeClickable(ShowManager1);

                        ElroFenLink lnkPlayer2 = ElroFenLink(runnerUp.Manager ?? "n/a");
                        if (runnerUp.Team.IsNotEmpty()) lnkPlayer2.MakeClickable(ShowManager2);

                        mainGrid.AddRow()
                            .Add(lnkPlayer1.HorizCenter().TailTruncate().AirBelowSmall())
                            .Add(Placeholder)
                            .Add(lnkPlayer2.HorizCenter().TailTruncate().AirBelowSmall());
                    }
                }

                // The prize rows show fixed cash and token amounts from SharedConsts.Tournament,
                // regardless of tournament state.
                mainGrid.AddRow()
                    .Add(CashIconStack(SharedConsts.Tournament.WinRewardCash).HorizCenter())
                    .Add(Placeholder)
                    .Add(CashIconStack(SharedConsts.Tournament.RunnerUpRewardCash).HorizCenter());

                mainGrid.AddRow()
                    .Add(TokenIconStack(SharedConsts.Tournament.WinRewardTokens).HorizCenter())
                    .Add(Placeholder)
                    .Add(TokenIconStack(SharedConsts.Tournament.RunnerUpRewardTokens).HorizCenter());

                mainGrid.AddAirRow(20);

                // Final-watching links appear only after the end, with both a winner and a
                // runner-up found.
                if (tournament.HasEnded && winner != null && runnerUp != null)
                {
                    // Stores the reveal deadline and rebuilds the widget, so the Winner and
                    // Runner-up labels and the names row appear.
                    async void RevealFinalResult()
                    {
                        Pref.RevealTournamentFinalResultUntilUtcTicks = DateTime.UtcNow.AddDays(4).Ticks;
                        await UpdateTournamentWidgetAsync();
                    }

                    ElroFenLink lnkWatchFinal = ElroFenLink("Watch the final", async () =>
                    {
                        // Sets the time before which popups are not to close to 2 seconds from
                        // now, then shows the fetching popup.
                        Toolkit.DontClosePopupsBefore = DateTime.Now.AddSeconds(2);
                        await Popup("Fetching stream...");

                        // Only a successful start of the final stream reveals the result; a
                        // failure shows an error and leaves the result hidden.
                        if (await Toolkit.TryWatchLastTournamentFinal())
                        {
                            RevealFinalResult();
                        }
                        else
                        {
                            await PopupError("This stream is currently unavailable");
                        }
                    });

                    StackLayout stackWatchFinal = StackHorizontal.HorizCenter().Add(lnkWatchFinal);
                    // The separate reveal link is offered only while results are still hidden.
                    if (!revealResults)
                    {
                        stackWatchFinal.Add(ElroFenLink("Reveal result", RevealFinalResult));
                    }

                    mainGrid.AddRow().AddToAllCells(StackWithSeparatedItems(stackWatchFinal));
                }

                // The joined count appears only before the start and only once at least one team
                // has joined.
                if (tournament.NumJoined > 0 && !tournament.HasStarted)
                {
                    mainGrid.AddRow().AddToAllCells(Label($"Joined: {tournament.NumJoined} of {tournament.Capacity}").HorizCenter());
                }

                // The join row takes the first matching state. CanJoin shows the join link.
                // Otherwise, when the manager has not joined, it has not started, and tournaments
                // are locked or the invite is missing, it shows the requirement label. Otherwise a
                // joined manager before the start sees "You're in!".
                if (tournament.CanJoin)
                {
                    mainGrid.AddRow().AddToAllCells(ElroFenLink("Join the tournament!", async () => await OnBtnJoinTournamentClicked()).HorizCenter());
                }
                else if (!(tournament.HasJoined || tournament.HasStarted) && (!DmClubInfo.ClubInfoObj.HasUnlockedTournaments || !DmClubInfo.ClubInfoObj.HasInviteToNextTournament))
                {
                    mainGrid.AddRow().AddToAllCells((await TryGetNeedBronzeOrInviteLabelAsync("Access requires", "Joining requires")).HorizCenter());
                }
                else if (tournament.HasJoined && !tournament.HasStarted)
                {
                    mainGrid.AddRow().AddToAllCells(GreenLabel("You're in!").HorizCenter());
                }

                // A running tournament shows the first matching case: a reveal link for hidden
                // fixtures, the knockout fixtures for 2, 4 or 8 remaining teams, the manager's own
                // status, or the remaining-team count.
                if (tournament.HasStarted && !tournament.HasEnded)
                {
                    TournamentBranchVm? endGame = tournament.Endgame;

                    // Fixtures stay hidden while NextRoundNumber exceeds the stored reveal round.
                    // A join sets that round to 6, so the link appears once the next round is 7.
                    if (tournament.HasJoined && tournament.NextRoundNumber > Pref.HighestTournamentRoundToReveal)
                    {
                        var lblReveal = ElroFenLink("Reveal fixtures");
                        lblReveal.MakeClickable(async () =>
                        {
                            // An eliminated manager stores 999; otherwise the current next round
                            // is stored. The rebuild then stops showing the link until the round
                            // passes the stored value.
                            Pref.HighestTournamentRoundToReveal = tournament.IsEliminated ? 999 : tournament.NextRoundNumber;
                            await UpdateTournamentWidgetAsync();
                        });

                        mainGrid.AddRow().AddToAllCells(lblReveal.HorizCenter());
                    }
                    else if (endGame?.Teams != null && tournament.NumTeamsRemaining is 2 or 4 or 8)
                    {
                        // Uses only the last endgame round. A null Rounds list or missing round
                        // gives an empty list, and fixtures are drawn only when the count is 1, 2
                        // or 4.
                        List<TournamentKnockoutFixtureVm> fixtures = endGame.Rounds?.LastOrDefault()?.Fixtures ?? new List<TournamentKnockoutFixtureVm>();

                        if (fixtures.Count.IsOneOf(1, 2, 4))
                        {
                            mainGrid.AddRow().AddToAllCells(Placeholder.AirAbove());

                            // Fixtures are sorted by the name of their first team, found by
                            // manager GUID. A fixture whose team is not found sorts with a null
                            // key.
                            foreach (TournamentKnockoutFixtureVm f in fixtures.OrderBy(f => endGame.Teams.FirstOrDefault(t => t.PublicManagerGuid == f.Team1PublicMgrId)?.Team))
                            {
                                mainGrid.AddRow().AddToAllCells(CreateFixtureFrame(tournament, f));
                            }
                        }
                    }
                    else if (tournament.HasJoined)
                    {
                        // For a manager in the tournament: elimination wins over any fixture, and
                        // with no fixture found the row falls back to "You're in!".
                        TournamentGroupFixtureVm? fixture = GetMyNextFixture(tournament);

                        if (tournament.IsEliminated)
                        {
                            mainGrid.AddRow().AddToAllCells(RedLabel("Eliminated").HorizCenter());
                        }
                        else if (fixture != null)
                        {
                            mainGrid.AddRow().AddToAllCells(CreateFixtureFrame(tournament, fixture).AirAbove());
                        }
                        else
                        {
                            mainGrid.AddRow().AddToAllCells(GreenLabel("You're in!").HorizCenter());
                        }
                    }
                    else
                    {
                        // Spectators see how many teams remain, plus the access-requirement label
                        // when tournaments are locked or the invite is missing.
                        mainGrid.AddRow().AddToAllCells(Label($"{tournament.NumTeamsRemaining} teams remain").HorizCenter().TextHorizCenter());

                        if (!tournament.CanJoin && !tournament.HasJoined && !tournament.HasEnded && (!DmClubInfo.ClubInfoObj.HasUnlockedTournaments || !DmClubInfo.ClubInfoObj.HasInviteToNextTournament))
                        {
                            // Both texts passed are "Access requires", because joining is no
                            // longer possible once the tournament has started.
                            mainGrid.AddRow().AddToAllCells((await TryGetNeedBronzeOrInviteLabelAsync("Access requires", "Access requires")).HorizCenter());
                        }
                    }
                }

                stack.Add(mainGrid);

                Frame frame;
                // Before the start the header shows the name, or "Tournament" as a fallback, with
                // an info link. After the start it shows the name with a trophy link that opens a
                // new TournamentPage.
                if (!tournament.HasStarted)
                {
                    frame = BoxHeader(tournament.Name.DefaultTo("Tournament"), MoreInfoLink(BuildTournamentInfoStack));
                }
                else
                {
                    frame = BoxHeader(tournament.Name, ElroFenLink("trophy", async () =>
                    {
                        TournamentPage page = new TournamentPage();
                        await page.NavigateTo();
                    }).FaSolid().Bigger());
                }

                return (stack, frame);
            });

            // The built views are placed into the slot only after construction finishes, wrapped
            // with the header and a frame.
            Uif(() =>
            {
                _stackTournamentWidget?.SetContent(StackVertical
                    .Add(boxHeaderResult, stackResult.ToSmoothFrame())
                    .AirAboveSuperHuge()
                );
            });
        }

        /// <summary>
        /// One fixture line: home team, "vs", away team. Teams come from Endgame, then
        /// PlayoffBranch, then Group, and otherwise an empty list, whichever is first non-null. The
        /// method also accepts knockout fixtures, because GetMyNextFixture returns them through
        /// this parameter type.
        /// </summary>
        private Frame CreateFixtureFrame(TournamentVm tournament, TournamentGroupFixtureVm fixture)
        {
            IEnumerable<ITeamVm> teamSource = tournament.Endgame?.Teams
                ?? tournament.PlayoffBranch?.Teams
                ?? tournament.Group?.Teams?.Cast<ITeamVm>()
                ?? new List<ITeamVm>();

            List<ITeamVm> teams = teamSource.ToList();

            // Teams are matched to the fixture by PublicManagerGuid. A GUID with no team leaves
            // homeTeam null.
            ITeamVm? homeTeam = teams.FirstOrDefault(t => t.PublicManagerGuid == fixture.Team1PublicMgrId);
            Label lblHomeTeam = Label(homeTeam?.Team.DefaultTo("(Walkover)").ToUpperSafe());

            // A team name opens the manager view only when the team was found and its name is not
            // empty.
            if (homeTeam != null && homeTeam.Team.IsNotEmpty())
            {
                lblHomeTeam.MakeClickable(async () =>
                {
                    await ManagerViewBuilder.ShowManagerAsync(homeTeam.PublicManagerGuid, homeTeam.Manager, homeTeam.Team, homeTeam.ShowPremium, homeTeam.DivisionId, 0);
                });
            }

            ITeamVm? awayTeam = teams.FirstOrDefault(t => t.PublicManagerGuid == fixture.Team2PublicMgrId);
            Label lblAwayTeam = Label(awayTeam?.Team.DefaultTo("(Walkover)").ToUpperSafe());

            if (awayTeam != null && awayTeam.Team.IsNotEmpty())
            {
                lblAwayTeam.MakeClickable(async () =>
                {
                    await ManagerViewBuilder.ShowManagerAsync(awayTeam.PublicManagerGuid, awayTeam.Manager, awayTeam.Team, awayTeam.ShowPremium, awayTeam.DivisionId, 0);
                });
            }

            return StackHorizontal
                .Add(
                    lblHomeTeam,
                    Label("vs").AirLeftSmall().AirRightSmall().Color(ColorVeryLightGray),
                    lblAwayTeam)
                .HorizCenter()
                .ToSmoothFrame();
        }

        /// <summary>
        /// Finds the manager's next fixture. It checks the last endgame round first, or, only if
        /// Endgame has no rounds, the last playoff round; then the group round equal to
        /// NextRoundNumber when that is below 7; otherwise it returns null.
        /// </summary>
        private TournamentGroupFixtureVm? GetMyNextFixture(TournamentVm tournament)
        {
            // Without a valid own manager GUID no fixture can be matched, so it returns null at
            // once.
            if (DmClubInfo.ClubInfoObj.MyPublicManagerGuid.NotValid())
            {
                return null;
            }

            // Because the branches are exclusive, a tournament whose Endgame has rounds never
            // searches PlayoffBranch, even when the manager is absent from the last endgame round.
            if (tournament.Endgame?.Rounds?.Any() ?? false)
            {
                TournamentKnockoutFixtureVm? fixture = tournament.Endgame.Rounds.LastOrDefault()?.Fixtures?
                    .FirstOrDefault(f => f.Team1PublicMgrId == DmClubInfo.ClubInfoObj.MyPublicManagerGuid || f.Team2PublicMgrId == DmClubInfo.ClubInfoObj.MyPublicManagerGuid);

                if (fixture != null)
                {
                    return fixture;
                }
            }
            else if (tournament.PlayoffBranch?.Rounds?.Any() ?? false)
            {
                TournamentKnockoutFixtureVm? fixture = tournament.PlayoffBranch.Rounds.LastOrDefault()?.Fixtures?
                    .FirstOrDefault(f => f.Team1PublicMgrId == DmClubInfo.ClubInfoObj.MyPublicManagerGuid || f.Team2PublicMgrId == DmClubInfo.ClubInfoObj.MyPublicManagerGuid);

                if (fixture != null)
                {
                    return fixture;
                }
            }

            // Example: with NextRoundNumber 3, the group round numbered 3 is searched for a
            // fixture with this manager as either team. With NextRoundNumber 7 the group stage is
            // skipped and null is returned.
            if (tournament.NextRoundNumber < 7)
            {
                TournamentGroupFixtureVm? fixture = tournament.Group?.Rounds?
                    .FirstOrDefault(r => r.RoundNumber == tournament.NextRoundNumber)?.Fixtures?
                    .FirstOrDefault(f => f.Team1PublicMgrId == DmClubInfo.ClubInfoObj.MyPublicManagerGuid || f.Team2PublicMgrId == DmClubInfo.ClubInfoObj.MyPublicManagerGuid);

                if (fixture != null)
                {
                    return fixture;
                }
            }

            return null;
        }

        /// <summary>
        /// Join request: the spinner is shown only around the API call, and each known result code
        /// gets its own popup.
        /// </summary>
        private async Task OnBtnJoinTournamentClicked()
        {
            await SpinnerStartAsync("Joining...");

            BasicResponseVm result = await Api.JoinTournament();
            await SpinnerStopAsync();

            if (result.ResultCode == ResultCode.Failure)
            {
                await PopupError("Team registration failed");
            }
            else if (result.ResultCode == ResultCode.Tournament3SignupClosed)
            {
                await Popup("Oh no", "Signup is closed");
            }
            else if (result.ResultCode == ResultCode.Tournament3Full)
            {
                await Popup("Full", "Sorry, the tournament is now full!");
            }
            else if (result.ResultCode == ResultCode.Tournament3AlreadyJoined)
            {
                // Already-joined is reported as a success but skips the reveal-round reset and the
                // refresh done for a fresh join.
                await PopupSuccess("You're in!");
            }
            else if (result.ResultCode == ResultCode.Tournament3RequirementsNotMet)
            {
                await Popup("Requirements", "Requirements not met.");
            }
            else if (await ContinueWithAsync(result))
            {
                // A fresh join sets the reveal round to 6 and forces the tournament info refresh
                // before the success popup, so the box can rebuild with the joined state.
                Pref.HighestTournamentRoundToReveal = 6;

                await App.PeriodicRefreshService.RunNow("TournamentInfoRefresh");
                await PopupSuccess("You're in!");
            }
        }

        /// <summary>
        /// Builds the label explaining why tournaments are not accessible. A missing unlock is
        /// checked before a missing invite, and a manager with both gets an empty label.
        /// </summary>
        private async Task<Label> TryGetNeedBronzeOrInviteLabelAsync(string bronzeRequiredText, string inviteRequiredText)
        {
            var label = Label(string.Empty);

            if (!DmClubInfo.ClubInfoObj.HasUnlockedTournaments)
            {
                // Fetched only while the cache is null; the first merit flagged
                // WillUnlockTournaments is kept for later rebuilds.
                _meritUnlockTournaments ??= (await App.MeritFetcher.GetMeritsAsync())?.FirstOrDefault(x => x.WillUnlockTournaments);

                if (_meritUnlockTournaments != null)
                {
                    // Example: a merit whose amount is only in its sub-description shows its
                    // title, " | " and the short target amount; otherwise only the title. The span
                    // is clickable and opens that merit's details.
                    label = LabelFromSpans(
                        Span(bronzeRequiredText + "  "),
                        Span("[ " + (_meritUnlockTournaments.IsAmountInSubDescriptionOnly ? _meritUnlockTournaments.Title + " | " + _meritUnlockTournaments.TargetAmount.ShortNum() : _meritUnlockTournaments.Title) + " ]")
                            .Color(LinkColor)
                            .MakeClickable(async () =>
                            {
                                StackLayout meritDetailStack = await App.MeritFetcher.BuildMeritBarebonesAsync(_meritUnlockTournaments);
                                await Popup(meritDetailStack.ToPopup());
                            }));
                }
                else
                {
                    // Without a matching merit the fallback is a plain red notice with no link.
                    label = RedLabel("Tournaments not yet unlocked");
                }
            }
            else if (!DmClubInfo.ClubInfoObj.HasInviteToNextTournament)
            {
                // Uses the same fetch-once pattern as above, for the merit flagged
                // WillUnlockTournamentInvite.
                _meritGetTournamentInvite ??= (await App.MeritFetcher.GetMeritsAsync())?.FirstOrDefault(x => x.WillUnlockTournamentInvite);

                if (_meritGetTournamentInvite != null)
                {
                    label = LabelFromSpans(
                        Span(inviteRequiredText + "  "),
                        Span("[ " + (_meritGetTournamentInvite.IsAmountInSubDescriptionOnly ? _meritGetTournamentInvite.Title + " | " + _meritGetTournamentInvite.TargetAmount.ShortNum() : _meritGetTournamentInvite.Title) + " ]")
                            .Color(LinkColor)
                            .MakeClickable(async () =>
                            {
                                StackLayout meritDetailStack = await App.MeritFetcher.BuildMeritBarebonesAsync(_meritGetTournamentInvite);
                                await Popup(meritDetailStack.ToPopup());
                            }));
                }
                else
                {
                    label = RedLabel("Tournament invite required");
                }
            }

            return label;
        }

        /// <summary>
        /// Sponsor challenge widget: challenge name header with info popup, description, deadline
        /// or ready state, progress, the completed marker, cash, streak and token accumulations,
        /// and accept and deliver buttons. Each part is driven by _dmChallenge flags.
        /// </summary>
        private StackLayout CreateSponsorChallengeWidget()
        {
            ElroFenLink lnkInfo = ElroFenLink("question-circle", async () =>
                {
                    await Popup(BuildSponsorChallengeInfoBox().ToPopup());
                })
                .FaSolid();

            Frame boxHeader = BoxHeaderMvm(out Label lblChallengeName, lnkInfo);
            lblChallengeName.MapText(nameof(_dmChallenge.ChallengeName), _dmChallenge);

            // The numeric arguments differ from the other info rows; the second out label is
            // discarded.
            ElroFenGrid gridDescription = InfoLabelMvm(out Label lblDescription, out Label _, "thumbtack", ColorCream, 2, 4, 2)
                .AirBelowTiny();
            lblDescription.MapText(nameof(_dmChallenge.Description), _dmChallenge);

            StackLayout stackCompleted = StackHorizontal
                .Add(CheckedCheckmark(), GreenLabel("Challenge completed!"))
                .MapVisible(nameof(_dmChallenge.HasCompletedTodaysQuest), _dmChallenge);

            ElroFenGrid gridDeadline = InfoLabelMvm(out Label lblDeadline, out Label _, "clock", null, 0, 2, 0)
                .AirBelowTiny()
                .MapVisible(nameof(_dmChallenge.ShouldShowDeliveryDeadline), _dmChallenge);
            lblDeadline.MapText(nameof(_dmChallenge.DeliveryDeadlineText), _dmChallenge);

            ElroFenGrid gridReadyForDelivery = InfoLabel("Ready for delivery!", ColorGreen, "info-circle", ColorCream, 0, 2, 0)
                .MapVisible(nameof(_dmChallenge.ShouldShowReadyForDelivery), _dmChallenge);

            ElroFenGrid gridProgressInfo = InfoLabelMvm(out Label lblProgressInfo, out Label _, "info-circle", ColorCream, 0, 2, 0)
                .AirBelowTiny()
                .MapVisible(nameof(_dmChallenge.ShouldShowProgressInfo), _dmChallenge);
            lblProgressInfo.MapText(nameof(_dmChallenge.ProgressInfoText), _dmChallenge);

            // Accumulation grid: three bound values above their captions, green for cash, cream
            // for streak, orange for tokens.
            ElroFenGrid gridAccumulations = Grid(GridLength.Star, GridLength.Star, GridLength.Star)
                .AirAboveBig()
                .AddRow()
                .Add(SexyLabel("").Green().MapText(nameof(_dmChallenge.QuestAccumulatedCashPctIntText), _dmChallenge))
                .Add(SexyLabel("").Cream().MapText(nameof(_dmChallenge.DeliveryStreakText), _dmChallenge))
                .Add(SexyLabel("").Orange().MapText(nameof(_dmChallenge.QuestAccumulatedTokenPctText), _dmChallenge))
                .AddRow()
                .Add(Label("Cash").UpperSmall().HorizCenter().TextHorizCenter().VertiStart().Color(ColorVeryLightGray))
                .Add(Label("Streak").UpperSmall().HorizCenter().TextHorizCenter().VertiStart().Color(ColorVeryLightGray))
                .Add(Label("Tokens").UpperSmall().HorizCenter().TextHorizCenter().VertiStart().Color(ColorVeryLightGray));

            // Accept and deliver are separate buttons with separate visibility flags. Deliver is
            // also gated by ShouldEnableDeliverDailyButton, so it can be visible while disabled.
            ElroFenNeoButton btnAccept = Button("Accept challenge", AcceptDailyChallenge, 1500)
                .AirAboveBig()
                .MapVisible(nameof(_dmChallenge.ShouldShowAcceptDailyButton), _dmChallenge);

            ElroFenNeoButton btnDeliver = Button("Deliver", DeliverDailyChallenge, 1500)
                .AirAboveBig()
                .MapVisible(nameof(_dmChallenge.ShouldShowDeliverDailyButton), _dmChallenge)
                .MapEnabled(nameof(_dmChallenge.ShouldEnableDeliverDailyButton), _dmChallenge);

            StackLayout content = StackVertical.Add(
                gridDescription,
                gridDeadline,
                gridReadyForDelivery,
                gridProgressInfo,
                stackCompleted,
                gridAccumulations,
                btnAccept,
                btnDeliver
            );

            // Visible only while HasUnlockedSponsorChallenges is true. The not-unlocked widget
            // below uses the opposite flag and takes the same place.
            return StackVertical
                .AirAboveSuperHuge()
                .Add(boxHeader, content.ToSmoothFrame())
                .MapVisible(nameof(_dmChallenge.HasUnlockedSponsorChallenges), _dmChallenge);
        }

        /// <summary>
        /// This is the awaited call inside InitAsync, so everything after it in the content list is
        /// created only after FeatureNotUnlockedAsync completes.
        /// </summary>
        private async Task<StackLayout> CreateSponsorChallengeNotUnlockedWidgetNewAsync()
        {
            Frame boxHeader = BoxHeader("Sponsor Challenges");

            // Builds the not-unlocked content for the feature whose merit is flagged
            // WillUnlockSponsorChallenges, passing true.
            ElroFenGrid notUnlockedGrid = await FeatureNotUnlockedAsync(x => x.WillUnlockSponsorChallenges, true);

            return StackVertical
                .Add(boxHeader, notUnlockedGrid.ToSmoothFrame())
                .AirAboveSuperHuge()
                .MapVisible(nameof(_dmChallenge.HasNotUnlockedSponsorChallenges), _dmChallenge);
        }

        /// <summary>
        /// Delivery: sets ShouldKeepSpinning before starting the spinner. Criteria not met, expired
        /// and already delivered each get their own popup; any other result goes through
        /// ContinueWithAsync.
        /// </summary>
        private async void DeliverDailyChallenge()
        {
            Toolkit.ShouldKeepSpinning = true;
            await SpinnerStartAsync("Delivering...");

            BasicResponseVm result = await Api.DeliverDailyQuest();
            if (result.ResultCode == ResultCode.QuestCriteriaNotMet)
            {
                await PopupError("Challenge criteria not yet met");
            }
            else if (result.ResultCode == ResultCode.QuestExpired)
            {
                await Popup("Expired", "Oh no! The deadline of this challenge was not met :/");
            }
            else if (result.ResultCode == ResultCode.QuestAlreadyDelivered)
            {
                await Popup(":)", "You've already completed this challenge.");
            }
            else if (await ContinueWithAsync(result))
            {
                // Challenge data is refreshed before the success popup, so the bound widget shows
                // the completed state behind it.
                await Data.UpdateDailyChallengeInfo();
                await Popup("Nice", "Challenge completed!");
            }
        }

        /// <summary>
        /// Accept: uses the same spinner setup as delivery. Already delivered and already accepted
        /// are reported, and anything else goes through ContinueWithAsync.
        /// </summary>
        private async void AcceptDailyChallenge()
        {
            Toolkit.ShouldKeepSpinning = true;
            await SpinnerStartAsync("Accepting...");

            BasicResponseVm result = await Api.AcceptDailyQuest();
            if (result.ResultCode == ResultCode.QuestAlreadyDelivered)
            {
                await Popup(":)", "You've already completed this challenge.");
            }
            else if (result.ResultCode == ResultCode.QuestAlreadyAccepted)
            {
                await Popup(":)", "You're already on this challenge.");
            }
            else if (await ContinueWithAsync(result))
            {
                // The refresh starts without waiting, so the data update overlaps building the
                // popup; it is awaited before the popup is shown.
                Task updateChallengeDataTask = Data.UpdateDailyChallengeInfo();

                StackLayout acceptedView = BuildPopupContainer().Add(BigPopupHeaderLabel("Challenge accepted!"));
                acceptedView.Add(Label("Good luck!").TextHorizCenter().HorizCenter());

                // The delivery warning is added only when _dmChallenge reports
                // ShowChallengeMustBeDeliveredInfo, and it sets the popup close guard to 2 seconds
                // from now.
                if (_dmChallenge?.ShowChallengeMustBeDeliveredInfo ?? false)
                {
                    Toolkit.DontClosePopupsBefore = DateTime.Now.AddSeconds(2);
                    acceptedView.Add(
                        BigAir,
                        RedLabel("Note: Completed challenges must be actively delivered before the deadline!").TextHorizCenter().HorizCenter()
                    );
                }

                await updateChallengeDataTask;
                await Popup(acceptedView);
            }
        }

        /// <summary>
        /// Claims the next rising reward. On success the club info is refreshed before the popup
        /// reports the cash gained in short number form.
        /// </summary>
        private async void ClaimNextRisingD1Reward()
        {
            Toolkit.ShouldKeepSpinning = true;
            await SpinnerStartAsync("Requesting funds...");

            RewardVm result = await Api.ClaimNextRisingD1Reward();
            if (await ContinueWithAsync(result))
            {
                await UpdateClubInfo();
                await PopupSuccess("Claimed " + result.CashGained.ShortNum() + "!");
            }
        }

        /// <summary>
        /// Sponsor info popup content: fixed intro text, then three bound paragraphs whose
        /// visibility flags choose between the consume-accumulations note and the with-streak or
        /// no-streak completion text.
        /// </summary>
        private StackLayout BuildSponsorChallengeInfoBox()
        {
            Label lblInfo = Label("Completing sponsor challenges increases the amount of tokens and cash offered in your next sponsorship contract. Complete challenges multiple days in a row to boost each increase.")
                .AirBelow();

            ElroFenLabel lblInfo2 = LabelFromSpans(
                Span("The next contract you sign will consume your accumulated "),
                Span().MapText(nameof(_dmChallenge.QuestAccumulatedTokenPctText), _dmChallenge).Orange(),
                Span(" tokens").Orange(),
                Span(" and "),
                Span().MapText(nameof(_dmChallenge.QuestAccumulatedCashPctText), _dmChallenge).Green(),
                Span(" cash").Green(),
                Span(" increase. This does not reset your streak.")
            ).MapVisible(nameof(_dmChallenge.ShouldShowNextDealConsumesAccumulations), _dmChallenge)
                .AirBelow();

            // The streak paragraph compares the streak bonus with the base cash percentage from
            // NextQuestCashPctBaseText.
            ElroFenLabel lblInfo3 = LabelFromSpans(
                Span("Completing a new challenge with your "),
                Span().MapText(nameof(_dmChallenge.DeliveryStreakText), _dmChallenge).Cream(),
                Span(" streak").Cream(),
                Span(" adds another "),
                Span().MapText(nameof(_dmChallenge.NextQuestTokenPctText), _dmChallenge).Orange(),
                Span(" tokens").Orange(),
                Span(" and "),
                Span().MapText(nameof(_dmChallenge.NextQuestCashPctText), _dmChallenge).Green(),
                Span(" cash").Green(),
                Span(" to your next contract, up from "),
                Span().MapText(nameof(_dmChallenge.NextQuestCashPctBaseText), _dmChallenge),
                Span(" cash with no streak.")
            ).MapVisible(nameof(_dmChallenge.ShouldShowCompletionInfoWithStreak), _dmChallenge)
                .AirBelow();

            ElroFenLabel lblInfo4 = LabelFromSpans(
                Span("Completing a challenge adds another "),
                Span().MapText(nameof(_dmChallenge.NextQuestTokenPctText), _dmChallenge).Orange(),
                Span(" tokens").Orange(),
                Span(" and "),
                Span().MapText(nameof(_dmChallenge.NextQuestCashPctText), _dmChallenge).Green(),
                Span(" cash").Green(),
                Span(" to your next contract.")
            ).MapVisible(nameof(_dmChallenge.ShouldShowCompletionInfoNoStreak), _dmChallenge)
                .AirBelow();

            StackLayout container = StackVertical.Add(
                BigPopupHeaderLabel("Sponsor Challenges"),
                lblInfo,
                lblInfo2,
                lblInfo3,
                lblInfo4
            );

            return container;
        }

        /// <summary>
        /// Creates one ball-menu link and appends it to _menuOptions. The link starts invisible and
        /// is fixed at height 30.
        /// </summary>
        private ElroFenLink CreateBallMenuOption(string text, Func<ElroFenContentPage?> getNavigationTargetFunc, Func<Task>? preNavigationFunc = null)
        {
            ElroFenLink lnk = ElroFenLink(text, async () =>
                {
                    // The pre-navigation step runs inside Toolkit.TryAsync, and navigation is
                    // attempted after it in either case.
                    if (preNavigationFunc != null)
                        await Toolkit.TryAsync(() => preNavigationFunc());

                    // The target page is looked up when the link is clicked, not when it is built,
                    // so it is the page App.Page holds at that moment; a null target skips
                    // navigation.
                    ElroFenContentPage? target = getNavigationTargetFunc?.Invoke();

                    if (target != null)
                        await Toolkit.TryAsync(async () => await target.NavigateTo());
                }, true, true)
                .Invisible()
                .Upper()
                .HorizFill()
                .TextVertiCenter()
                .SetHeight(30);

            _menuOptions.Add(lnk);
            return lnk;
        }

        /// <summary>
        /// Waits, polling every 100 ms, until no spinner is showing, then waits 750 ms, starts the
        /// menu animations, and after another 1250 ms sets HasBeenLoadedAndNavigatedTo. The flag
        /// therefore comes at least 2000 ms after the spinner is gone.
        /// </summary>
        private async void FadeInBallMenu()
        {
            while (HasSpinner())
            {
                await Task.Delay(100);
            }

            await Task.Delay(750);

            // Options in the left column slide to -10 and those in the right column to +10. Each
            // exclamation label gets the same offset as its option, and Info moves 10 downward
            // with no horizontal offset.
            MoveToWhileFadingIn(_menuOptions[0], -10);
            MoveToWhileFadingIn(_menuOptions[1], 10);
            MoveToWhileFadingIn(_lblMeritsExclamation, 10);
            MoveToWhileFadingIn(_menuOptions[2], -10);
            MoveToWhileFadingIn(_menuOptions[3], 10);
            MoveToWhileFadingIn(_menuOptions[4], -10);
            MoveToWhileFadingIn(_lblClubExclamation, -10);
            MoveToWhileFadingIn(_menuOptions[5], 10);
            MoveToWhileFadingIn(_menuOptions[6], 0, 10);

            // The animations are not awaited, so this delay runs while they play.
            await Task.Delay(1250);

            HasBeenLoadedAndNavigatedTo = true;
        }

        /// <summary>
        /// Starts the translation and the fade to full opacity together, both lasting 1000 ms with
        /// CubicOut. TranslateTo moves to the absolute offset from the layout position rather than
        /// by a relative step.
        /// </summary>
        private async void MoveToWhileFadingIn(View view, int x, int y = 0)
        {
            await Task.WhenAll(
                Task.Run(() =>
                {
                    Uif(async () =>
                    {
                        await view.TranslateTo(x, y, 1000, Easing.CubicOut);
                    });
                }),
                Task.Run(() =>
                {
                    Uif(async () =>
                    {
                        await view.FadeTo(1, 1000, Easing.CubicOut);
                    });
                })
            );
        }

        /// <summary>
        /// Registers the repeating job that updates the sponsor, stadium, training and scouting
        /// timers, with the argument 0.8. Its condition lets it run only while _dm exists and the
        /// home overview is the current page.
        /// </summary>
        public void AddJobStadiumAndScoutTimersAsync()
        {
            App.PeriodicRefreshService
                .AddJob("UpdateStadiumAndScoutTimers", 0.8, async () => _dm != null && await IsOnPageSafeAsync(App.Page.HomeTabOverview), null, _dm.UpdateSponsorStadiumTrainingScoutingTimers);
        }

        /// <summary>
        /// Registers the job that updates the team and manager name views, with the same 0.8
        /// argument and the same current-page condition as the timer job.
        /// </summary>
        public void AddManagerTeamNameRotationTimerAsync()
        {
            App.PeriodicRefreshService
                .AddJob("ManagerTeamNameRotationTimer", 0.8, async () => _dm != null && await IsOnPageSafeAsync(App.Page.HomeTabOverview), null, _dm.UpdateTeamAndManagerName);
        }

        /// <summary>
        /// Shown when the cash amount is clickable; it explains that part of the cash is reserved
        /// for wages.
        /// </summary>
        private async Task ShowReservedCashInfoAsync()
        {
            await Popup("Available cash", $"Some of your cash is reserved for player wages.{Environment.NewLine}{Environment.NewLine}Visit the Club Office to adjust the wage budget.");
        }
    }
}
