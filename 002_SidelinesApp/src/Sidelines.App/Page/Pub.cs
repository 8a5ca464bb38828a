/*
 * Builds the pub chat page: a title bound to the pub name, a menu bar, a scrolling chat area
 * filled by a NewPubOrchestrator, a stack of match pop-ins rendered from DmPopIns and laid over
 * the top of the chat, and an input row for sending text. The constructor passes the same mention,
 * mute and scroll callbacks to both DmPub and the orchestrator, so name taps and mute toggles from
 * the member list and from chat entries all run the same Pref-backed methods. Menu links open
 * popups for info, members, friendly invites, chat history, auto-scroll and settings. The info
 * popup leads on to edit, rename, leave and open-pub-list actions. Each of these calls App.Api,
 * checks the result code, then asks App.PeriodicRefreshService to refresh the pub info or chat.
 * Preferences such as the muted guid set and the auto-scroll flag are shared state that several
 * handlers read and rewrite.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using static Sidelines.App.Domain.Styling;
using Sidelines.App.DisplayManager.Pub;
using Sidelines.App.Extensions;
using Sidelines.App.Page.Base;
using Sidelines.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using static Xamarin.Forms.GridLength;
using LayoutOptions = Xamarin.Forms.LayoutOptions;

namespace Sidelines.App.Page
{
    /// <summary>
    /// The pub page.
    /// </summary>
    public class Pub : ElroFenContentPage
    {
        #region private properties

        /// <summary>
        /// Source for the title and the info popup bindings, which use MapText and MapVisible with
        /// property names such as "PubName" and "CanEditPub". It also supplies the member stack,
        /// the friendly-invite check and the current values shown in the edit and rename dialogs.
        /// </summary>
        private readonly DmPub _dm;

        /// <summary>
        /// Holds the pop-in items. It is given BuildPopInsStackAsync as its view builder, and close
        /// links call its DeleteChatEntryId.
        /// </summary>
        private readonly DmPopIns _dmPopIns;

        /// <summary>
        /// Fills the chat stack (stackButtons) with entries, builds the chat history popup, and
        /// produces mention spans and name colours for the public helpers below.
        /// </summary>
        private readonly NewPubOrchestrator _newPubOrchestrator;

        /// <summary>
        /// Holds the chat stack. ScrollToEnd null-checks it before scrolling.
        /// </summary>
        private readonly ScrollView _scrollView;

        /// <summary>
        /// Shares the scroll view's grid cell, so pop-ins sit over the top of the chat.
        /// BuildPopInsStackAsync replaces its whole content on every rebuild.
        /// </summary>
        private readonly StackLayout _containerPopIns;

        /// <summary>
        /// Chat input. Both its Completed event and the Send link run OnSendTextClicked, and
        /// InsertNameInChatBox appends mentions to it.
        /// </summary>
        private readonly Xamarin.Forms.Entry _txtInput;

        /// <summary>
        /// Hidden after a successful send and shown again when OnSendTextClicked finishes, on both
        /// the success and the failure path.
        /// </summary>
        private readonly Domain.Controls.ElroFenLink _lnkSend;

        /// <summary>
        /// Auto-scroll toggle. Its colour tracks Pref.ThePubEnableAutoScroll through
        /// UpdateAutoScrollIconColor, and ShakeAutoScrollIcon animates it.
        /// </summary>
        private readonly Domain.Controls.ElroFenLink _lnkToggleAutoScroll;

        #endregion

        #region public properties

        /// <summary>
        /// Set as the constructor's last statement, so it becomes true only after every control and
        /// callback has been wired.
        /// </summary>
        public bool IsInitialized { get; }

        #endregion

        /// <summary>
        /// The last time the link to spectate was clicked.
        /// </summary>
        private DateTime _lastTimeClickedSpectate = DateTime.MinValue;

        /// <summary>
        /// The constructor method.
        /// </summary>
        public Pub() : base(false, true)
        {
            // The back navigation from this page goes to the home tab overview.
            BackPage = App.Page.HomeTabOverview;

            // Keeps the container's existing top padding and removes the left, right and bottom
            // padding, so the chat grid spans the full width.
            Container.Padding = new Thickness(0, Container.Padding.Top, 0, 0);

            // Despite its name, this stack holds the chat entries. It becomes the scroll view's
            // content and the orchestrator's container.
            StackLayout stackButtons = StackVertical;

            // The pop-in stack is anchored to the top so it covers only the upper part of the chat
            // cell.
            this._containerPopIns = StackVertical.VertiStart();

            ScrollView contentScroller = new ScrollView()
            {
                Margin = 0,
                Padding = 0,
                Content = stackButtons,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalScrollBarVisibility = ScrollBarVisibility.Never,
            };

            this._scrollView = contentScroller;

            // These three callbacks are the same ones given to the orchestrator, so mentions and
            // mutes behave the same whichever view triggers them.
            this._dm = new DmPub(
                insertNameInChatBox: InsertNameInChatBox,
                toggleMute: ToggleMute,
                isMuted: IsMuted
            );

            // The builder is passed as a function. DmPopIns decides when to call it and rebuild
            // the pop-in rows.
            this._dmPopIns = new DmPopIns(createViewFunc: BuildPopInsStackAsync);

            // ScrollToEnd is passed as the scroll action, so its page check also applies to
            // scrolls the orchestrator asks for.
            this._newPubOrchestrator = new NewPubOrchestrator(
                container: stackButtons,
                insertNameIntoTextBoxFunc: InsertNameInChatBox,
                toggleMuteAction: ToggleMute,
                isMutedFunc: IsMuted,
                scrollChatToEndAction: ScrollToEnd
            );

            // Starts with empty text and takes its text from the "PubName" property of _dm through
            // MapText.
            Xamarin.Forms.Label title = BigHeaderLabel("")
                .MarginBottom(0)
                .MapText("PubName", this._dm);

            // Built once here and reused for every Info tap. Its bindings to _dm keep the shown
            // values current without rebuilding.
            StackLayout infoPopup = CreateInfoPopup();

            StackLayout menu = StackHorizontal.AirAbove().HorizCenter()
                .Add(ElroFenLink("Info", async () =>
                {
                    await Popup(infoPopup);
                }).UpperSmall()
                )
                .Add(Separator())
                .Add(ElroFenLink("Members", async () =>
                {
                    // The spinner shows while the member stack is read and turned into a popup.
                    await SpinnerStartAsync("Building member list");
                    await Popup(this._dm.MemberStack.ToPopup());
                }
                ).UpperSmall())
                .Add(Separator())
                .Add(ElroFenLink("Friendly", OnInviteToFriendlyClicked)
                .UpperSmall())
                .Add(Separator())
                .Add(ElroFenLink("\uf1da", PopupChatHistory)
                        .FaSolid()
                        .Smaller()
                        .Smaller()
                        .MarginTop(0.6))
                .Add(Separator())
                .Add(this._lnkToggleAutoScroll = ElroFenLink("\uf358", ToggleAutoScroll)
                        .FaSolid()
                        .Smaller()
                        .Smaller()
                        .MarginTop(0.6)
                        .DontRecolorOnClick()
                        .NoClickCooldown())
                .Add(Separator())
                .Add(ElroFenLink("cog", OnPubSettingsClicked)
                    .FaSolid()
                    .Smaller());

            // The ReturnType.Send value makes the keyboard's return key act as a send key.
            this._txtInput = Entry("...", returnType: ReturnType.Send)
                .BgColor(Xamarin.Forms.Color.Default);

            this._txtInput.HeightRequest = 40;

            // Pressing return goes through the same send path as tapping the Send link.
            this._txtInput.Completed += (sender, args) => OnSendTextClicked();

            // Two columns: the entry takes the Star column and the Send link the Auto column. The
            // first row puts a border in every cell. The second row fills every cell with a
            // transparent black background, then places the entry and the link.
            Domain.Controls.ElroFenGrid inputGrid = Grid(Star, Auto)
                .AddRow()
                .AddToAllCells(CreateBorder())
                .AddRow()
                .AddToAllCells(StackVertical.BgColor(ColorTransparentBlack))
                .Add(this._txtInput.AirLeft().VertiCenter())
                .Add(this._lnkSend = ElroFenLink("Send",
                        OnSendTextClicked)
                    .VertiCenter()
                    .AirLeft()
                    .AirRight()
                    .AirBelowSmall());

            // The Star row holds the scroll view and the pop-in stack in one cell. The pop-ins are
            // added second, so they draw above the chat. The Auto row below holds the input grid.
            Domain.Controls.ElroFenGrid mainGrid = Grid(Star)
                .VertiFillExp()
                .AirAboveBig()
                .AddRow(Star)
                .Add(this._scrollView)
                .AddToPrevCell(this._containerPopIns)
                .AddRow(Auto)
                .Add(inputGrid);

            // Add elements to container.
            Uif(() =>
            {
                // The title, menu and main grid are added to the container in this order, which is
                // their top-to-bottom order on screen.
                Container.Add(title)
                    .Add(menu)
                    .Add(mainGrid);

                // Runs after the controls are added, so the toggle link has its starting colour
                // once it is visible.
                UpdateAutoScrollIconColor();
            });

            // On each visit the icon colour is refreshed, because the auto-scroll preference may
            // have changed elsewhere. The chat then jumps to its newest entries without animation.
            OnNavigatedTo += (sender, args) => Uif(() =>
            {
                UpdateAutoScrollIconColor();

                this._scrollView.ScrollToEnd(false);
            });

            IsInitialized = true;
        }

        /// <summary>
        /// Flips the stored auto-scroll preference and shows a one-unit notice, with green borders
        /// only when the flag is now on. When the flag is turned on, it also scrolls to the end
        /// right away instead of waiting for the next update.
        /// </summary>
        private void ToggleAutoScroll()
        {
            Pref.ThePubEnableAutoScroll = !Pref.ThePubEnableAutoScroll;

            this.Notify("Scroll to end on update " + (Pref.ThePubEnableAutoScroll ? "ON" : "OFF"), 1, useGreenBorders: Pref.ThePubEnableAutoScroll);

            UpdateAutoScrollIconColor();

            if (Pref.ThePubEnableAutoScroll)
                Uif(ScrollToEnd);
        }

        private void UpdateAutoScrollIconColor()
        {
            // Uses the normal link colour when auto-scroll is on and red when it is off.
            Uif(() => this._lnkToggleAutoScroll.Color(Pref.ThePubEnableAutoScroll ? LinkColor : ColorRed));
        }

        #region methods

        /// <summary>
        /// Displays the chat history.
        /// </summary>
        private async void PopupChatHistory()
        {
            // The spinner covers the wait while the orchestrator builds the history popup.
            await SpinnerStartAsync("Loading chat history...");

            var popup = await this._newPubOrchestrator.BuildChatHistoryAsync();

            await Popup(popup);

            await SpinnerStopAsync();
        }

        /// <summary>
        /// Declared async void so it can be passed as a plain Action to the orchestrator and to
        /// Uif. It does nothing when the scroll view is missing or when IsOnThisPageAsync reports
        /// another page, so chat updates arriving in the background don't scroll a page that isn't
        /// shown.
        /// </summary>
        private async void ScrollToEnd()
        {
            if (this._scrollView != null && await IsOnThisPageAsync())
                await this._scrollView.ScrollToEnd(false);
        }

        /// <summary>
        /// Toggles the guid in the muted set and tells the user the new state. For example, a guid
        /// not yet in the set is added and the "Mute enabled" popup appears; the next call removes
        /// it. The popups are not awaited.
        /// </summary>
        private void ToggleMute(Guid publicManagerGuid)
        {
            if (Pref.MutedPublicManagerGuids.Contains(publicManagerGuid))
            {
                // Copies the set, edits the copy, and assigns a new HashSet to the property, so
                // the Pref setter runs instead of the stored set being changed in place.
                List<Guid> prev = new List<Guid>(Pref.MutedPublicManagerGuids);
                prev.Remove(publicManagerGuid);
                Pref.MutedPublicManagerGuids = new HashSet<Guid>(prev);
                Popup("Mute disabled", "This person is no longer muted for you. New texts or friendly invites will be displayed.");
            }
            else
            {
                List<Guid> prev = new List<Guid>(Pref.MutedPublicManagerGuids);
                prev.Add(publicManagerGuid);
                Pref.MutedPublicManagerGuids = new HashSet<Guid>(prev);
                Popup("Mute enabled", "This person is now muted for you. Any new texts or friendly invites from them will not be displayed.");
            }
        }

        /// <summary>
        /// Read through the callbacks given to DmPub and the orchestrator, so muted status always
        /// comes from the current Pref set.
        /// </summary>
        private bool IsMuted(Guid publicManagerGuid)
        {
            return Pref.MutedPublicManagerGuids.Contains(publicManagerGuid);
        }

        /// <summary>
        /// Builds and initializes the stack for the pub pop-ins.
        /// </summary>
        private async Task BuildPopInsStackAsync()
        {
            // Builds a new list of rows from _dmPopIns.Items on every call. Each row is shown only
            // while its item's "HasData" binding is true. Only after the whole stack is built is
            // it handed to the pop-in container with one SetContent on the main thread, which
            // replaces the previous rows in a single swap.
            StackLayout stackList = StackVertical.VertiStart().AirLeftTiny().AirRightTiny();

            // Counts from 1, so the first row gets no top margin and every later row gets a margin
            // of 2.
            int index = 0;

            foreach (var popInEntry in this._dmPopIns.Items)
            {
                index++;

                // The click handlers read matchIdVar.Data when tapped, not a value copied while
                // the row is built.
                var matchIdVar = new Domain.Controls.ElroFenVar<Guid>("MatchId", popInEntry);

                // The eye icon and the "Watch" text both open the spectate view. Team names are
                // bound per item. The non-breaking spaces keep "Watch" apart from the icon and the
                // teams when the label wraps or truncates.
                Domain.Controls.ElroFenLabel label = LabelFromSpans(
                                Span("eye").FaSolid().MakeClickable(() => OnSpectateLinkClickedAsync(matchIdVar.Data)).LinkColor(),
                                Span("\u00A0\u00A0Watch\u00A0\u00A0").MakeClickable(() => OnSpectateLinkClickedAsync(matchIdVar.Data)).LinkColor(),
                               Span("", false).MapText("HomeTeam", popInEntry).Color(ColorOrange),
                               Span(" vs "),
                               Span("", false).MapText("AwayTeam", popInEntry).Color(ColorCream)
                           ).AirLeft().AirRight().AirAboveSmall().AirBelowSmall().TailTruncate().HorizCenter();

                // Same team layout as the live label. The score texts and their colours are bound
                // per item.
                Domain.Controls.ElroFenLabel resultLabel = LabelFromSpans(
                                Span("", false).MapText("HomeTeam", popInEntry).Color(ColorOrange),
                                Span("\u00A0\u00A0"),
                               Span(string.Empty, true).MapText("HomeScore", popInEntry).MapColor("HomeScoreColor", popInEntry),
                               Span(" - ", true),
                               Span(string.Empty, true).MapText("AwayScore", popInEntry).MapColor("AwayScoreColor", popInEntry),
                               Span("\u00A0\u00A0"),
                               Span("", false).MapText("AwayTeam", popInEntry).Color(ColorCream)
                           ).AirLeft().AirRight().AirAboveSmall().AirBelowSmall().TailTruncate().HorizCenter();

                // Per-iteration copy of the counter, used for this row's top margin.
                var idx1 = index;

                // The live frame shows when "IsPubMemberStartedMatch" is true, and the result
                // frame shows when "IsMatchResult" is true. Both sit in the same grid cell with
                // the close link.
                var stackPopIn = Frame(2, null, null, label, ColorEvenLessTransparentBlack, FadedLinkColor).MarginTop(idx1 > 1 ? 2 : 0)
                    .MapVisible("IsPubMemberStartedMatch", popInEntry);

                var stackResults = Frame(2, null, null, resultLabel, ColorEvenLessTransparentBlack, FadedLinkColor).MarginTop(idx1 > 1 ? 2 : 0)
                    .MapVisible("IsMatchResult", popInEntry);

                var entryIdVar = new Domain.Controls.ElroFenVar<Guid>("EntryId", popInEntry);

                // The grid that contains the panel group with everything
                var grid = Grid(Star)
                    .AddRow()
                    .Add(stackPopIn)
                    .AddToPrevCell(stackResults)
                    .AddToPrevCell(
                        ElroFenLink("times-circle", () =>
                        {
                            // Deletes by the bound entry id. The link then stays disabled for 500
                            // ms after a tap.
                            this._dmPopIns.DeleteChatEntryId(entryIdVar.Data);
                        }, clickDisableDurationMs: 500)
                            .NoClickCooldown()
                            .RedLink()
                            .FaSolid().Opacity(0.8)
                            .HorizEnd().AirLeft().AirRight());

                // Add grid to stack list to be shown
                stackList.Add(grid
                    .MapVisible("HasData", popInEntry));
            }

            // Set content on main thread
            await MainThread.InvokeOnMainThreadAsync(() => this._containerPopIns.SetContent(stackList));
        }

        /// <summary>
        /// Ignores taps that come within half a second of the previous accepted one. For example,
        /// taps 0.3 s apart start only one request. The field starts at DateTime.MinValue, so the
        /// first tap always goes through.
        /// </summary>
        private async void OnSpectateLinkClickedAsync(Guid matchId)
        {
            // Check if less than 0.5 second since last time we clicked this, if less do nothing
            if (this._lastTimeClickedSpectate.SecondsSince(1) < 0.5)
                return;

            // Update last time we clicked this the current timestamp
            this._lastTimeClickedSpectate = DateTime.Now;

            // Get the match result for the match we want to see.
            await SpinnerStartAsync("Fetching stream...");

            // Requests the spectate stream for the chosen match.
            var matchResult = await App.Api.Spectate(matchId);

            // The spinner is stopped before any branch, so the match view and any error popup are
            // not covered by it.
            await SpinnerStopAsync();

            // Success alone is not enough: if the server returns Success but MatchWasPlayed is
            // false, neither special code matches and the result goes to HandleError.
            if (matchResult.ResultCode == Sidelines.Shared.ResultCode.Success && matchResult.MatchWasPlayed)
            {
                // Open popups, including any that led here, are closed before the match is shown.
                await Toolkit.CloseAllPopupsAsync(false);

                // Reset to 0 before the match is shown, so a value left from an earlier match is
                // not carried into this one.
                App.Pref.LastMatchEvtIdxSeen = 0;

                // Show the match on the page
                await Toolkit.ShowMatchAsync(matchResult,
                    true, false, true);
            }
            else if (matchResult.ResultCode == Sidelines.Shared.ResultCode.SpectateMatchNotFound)
            {
                await Popup("Match expired", "Sorry, this match is no longer live!");
            }
            else if (matchResult.ResultCode == Sidelines.Shared.ResultCode.SpectateDisabledWhileHasFriendlyInvite)
            {
                await Popup("Friendly pending", "You have a friendly match invite pending. To spectate a match, first cancel or play your friendly.");
            }
            else
            {
                await HandleError(matchResult);
            }
        }

        private void InsertNameInChatBox(string name)
        {
            Uif(() =>
            {
                this._txtInput.Text += "@" + name + " ";
                this._txtInput.Focus();
                this._txtInput.CursorPosition = this._txtInput.Text.Length;
            });
        }

        public List<Span> PubWidgetCreateRichText(string text)
        {
            // Gives an empty list when there is no orchestrator. The false argument is passed
            // through and the out value is discarded.
            return this._newPubOrchestrator?.LabelSpansWithMentionSupport(text, false, out _) ?? new List<Span>();
        }

        public Xamarin.Forms.Color GetNameColor(PubEntryMemberDetailsVm member)
        {
            // Falls back to white when there is no orchestrator.
            return this._newPubOrchestrator?.GetNameColor(member) ?? ColorWhite;
        }

        #endregion

        #region actions

        /// <summary>
        /// Text that is empty after trimming returns before any spinner or request. On success the
        /// Send link is hidden, the entry is cleared, and a "PubChatRefresh" run is started at once
        /// so the new text appears without waiting for the next scheduled refresh. On failure the
        /// text stays in the box and HandleError reports the result. Both paths show the Send link
        /// again at the end.
        /// </summary>
        private async void OnSendTextClicked()
        {
            string text = this._txtInput.Text.TrimSafe();

            if (text.IsEmpty())
                return;

            await SpinnerStartAsync("Sending...");

            var result = await App.Api.WriteInPubChat(text);

            if (result.ResultCode == Sidelines.Shared.ResultCode.Success)
            {
                Uif(() =>
                {
                    _lnkSend.Hide();
                    this._txtInput.Text = String.Empty;
                });

                await SpinnerStopAsync();

                // Update the PubChat immediately
                await App.PeriodicRefreshService.RunNow("PubChatRefresh");
            }
            else
            {
                await SpinnerStopAsync();

                await HandleError(result);
            }

            Uif(() => _lnkSend.Show());
        }

        /// <summary>
        /// Builds and shows the pub options popup. The checkboxes write their preference as soon as
        /// they change. Two local functions keep the labels above the sliders in step with the
        /// slider values.
        /// </summary>
        private async void OnPubSettingsClicked()
        {
            Xamarin.Forms.Label lblMinNumEntries = Label("");

            void OnMinNumChatEntriesChanged(int num)
            {
                lblMinNumEntries.Text =
                    $"Max number of entries to show: {num}";
            }

            // Sets the label text once from the stored value before the popup is shown.
            OnMinNumChatEntriesChanged(Pref.PubMaxNumEntriesToShow);

            Xamarin.Forms.Label lblThePubWidgetSizeInfo = Label("");

            void UpdateCustomThePubWidgetHeightText()
            {
                // Values below 1 show "Default". For example, 0 shows "Default" and 4 shows "4".
                lblThePubWidgetSizeInfo.Text =
                    Pref.CustomThePubWidgetHeight < 1
                        ? $"Pub widget size (at Home): Default"
                        : $"Pub widget size (at Home): {Pref.CustomThePubWidgetHeight}";
            }

            UpdateCustomThePubWidgetHeightText();

            // Every checkbox starts from its stored preference and writes that preference straight
            // back on change. No save step is needed.
            StackLayout stack = StackVertical
                .Add(BigPopupHeaderLabel("Pub options"))
                .Add(StackHorizontal
                    .Add(Checkbox(Pref.PubHideBuySell, args =>
                    {
                        Pref.PubHideBuySell = args.Value;
                    }))
                    .Add(Label("Hide buy and sell entries").VertiCenter())
                )
                .Add(StackHorizontal
                    .Add(Checkbox(Pref.PubHideRecruit, args =>
                    {
                        Pref.PubHideRecruit = args.Value;
                    }))
                    .Add(Label("Hide recruiting entries").VertiCenter())
                )
                .Add(StackHorizontal
                    .Add(Checkbox(Pref.PubHideManagerJoins, args =>
                    {
                        Pref.PubHideManagerJoins = args.Value;
                    }))
                    .Add(Label("Hide manager joins").VertiCenter())
                )
                .Add(StackHorizontal
                    .Add(Checkbox(Pref.PubHideSystemTexts, args =>
                    {
                        Pref.PubHideSystemTexts = args.Value;
                    }))
                    .Add(Label("Hide system texts").VertiCenter().AirRight())
                    .Add(MoreInfoLink(() =>
                    {
                        return StackVertical
                            .Add(BigPopupHeaderLabel("System texts"))
                            .Add(Label(
                                "These are texts or events generated by the game server."
                                + Environment.NewLine + Environment.NewLine
                                + "Examples: A sponsorship contract is signed or completed, stadium capacity or challenge streak announcements, and tournament updates.").FullHorizCenter());
                    }))
                )
                .Add(StackHorizontal
                    .Add(Checkbox(Pref.PubHidePopIns, args =>
                    {
                        Pref.PubHidePopIns = args.Value;
                    }))
                    .Add(Label("Hide match pop-ins").VertiCenter().AirRight())
                    .Add(MoreInfoLink(() =>
                    {
                        return StackVertical
                            .Add(BigPopupHeaderLabel("Match pop-ins"))
                            .Add(Label("These are the boxes up top showing matches currently being played, as well as their results")
                                .FullHorizCenter());
                    }))
                )
                .Add(StackHorizontal
                    .Add(lblMinNumEntries.AirRight())
                    .Add(MoreInfoLink(() =>
                    {
                        return StackVertical
                            .Add(BigPopupHeaderLabel("Number of entries"))
                            .Add(Label("Controls the max number of chat entries to display."
                                + Environment.NewLine + Environment.NewLine
                                + "High values may cause stuttering, app not responding messages or long loading times, depending on your device's processor."
                                + Environment.NewLine + Environment.NewLine
                                + "When exceeding max, some of the oldest entries are removed."
                                + Environment.NewLine + Environment.NewLine
                                + "To request all of the pub's available chat messages, or those from a specific time period, try the chat history button!").FullHorizCenter());
                    }))
                    .AirAboveBig()
                )
                .Add(Slider(v => OnMinNumChatEntriesChanged(v.NewValue.ToInt()), 20, 200, Pref.PubMaxNumEntriesToShow, num =>
                {
                    // The first callback only updates the label while the slider moves. This last
                    // callback stores the chosen 20–200 value and then rewrites the label from the
                    // stored value.
                    Pref.PubMaxNumEntriesToShow = num.ToInt();
                    OnMinNumChatEntriesChanged(Pref.PubMaxNumEntriesToShow);
                }))
                .Add(StackHorizontal.Add(lblThePubWidgetSizeInfo.AirRight()).Add(MoreInfoLink(() =>
                    {
                        return StackVertical.Add(BigPopupHeaderLabel("Pub widget size"))
                            .Add(Label("Controls how many chat entries to display in the pub widget at Home."
                                       + Environment.NewLine + Environment.NewLine
                                       + "Can be set to 0 to use the default size.").FullHorizCenter());
                    }))
                    .AirAboveMedium()
                )
                .Add(Slider(v =>
                    {
                        // This slider stores each changed 0–10 value at once. Its last callback
                        // calls Data.NotifyPubChatChanged so the pub chat data is flagged as
                        // changed.
                        Pref.CustomThePubWidgetHeight = v.NewValue.ToInt();
                        UpdateCustomThePubWidgetHeightText();
                    },
                    0, 10, Pref.CustomThePubWidgetHeight,
                    d => Data.NotifyPubChatChanged()));

            await Popup(stack.ToPopup());
        }

        private async void OnInviteToFriendlyClicked()
        {
            // Stops before asking for a message when _dm reports that the player cannot invite
            // yet.
            if (!this._dm.CanInviteToFriendly)
            {
                await Popup("Requirement not met", "You must first play a regular match");
                return;
            }

            string invitationMessage = await Toolkit.InputBox(
                "Create a friendly match invite?",
                "Friendly matches provide a risk (and reward) free opportunity to watch your team play a friend's."
                + Environment.NewLine + Environment.NewLine
                + "Neither manager nor player skills, statistics etc. are affected by this match. Players won't get injured, and will magically have 100% energy throughout this friendly match."
                + Environment.NewLine + Environment.NewLine
                + "The match starts as soon as the invitation is accepted!"
                + Environment.NewLine,
                "Optional invitation message",
                "Invite",
                "Cancel", null, maxLength: 45);

            // InputBox gives null when Cancel is chosen, which aborts. An empty string is still a
            // valid, empty invitation message.
            if (invitationMessage == null)
                return;

            // Trimmed and cut to 45 characters, the same limit passed to the input box. For
            // example, 50 typed characters are sent as the first 45.
            invitationMessage = invitationMessage.Trim().SubstrSafe(0, 45);

            Toolkit.ShouldKeepSpinning = true;

            await SpinnerStartAsync("Creating invitation...");

            var result = await Api.InviteToFriendly(invitationMessage);

            // The queue and pending-invite codes get their own messages. Every other result goes
            // through ContinueWithAsync, and only when that returns true is the chat refreshed so
            // the new invite shows.
            if (result.ResultCode == Sidelines.Shared.ResultCode.CantDoThatWhileInMatchQueue)
                await PopupError("You can't invite someone to a match while queued for a match.");
            else if (result.ResultCode == Sidelines.Shared.ResultCode.PubYouHaveAnotherFriendlyPending)
                await Popup("Pending friendly", "You already have a friendly match invite pending.");
            else if (await ContinueWithAsync(result))
            {
                await App.PeriodicRefreshService.RunNow("PubChatRefresh");

                await PopupSuccess("Friendly invite created!");
            }
        }

        private StackLayout CreateInfoPopup()
        {
            // Edit and Rename, each with the separator after it, are shown only while _dm reports
            // CanEditPub or CanRenamePub. Leave and Open pubs are always shown. The description is
            // hidden when HasPubDescription is false. The values below are a two-column grid of
            // owner and member count, then a 20-unit gap, then division requirement and open or
            // closed status, all bound to _dm.
            return StackVertical.Add(BigHeaderLabel("Pub information", new Thickness(0)))
                .Add(StackHorizontal.AirAbove()
                    .Add(ElroFenLink("Edit", OpenEditPubDialog).UpperSmall().MapVisible("CanEditPub", this._dm))
                    .Add(Separator().MapVisible("CanEditPub", this._dm))
                    .Add(ElroFenLink("Rename", OpenRenamePubDialog).UpperSmall().MapVisible("CanRenamePub", this._dm))
                    .Add(Separator().MapVisible("CanRenamePub", this._dm))
                    .Add(ElroFenLink("Leave", OnLeavePubClicked).UpperSmall())
                    .Add(Separator())
                    .Add(ElroFenLink("Open pubs", ShowPubList).UpperSmall())
                    .HorizCenter()
                )
                .Add(CreamLabel("").AirAboveBig()
                    .TextHorizCenter().HorizCenter()
                    .MapText("PubDescription", this._dm)
                    .MapVisible("HasPubDescription", this._dm)
                )
                .Add(Grid(Auto, Auto)
                    .HorizCenter()
                    .AddRow()
                    .Add(SexyLabel("Owner").Upper().FontSize(20).AirLeftBig().AirRightBig())
                    .Add(SexyLabel("Members").Upper().FontSize(20).AirLeftBig().AirRightBig())
                    .AddRow()
                    .Add(Label("").HorizCenter().Orange().AirLeftBig().AirRightBig()
                        .MapText("PubOwner", this._dm))
                    .Add(Label("").HorizCenter().AirLeftBig().AirRightBig()
                        .MapText("MemberCountInfoText", this._dm))
                    .AddAirRow(20)
                    .AddRow()
                    .Add(SexyLabel("Div req").Upper().FontSize(20).AirLeftMedium().AirRightBig())
                    .Add(SexyLabel("Status").Upper().FontSize(20).AirLeftMedium().AirRightBig())
                    .AddRow()
                    .Add(Label("").HorizCenter().AirLeftBig().AirRightBig()
                        .MapText("PubDivisionReqText", this._dm))
                    .Add(Label("").HorizCenter().AirLeftBig().AirRightBig()
                        .MapText("OpenOrClosedText", this._dm)
                        .MapColor("OpenOrClosedColor", this._dm))
                    .ToSmoothFrame(null, false, 2).AirAboveBig()
                ).ToPopup();
        }

        #region sub-actions / pop-ups / confirmations

        /// <summary>
        /// Asks for open pubs with an empty string argument. It builds the popup only when
        /// ContinueWithAsync accepts the result.
        /// </summary>
        private async void ShowPubList()
        {
            Toolkit.ShouldKeepSpinning = true;

            await SpinnerStartAsync();

            var result = await Api.FindOpenPubs("");

            if (await ContinueWithAsync(result))
            {
                int idx = 0;

                StackLayout stackList = StackVertical.Add(BigPopupHeaderLabel("Open pubs"));

                // A null list counts as empty, so the popup then shows only its header.
                foreach (var pubEntryVm in result.Pubs ?? new List<PubEntryVm>())
                {
                    idx++;

                    // The first card gets no top margin and every later card gets 40. The
                    // description line is hidden when the description is empty.
                    stackList.Add(BoxHeader(pubEntryVm.Name).MarginTop(idx > 1 ? 40 : 0),

                        CreamLabel(pubEntryVm.Description).ShowWhen(pubEntryVm.Description.IsNotEmpty())
                            .AirAbove()
                            .HorizCenter()
                            .TextHorizCenter()
                        , Grid(Auto, Auto)
                        .HorizCenter()
                        .AddRow()
                        .Add(SexyLabel("Owner").Upper().FontSize(20).AirLeftBig().AirRightBig())
                        .Add(SexyLabel("Div req").Upper().FontSize(20).AirLeftBig().AirRightBig())
                        .AddRow()
                        .Add(Label(pubEntryVm.Owner).HorizCenter().Orange().AirLeftBig().AirRightBig())

                        .Add(Label(pubEntryVm.DivisionRequirement < 1
                            ? "None"
                            : $"D{pubEntryVm.DivisionRequirement}").HorizCenter().AirLeftBig().AirRightBig())
                        .AddAirRow(20)
                        .AddRow()
                        .Add(SexyLabel("Activity").Upper().FontSize(20).AirLeftMedium().AirRightBig())
                        .Add(SexyLabel("Members").Upper().FontSize(20).AirLeftMedium().AirRightBig())
                        .AddRow()
                        .Add(Label(pubEntryVm.Activity < 1 ? "None" : pubEntryVm.Activity.ToString())
                            .Color(GetPubActivityColor(pubEntryVm.Activity)).HorizCenter().AirLeftBig().AirRightBig())
                        .Add(Label($"{pubEntryVm.NumMembers} of {pubEntryVm.MaxNumMembers}").HorizCenter().AirLeftBig().AirRightBig())
                        .ToSmoothFrame(null, false, 2)
                        .AirAboveMedium());
                }

                await Popup(stackList.ToPopup());
            }
        }

        /// <summary>
        /// Maps an activity value to a colour in three bands. Anything below 10, including zero and
        /// negative values, is red. Values from 10 to 24 use the link colour, and 25 or more is
        /// green. For example, 24 gives LinkColor and 25 gives ColorGreen.
        /// </summary>
        public static Xamarin.Forms.Color GetPubActivityColor(int pubActivity)
        {
            if (pubActivity < 10)
                return ColorRed;
            if (pubActivity < 25)
                return LinkColor;

            return ColorGreen;
        }

        private async void OnLeavePubClicked()
        {
            // All the work runs inside the confirmation callback, so nothing happens unless the
            // player confirms.
            await PopupConfirmationAsync("Please confirm", "Leave your pub?", async () =>
            {
                Toolkit.ShouldKeepSpinning = true;

                await SpinnerStartAsync();

                var result = await Api.LeavePub();

                if (await ContinueWithAsync(result))
                {
                    // Resets the chat position, deletes stored chat entries, clears the seen ids
                    // and blanks the club's pub before any refresh or navigation. This way no
                    // state from the old pub remains when the home page loads.
                    Pref.PubChatSince = 0;
                    await Toolkit.DeleteAllPubChatEntriesAsync();
                    Data.SeenChatEntryIds.Clear();
                    ClubInfo.Pub = string.Empty;

                    // The pub info refresh is started here but not awaited before the popups
                    // close.
                    App.PeriodicRefreshService.RunNow("PubInfoRefresh");

                    await Toolkit.CloseAllPopupsAsync();

                    await App.Page.HomeTabOverview.NavigateTo();
                }
            });
        }

        private async void OpenEditPubDialog()
        {
            // Refuses to edit while _dm has no pub name.
            if (this._dm.PubName.IsEmpty())
            {
                await PopupError("This action is not available at the moment");
                return;
            }

            // The three input boxes run in order, each offering "Leave unchanged". A cancelled box
            // returns null and keeps the current value. For the description, null falls back to
            // the existing text.
            string input = await Toolkit.InputBox("Change description?", "Up to 160 characters",
                cancelButton: "Leave unchanged",
                text: this._dm.PubDescription);

            string newDescription = input ?? this._dm.PubDescription;

            // Capped at byte.MaxValue before the cast to byte, so the cast keeps the value instead
            // of wrapping it.
            byte newMaxNumMembers = (byte)this._dm.MaxNumMembers.AtMost(byte.MaxValue);

            byte newDivisionRequirement = this._dm.PubDivisionIdRequired;

            input = await Toolkit.InputBox("Change division requirement?", "Enter a number between 1 and 8, or 0 for no requirement",
                cancelButton: "Leave unchanged",
                text: this._dm.PubDivisionIdRequired.ToString(),
                numbersOnly: true);

            // Accepts only 0 to 8 after trimming. byte.TryParse rejects text that is not a number
            // or is above 255, and values from 9 up fail the <= 8 check. In every rejected case
            // the current requirement is kept; for example, "9" is ignored and " 3 " becomes 3.
            if (input != null && byte.TryParse(input.Trim(), out var parsedDivRequirement) && parsedDivRequirement <= 8)
            {
                newDivisionRequirement = parsedDivRequirement;
            }

            input = await Toolkit.InputBox("Change max member count?", "Allowed range: 1 - 25",
                cancelButton: "Leave unchanged",
                text: this._dm.MaxNumMembers.ToString(),
                numbersOnly: true);

            // Accepts only 1 to 25. For example, "0" or "30" keeps the current maximum.
            if (input != null && byte.TryParse(input.Trim(), out var newMaxMembers) && newMaxMembers >= 1 && newMaxMembers <= 25)
            {
                newMaxNumMembers = newMaxMembers;
            }

            // This question has no "leave unchanged" choice, so every edit sends an explicit open
            // or closed state.
            bool shouldPubBeOpen = await Toolkit.RequestConfirmation("Allow new members?", $"Is the pub open to new members?", "Yes", "No");

            // Summarises the pending values for confirmation. A division requirement of 0 reads
            // "None", and 3 reads "D3 or better".
            string confirmationMsg = "Description:"
                             + Environment.NewLine + newDescription
                             + Environment.NewLine + Environment.NewLine
                             + $"Division requirement: {(newDivisionRequirement == 0 ? "None" : $"D{newDivisionRequirement} or better")}"
                             + Environment.NewLine + Environment.NewLine
                             + $"Max member count: {newMaxNumMembers}{Environment.NewLine}{Environment.NewLine}" + "Open to new members: " + (shouldPubBeOpen ? "Yes" : "No");

            await PopupConfirmationAsync("Submit the following?", confirmationMsg,
                async () =>
                {
                    // The open state is sent as 1 or 0. A description rejection reason from the
                    // server is shown before ContinueWithAsync is checked, so that message appears
                    // as the server wrote it.
                    var result = await App.Api.EditPub(newDescription, newMaxNumMembers, newDivisionRequirement, shouldPubBeOpen ? 1 : 0);

                    if (result.DescriptionUnacceptableReason.IsNotEmpty())
                        await Popup("Update failed", result.DescriptionUnacceptableReason);
                    else if (await ContinueWithAsync(result))
                    {
                        await Toolkit.CloseAllPopupsAsync(false);

                        await App.PeriodicRefreshService.RunNow("PubInfoRefresh");

                        await App.PeriodicRefreshService.RunNow("PubChatRefresh");

                        await PopupSuccess("Pub settings updated");
                    }
                });
        }

        private async void OpenRenamePubDialog()
        {
            // Checks the 500-token cost before asking for a name, so a player who can't afford it
            // never reaches the input box.
            if (ClubInfo.NumTokens < 500)
            {
                await PopupInsufficientTokens(500);
                return;
            }

            string input = await Toolkit.InputBox("Change pub name?", $"5 - 40 characters{Environment.NewLine}"
                                                                      + Environment.NewLine +
                                                                       "Cost: 500 tokens",

                cancelButton: "Cancel",
                text: this._dm.PubName.TrimSafe());

            // A cancelled or empty input ends the dialog without a request.
            if (input.IsEmpty())
                return;

            // Calls the API only when the trimmed input differs from the current name. Re-entering
            // the same name costs nothing.
            if (input.TrimSafe() != this._dm.PubName)
            {
                var result = await App.Api.RenamePub(input);

                // A name rejection reason from the server is shown before ContinueWithAsync is
                // checked.
                if (result.NameUnacceptableReason.IsNotEmpty())
                    await Popup("Name error", result.NameUnacceptableReason);
                else if (await ContinueWithAsync(result))
                {
                    await Toolkit.CloseAllPopupsAsync(false);

                    await App.PeriodicRefreshService.RunNow("PubInfoRefresh");

                    await App.PeriodicRefreshService.RunNow("PubChatRefresh");

                    // Probable token spend, so update club info
                    await Data.UpdateClubInfo();

                    // Shown only after both refreshes and the club info update have finished.
                    await PopupSuccess("Pub settings updated");
                }
            }
        }
        #endregion

        #endregion

        /// <summary>
        /// Plays six cycles of scaling up to 1.4 and back to 1.0, each step lasting 75 ms. That is
        /// twelve steps, about 900 ms in all. The null check skips the animation if the link has
        /// not been created yet.
        /// </summary>
        public void ShakeAutoScrollIcon()
        {
            Uif(async () =>
            {
                if (this._lnkToggleAutoScroll == null)
                    return;

                for (int i = 0; i < 6; ++i)
                {
                    await this._lnkToggleAutoScroll.ScaleTo(1.4, 75);
                    await this._lnkToggleAutoScroll.ScaleTo(1.0, 75);
                }
            });
        }
    }
}
