/*
 * Builds the Xamarin.Forms views for a club's assistant, sponsorship contract and scouting report,
 * plus a popup listing assistants for hire. Almost every label, link and section reads its text or
 * visibility from one DmAssistant by property name, so that object's flags and texts decide what
 * appears. All five public view builders wrap their section in a container whose visibility
 * follows one DmAssistant flag, and they route taps to the AssistantActions passed in. Only the
 * hire popup fetches data itself: PopupAssistantsForHireStackAsync queries the API, and the
 * "Assistant list" link in the assistant's main info also opens it. CreateAboutAssistantsInfoStack
 * supplies the explanatory text shared by the hire section and the assistant header.
 */
using Sidelines.App.Domain.Controls;
using Sidelines.App.DisplayManager.Club;
using Sidelines.App.DisplayManagerActions.Club;
using Sidelines.App.Page.Base;
using System;
using System.Linq;
using Xamarin.Forms;
using Sidelines.App.Domain;
using Sidelines.App.Extensions;
using Sidelines.ViewModels;

namespace Sidelines.App.DisplayManagerUiCreator.Club
{
    /// <summary>
    /// A content page subclass used here as a factory of views; the two false arguments are passed
    /// unchanged to the base constructor.
    /// </summary>
    public class AssistantUiCreator : ElroFenContentPage
    {
        /// <summary>
        /// The single state object every MapText and MapVisible call in this class binds to; the
        /// constructor stores it and nothing here replaces it.
        /// </summary>
        private readonly DmAssistant _dmAssistant;

        public AssistantUiCreator(DmAssistant dmAssistant) : base(false, false)
        {
            _dmAssistant = dmAssistant;
        }

        /// <summary>
        /// Fetches the assistant list and shows it in one popup, cheapest hiring cost first, with
        /// either an eligibility note or an optional hire button per entry. bigHeader is the
        /// popup's title; addHireButton is false when opened from the assistant's own info links,
        /// so that list is view-only.
        /// </summary>
        public async System.Threading.Tasks.Task PopupAssistantsForHireStackAsync(AssistantActions actions, bool addHireButton, string bigHeader)
        {
            // A DivisionId of 0 or below ends the call with no popup and no API request.
            if (_dmAssistant.DivisionId < 1)
            {
                return;
            }

            var listEntries = await Api.GetAssistantList();
            // A failed result code, a null list and an empty list all end the same way: a one-line
            // apology popup and an early return, so the loop below never sees an empty list.
            if (listEntries.ResultCode != Sidelines.Shared.ResultCode.Success || listEntries.Assistants == null || !listEntries.Assistants.HasItems())
            {
                await Popup(StackVertical.Add(new View[]
                {
                    Label("Unable to retrieve Assistant data at this time. Please try again later!")
                }).ToPopup());
                return;
            }

            var stack = StackVertical
                .HorizFillExp()
                .Add(BigHeaderLabel(bigHeader));

            // Ordering by Value puts the lowest hiring cost at the top; Value is the same number
            // the card shows as "Hiring cost".
            foreach (var assistant in listEntries.Assistants.OrderBy(a => a.Value))
            {
                // The card is built with its hiring cost row included; the hire button or
                // eligibility note is appended below it in the same outer stack.
                var infoCard = CreateAssistantInfoCard(assistant, true);
                var outerFrameStack = StackVertical
                    .Add(infoCard);

                if (assistant.MinDivisionIdToHire < _dmAssistant.DivisionId)
                {
                    outerFrameStack.Add(new View[]
                    {
                        InfoLabel(
                            $"I'll work for teams in division {assistant.MinDivisionIdToHire}{(assistant.MinDivisionIdToHire > 1 ? " or higher" : string.Empty)}", textColor: Styling.ColorRed, iconName: "comment-dots")
                            .AirAboveBig()
                    });
                }
                else if (addHireButton)
                {
                    // Red text marks an assistant whose Value exceeds AvailableCash, e.g. Value
                    // 5000 against cash 4000; the button is still added and still calls
                    // HireAssistant, only its colour changes.
                    Color how = assistant.Value > _dmAssistant.AvailableCash ? Styling.ColorRed : Styling.LinkColor;
                    // The lambda captures the foreach variable, which C# scopes to each iteration,
                    // so each button hires the assistant of its own card.
                    outerFrameStack.Add(Button("Hire " + assistant.Name, () =>
                        {
                            actions.HireAssistant(assistant.Id, assistant.Name, assistant.Value);
                        }, 1500)
                        .SetTextColor(how)
                        .AirAboveBig());
                }

                // Each assistant gets a box header with its name followed by the framed card, with
                // extra space below to separate consecutive entries.
                stack.Add(new View[]
                {
                    BoxHeader(assistant.Name),
                    outerFrameStack.ToSmoothFrame(sizeRequestWidth:2).AirBelowBig()
                });
            }

            // The close button starts CloseLastPopupAsync without awaiting it inside the lambda.
            stack.Add(Button("Close popup", () => Toolkit.CloseLastPopupAsync(), 1500).AirAboveBig());
            await Popup(stack.ToPopup());
        }

        /// <summary>
        /// Builds the grid for the club's current assistant, the live counterpart of
        /// CreateAssistantInfoCard: the same four labelled rows, but each value label follows a
        /// DmAssistant property instead of fixed text. nameof supplies the property names, so
        /// renaming a property on DmAssistant breaks the build rather than silently leaving a label
        /// empty.
        /// </summary>
        private ElroFenGrid CreateMyAssistantMainInfo(AssistantActions actions)
        {
            // CashIconMvm returns the icon container and hands back its inner label through the
            // out parameter, so the label can be bound while the container goes into the grid.
            var cashIconMvm = CashIconMvm(out var missionWageLabel);
            missionWageLabel.Smaller().MapText(nameof(_dmAssistant.AssistantMissionWageText), _dmAssistant);

            // The status row's text and its icon are bound to separate properties, so both can
            // change without rebuilding the grid.
            var statusGrid = InfoLabelMvm(out var statusLabel, out var statusIconLabel, "info-circle");
            statusLabel.MapText(nameof(_dmAssistant.AssistantCurrentStatusText), _dmAssistant);
            statusIconLabel.MapText(nameof(_dmAssistant.AssistantCurrentStatusIcon), _dmAssistant);

            // Two link sets sit in one row: Sack, Scouting mission and Assistant list with
            // separators appear under HasPlayedAnyGames, and "Send on scouting mission" appears
            // under HasNotPlayedAnyGames. The whole row is additionally gated by
            // ShouldShowAssistantActions.
            var actionsStack = StackHorizontal.HorizCenter()
                .Add(new View[]
                {
                    ElroFenLink("Sack", actions.SackAssistant)
                        .MapVisible(nameof(_dmAssistant.HasPlayedAnyGames), _dmAssistant),
                    Separator()
                        .MapVisible(nameof(_dmAssistant.HasPlayedAnyGames), _dmAssistant),
                    ElroFenLink("Scouting mission", actions.ShowNewScoutMissionDialog)
                        .MapVisible(nameof(_dmAssistant.HasPlayedAnyGames), _dmAssistant),
                    Separator()
                        .MapVisible(nameof(_dmAssistant.HasPlayedAnyGames), _dmAssistant),
                    ElroFenLink("Assistant list", () =>
                        {
                            // PopupAssistantsForHireStackAsync is invoked here, so its work starts
                            // when the link is tapped and SpinDo receives the already started task
                            // along with the waiting message.
                            SpinDo(
                                "Querying assistant database...",
                                PopupAssistantsForHireStackAsync(
                                    actions,
                                    addHireButton: false,
                                    bigHeader: "Assistants"
                                )
                            );
                        })
                    .MapVisible(nameof(_dmAssistant.HasPlayedAnyGames), _dmAssistant),
                    ElroFenLink("Send on scouting mission", actions.ShowNewScoutMissionDialog)
                        .MapVisible(nameof(_dmAssistant.HasNotPlayedAnyGames), _dmAssistant),
                }).MapVisible(nameof(_dmAssistant.ShouldShowAssistantActions), _dmAssistant);

            // Three columns: label, value and an auto-sized third column that holds the large
            // icon, added with explicit position arguments instead of taking the next cell. The
            // last two rows use AddToAllCells so the status and the action links each get a whole
            // row.
            return Grid(GridLength.Auto, GridLength.Star, GridLength.Auto)
                        .AddRow()
                            .Add(Label("Experience lvl", null, false, default, true).AirRightMedium())
                            .Add(Label().MapText(nameof(_dmAssistant.AssistantRareChanceName), _dmAssistant))
                            .Add(0, 2, CreamLabel("user-tie").FaSolid().FontSize(75).HorizEnd().VertiStart().AirRightTiny().AirAboveTiny(), 1, 4)
                        .AddRow()
                            .Add(Label("Determination", null, false, default, true).AirRightMedium())
                            .Add(Label().MapText(nameof(_dmAssistant.AssistantFindChanceName), _dmAssistant))
                        .AddRow()
                            .Add(Label("Negotiating skill", null, false, default, true).AirRightMedium())
                            .Add(Label().MapText(nameof(_dmAssistant.AssistantNegotiationSkillText), _dmAssistant))
                        .AddRow()
                            .Add(Label("Mission wage", null, false, default, true).AirRightMedium())
                            .Add(cashIconMvm)
                        .AddRow()
                            .AddToAllCells(statusGrid
                                .HorizCenter()
                                .AirAboveHuge())
                        .AddRow()
                            .AddToAllCells(actionsStack.AirAbove());
        }

        /// <summary>
        /// Builds the fixed-text card for one entry of the hire list from the AssistantEntryVm
        /// snapshot, so it does not change after the popup is shown. With addHiringCost set, a
        /// fifth row shows Value as the hiring cost, with a Placeholder in the third column.
        /// </summary>
        private ElroFenGrid CreateAssistantInfoCard(AssistantEntryVm assistant, bool addHiringCost)
        {
            var infoCard = Grid(GridLength.Auto, GridLength.Star, GridLength.Auto)
                            .AddRow()
                                .Add(Label("Experience lvl", null, false, default, true).AirRightMedium())
                                .Add(Label(assistant.RareChanceName))
                                .Add(0, 2, CreamLabel("user-tie").FaSolid().FontSize(75).HorizEnd().VertiStart().AirRightTiny().AirAboveTiny(), 1, 4)
                            .AddRow()
                                .Add(Label("Determination", null, false, default, true).AirRightMedium())
                                .Add(Label(assistant.FindChanceName))
                            .AddRow()
                                .Add(Label("Negotiating skill", null, false, default, true).AirRightMedium())
                                .Add(Label(assistant.NegotiatingSkill.NiceNumber()))
                            .AddRow()
                                .Add(Label("Mission wage", null, false, default, true).AirRightMedium())
                                .Add(CashIconStack(assistant.Salary));

            // The hiring cost cells carry AirAbove, spacing this row away from the mission wage
            // row.
            if (addHiringCost)
            {
                infoCard.AddRow()
                    .Add(Label("Hiring cost", null, false, default, true).AirAbove().AirRightMedium())
                    .Add(CashIconStack(assistant.Value).AirAbove())
                    .Add(Placeholder);
            }

            return infoCard;
        }

        /// <summary>
        /// Offers sponsorship deals when ShouldShowNoSponsorshipStack is set; the button hands the
        /// choice to PresentSponsorDeals.
        /// </summary>
        public View NoSponsorshipStack(AssistantActions actions)
        {
            return StackVertical
                .AirAboveHuge()
                .Add(new View[]
            {
                BoxHeader("Club sponsorship"),
                StackVertical.Add(new View[]
                {
                    CreamLabel("You've unlocked sponsorship contracts!").AirAboveTiny().FullHorizCenter(),
                    Button("Select a contract", actions.PresentSponsorDeals, 1500).AirAboveBig(),
                })
                .ToSmoothFrame(sizeRequestWidth:2),
            })
            .MapVisible(nameof(_dmAssistant.ShouldShowNoSponsorshipStack), _dmAssistant);
        }

        /// <summary>
        /// Builds every row any contract state could need up front and lets DmAssistant flags hide
        /// the ones that don't apply. The three "Bonus" rows each follow their own flag (cash,
        /// token, none). Each requirement row pairs a checked and an empty checkmark driven by its
        /// Met and NotMet flags. "Requirements met!" and the "Claim bonus!" button share
        /// ContractCanClaimBonus.
        /// </summary>
        public View CreateSponsorshipStack(AssistantActions actions)
        {
            // The three cash or token containers are created first so their inner labels can be
            // bound before the containers are placed in the grid.
            var perWinCashIconStack = CashIconMvm(out var perWinCashLabel);
            perWinCashLabel.Smaller().MapText(nameof(_dmAssistant.ContractCashPerWinText), _dmAssistant);

            var bonusCashIconStack = CashIconMvm(out var bonusCashLabel);
            bonusCashLabel.Smaller().MapText(nameof(_dmAssistant.ContractCashBonusText), _dmAssistant);

            var bonusTokenIconStack = TokenIconMvm(out var bonusTokenLabel);
            bonusTokenLabel.Smaller().MapText(nameof(_dmAssistant.ContractTokenBonusText), _dmAssistant);

            // The status row's label starts as an empty string and takes its text from
            // ContractStatusPrefix, and its value's colour follows ContractStatusColor. The
            // Terminable label and its date stack are gated separately by the same flag;
            // AddAirRow(20) adds a spacer row before the money rows.
            return StackVertical.AirAboveHuge().Add(new View[]
            {
                BoxHeader("Club sponsorship"),
                
                StackVertical.Add(new View[]
                {
                    Grid(GridLength.Auto, GridLength.Star)
                        .AddRow()
                            .Add(Label("Contract", null, false, default, true).AirRightMedium())
                            .Add(CreamLabel().MapText(nameof(_dmAssistant.ContractName), _dmAssistant))
                        .AddRow()
                            .Add(Label("", null, false, default, true).MapText(nameof(_dmAssistant.ContractStatusPrefix), _dmAssistant).AirRightMedium())
                            .Add(Label().MapText(nameof(_dmAssistant.ContractStatusValue), _dmAssistant).MapColor(nameof(_dmAssistant.ContractStatusColor), _dmAssistant))
                        .AddRow()
                            .Add(Label("Terminable", null, false, default, true).AirRightMedium().MapVisible(nameof(_dmAssistant.ShouldShowTerminableLine), _dmAssistant))
                            .Add(StackHorizontal.Add(new View[]
                                {
                                    Label().MapText(nameof(_dmAssistant.TerminableDateText), _dmAssistant),
                                    MoreInfoLinkSmall(App.Page.HomeTabLeague.ShowMoreInfoSponsorshipHaste).AirLeftSmall()
                                })
                                .MapVisible(nameof(this._dmAssistant.ShouldShowTerminableLine), this._dmAssistant))
                        .AddAirRow(20)
                        .AddRow()
                            .Add(Label("Per win", null, false, default, true).AirRightMedium())
                            .Add(perWinCashIconStack)
                        .AddRow()
                            .Add(Label("Bonus", null, false, default, true).AirRightMedium().MapVisible(nameof(_dmAssistant.ContractHasCashBonus), _dmAssistant))
                            .Add(bonusCashIconStack.MapVisible(nameof(_dmAssistant.ContractHasCashBonus), _dmAssistant))
                        .AddRow()
                            .Add(Label("Bonus", null, false, default, true).AirRightMedium().MapVisible(nameof(_dmAssistant.ContractHasTokenBonus), _dmAssistant))
                            .Add(bonusTokenIconStack.MapVisible(nameof(_dmAssistant.ContractHasTokenBonus), _dmAssistant))
                        .AddRow()
                            .Add(Label("Bonus", null, false, default, true).AirRightMedium().MapVisible(nameof(_dmAssistant.ContractHasNoBonus), _dmAssistant))
                            .Add(Label("This contract has no bonus").MapVisible(nameof(_dmAssistant.ContractHasNoBonus), _dmAssistant))
                        .AddRow()
                            .AddToAllCells(Label("In order to claim this bonus, the requirements below must be met before contract expiry.")
                                .AirAboveMedium()
                                .MapVisible(nameof(_dmAssistant.ContractCanKeepWorkingToGetBonus), _dmAssistant))
                        .AddRow()
                            .AddToAllCells(Label("Bonus requirements", null, false, default, true).AirAboveMedium().MapVisible(nameof(_dmAssistant.ContractHasBonus), _dmAssistant))
                        .AddRow()
                            .AddToAllCells(StackHorizontal.Add(new View[]
                            {
                                CheckedCheckmark().MapVisible(nameof(_dmAssistant.ContractIsBonusReqWinsMet), _dmAssistant),
                                EmptyCheckmark().MapVisible(nameof(_dmAssistant.ContractIsBonusReqWinsNotMet), _dmAssistant),
                                Label().MapText(nameof(_dmAssistant.ContractBonusWinsRequirementStatusText), _dmAssistant)
                            }).MapVisible(nameof(_dmAssistant.ContractBonusRequiresWins), _dmAssistant))
                        .AddRow()
                            .AddToAllCells(StackHorizontal.Add(new View[]
                            {
                                CheckedCheckmark().MapVisible(nameof(_dmAssistant.ContractIsBonusReqGoalsMet), _dmAssistant),
                                EmptyCheckmark().MapVisible(nameof(_dmAssistant.ContractIsBonusReqGoalsNotMet), _dmAssistant),
                                Label().MapText(nameof(_dmAssistant.ContractBonusGoalsRequirementStatusText), _dmAssistant)
                            }).MapVisible(nameof(_dmAssistant.ContractBonusRequiresGoals), _dmAssistant))
                        .AddRow()
                            .AddToAllCells(StackHorizontal.Add(new View[]
                            {
                                CheckedCheckmark().MapVisible(nameof(_dmAssistant.ContractIsBonusReqGoalDiffMet), _dmAssistant),
                                EmptyCheckmark().MapVisible(nameof(_dmAssistant.ContractIsBonusReqGoalDiffNotMet), _dmAssistant),
                                Label().MapText(nameof(_dmAssistant.ContractBonusGoalDiffRequirementStatusText), _dmAssistant)
                            }).MapVisible(nameof(_dmAssistant.ContractBonusRequiresGoalDiff), _dmAssistant))
                        .AddRow()
                            .AddToAllCells(GreenLabel("Requirements met!").AirAbove().MapVisible(nameof(_dmAssistant.ContractCanClaimBonus), _dmAssistant))
                        .AddRow()
                            .AddToAllCells(RedLabel("Bonus requirements were not met in time.").AirAbove().MapVisible(nameof(_dmAssistant.ContractBonusWasNotMetInTime), _dmAssistant))
                        .AddRow()
                            .AddToAllCells(Button("Claim bonus!", actions.ClaimSponsorshipBonus, 1500)
                                .AirAbove()
                                .MapVisible(nameof(_dmAssistant.ContractCanClaimBonus), _dmAssistant))
                        .AddRow()
                            .AddToAllCells(StackHorizontal.Add(new View[]
                            {
                                CheckedCheckmark(),
                                Label("Bonus claimed!").Color(Styling.ColorGreen)
                            }).MapVisible(nameof(_dmAssistant.ContractHasClaimedBonus), _dmAssistant))
                        .AddRow()
                            .AddToAllCells(Button("Sign a new contract", actions.PresentSponsorDeals, 1500)
                                .AirAboveBig()
                                .MapVisible(nameof(_dmAssistant.CanRequestNewContract), _dmAssistant))
                        .AddRow()
                            .AddToAllCells(Button("Terminate contract", actions.TerminateSponsorshipContract, 1500)
                                .AirAboveBig()
                                .MapVisible(nameof(_dmAssistant.ShouldShowTerminateSponsorshipContractButton), _dmAssistant))
                })
                .ToSmoothFrame(sizeRequestWidth:2)
            })
            .MapVisible(nameof(_dmAssistant.ShouldShowExistingSponsorshipContractStack), _dmAssistant);
        }

        /// <summary>
        /// Holds three alternative layouts for found players, each with its own flag: only player
        /// 1, only player 2, or both side by side. The two-column grid repeats
        /// CreateFoundPlayerGrid's rows for players 1 and 2 in separate columns, so layout changes
        /// must be made in both places.
        /// </summary>
        public View CreateScoutingReportStack(AssistantActions actions)
        {
            // The green report text is bound above all three layouts, so it shows whenever
            // ShouldShowScoutingReportStack is set.
            var stack = StackVertical.AirAboveHuge().Add(new View[]
                {
                    BoxHeader("Scouting mission report"),
                    StackVertical.Add(new View[]
                    {
                        GreenLabel().FullHorizCenter().MapText(nameof(_dmAssistant.ScoutingReportText), _dmAssistant).AirAboveTiny().AirBelowMedium(),
                        CreateFoundPlayerGrid(actions, nameof(_dmAssistant.FoundPlayer1Name), nameof(_dmAssistant.FoundPlayer1PositionNameAndRatingRichText), 1).MapVisible(nameof(_dmAssistant.HasOnlyPlayerOneReadyForSigning), _dmAssistant),
                        CreateFoundPlayerGrid(actions, nameof(_dmAssistant.FoundPlayer2Name), nameof(_dmAssistant.FoundPlayer2PositionNameAndRatingRichText), 2).MapVisible(nameof(_dmAssistant.HasOnlyPlayerTwoReadyForSigning), _dmAssistant),
                        Grid(GridLength.Star, GridLength.Star)
                            .AddRow()
                                .Add(OrangeHeaderLabel().MapText(nameof(_dmAssistant.FoundPlayer1Name), _dmAssistant).HorizCenter().TailTruncate())
                                .Add(OrangeHeaderLabel().MapText(nameof(_dmAssistant.FoundPlayer2Name), _dmAssistant).HorizCenter().TailTruncate())
                            .AddRow()
                                .Add(Label().MapFormattedText(nameof(_dmAssistant.FoundPlayer1PositionNameAndRatingRichText), _dmAssistant).HorizCenter())
                                .Add(Label().MapFormattedText(nameof(_dmAssistant.FoundPlayer2PositionNameAndRatingRichText), _dmAssistant).HorizCenter())
                            .AddAirRow(10)
                            .AddRow()
                                .Add(LinkMenu(new System.Collections.Generic.List<string> { "View", "Sign", "Reject" }, new System.Collections.Generic.List<Action> { () => actions.ViewFoundPlayer(1), () => actions.SignFoundPlayer(1), () => actions.RejectFoundPlayer(1) }, false))
                                .Add(LinkMenu(new System.Collections.Generic.List<string> { "View", "Sign", "Reject" }, new System.Collections.Generic.List<Action> { () => actions.ViewFoundPlayer(2), () => actions.SignFoundPlayer(2), () => actions.RejectFoundPlayer(2) }, false))
                            .MapVisible(nameof(_dmAssistant.HasBothPlayersReadyForSigning), _dmAssistant)
                    })
                    .ToSmoothFrame(sizeRequestWidth: 2, hasShadow: false)
                }).MapVisible(nameof(_dmAssistant.ShouldShowScoutingReportStack), _dmAssistant);
            return stack;
        }

        /// <summary>
        /// Takes property names as strings so one builder serves either found player; playerNum is
        /// captured by the View, Sign and Reject lambdas, so 2 routes all three actions to the
        /// second player.
        /// </summary>
        private ElroFenGrid CreateFoundPlayerGrid(AssistantActions actions, string nameProp, string posAndRatingProp, int playerNum)
        {
            return Grid(GridLength.Star)
                    .AddRow()
                        .Add(OrangeHeaderLabel().MapText(nameProp, _dmAssistant).HorizCenter().TailTruncate())
                    .AddRow()
                        .Add(Label().MapFormattedText(posAndRatingProp, _dmAssistant).HorizCenter())
                    .AddAirRow(10)
                    .AddRow()
                        .Add(LinkMenu(new System.Collections.Generic.List<string> { "View", "Sign", "Reject" }, new System.Collections.Generic.List<Action> { () => actions.ViewFoundPlayer(playerNum), () => actions.SignFoundPlayer(playerNum), () => actions.RejectFoundPlayer(playerNum) }, false));
        }

        /// <summary>
        /// Combines a header bound to AssistantName with the framed main info grid, all hidden
        /// unless ShouldShowMyAssistantStack is set.
        /// </summary>
        public View CreateMyAssistantStack(AssistantActions actions)
        {
            // The more-info content is passed as a lambda rather than a built view, with the skill
            // text visible from the start (false) and titled "Assistants".
            var moreInfoLink = MoreInfoLink(() => CreateAboutAssistantsInfoStack(_dmAssistant, false, "Assistants"), null);

            var headerBox = BoxHeaderMvm(out var nameLabel, moreInfoLink);
            nameLabel.MapText(nameof(_dmAssistant.AssistantName), _dmAssistant);

            var stack = StackVertical.Add(new View[]
            {
                headerBox,
                CreateMyAssistantMainInfo(actions).ToSmoothFrame(sizeRequestWidth:2)
            })
            .MapVisible(nameof(_dmAssistant.ShouldShowMyAssistantStack), _dmAssistant);
            return stack;
        }

        /// <summary>
        /// Shown when ShouldShowHireAssistantStack is set; its explanatory text keeps the skill
        /// details behind a link, and the button calls ViewAssistantsForHire on DmAssistant rather
        /// than on an AssistantActions.
        /// </summary>
        public View CreateHireAssistantStack()
        {
            return StackVertical.Add(new View[]
            {
                BoxHeader("Hire an assistant"),
                StackVertical.Add(new View[]
                {
                    CreateAboutAssistantsInfoStack(_dmAssistant, true),
                    Button("View assistants for hire", _dmAssistant.ViewAssistantsForHire, 1500).AirAboveBig()
                })
                .ToSmoothFrame(sizeRequestWidth:2)
            })
            .MapVisible(nameof(_dmAssistant.ShouldShowHireAssistantStack), _dmAssistant);
        }

        /// <summary>
        /// Builds the assistant explanation used in two places. A null bigHeader omits the title.
        /// hideAssistantSkillInfoByDefault true adds a "Read about assistant skills" link and makes
        /// the skill paragraph follow ShouldShowMoreInfoOnAssistants; false adds no link and no
        /// visibility binding to the paragraph.
        /// </summary>
        private StackLayout CreateAboutAssistantsInfoStack(DmAssistant dmAssistant, bool hideAssistantSkillInfoByDefault, string bigHeader = null)
        {
            var stack = StackVertical;

            if (bigHeader != null)
            {
                stack.Add(BigHeaderLabel(bigHeader));
            }

            stack.Add(new View[]
            {
                (Label("An assistant can be tasked to scout for youth players your club may sign.").AirBelow()),
                (Label("He's also able to negotiate with Sponsors, and to assist you with ticket pricing recommendations.").AirBelow()),
            });

            // The link's own visibility follows ShouldShowMoreInfoOnAssistantsLink, a separate
            // flag from the paragraph's.
            if (hideAssistantSkillInfoByDefault)
            {
                stack.Add(new View[]
                {
                    ElroFenLinkMvm("Read about assistant skills", dmAssistant.ShowMoreInfoOnAssistants)
                        .MapVisible(nameof(dmAssistant.ShouldShowMoreInfoOnAssistantsLink), dmAssistant)
                });
            }

            // Cream-coloured spans pick out the three skill names, and the two Environment.NewLine
            // values leave a blank line before the negotiation sentence.
            var skillInfoLabel = LabelFromSpans(
                Span("An assistant's"), Span(" Determination ").Cream(), Span("level affects how likely he is to find a candidate, while his skill assessment ability improves the more"), Span(" Experienced ").Cream(), Span($"he is.{Environment.NewLine}{Environment.NewLine}Hiring an assistant with a strong"),Span(" Negotiation ").Cream(), Span("skill will get you the best terms when it's time to sign a Sponsorship contract."));

            // Without this binding the skill paragraph stays in the stack unconditionally, which
            // is the case for the more-info popup.
            if (hideAssistantSkillInfoByDefault)
            {
                skillInfoLabel.MapVisible(nameof(dmAssistant.ShouldShowMoreInfoOnAssistants), dmAssistant);
            }

            // The paragraph is added last, after the optional link, so it appears below it.
            stack.Add(new View[] { skillInfoLabel });

            return stack;
        }
    }
}
