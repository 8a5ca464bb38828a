/*
 * Handles the club assistant screen's user actions: hiring, sacking and tasking an assistant,
 * dealing with the two player slots a scouting mission can fill, and claiming, terminating,
 * browsing and signing sponsor contracts. Most actions read cash, tokens, squad size and assistant
 * state from the DmAssistant passed in at construction and check what they can locally. They then
 * call the Api, usually behind a confirmation popup and a spinner. After a successful call they
 * reload the affected data through Data and UpdateClubInfo and show a result popup. The scouting
 * dialog keeps its chosen levels in local variables that nested functions share and recompute on
 * each button press.
 */
using System;
using System.Collections.Generic;
using Sidelines.App.Extensions;
using Sidelines.App.Page.Base;
using Sidelines.Shared;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Sidelines.App.Domain.Controls;
using static Sidelines.App.Domain.Styling;
using Sidelines.App.DisplayManagerUiCreator.Club;
using Sidelines.App.DisplayManager.Club;
using Sidelines.ViewModels;

namespace Sidelines.App.DisplayManagerActions.Club
{
    /// <summary>
    /// A page subclass, so the actions can use the base page's popup, spinner, Api and Data helpers
    /// directly. The methods are async void, so callers cannot await them and exceptions are not
    /// returned to the caller.
    /// </summary>
    public class AssistantActions : ElroFenContentPage
    {
        /// <summary>
        /// Source of every local check in this class: available cash, tokens, squad counts, the
        /// found players, assistant name and wage, and the quest bonus percentages. It is read at
        /// the moment each action runs, not copied.
        /// </summary>
        readonly DmAssistant _dmAssistant;

        public AssistantActions(DmAssistant dmAssistant) : base(true, false)
        {
            _dmAssistant = dmAssistant;
        }



        //
        //  1. Assistant
        //
        public async void HireAssistant(int assistantId, string assistantName, int hireCost)
        {
            // Checks cash on the client before any confirmation is shown, so a player who cannot
            // pay never reaches the API call. Equal cash and cost is allowed.
            if (_dmAssistant.AvailableCash < hireCost)
            {
                await PopupInsufficientCash(hireCost);
                return;
            }


            // The hire request and refresh are handed to the confirmation popup as its callback
            // rather than run directly here.
            await PopupConfirmationAsync("Confirm hire", "Hire " + assistantName + "?", async delegate
            { 
                // SpinDo gets the API call as a delegate, the spinner text, and a follow-up that
                // reloads state.
                await SpinDo(delegate { return Api.HireAssistant(assistantId); }, "Hiring...", async delegate
                {
                    // Reloads the assistant first, then the club info that shows cash after the
                    // hiring cost, and only then closes the topmost popup.
                    await Data.UpdateMyAssistant();
                    await UpdateClubInfo();
                    await Toolkit.CloseLastPopupAsync(closeAll: false);
                });
            });
        }



        public async void ViewAssistantsForHire(AssistantUiCreator uiCreator)
        {
            // Calling PopupAssistantsForHireStackAsync here starts that task while the argument is
            // being evaluated. SpinDo receives a task that is already running, together with the
            // spinner text.
            await SpinDo("Querying assistant database...",
                uiCreator.PopupAssistantsForHireStackAsync(this, true, "Available assistants"));
        }



        /// <summary>
        /// Maps the slot number used by the UI to a scouted player. Only 1 and 2 are valid; any
        /// other number gives null, and every caller returns quietly on null.
        /// </summary>
        private PlayerVm GetFoundPlayerNum(int playerNum)
        {
            switch (playerNum)
            {
                case 1: return _dmAssistant.FoundPlayer1;
                case 2: return _dmAssistant.FoundPlayer2;
                default: return null;
            }
        }


        public async void RejectFoundPlayer(int playerNum)
        {
            var player = GetFoundPlayerNum(playerNum);
            if (player == null) return;

            // The API addresses the slots with a boolean, so slot 1 becomes false and slot 2
            // becomes true.
            var isPlayerTwo = playerNum == 2;

            // Flavour text only. The chosen activity appears in the confirmation message and is
            // never sent to the server.
            var alternativeActivities = new List<string>
            {
                "fishing",
                "knitting",
                "acting",
                "aquascaping",
                "book restoration",
                "cooking",
                "cosplay",
                "pottery",
                "juggling",
                "astrology",
                "powerlifting",
            };
            // Picks an entry by the current minute modulo the list size (11). For example, at
            // minute 37, 37 % 11 = 4, which selects "book restoration". The same minute always
            // gives the same activity.
            var alternativeActivity = alternativeActivities[DateTime.Now.Minute % alternativeActivities.Count];


            await PopupConfirmationAsync("Confirm letdown",
                player.FirstNameOrAlias + " will take up " + alternativeActivity + " instead.",
                async delegate
            {
                // Data.UpdateMyAssistant is passed as the follow-up, so the emptied slot is
                // reloaded from the server after the discard.
                await SpinDo<BasicResponseVm>(
                    delegate { return Api.DiscardScoutedPlayer(isPlayerTwo); },
                    "Conveying the good news...",
                    Data.UpdateMyAssistant);
            });
        }



        public async void SignFoundPlayer(int playerNum)
        {
            var player = GetFoundPlayerNum(playerNum);
            if (player == null) return;

            var isPlayerTwo = playerNum == 2;

            // The player's value is the signing price. Cash is checked before squad space, so a
            // player short on both sees only the cash popup.
            if (_dmAssistant.AvailableCash < player.ValueLong)
            {
                await PopupInsufficientCash(player.ValueLong);
                return;
            }

            // A full squad shows a popup with a link to the roster's capacity dialog instead of
            // signing. The null-conditional calls make the link do nothing when no page or roster
            // tab exists.
            if (_dmAssistant.NumPlayersInSquad >= _dmAssistant.MaxNumPlayersInSquad)
            {
                var stackSquadFull = StackVertical
                    .Add(BigHeaderLabel("Squad full"))
                    .Add(Label("Your squad is full.").HorizCenter().TextHorizCenter())
                    .Add(ElroFenLink("Increase capacity", delegate { App.Page?.SquadTabRoster?.ShowIncreaseCapacityDialog(); }).HorizCenter().AirAbove())
                    .ToPopup();
                await Popup(stackSquadFull);
                return;
            }
            

            await PopupConfirmationAsync("Sign player?",
                "Sign " + player.FullName + " for " + player.ValueLong.ShortNum() + "?",
                async delegate
                {
                    // Raises ShouldKeepSpinning before the signing spinner, as the other spinner
                    // flows in this class do. ClaimSponsorshipBonus and PresentSponsorDeals show
                    // where the flag is lowered again by hand.
                    Toolkit.ShouldKeepSpinning = true;
                    await SpinDo(
                        delegate { return Api.SignScoutedPlayer(isPlayerTwo); },
                        "Signing...",
                        async delegate
                        {
                            // The order after signing is a message log entry, club info (cash),
                            // the assistant (the slot is now empty), and then an immediate run of
                            // the player list refresh job so the new player appears in the squad.
                            await App.MessageService.AddMessageAsync("You signed " + player.FullName + " for " + player.ValueLong.ShortNum());
                            await UpdateClubInfo();
                            await Data.UpdateMyAssistant();
                            await App.PeriodicRefreshService.RunNow(Domain.Consts.JobId.PlayerListRefresh);

                            // Read after the refreshes above. Clubs with two or fewer marketplace
                            // purchases get step-by-step line-up instructions; others get a short
                            // success popup.
                            if (_dmAssistant.NumPlayersBoughtAtMarketplace <= 2)
                            {
                                // Keeps the instruction popup from being closed for five seconds
                                // after it opens.
                                Toolkit.DontClosePopupsBefore = DateTime.Now.AddSeconds(5);
                                await Popup("Success!", player.FullName + " has joined your club!" + Environment.NewLine + Environment.NewLine
                                    + "To add him to your line-up:" + Environment.NewLine
                                    + "go to Squad > Roster," + Environment.NewLine
                                    + "click the shirt number you want to give him," + Environment.NewLine
                                    + "and then click his name.");
                            }
                            else
                            {
                                await PopupSuccess("Player signed!");
                            }

                        });
                });
        }



        public async void ViewFoundPlayer(int playerNum)
        {
            var player = GetFoundPlayerNum(playerNum);
            if (player == null) return;

            // Builds the full player view for the scouted player. A transparent background lets
            // the popup's own background show through.
            var stackPlayer = await PlayerViewBuilder.BuildAsync(player, false, false, false, 0, null, null, null, null, null, null, true, true);
            stackPlayer.BgColor(Color.Transparent);

            await Popup(stackPlayer);
        }



        public async void SackAssistant()
        {
            // Null-propagation makes a missing DmAssistant, missing data, or no hired assistant
            // all end in the early return below.
            MyAssistantInfoVm my = _dmAssistant?.AssistantData;

            if (my?.Assistant == null) return;

            // Sacking is refused while the mission finish time, given in UTC ticks, is judged to
            // still lie ahead of server time.
            if (Toolkit.IsServerTimeUtcProbablyInTheFuture(my.MissionFinishTimeUtcTicks))
            {
                await Popup("Mission ongoing", "You cannot sack your assistant while he's on a mission.");
                return;
            }

            // Either occupied slot blocks sacking, so both found players must be signed or
            // discarded first.
            if (my.FoundPlayer != null || my.FoundPlayer2 != null) 
            {
                await Popup("Report waiting", "You must first sign or discard your the player your assistant found");
                return;
            }

            await PopupConfirmationAsync("Sack assistant?",
                "Sack " + my.Assistant.Name + "?", async delegate
                {
                    // Api.SackAssistant is passed as a method group. After success, both the
                    // assistant and the club info are reloaded.
                    await SpinDo(Api.SackAssistant, "Conveying the best of news...", async delegate
                    {
                        await Data.UpdateMyAssistant();
                        await UpdateClubInfo();
                    });
                });
        }


        
        public async void ShowNewScoutMissionDialog()
        {
            // Without an assistant name, no assistant is hired and no dialog opens.
            if (string.IsNullOrEmpty(_dmAssistant?.AssistantName))
            {
                return;
            }

            // These locals are shared state for the dialog. The button delegates and nested
            // functions below capture them, so every press reads and updates the same levels and
            // labels.
            var workHarderLevel = 0;
            // The labels and buttons start as null and are assigned inline inside the layout
            // expression below. They must exist before UpdateLabels first runs, which happens
            // after the layout is built.
            Label lblSingleFindChance = null;
            Label lblDoubleFindChance = null;
            Label lblMissionDuration = null;

            StackLayout tokenCostStack = null;
            Label lblTokenText = null;

            ElroFenNeoButton btnLessHard = null;
            ElroFenNeoButton btnMoreHard = null;
            
            var workFasterLevel = 0;
            ElroFenNeoButton btnLessFast = null;
            ElroFenNeoButton btnMoreFast = null;

            // The cash cost is the assistant's wage, fixed when the dialog opens. Only the token
            // cost changes with the chosen levels.
            var cashCost = _dmAssistant.AssistantWage;

            // Hidden at first; UpdateLabels shows it only when the chosen levels carry a token
            // cost.
            tokenCostStack = StackHorizontal
                .AirLeft()
                .Add(
                    TokenIcon(),
                    lblTokenText = TokenText(0)
                )
                .Hide();

            // The popup has a header, the level controls, a row of predictions, the cost line and
            // a start button. The level grid is visible only once the assistant has at least one
            // double find, so otherwise both levels stay at zero.
            var stackContent = StackVertical.Add(
                BigPopupHeaderLabel("Scouting mission"),
                Label("Task your assistant with scouting for youth players interested in signing with the club")
                    .HorizCenter().TextHorizCenter().AirBelowHuge(),

                Grid(GridLength.Star, GridLength.Star, GridLength.Star)
                    .AddRow()
                    .AddToAllCells(
                        OrangeLabel("Instructions for " + _dmAssistant.AssistantName.FirstWord())
                            .HorizCenter().AirBelowMedium())
                    .AddRow()
                    .Add(btnLessFast = Button("-", async delegate { await AdjustWorkFaster(-1); }, 1500)
                        .NoClickCooldown().FontSize(20).MarginTop(5).MarginBottom(5).HorizCenter())
                    .Add(Label("Work faster")
                        .HorizCenter().VertiCenter())
                    .Add(btnMoreFast = Button("+", async delegate { await AdjustWorkFaster(1); }, 1500).NoClickCooldown()
                        .FontSize(20).MarginTop(5).MarginBottom(5).HorizCenter())
                    .AddAirRow(10)
                    .AddRow()
                    .Add(btnLessHard = Button("-", async delegate { await AdjustWorkHarder(-1); }, 1500).NoClickCooldown()
                        .FontSize(20).MarginTop(5).MarginBottom(5).HorizCenter())
                    .Add(Label("Work harder")
                        .HorizCenter().VertiCenter())
                    .Add(btnMoreHard = Button("+", async delegate { await AdjustWorkHarder(1); }, 1500).NoClickCooldown()
                        .FontSize(20).MarginTop(5).MarginBottom(5).HorizCenter())
                    .AirBelowHuge()
                    .ShowWhen(_dmAssistant.NumScoutingDoubleFinds > 0),

                Grid(GridLength.Star, GridLength.Star, GridLength.Star)
                    .AddRow()
                    .AddToAllCells(
                        OrangeLabel(_dmAssistant.AssistantName.FirstWord().Genitive() + " mission result predictions")
                            .HorizCenter().AirBelowMedium())
                    .AddRow()
                    .Add(lblSingleFindChance = BigHeaderLabel("", new Thickness(0)).White().VertiCenter().AirBelowSmall())
                    .Add(lblDoubleFindChance = BigHeaderLabel("", new Thickness(0)).White().VertiCenter().AirBelowSmall())
                    .Add(lblMissionDuration = BigHeaderLabel("", new Thickness(0)).White().VertiCenter().AirBelowSmall())
                    .AddRow()
                    .Add(VeryLightGrayLabel("1 player")
                        .HorizCenter().TextHorizCenter().VertiStart().Color(ColorLighterGray).MarginTop(-5))
                    .Add(VeryLightGrayLabel("2 players")
                        .HorizCenter().TextHorizCenter().VertiStart().Color(ColorLighterGray).MarginTop(-5))
                    .Add(VeryLightGrayLabel("Duration")
                        .HorizCenter().TextHorizCenter().VertiStart().Color(ColorLighterGray).MarginTop(-5))
                    .AirBelowHuge(),

                StackHorizontal.HorizCenter().Add(
                        CashIcon(),
                        CashText(cashCost),
                        tokenCostStack
                    ).AirAboveSmall().AirBelowSmall(),

                Button("Start mission", async delegate
                {
                    // Closes the dialog first. The token cost is then recomputed from the levels
                    // as they are at the moment of the press and passed with them to
                    // StartScoutingMission, which is not awaited.
                    await Toolkit.CloseLastPopupAsync(closeAll: false);

                    int tokenCost =
                        FormulaService.GetScoutingMissionTokenCost(workHarderLevel, workFasterLevel);

                    StartScoutingMission(cashCost, tokenCost, workHarderLevel, workFasterLevel);
                },1500));


            async Task AdjustWorkHarder(int adjustment)
            {
                // There is no upper limit for the harder level here. Instead, UpdateLabels
                // disables the "+" button once the double find chance reaches 100.
                workHarderLevel = (workHarderLevel + adjustment).AtLeast(0);
                await UpdateLabels();
            }


            async Task AdjustWorkFaster(int adjustment)
            {
                // The faster level stays between 0 and 16, which matches the enabling rule for the
                // faster buttons in UpdateLabels.
                workFasterLevel = (workFasterLevel + adjustment).AtLeast(0).AtMost(16);
                await UpdateLabels();
            }


            async Task UpdateLabels()
            {
                // Repeats the cap of 16 on workFasterLevel, so the formulas below never receive a
                // higher level.
                if (workFasterLevel > 16)
                {
                    workFasterLevel = 16;
                }

                // The single find chance depends on the assistant's find chance and the harder
                // level. The double find chance is derived only from the single one. The token
                // cost uses both levels, and the duration uses the missions run so far plus the
                // faster level.
                var singleFindChance = FormulaService.GetScoutingMissionSingleFindChance(_dmAssistant.AssistantFindChanceMp, workHarderLevel);
                var singleFindChanceText = GetPercentText(singleFindChance);
                var doubleFindChance = FormulaService.GetScoutingMissionDoubleFindChance(singleFindChance);
                var doubleFindChanceText = GetPercentText(doubleFindChance);
                var missionTokenCost = FormulaService.GetScoutingMissionTokenCost(workHarderLevel, workFasterLevel);
                var missionDuration = FormulaService.GetScoutingMissionDurationInMinutes(_dmAssistant.NumScoutingMissionsRun, workFasterLevel);
                
                // The label and button changes are marshalled to the main thread, because this
                // runs both from the button delegates and from the initial call before the popup
                // opens.
                await MainThread.InvokeOnMainThreadAsync(delegate
                {
                    lblSingleFindChance.Text = singleFindChanceText;
                    lblSingleFindChance.Color(GetPercentColor(singleFindChance));

                    lblDoubleFindChance.Text = doubleFindChanceText;
                    lblDoubleFindChance.Color(GetPercentColor(doubleFindChance));

                    // Turns the duration into a relative time by adding it to the current time.
                    // The prefix and postfix are dropped and only the first word is kept for the
                    // compact label.
                    lblMissionDuration.Text = DateTime.Now.AddMinutes(missionDuration)
                        .TimeSinceOrTo(noPrefix: true, noPostfix: true)
                        .FirstWord();

                    if (missionTokenCost > 0)
                    {
                        // Builds a fresh token label only to copy its formatted text into the
                        // label already placed in the cost row.
                        lblTokenText.Text = TokenText(missionTokenCost).Text;
                    }
                    tokenCostStack.ShowWhen(missionTokenCost > 0);

                    // The minus buttons are disabled at level zero. The harder "+" stops at a 100%
                    // double chance and the faster "+" stops at level 16.
                    btnLessHard.EnableWhen(workHarderLevel > 0);
                    btnMoreHard.EnableWhen(doubleFindChance < 100);
                    btnLessFast.EnableWhen(workFasterLevel > 0);
                    btnMoreFast.EnableWhen(workFasterLevel < 16);
                });
            }


            // Colours a chance by quarter: 25 or less is red, up to 50 is white, up to 75 is
            // cream, and anything higher is green. For example, 60 is cream.
            Color GetPercentColor(int percent)
            {
                if (percent <= 25)
                {
                    return ColorRed;
                }

                if (percent <= 50)
                {
                    return ColorWhite;
                }

                if (percent <= 75)
                {
                    return ColorCream;
                }

                return ColorGreen;
            }


            string GetPercentText(int percent)
            {
                // Only the shown text is capped. A raw value of 130 reads "100%", while colour and
                // button rules still use 130.
                return percent.AtMost(100) + "%";
            }

            // Fills the labels and button states once before the popup appears, so it never opens
            // with empty predictions.
            await UpdateLabels();
            
            await Popup(stackContent.ToPopup());
        }


        async void StartScoutingMission(long cashCost, int tokenCost, int workHarderLevel, int workFasterLevel)
        {
            // Repeats the assistant check because this runs later, after the dialog has closed.
            if (string.IsNullOrEmpty(_dmAssistant?.AssistantName))
            {
                return;
            }

            // These local cash and token checks stop obvious shortfalls before the spinner starts.
            // When the token cost is zero, the token balance is never checked.
            if (cashCost > _dmAssistant.AvailableCash)
            {
                await PopupInsufficientCash(cashCost);
                return;
            }

            if (tokenCost > 0 && tokenCost > _dmAssistant.NumTokens)
            {
                await PopupInsufficientTokens(tokenCost);
                return;
            }

            // Every popup is closed before the spinner starts, so the result popups below open on
            // a clean screen.
            await Toolkit.CloseAllPopupsAsync(false);
            Toolkit.ShouldKeepSpinning = true;
            await SpinnerStartAsync("Authorizing mission...");

            var result = await Api.SendAssistantOnScoutMission(workHarderLevel, workFasterLevel);

            // The server can still refuse on wage or tokens, since the local numbers may be out of
            // date. These two codes get specific popups and return before the general result
            // handling.
            if (result.ResultCode == ResultCode.CantAffordScoutMissionSalary)
            {
                await Popup("Insufficent cash", "You cannot currently afford " + _dmAssistant.AssistantName.FirstWord().Genitive() + " mission wage");
                return;
            }

            if (result.ResultCode == ResultCode.NotEnoughTokens)
            {
                await PopupInsufficientTokens(tokenCost);
                return;
            }

            // Only when ContinueWithAsync reports success are the assistant and club reloaded. The
            // completion notification is then considered using the newly loaded mission data.
            if (await ContinueWithAsync(result, vibrateOnSuccess: true))
            {
                await Data.UpdateMyAssistant();
                await UpdateClubInfo();
                App.Notif.ConsiderNotifyingScoutingMissionComplete();
                await Popup("Mission accepted", _dmAssistant.AssistantName.FirstWord() + " will do his best!");
            }
        }



        //
        //  2. Sponsor deals
        //
        public async void ClaimSponsorshipBonus()
        {
            // Set before the spinner starts, like the other API flows here.
            Toolkit.ShouldKeepSpinning = true;

            await SpinnerStartAsync("Claiming...");

            var result = await Api.ClaimSponsorDealBonus();

            // A successful claim can change the daily challenge, the sponsor deal and cash, so all
            // three are reloaded before the result is shown.
            if (await ContinueWithAsync(result, vibrateOnSuccess: true))
            {
                await Data.UpdateDailyChallengeInfo();
                await Data.UpdateMySponsorDeal();

                await UpdateClubInfo();

                // The message depends on which rewards are positive: both, cash only, or tokens
                // only.
                if (result.CashRewardClaimed > 0 && result.TokenRewardClaimed > 0)
                {
                    await PopupSuccess($"Claimed {result.CashRewardClaimed.ShortNum()} and {result.TokenRewardClaimed.NiceNumber()} tokens");
                }
                else if (result.CashRewardClaimed > 0)
                {
                    await PopupSuccess($"Claimed {result.CashRewardClaimed.ShortNum()}");
                }
                else if (result.TokenRewardClaimed > 0)
                {
                    await PopupSuccess("Claimed " + result.TokenRewardClaimed.NiceNumber() + " tokens");
                }
                else
                {
                    // With nothing claimed, no success popup follows, so the flag is lowered and
                    // the spinner stopped here directly.
                    Toolkit.ShouldKeepSpinning = false;
                    await SpinnerStopAsync();
                }
            }
        }



        public async void TerminateSponsorshipContract()
        {
            // Ending the contract changes sponsor, daily challenge and assistant data, so all
            // three are reloaded before the topmost popup closes.
            await PopupConfirmationAsync("Terminate contract?",
                "Your current sponsorship contract will be terminated." + Environment.NewLine + Environment.NewLine + "A new contract may then be signed.",
                async delegate
                {
                    await SpinDo(delegate { return Api.TerminateSponsorshipContract(); },
                        "Terminating...",
                        async delegate
                        {
                            await Data.UpdateDailyChallengeInfo();
                            await Data.UpdateMySponsorDeal();
                            await Data.UpdateMyAssistant();
                            await UpdateClubInfo();
                            await Toolkit.CloseLastPopupAsync(closeAll: false);
                        });
                });
        }



        public async void PresentSponsorDeals()
        {
            // Returns quietly when there is no assistant, its name is null, or its name is empty,
            // because "!= true" treats a null result like false.
            if (_dmAssistant?.AssistantName?.IsNotEmpty() != true) return;

            // Nothing is offered until the daily challenge info has arrived.
            if (!_dmAssistant.HasReceivedDailyChallengeInfo) return;

            Toolkit.ShouldKeepSpinning = true;

            // Stored before the request so that DelayUntilUtc below measures the negotiation
            // spinner's time from this point, not from when the response arrives.
            var endDate = DateTime.UtcNow.AddSeconds(2);

            await SpinnerStartAsync(_dmAssistant.AssistantName.FirstWord() + " is negotiating deals...");
            
            var presentedDeals = await App.Api.PresentSponsorDeals();

            if (await ContinueWithAsync(presentedDeals, vibrateOnSuccess: true))
            {
                var stackDeals = StackVertical.Add(
                    BigHeaderLabel("Available contracts")
                );

                // The quest percentages become multipliers. For example, a raw value of 20 gives
                // 1.2, so a 50,000 signing payment is shown as 60,000 next to "(50K + 20%)".
                double dealBonusPctRaw = _dmAssistant.QuestAccumulatedCashPct;
                var dealBonusPct = 1d + dealBonusPctRaw * 0.01;

                var tokenBonusPctRaw = _dmAssistant.QuestAccumulatedTokenPct;
                var tokenBonusPct = 1d + tokenBonusPctRaw * 0.01;

                // When Deals is null, it is treated as an empty list, and the popup then holds
                // only the header and the close button.
                foreach (var deal in presentedDeals.Deals ?? new List<SponsorDealVm>())
                {
                    // Listing stops at the first deal whose Id has no entry in DealNames. The
                    // break also skips any deals after it.
                    if (deal.Id >= SharedConsts.Sponsor.DealNames.Length)
                    {
                        break;
                    }

                    var dealName = SharedConsts.Sponsor.DealNames[deal.Id];

                    // Durations of 7 and 14 days get fixed wording. Any other length is written as
                    // a relative time from the current time.
                    var contractDuration = deal.DealDurationInDays switch
                    {
                        7 => "1 week",
                        14 => "2 weeks",
                        _ => DateTime.Now.AddDays(deal.DealDurationInDays).TimeSinceOrTo(true, false)
                    };

                    // The auto-width first column holds the icon and amount, and the star column
                    // takes the remaining width for the bonus breakdown.
                    var grid = Grid(GridLength.Auto, GridLength.Star);

                    var stackDeal = StackVertical.Add(
                        Label("Contract lasts for " + contractDuration).AirBelowBig(),
                        grid
                    );

                    grid.AddRow().AddToAllCells(
                        Label("Cash on sign", bold: true));
                    
                    // With a positive cash bonus, the row shows the boosted amount and the base
                    // value plus the percentage. Otherwise a single cell spans both columns. The
                    // same pattern is repeated for cash per win and the bonus payment.
                    if (dealBonusPctRaw > 0d)
                    {
                        var bonusCashOnSign =
                            Convert.ToInt32(dealBonusPct * deal.CashOnSignDeal);

                        grid.AddRow().Add(
                            CashIconStack(bonusCashOnSign).AirRight()).Add(
                            StackHorizontal.Add(
                                Label("(").AirLeftSmall(),
                                Label(deal.CashOnSignDeal.ShortNum()),
                                Label(" + "),
                                GreenLabel($"{dealBonusPctRaw}%"),
                                Label(")")
                            )
                        );
                    }
                    else
                    {
                        grid.AddRow().AddToAllCells(
                            CashIconStack(deal.CashOnSignDeal));
                    }

                    grid.AddAirRow(15).AddRow().AddToAllCells(
                        Label("Cash per win", bold: true));

                    if (dealBonusPctRaw > 0d)
                    {
                        var bonusCashPerWin =
                            Convert.ToInt32(dealBonusPct * deal.CashPerWin);

                        grid.AddRow().Add(
                            CashIconStack(bonusCashPerWin).AirRight()).Add(
                            StackHorizontal.Add(
                                Label("(").AirLeftSmall(),
                                Label(deal.CashPerWin.ShortNum()),
                                Label(" + "),
                                GreenLabel($"{dealBonusPctRaw}%"),
                                Label(")")
                            )
                        );
                    }
                    else
                    {
                        grid.AddRow().AddToAllCells(
                            CashIconStack(deal.CashPerWin));
                    }

                    grid.AddAirRow(15).AddRow().AddToAllCells(
                        Label("Bonus", bold: true));
                    // A contract without a bonus gets one line and no requirement list.
                    if (!deal.HasBonus)
                    {
                        grid.AddRow().AddToAllCells(
                            Label("This contract does not offer a bonus"));
                    }
                    else
                    {
                        if (dealBonusPctRaw > 0d)
                        {
                            var bonusCashOnBonus =
                                Convert.ToInt32(Math.Min(2000000000, dealBonusPct * deal.CashOnBonusAchieved));

                            grid.AddRow().Add(
                                CashIconStack(bonusCashOnBonus).AirRight()).Add(
                                StackHorizontal.Add(
                                    Label("(").AirLeftSmall(),
                                    Label(deal.CashOnBonusAchieved.ShortNum()),
                                    Label(" + "),
                                    GreenLabel($"{dealBonusPctRaw}%"),
                                    Label(")")
                                )
                            );
                        }
                        else
                        {
                            grid.AddRow().AddToAllCells(
                                CashIconStack(deal.CashOnBonusAchieved));
                        }

                        // The token reward row appears only for a positive reward, and it is
                        // scaled by the separate token percentage rather than the cash one.
                        if (deal.TokensOnBonusAchieved > 0)
                        {
                            grid.AddAirRow(2);

                            if (tokenBonusPctRaw > 0)
                            {
                                var bonusTokens =
                                    Convert.ToInt32(tokenBonusPct * deal.TokensOnBonusAchieved);

                                grid.AddRow().Add(
                                    TokenIconStack(bonusTokens).AirRightSmall()).Add(
                                    StackHorizontal.Add(
                                        Label("(").AirLeftSmall(),
                                        Label(deal.TokensOnBonusAchieved.ShortNum()),
                                        Label(" + "),
                                        GreenLabel($"{tokenBonusPctRaw}%"),
                                        Label(")")
                                    )
                                );
                            }
                            else
                            {
                                grid.AddRow().AddToAllCells(
                                    TokenIconStack(deal.TokensOnBonusAchieved));
                            }
                        }

                        grid.AddAirRow(15);

                        stackDeal.Add(
                            Label("Bonus requirements", bold: true)
                        );

                        // Each requirement is listed only when it is set. Wins and goals count
                        // only when positive; goal difference uses the NoGoalDiffRequirement
                        // sentinel, since zero or negative values may be real targets.
                        if (deal.BonusRequirementNumWins > 0)
                        {
                            stackDeal.Add(
                                StackHorizontal.Add(
                                    BulletPoint(),
                                    Label("Secure " + deal.BonusRequirementNumWins.NiceNumber() + " league match wins").AirLeftSmall()
                                )
                            );
                        }

                        if (deal.BonusRequirementNumGoals > 0)
                        {
                            stackDeal.Add(
                                StackHorizontal.Add(
                                    BulletPoint(),
                                    Label("Score " + deal.BonusRequirementNumGoals.NiceNumber() + " goals in league matches").AirLeftSmall()
                                )
                            );
                        }

                        if (deal.BonusRequirementGoalDiff != SharedConsts.Sponsor.NoGoalDiffRequirement)
                        {
                            var text = "Goals scored minus conceded at least " + deal.BonusRequirementGoalDiff.NiceNumber();
                            stackDeal.Add(
                                StackHorizontal.Add(
                                    BulletPoint(),
                                    Label(text).AirLeftSmall()
                                )
                            );
                        }

                        stackDeal.Add(
                            Air,
                            Label("Requirements must be met before contract expiry in order to claim the bonus")
                        );
                    }

                    stackDeal.Add(

                        Button("Sign this contract", async delegate
                        {
                            // Since C# 5, each foreach iteration captures its own deal, so every
                            // button signs the deal it was built with, using that deal's name and
                            // duration text.
                            await SignSponsorDeal(deal.Id, dealName, contractDuration);
                        }, 1500).AirAboveBig()
                    );

                    stackDeals.Add(
                        BoxHeader($"Contract: {dealName}"),
                        stackDeal.ToSmoothFrame().AirBelowHuge()
                    );
                }

                stackDeals.Add(
                    Button("Close popup", delegate
                    {
                        Toolkit.CloseLastPopupAsync(closeAll: false);
                    }, 1500).AirAboveBig()
                );

                // The popup appears only after the time set in endDate, and the spinner is stopped
                // by hand just before it, so the spinner does not run on under the list.
                await DelayUntilUtc(endDate);

                Toolkit.ShouldKeepSpinning = false;
                await SpinnerStopAsync();
                await Popup(stackDeals.ToPopup());
            }
        }



        async Task SignSponsorDeal(int dealId, string dealName, string contractDuration)
        {
            // Confirmation repeats the duration text shown in the list, so the player sees how
            // long they are bound before signing.
            await PopupConfirmationAsync(dealName,
                "You will be bound by this contract for " + contractDuration + Environment.NewLine + Environment.NewLine + "Sign contract?",
                async delegate
                {
                    Toolkit.ShouldKeepSpinning = true;

                    await SpinnerStartAsync("Grabbing pen...");

                    var result = await Api.SignSponsorDeal(dealId);

                    // On success, the data is reloaded and the topmost popup closed before the
                    // result shows. A positive signing payment gets its own message naming the
                    // amount.
                    if (await ContinueWithAsync(result, vibrateOnSuccess: true))
                    {
                        await Data.UpdateDailyChallengeInfo();
                        await Data.UpdateMySponsorDeal();
                        
                        await UpdateClubInfo();

                        await Toolkit.CloseLastPopupAsync(closeAll: false);

                        if (result.CashReceivedOnSigning > 0)
                        {
                            await Popup("Contract signed!", "You received a " + result.CashReceivedOnSigning.ShortNum() + " signing bonus.");
                        }
                        else
                        {
                            await PopupSuccess("Contract signed!");
                        }
                    }
                });
        }
    }
}
