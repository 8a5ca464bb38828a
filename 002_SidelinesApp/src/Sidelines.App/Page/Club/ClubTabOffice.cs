/*
 * Builds the club office tab: a header with rename links, a club stats box, a message list, a
 * recruitment box and a wage budget slider, all stacked in that order into the page container.
 * Most labels bind by property name to one DmOffice instance, so that object is the data source
 * shared by the whole page. The message section is rebuilt whenever Data raises OnMessagesChanged,
 * and single deletes hide one frame where they can instead of rebuilding. The detailed stats
 * report and the economy popup are built on demand from club info and merit progress. The
 * container for the detailed report is emptied on each navigation to the page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Sidelines.App.Domain.Controls;
using Sidelines.App.Extensions;
using Sidelines.App.Page.Base;
using Sidelines.App.DisplayManager.Club;
using Sidelines.App.Domain;
using Sidelines.Shared;
using Xamarin.Forms;
using Sidelines.ViewModels;
using Sidelines.App.Service;

namespace Sidelines.App.Page.Club
{
    /// <summary>
    /// Office tab page. It builds its layout once in the constructor and afterwards changes only
    /// the message section, the on-demand stats container and the wage label text.
    /// </summary>
    public class ClubTabOffice : ElroFenContentPage
    {
        /// <summary>
        /// Binding source for the stats labels, the wage slider and the rename token costs. The
        /// page creates it once and reads it in several handlers.
        /// </summary>
        private readonly DmOffice _dm;

        /// <summary>
        /// Delete-all link in the messages header. It is created on the first rebuild and reused by
        /// every later rebuild, so its handler is attached only once.
        /// </summary>
        private ElroFenLink _lnkDeleteAllMessages;

        /// <summary>
        /// Placeholder slot whose content UpdateMessageList replaces with a freshly built messages
        /// section.
        /// </summary>
        private readonly StackLayout _stackMessages;
        /// <summary>
        /// Frames of the currently shown messages, each tagged with its message id in AutomationId.
        /// BuildMessageListAsync clears and refills it, and DeleteMessageAsync searches it.
        /// </summary>
        private readonly List<Frame> _uiMessageElements = new List<Frame>();

        /// <summary>
        /// Live text under the slider, showing the rounded reservation count and its cash amount.
        /// </summary>
        private Label _lblReservedTeamWages;
        private Slider _sliderTeamWagesReserved;
        /// <summary>
        /// Empty until the chart link is tapped. It then holds the detailed report grid, and it is
        /// cleared again on navigation.
        /// </summary>
        private StackLayout _moreStatsGridContainer;

        public ClubTabOffice() : base(true, true)
        {
            Title = "OFFICE";
            BackPage = App.Page.HomeTabOverview;
            TabContainer = App.Page.ClubTabContainer;

            _dm = new DmOffice();
            _stackMessages = StackVertical;

            // The argument order is the on-screen order. _stackMessages starts empty and gets its
            // content only when the messages-changed event fires.
            Container.Add(
                BigHeaderLabel("Club office"),
                CreateManagerTeamStadiumShirtEditLinks(),
                CreateClubStatsBox(),
                _stackMessages,
                CreateRecruitAFriendBox(),
                CreateWageBudget()
            );

            // Every messages-changed notification rebuilds the entire messages section. Delete-all
            // and some single deletes depend on this to refresh the list.
            Data.OnMessagesChanged += async (sender, args) => await UpdateMessageList();
            OnNavigatedTo += (sender, args) =>
            {
                // Opening the tab counts as reading the messages, so the new-message flag is
                // cleared.
                Toolkit.HasNewMessages = false;

                // Collapses a report that was opened on an earlier visit. The count check skips
                // UI-thread work when nothing is shown, and the null-conditionals cover the case
                // where the container has not been built yet.
                if (_moreStatsGridContainer?.Children?.Count > 0)
                {
                    Uif(() =>
                    {
                        _moreStatsGridContainer.Clear();
                    });
                }
            };
        }

        /// <summary>
        /// Row with an "edit" icon label followed by four links. LinkMenu pairs the names and
        /// actions by position, so both lists must keep the same order and length.
        /// </summary>
        private StackLayout CreateManagerTeamStadiumShirtEditLinks()
        {
            return StackHorizontal.Add(
                VeryLightGrayLabel("edit", false).FaSolid().HorizCenter().AirRight().VertiCenter().FontSize(12).MarginTop(1.5),
                LinkMenu(new List<string> { "Manager", "Team", "Stadium", "Kit" },
                    new List<Action> { OnChangeManagerNameClicked, OnChangeTeamNameClicked, OnChangeStadiumNameClicked, OnOpenKitDesignerClicked },
                    false))
            .HorizCenter()
            .VertiCenter()
            .AirBelowHuge();
        }

        /// <summary>
        /// Wage budget box. The slider has two callbacks: a live one that updates the label while
        /// dragging, and a settled one that saves the value. The whole box is visible only while
        /// ShouldShowWageBudget is true on _dm.
        /// </summary>
        private StackLayout CreateWageBudget()
        {
            return StackVertical

            .Add(BoxHeader("Wage budget",
                moreLink: MoreInfoLink(BuildWageBudgetInfoBox).MarginRight(1)))

            .Add(StackVertical
                .Add(Label("Number of team wages to reserve").HorizCenter())
                .Add(_lblReservedTeamWages = GreenLabel("").AirAboveSmall().HorizCenter().MapText("ReservedTeamWagesText", _dm))
                .Add(_sliderTeamWagesReserved = Slider(OnTeamWagesReservationChanged, 0, 100, 0,
                        async v => await OnTeamWagesReservationSettled()).AirAboveSmall()
                    .MapValue("NumReservedTeamWages", _dm))
                .ToSmoothFrame())

            .MapVisible("ShouldShowWageBudget", _dm);
        }

        /// <summary>
        /// Static box promoting the recruit-a-friend page, reached through the user-plus link in
        /// its header.
        /// </summary>
        private StackLayout CreateRecruitAFriendBox()
        {
            return StackVertical

            .Add(BoxHeader("Recruitment bonus",
                moreLink: ElroFenLink("user-plus", async () => await App.Page.RecruitAFriendPage.NavigateTo()).FaSolid()
                    .MarginRight(-1)))

            .Add(LabelFromSpans(Span("Gain\u00A0\u00A0"),
                                Span("coins").FaSolid().Orange(),
                                Span(" 10 000").Orange(),
                                Span(" by sharing the fun!"))
                .HorizCenter()
                .TextHorizCenter()
                .ToSmoothFrame())

            .Add(HugeAir)
            ;
        }

        /// <summary>
        /// Club stats box. It has two three-column grids, each with a row of bound values and a
        /// caption row below it; the captions' negative top margin pulls them up under the numbers.
        /// The chart-line link fills _moreStatsGridContainer with the detailed report.
        /// </summary>
        private StackLayout CreateClubStatsBox()
        {
            return StackVertical

            .Add(BoxHeader("Club stats",
                moreLink:
                    ElroFenLink("chart-line", async () =>
                    {
                        // The report is built first, off the UI-thread call, and only the finished
                        // grid is swapped into the container on the UI thread.
                        var statsGrid = await BuildMoreStatsGridAsync();
                        Uif(() => _moreStatsGridContainer.SetContent(statsGrid));
                    }).FaSolid().MarginRight(1).Bigger().Bigger()))

            .Add(StackVertical

                    .Add(Grid(GridLength.Star, GridLength.Star, GridLength.Star)
                            .AddRow()
                            .Add(BigHeaderLabel("", 0).White().MapText("NumGamesText", _dm).VertiCenter().AirBelowSmall())
                            .Add(BigHeaderLabel("", 0).Green().MapText("WinPercentText", _dm).VertiCenter().AirBelowSmall())
                            .Add(BigHeaderLabel("", 0).Red().MapText("LossPercentText", _dm).VertiCenter().AirBelowSmall())
                            .AddRow()
                            .Add(VeryLightGrayLabel("Games")
                                        .UpperSmall()
                                         .HorizCenter()
                                         .TextHorizCenter()
                                         .MarginTop(-5))
                            .Add(VeryLightGrayLabel("Win")
                                        .UpperSmall()
                                         .HorizCenter()
                                         .TextHorizCenter()
                                         .MarginTop(-5))
                            .Add(VeryLightGrayLabel("Loss")
                                        .UpperSmall()
                                         .HorizCenter()
                                         .TextHorizCenter()
                                         .MarginTop(-5))
                            )

                    .Add(Grid(GridLength.Star, GridLength.Star, GridLength.Star)
                            .AirAboveBig()
                            .AddRow()
                            .Add(CreamHeaderLabel("").Smaller().Smaller().HorizCenter().TextHorizCenter().VertiCenter().MapText("Form", _dm))
                            .Add(SexyLabel("").MapText("EcoNumber", _dm).MapColor("EcoColor", _dm))
                            .Add(CreamHeaderLabel("").Smaller().Smaller().HorizCenter().TextHorizCenter().VertiCenter().MapText("TodaysStats", _dm))
                            .AddRow()
                            .Add(VeryLightGrayLabel("Form")
                                        .UpperSmall()
                                         .HorizCenter()
                                         .TextHorizCenter())
                            .Add(ElroFenLink("Eco", async () =>
                            {
                                // The popup content is rebuilt on every tap, so it always reflects
                                // the current player list.
                                var stack = await BuildEconomyRatingPopupAsync();
                                await Popup(stack);
                            }).UpperSmall().HorizCenter().AirLeftSmall().AirRightSmall())
                            .Add(VeryLightGrayLabel("Today's stats")
                                        .UpperSmall()
                                         .HorizCenter()
                                         .TextHorizCenter()))

                    .Add(_moreStatsGridContainer = StackVertical)

                    .ToSmoothFrame()
                    .AirBelowHuge());
        }

        /// <summary>
        /// Explanatory popup content for the wage budget. The two amounts at the end are read from
        /// App.DmPlayers each time the popup is built, and `?? ""` keeps the span empty when
        /// ShortNum returns null.
        /// </summary>
        private StackLayout BuildWageBudgetInfoBox()
        {
            return StackVertical

            .Add(BigHeaderLabel("Wage budget"))

            .Add(Label("Optionally reserve funds for player wages.").AirBelowSmall())

            .Add(Label("Money set aside in this way will not be available when actively spending, e.g. when buying a new player or upgrading the stadium.").AirBelow())

            .Add(Label("The minimum starting budget is 50x total player wages, reducible by 1x per league match won.").AirBelow())

            .Add(Label("Note that benched players and reserves are only paid 25% of their wages.").AirBelow())

            .Add(LabelFromSpans(Span("Line-up match wages: "), Span(App.DmPlayers.CurrentLineUpMatchWages.ShortNum() ?? "").Green()))

            .Add(LabelFromSpans(Span("Total player wages: "), Span(App.DmPlayers.TotalWages.ShortNum() ?? "").Green()))

            ;
        }

        /// <summary>
        /// Runs once the slider is released. It clears the wage tutorial flag, clamps the slider
        /// value, and calls the API only when the clamped value differs from the stored one.
        /// </summary>
        private async Task OnTeamWagesReservationSettled()
        {
            // The tutorial flag is cleared on the first adjustment. Listeners are notified so they
            // can drop the tutorial hint.
            if (Pref.TutorialAdjustWageBudget)
            {
                Pref.TutorialAdjustWageBudget = false;
                Data.NotifyTutorialFlagsChanged();
            }

            // Starts from the stored value, so the comparison below sees "unchanged" unless the
            // UI-thread read replaces it.
            var currValue = _dm.NumReservedTeamWages;

            // The slider value is clamped to the range MinNumReservedWages through 100 and then
            // converted to a byte. Convert.ToByte rounds to the nearest whole number, so 42.5
            // becomes 42 (ties go to even) and 42.6 becomes 43.
            Uif(() => currValue = Convert.ToByte(_sliderTeamWagesReserved.Value.AtLeast(_dm.MinNumReservedWages).AtMost(100)));

            // An unchanged value ends here without any server call. For example, if the stored
            // value is 20 and the slider settles at 20.3, the rounded 20 matches and nothing is
            // saved.
            if (currValue > 100 || currValue == _dm.NumReservedTeamWages)
            {
                return;
            }

            // Saves the new count under a "Saving..." spinner and hands UpdateClubInfo to SpinDo
            // for the refresh.
            await SpinDo(() => Api.SaveNumReservedWages(currValue), "Saving...", UpdateClubInfo);
        }

        /// <summary>
        /// Live feedback while dragging. It rounds and clamps the new value in the same way the
        /// settled handler does, and writes the label text.
        /// </summary>
        private void OnTeamWagesReservationChanged(ValueChangedEventArgs args)
        {
            Uif(() =>
            {
                // Example: with MinNumReservedWages 5 and the slider at 2.4, the value clamps up
                // to 5. A value of 12.6 rounds to 13.
                var rounded = Convert.ToInt32(args.NewValue.AtLeast(_dm.MinNumReservedWages).AtMost(100));
                // Singular "wage" is used only when the count is exactly 1.
                var numWagesText = rounded == 1 ? "wage" : "wages";
                if (rounded > 0)
                {
                    // The cash amount is TotalWages times the count. For instance, TotalWages 40
                    // 000 with 13 wages shows 520 000, shortened by ShortNum.
                    _lblReservedTeamWages.Text = $"{rounded} {numWagesText} ({(_dm.TotalWages * rounded).ShortNum()})";
                }
                else
                {
                    // A zero count has no cash amount to show, so only the count and the word
                    // appear.
                    _lblReservedTeamWages.Text = $"{rounded} {numWagesText}";
                }
                // Snaps the slider thumb back to the minimum, so the user cannot drag below the
                // floor the server requires.
                if (_sliderTeamWagesReserved.Value < _dm.MinNumReservedWages)
                {
                    _sliderTeamWagesReserved.Value = _dm.MinNumReservedWages;
                }
            });
        }

        /// <summary>
        /// Rebuilds the whole messages section: header, list, and an empty-state line, followed by
        /// spacing. It then swaps the result into _stackMessages on the UI thread.
        /// </summary>
        private async Task UpdateMessageList()
        {
            var (messageList, numMessages) = await BuildMessageListAsync();

            Uif(() =>
            {
                // Created lazily on the first rebuild, and hidden by default before ShowWhen
                // decides.
                _lnkDeleteAllMessages ??= ElroFenLink("times-circle", async () => await DeleteAllMessagesAsync()).RedLink().FaSolid().Opacity(0.8).Hide().HorizEnd();
                // Delete-all appears only when there are two or more messages; a single message
                // already has its own delete link.
                _lnkDeleteAllMessages.ShowWhen(numMessages > 1);

                // A new header is built on each rebuild, but it always carries the same reused
                // link instance.
                var messageHeader = BoxHeader("Messages", moreLink: _lnkDeleteAllMessages);

                var stack = StackVertical
                            .Add(messageHeader)
                            .Add(messageList);

                // With no messages, the list is empty and this label fills the box instead.
                if (numMessages == 0)
                {
                    stack.Add(Label("All caught up!").HorizCenter().ToSmoothFrame());
                }

                stack.Add(HugeAir);

                _stackMessages.SetContent(stack);
            });
        }

        /// <summary>
        /// Builds the Eco rating explanation popup. The highest-salary player in a copy of the
        /// player list is used as the example behind the "high wage player" link.
        /// </summary>
        private async Task<StackLayout> BuildEconomyRatingPopupAsync()
        {
            var playerList = await BuildPlayerListCopyAsync();

            // With no players there is no example player, so the popup shows only a short notice.
            if (playerList.NoItems())
            {
                return StackVertical
                    .Add(Label("No info available"));
            }

            // Sorts by salary, highest first. If several players tie on the top salary, the one
            // that comes first after sorting is used.
            var chosenPlayer = playerList
                .OrderByDescending(p => p.Salary)
                .FirstOrDefault();

            if (chosenPlayer == null)
            {
                return StackVertical;
            }

            // Five coloured circles in order from red to green. Each is placed above its caption
            // in the grid below: Critical, Low, Fair, Good, Great.
            var popupDialogFrame1 = Circle(25, Styling.ColorBlack, Styling.ColorRed).HorizCenter();
            var popupDialogFrame2 = Circle(25, Styling.ColorBlack, Styling.ColorOrange).HorizCenter();
            var popupDialogFrame3 = Circle(25, Styling.ColorBlack, Color.Yellow).HorizCenter();
            var popupDialogFrame4 = Circle(25, Styling.ColorBlack, Styling.YellowGreen).HorizCenter();
            var popupDialogFrame5 = Circle(25, Styling.ColorBlack, Styling.ColorGreen).HorizCenter();

            // Five equal star columns, so each circle and its caption get one fifth of the width.
            var grid = Grid(GridLength.Star, GridLength.Star, GridLength.Star, GridLength.Star, GridLength.Star)
                        .AirAbove()
                        .AddRow()
                        .Add(StackVertical.Add(popupDialogFrame1).Add(Label("Critical").HorizCenter()))
                        .Add(StackVertical.Add(popupDialogFrame2).Add(Label("Low").HorizCenter()))
                        .Add(StackVertical.Add(popupDialogFrame3).Add(Label("Fair").HorizCenter()))
                        .Add(StackVertical.Add(popupDialogFrame4).Add(Label("Good").HorizCenter()))
                        .Add(StackVertical.Add(popupDialogFrame5).Add(Label("Great").HorizCenter()));

            return StackVertical
                .Add(BigHeaderLabel("Economy Rating"))

                .Add(OrangeLabel("Factors that determine this rating"))
                .Add(StackHorizontal
                            .Add(GreenLabel("caret-up").VertiCenter().FaSolid().AirRightSmall())
                            .Add(Label("Cash and tokens on hand").AirRightSmall())
                            .Add(MoreInfoLinkSmall(async () => await Popup("Capital buffer",
                                "Your club's cash buffer improves your Eco rating." + Environment.NewLine + Environment.NewLine
                                + "The additional Eco rating gained from having tokens in reserve is (imperfectly) calculated by converting those tokens to cash using the Accountant's best cash offer."))))
                .Add(StackHorizontal
                            .Add(GreenLabel("caret-up").VertiCenter().FaSolid().AirRightSmall())
                            .Add(Label("Total market value of reserves").AirRightSmall())
                            .Add(MoreInfoLinkSmall(async () => await Popup("Reserve",
                                "In this context, your players not top 16 in Rating are considered reserves." + Environment.NewLine + Environment.NewLine
                                + "Market value of each player is set to their suggested listing price, though getting more than that for a good player is not unheard of!"))))
                .Add(StackHorizontal
                            .Add(GreenLabel("caret-up").VertiCenter().FaSolid().AirRightSmall())
                            .Add(Label("Stadium capacity, quality & tickets").AirRightSmall())
                            .Add(MoreInfoLinkSmall(async () => await Popup("Stadium Eco importance",
                                "Your stadium quality and capacity greatly affect potential ticket income." + Environment.NewLine + Environment.NewLine
                                + "Ticket income won't completely cover wages in higher divisions, but still plays an important role in increasing the sustainability of your club." + Environment.NewLine + Environment.NewLine
                                + "Both the amount of tickets for sale, and the recommended price of each ticket, affect Eco rating." + Environment.NewLine + Environment.NewLine
                                + "Read more about ticket prices on Club > Stadium, or ask your Assistant for a recommendation."))))

                .Add(SmallAir)

                .Add(StackHorizontal
                            .Add(RedLabel("caret-down").VertiCenter().FaSolid().AirRightSmall())
                            .Add(Label("Sum 11 highest player wages")))

                .Add(BigAir)

                .Add(LabelFromSpans(Span("Potential income -not- part of the rating").Orange()))
                .Add(StackHorizontal
                            .Add(BulletPoint())
                            .Add(Label("Merit rewards")))
                .Add(StackHorizontal
                            .Add(BulletPoint())
                            .Add(Label("Sponsorship cash")))
                .Add(StackHorizontal
                            .Add(BulletPoint())
                            .Add(Label("Market speculation profits")))
                .Add(StackHorizontal
                            .Add(BulletPoint())
                            .Add(Label("League and tournament rewards")))

                .Add(SmallAir)
                .Add(CreamLabel("Potential income can be very significant, and may sufficiently sustain a club with a low Eco rating"))

                .Add(BigAir)
                .Add(OrangeLabel("How important is this rating?"))
                .Add(Label("Economy Rating is mainly an indicator for new managers. If everything is under control, this rating is not important."))

                .Add(BigAir)
                .Add(OrangeLabel("How can I improve my economy rating?"))
                .Add(LabelFromSpans(Span("Selling a "),
                                    Span("high wage player").LinkColor().MakeClickable(async () => await Popup(StackVertical.Add(PlayerViewBuilder.BuildWageStack(chosenPlayer, true, -1)).ToPopup())),
                                    Span(" can provide both an immediate cash reserve increase as well as longer term reduced match expenses." + Environment.NewLine + Environment.NewLine
                                        + "Upgrading stadium quality (quick) or capacity (slower) are other ways to increase this rating." + Environment.NewLine
                                        + "If match tickets are too cheap, adjusting that will improve long term economy.")))

                .Add(BigAir)
                .Add(OrangeLabel("What does the economy rating color mean?"))
                .Add(grid)

                .ToPopup();
        }

        /// <summary>
        /// Builds the detailed report as a two-column grid, with labels in a star column and values
        /// in an auto column. The rows come from club info fields and from the highest merit
        /// progress per series. Every local helper appends rows to the same grid, so the order of
        /// calls below is the display order. The spinner brackets the whole build.
        /// </summary>
        private async Task<ElroFenGrid> BuildMoreStatsGridAsync()
        {
            await SpinnerStartAsync("Compiling detailed report...");

            var grid = Grid(GridLength.Star, GridLength.Auto).AirAboveSmall().SomeRowSpacing();

            // One snapshot of club info is used for all club-based rows.
            var clubInfo = DmClubInfo.ClubInfoObj;

            // Ordered list of merit series. GetProgress uses it by 1-based position.
            var series = App.MeritFetcher.GetMeritSeries();

            var meritsInternal = await App.MeritFetcher.GetAllMeritsRawInternalAsync();

            // Maps a SeriesId to the highest Progress seen among all raw merits in that series.
            var dictProgress = new Dictionary<int, long>();
            foreach (var meritVm in meritsInternal)
            {
                // A series seen for the first time gets 0, and the out value is also 0 then. The
                // Max below therefore keeps progress only when it is above 0. Example: merits in
                // one series with progress 3 and then 7 leave 7 stored.
                if (!dictProgress.TryGetValue(meritVm.SeriesId, out long valueInDictProgress))
                {
                    dictProgress.Add(meritVm.SeriesId, 0);
                }
                dictProgress[meritVm.SeriesId] = Math.Max(valueInDictProgress, meritVm.Progress);
            }

            // `s` is a 1-based position in `series`, not a SeriesId. A series with no merit
            // entries reports 0.
            long GetProgress(int s)
            {
                if (!dictProgress.TryGetValue(series[s - 1].SeriesId, out var valueInDictProgress))
                {
                    return 0;
                }

                return valueInDictProgress;
            }

            // Adds 20 units of blank space and then a header that spans every column of the new
            // row.
            void AddSectionRow(string text)
            {
                grid
                    .AddAirRow(20)
                    .AddRow()
                    .AddToAllCells(BoxHeader(text));
            }

            // Shows the shortened progress of the series at position `s`.
            void AddMeritItem(string key, int s)
            {
                AddReadOnlyItem(key, GetProgress(s).ShortNum());
            }

            void AddReadOnlyItem2(string key, long val)
            {
                AddReadOnlyItem(key, val.ShortNum());
            }

            // Like AddReadOnlyItem, except the label is a link. Tapping it opens a popup with the
            // link text as its heading and the description below.
            void AddReadOnlyItemPopup(string linkText, string popupDescription, string valueText)
            {
                grid
                    .AddRow()
                    .Add(
                        ElroFenLink(linkText, () =>
                        {
                            Popup(StackVertical
                                    .Add(BigPopupHeaderLabel(linkText), Label(popupDescription))
                                    .ToPopup());
                        })
                            .AirLeftSmall()
                            .Promote()
                        )
                    .Add(
                        CreamLabel(valueText)
                            .HorizEnd()
                            .AirRightSmall()
                            .Promote()
                        );
            }

            // Basic row: the key on the left, and the value right-aligned in cream on the right.
            void AddReadOnlyItem(string key, string text)
            {
                grid
                    .AddRow()
                    .Add(Label(key)
                            .AirLeftSmall()
                            .Promote())
                    .Add(CreamLabel(text)
                            .HorizEnd()
                            .AirRightSmall()
                            .Promote())
                    ;
            }

            // Ratio with two decimals. Callers pass attempts clamped to at least 1, so a club with
            // no games divides by 1. Example: 84 goals over 40 games shows 2.10.
            void AddReadOnlyItem3(string key, long hits, long attempts)
            {
                AddReadOnlyItem(key, (hits * 1.0 / attempts).ToString("N2"));
            }

            // Percentage with two decimals. Example: 6 flawless wins out of 25 wins gives 6 × 100
            // / 25, shown as 24.00%.
            void AddReadOnlyItem4(string key, long hits, long attempts)
            {
                AddReadOnlyItem(key, (hits * 100.0 / attempts).ToString("N2") + "%");
            }

            // Wins are derived from the win percentage rather than read directly. Example: 62.5%
            // of 40 games is 25.
            var numWins = (clubInfo.WinPercent * clubInfo.NumGamesPlayed * 0.01).ToInt();
            var numDraws = clubInfo.NumDraws;
            // Losses are whatever remains after wins and draws. With 40 games, 25 wins and 5
            // draws, that is 10.
            var numLosses = clubInfo.NumGamesPlayed - numWins - numDraws;

            AddSectionRow("League");
            AddReadOnlyItem2("Matches played", clubInfo.NumGamesPlayed);
            AddReadOnlyItem2("Home matches", clubInfo.NumHomeGames);
            AddReadOnlyItem2("Away matches", clubInfo.NumAwayGames);
            AddReadOnlyItem2("Wins", numWins);
            AddReadOnlyItem2("Losses", numLosses);
            AddReadOnlyItem2("Draws", numDraws);
            AddMeritItem("Flawless victories", 2);
            // The divisor is clamped to 1, so a club without wins still gets a finite rate.
            AddReadOnlyItem4("Flawless rate", GetProgress(2), numWins.AtLeast(1));
            AddReadOnlyItem2("Current win streak", clubInfo.CurrentWinStreak);
            AddReadOnlyItem2("Longest win streak", clubInfo.LongestWinStreak);
            AddReadOnlyItem2("Current no-loss streak", clubInfo.CurrentNoLossStreak);
            AddReadOnlyItem2("Longest no-loss streak", clubInfo.LongestNoLossStreak);
            AddMeritItem("Goals scored", 42);
            // Goals come from merit progress, while the games count comes from club info. The two
            // sources are combined only in this ratio.
            AddReadOnlyItem3("Scored per game", GetProgress(42), clubInfo.NumGamesPlayed.AtLeast(1));
            AddMeritItem("Hat-tricks scored", 13);
            AddReadOnlyItem3("Hat-tricks per game", GetProgress(13), clubInfo.NumGamesPlayed.AtLeast(1));
            AddReadOnlyItem2("Goals conceded", clubInfo.NumGoalsConceded);
            AddReadOnlyItem3("Conceded per game", clubInfo.NumGoalsConceded, clubInfo.NumGamesPlayed.AtLeast(1));
            AddMeritItem("Ticket income", 43);
            AddReadOnlyItem2("D1 season rank #1", clubInfo.NumTimesFinishedDiv1Rank1);
            AddReadOnlyItem2("D1 season rank #2", clubInfo.NumTimesFinishedDiv1Rank2);
            AddReadOnlyItem2("D1 season rank #3", clubInfo.NumTimesFinishedDiv1Rank3);
            AddReadOnlyItem2("D1 season rank #4 to #50", clubInfo.NumTimesFinishedDiv1Rank4To50);

            AddSectionRow("Tournament");
            AddMeritItem("Tournaments joined", 11);
            AddMeritItem("Times finished #1 in group", 44);
            AddMeritItem("Times reached round 10", 45);
            AddMeritItem("Times reached the quarter final", 46);
            AddMeritItem("Times reached the semi final", 47);
            AddMeritItem("Times reached the final", 48);
            AddMeritItem("Times won the tournament", 49);

            AddSectionRow("Merits");
            AddReadOnlyItem2("Score", clubInfo.MeritScore);
            AddReadOnlyItem2("Completed", Toolkit.ClaimedMeritIds.Count);
            AddReadOnlyItem2("Cash claimed", clubInfo.CashEarnedOnMerits);
            AddReadOnlyItem2("Tokens claimed", clubInfo.TokensEarnedOnMerits);

            AddSectionRow("Sponsor challenges");
            AddMeritItem("Challenges completed", 9);
            AddMeritItem("Times completed whole week", 8);
            AddReadOnlyItem2("Longest streak", clubInfo.LongestChallengeStreak);

            AddSectionRow("AI-1000 challenge");
            AddMeritItem("Inspiration gained", 112);
            AddReadOnlyItem2("Times qualified for prize", clubInfo.NumAi1000PrizesQualifiedFor);
            AddMeritItem("Times finished top 3", 114);
            AddMeritItem("Times won", 113);

            AddSectionRow("Sponsorships");
            AddMeritItem("Deals signed", 51);
            AddMeritItem("Bonuses claimed", 52);
            AddReadOnlyItem2("Signing cash", clubInfo.SponsorTotalSigningCash);
            AddReadOnlyItem2("League match win cash", clubInfo.SponsorTotalWinCash);
            AddReadOnlyItem2("Bonus cash claimed", clubInfo.SponsorTotalBonusCash);
            AddReadOnlyItem2("Bonus tokens claimed", clubInfo.SponsorTotalBonusTokens);

            AddSectionRow("Strategist");
            AddMeritItem("Wins using 4-4-2", 86);
            AddMeritItem("Wins using 4-3-3", 87);
            AddMeritItem("Wins using 4-5-1", 88);
            AddMeritItem("Wins using 5-4-1", 89);
            AddMeritItem("Wins using 5-3-2", 90);
            AddMeritItem("Wins using 3-5-2", 91);
            AddMeritItem("Wins using 3-4-3", 92);

            AddSectionRow("Players");
            AddMeritItem("Bought", 16);
            AddMeritItem("Recruited", 18);
            AddMeritItem("Sold", 17);
            AddReadOnlyItem2("Sacked", clubInfo.NumPlayersSacked);
            AddMeritItem("Nicknamed", 38);

            AddSectionRow("Training");
            AddMeritItem("Training sessions", 6);
            AddMeritItem("Skill-ups gained", 1);
            // Shows the stored progress with a plus sign and no shortening.
            AddReadOnlyItem("Biggest single gain", $"+{GetProgress(21)}");
            // One decimal place. Example: 45 skill-ups over 30 sessions gives 1.5; with no
            // sessions, the divisor becomes 1.
            AddReadOnlyItem("Skill-ups per training", (GetProgress(1) * 1.0 / GetProgress(6).AtLeast(1)).ToString("N1"));
            AddMeritItem("Training camps", 31);

            AddSectionRow("Misc");
            // A founding tick value below 1 shows "n/a" instead of a date.
            AddReadOnlyItem("Club founded", GetClubFoundedText(clubInfo.ClubFoundedUtcTicks));
            AddReadOnlyItem2("Club fans", clubInfo.NumFans);
            AddReadOnlyItemPopup("Club reputation", "Improved by completing D1 season missions." + Environment.NewLine + Environment.NewLine + "Season missions display at the League tab, season rewards box.", clubInfo.ClubReputation.NiceNumber());
            // When the club has no stadium object, 0 is shown instead.
            AddReadOnlyItem2("Stadium capacity level", clubInfo.Stadium?.StadiumLevel ?? 0);
            AddReadOnlyItem2("Stadium quality level", clubInfo.Stadium?.StadiumQuality ?? 0);
            AddMeritItem("Pub chats written", 36);
            AddMeritItem("Matches spectated", 71);
            AddMeritItem("Scouting missions run", 40);
            AddReadOnlyItem2("Scouting double-finds", clubInfo.NumScoutingDoubleFinds);

            // Stopped only after every row has been added, so the spinner stays visible for the
            // whole build.
            await SpinnerStopAsync();

            return grid;
        }

        /// <summary>
        /// Converts server ticks to local time and formats them as a long date. Any value below 1
        /// is treated as unknown and shows "n/a".
        /// </summary>
        private string GetClubFoundedText(long clubFoundedUtcTicks) => clubFoundedUtcTicks < 1 ? "n/a" : Toolkit.ServerUtcTicksToLocalTime(clubFoundedUtcTicks).LongDate();

        /// <summary>
        /// Returns the message frames, newest first by received ticks, together with their count.
        /// It also rebuilds _uiMessageElements, so that list matches exactly the frames currently
        /// on screen.
        /// </summary>
        private async Task<(StackLayout, int)> BuildMessageListAsync()
        {
            var numMessages = 0;

            // Cleared first, so the id lookup in DeleteMessageAsync never finds a frame from an
            // earlier rebuild.
            _uiMessageElements.Clear();

            var content = StackVertical;

            foreach (var message in (await App.MessageService.GetMessagesAsync()).OrderByDescending(m => m.ReceivedUtcTicks))
            {
                numMessages++;

                var stackInfo =
                    StackHorizontal
                        .AirBelowSmall()
                        .Add(Label("envelope").FaSolid().AirRight().MarginTop(2.5).Orange())
                        .Add(VeryLightGrayLabel("Received " + Toolkit.ServerUtcTicksToLocalTime(message.ReceivedUtcTicks).ShortDateTime())
                                .VertiCenter()
                                .HorizStart())
                        .Add(ElroFenLink("times-circle", async () => await DeleteMessageAsync(message.Id)).RedLink().FaSolid()
                                .Opacity(0.8)
                                .HorizEndExp())
                        ;

                var stackMsg = StackVertical
                                    .Add(stackInfo)
                                    .Add(BoxWithBottomBorder(null,
                                        Label(message.Text)
                                        ));
                var uiElement = stackMsg.ToSmoothFrame().AirBelowTiny();
                // The message id is stored on the frame so that DeleteMessageAsync can find and
                // hide it without a rebuild.
                uiElement.AutomationId = message.Id;
                _uiMessageElements.Add(uiElement);

                content.Add(uiElement);
            }

            return (content, numMessages);
        }

        /// <summary>
        /// Deletes one message through the service and then updates the screen in the cheapest way
        /// that stays correct.
        /// </summary>
        private async Task DeleteMessageAsync(string messageId)
        {
            await App.MessageService.DeleteMessageAsync(messageId);

            // When the local store is empty, a full rebuild runs so that the "All caught up!" line
            // and the hidden delete-all link take effect.
            if (Pref.LocalMessages.Count == 0)
            {
                Data.NotifyMessagesChanged();
                return;
            }

            // The frame is looked up by the AutomationId set in BuildMessageListAsync.
            var element = _uiMessageElements.FirstOrDefault(m => m.AutomationId == messageId);

            if (element != null)
            {
                // Hiding the frame leaves the rest of the list and its order untouched.
                Uif(() => element.Hide());
            }
            else
            {
                // No frame matches this id, so a full rebuild is used to bring the list back in
                // line with the store.
                Data.NotifyMessagesChanged();
            }
        }

        /// <summary>
        /// Asks for confirmation only while the delete-all tutorial flag is set. After a confirmed
        /// delete the flag is cleared, and later taps delete straight away.
        /// </summary>
        private async Task DeleteAllMessagesAsync()
        {
            if (!Pref.TutorialDeleteAllMessages)
            {
                await DeleteAllMessagesAsyncInnerAsync();
            }
            else
            {
                // The deletion runs only in the confirm callback, so declining does nothing.
                await PopupConfirmationAsync("Confirm delete", $"Delete all messages?", async () =>
                {
                    if (Pref.TutorialDeleteAllMessages)
                    {
                        Pref.TutorialDeleteAllMessages = false;
                        Data.NotifyTutorialFlagsChanged();
                    }

                    await DeleteAllMessagesAsyncInnerAsync();
                });
            }
        }

        /// <summary>
        /// The messages-changed notification runs UpdateMessageList through the constructor's
        /// handler, which then shows the empty state.
        /// </summary>
        private async Task DeleteAllMessagesAsyncInnerAsync()
        {
            await App.MessageService.DeleteAllMessagesAsync();
            Data.NotifyMessagesChanged();
        }

        /// <summary>
        /// Renames the team. It checks tokens, prompts for a name, skips unchanged input, and then
        /// lets the server accept or reject the name. The 3 to 16 character limit appears only in
        /// the prompt text; this method checks only for null input and an unchanged name.
        /// </summary>
        private async void OnChangeTeamNameClicked()
        {
            // Checked before the prompt opens, so a club that cannot pay never sees the input box.
            if (DmClubInfo.NumTokens < _dm.TokenCostRenameTeam)
            {
                await PopupInsufficientTokens(_dm.TokenCostRenameTeam);
                return;
            }

            // A cost of zero is shown as "Cost: free" rather than "0 tokens".
            var costText = _dm.TokenCostRenameTeam == 0 ? "Cost: free" : $"Cost: {_dm.TokenCostRenameTeam} tokens";

            var newTeamName = await Toolkit.InputBox("Rename your team?", "Enter the new name of your team." + Environment.NewLine
                + "3 - 16 characters." + Environment.NewLine
                + Environment.NewLine + costText + Environment.NewLine
                , DmClubInfo.TeamName);

            // A null result from the input box ends the handler without any action.
            if (newTeamName == null)
            {
                return;
            }

            newTeamName = (newTeamName ?? string.Empty).Trim();

            // Comparison happens after trimming, so padding spaces around the current name do not
            // trigger a save.
            if (newTeamName == DmClubInfo.TeamName)
            {
                return;
            }

            // The keep-spinning flag is set before the spinner starts, so the spinner stays up
            // through the API call and the follow-up handling.
            Toolkit.ShouldKeepSpinning = true;
            await SpinnerStartAsync("Saving...");
            var response = await App.Api.SetTeamName(newTeamName);

            // Only a failure that carries a reason is shown here. Other failures go on to
            // ContinueWithAsync.
            if (response.ResultCode != ResultCode.Success && response.NameUnacceptableReason.IsNotEmpty())
            {
                await PopupError(response.NameUnacceptableReason);
                return;
            }

            // ContinueWithAsync decides whether the response allows continuing. The refresh and
            // the success popup run only when it returns true.
            var keepSpinning = await ContinueWithAsync(response);
            if (keepSpinning)
            {
                await UpdateClubInfo();
                await PopupSuccess("Team name updated");
            }
        }

        /// <summary>
        /// Stadium rename, with the same flow as the team rename. The prompt states 3 to 20
        /// characters, and the cost comes from TokenCostRenameStadium. Here the refresh calls
        /// Data.UpdateClubInfo directly.
        /// </summary>
        private async void OnChangeStadiumNameClicked()
        {
            if (DmClubInfo.NumTokens < _dm.TokenCostRenameStadium)
            {
                await PopupInsufficientTokens(_dm.TokenCostRenameStadium);
                return;
            }

            var costText = _dm.TokenCostRenameStadium == 0 ? "Cost: free" : $"Cost: {_dm.TokenCostRenameStadium} tokens";

            var newStadiumName = await Toolkit.InputBox("Rename your stadium?", "Enter the new name of your stadium." + Environment.NewLine
                + "3 - 20 characters." + Environment.NewLine
                + Environment.NewLine + costText + Environment.NewLine
                , DmClubInfo.StadiumName);

            if (newStadiumName == null)
            {
                return;
            }

            newStadiumName = (newStadiumName ?? string.Empty).Trim();

            if (newStadiumName == DmClubInfo.StadiumName)
            {
                return;
            }

            Toolkit.ShouldKeepSpinning = true;
            await SpinnerStartAsync("Saving...");
            var response = await App.Api.SetStadiumName(newStadiumName);

            if (response.ResultCode != ResultCode.Success && response.NameUnacceptableReason.IsNotEmpty())
            {
                await PopupError(response.NameUnacceptableReason);
                return;
            }

            var keepSpinning = await ContinueWithAsync(response);
            if (keepSpinning)
            {
                await Data.UpdateClubInfo();
                await PopupSuccess("Stadium name updated");
            }
        }

        /// <summary>
        /// Manager rename, with the same flow as the team rename but a fixed 300-token cost.
        /// Because the cost is never zero, there is no "free" wording.
        /// </summary>
        private async void OnChangeManagerNameClicked()
        {
            const short cost = 300;
            if (DmClubInfo.NumTokens < cost)
            {
                await PopupInsufficientTokens(cost);
                return;
            }

            var costText = $"Cost: {cost} tokens";

            var newManagerName = await Toolkit.InputBox("Change your name?", "Enter your new manager name." + Environment.NewLine
                + "3 - 16 characters." + Environment.NewLine
                + Environment.NewLine + costText + Environment.NewLine
                , DmClubInfo.ManagerName);

            if (newManagerName == null)
            {
                return;
            }

            newManagerName = (newManagerName ?? string.Empty).Trim();

            if (newManagerName == DmClubInfo.ManagerName)
            {
                return;
            }

            Toolkit.ShouldKeepSpinning = true;
            await SpinnerStartAsync("Saving...");
            var response = await App.Api.ChangeManagerName(newManagerName);

            if (response.ResultCode != ResultCode.Success && response.NameUnacceptableReason.IsNotEmpty())
            {
                await PopupError(response.NameUnacceptableReason);
                return;
            }

            var keepSpinning = await ContinueWithAsync(response);
            if (keepSpinning)
            {
                await UpdateClubInfo();
                await PopupSuccess("Manager name updated");
            }
        }

        /// <summary>
        /// Opens the kit designer between spinner start and stop, so the spinner covers the
        /// designer's setup.
        /// </summary>
        private async void OnOpenKitDesignerClicked()
        {
            await SpinnerStartAsync("Loading designer...");

            new KitDesigner().OpenKitDesigner();

            await SpinnerStopAsync();
        }
    }
}
