#nullable enable
using Acr.UserDialogs;
using Sidelines.App.Domain;
using Sidelines.App.Domain.Controls;
using static Sidelines.App.Domain.Styling;
using Sidelines.App.Extensions;
using Sidelines.App.Page.Base;
using Sidelines.Shared;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Sidelines.App.Builder
{
    public class PlayerViewBuilder : ElroFenContentPage
    {
        #region CustomRating
        private async void OpenCustomRatingFormulaPopup(byte positionId, bool allowNavigation, ViewModels.PlayerVm? customPlayer = null)
        {
            if (customPlayer == null)
            {
                await SpinnerStartAsync("Loading...");
                var response = await App.Api.GetShallowMyPlayerList();
                await SpinnerStopAsync();

                if (!await ContinueWithAsync(response))
                    return;

                var result = await new PlayerSkillFormulaController(App.Partition.PlayerState.CollateMyPlayers(response.ClubPlayerList))
                    .PrepareSkillFormulaEditorAsync((PositionFmt)positionId);
                if (result?.Success != true)
                    return;
            }
            else
            {
                var result = await new PlayerSkillFormulaController(customPlayer)
                    .PrepareSkillFormulaEditorAsync((PositionFmt)positionId);
                if (result?.Success != true)
                    return;
            }

            var pager = new SkillFormulaPagerWrapper(this);
            await pager.RenderAsync();

            var pnlTitle = new GradientStackLayout(this)
            { Padding = 5 }
            .AddVert(labelAirBelow: 4, 
                new LabelFmt(this, "Build " + ((PositionFmt)positionId).GetPositionName()).SemiBold().UpperSmall().ColorLightGray().AsView(),
                pager.PagerBar);
            

            Grid pnlTitleContainer = null!;
            var pnlContainer = BuildGridRowsAuto(Colour.Background,
                this.NewRow(string.Empty),
                this.NewRow(string.Empty, AbsoluteGridLength.Auto),
                this.NewRow(string.Empty))
                .Add(0, pnlTitleContainer = BuildGridColumnsAuto(pnlTitle)
                    .MakeDraggableGesture(new ContentViewFmt(this), onPanning: (part, _, coord) =>
                    {
                        if (part == GestureStatus.Completed)
                        {
                            var delayed = Task.Factory.StartNew(() =>
                            {
                                Thread.Sleep(ToolkitConsts.PopupShortRetryMs);
                                MainThread.BeginInvokeOnMainThread(() => pnlTitleContainer.PositionRelativeY(Convert.ToInt32(coord.TotalY * -1)));
                            });
                        }
                        else
                        {
                            Task.Factory.StartNew(() =>
                                MainThread.BeginInvokeOnMainThread(() => pnlTitleContainer.PositionRelativeY(Convert.ToInt32(coord.TotalY * -1))))
                            .ConfigureAwait(false);
                        }
                    }))
                .Add(1, BuildCaption(ToolkitConsts.Pop.CustomRatingFormula.Caption).Center())
                .Add(2, BuildScrollableStackContainer(pager.Frame));

            var popup = new PopupPage().WithShadow()
                .WithContent(pnlContainer
                    .WithGestureBackgroundTap(async () =>
                    {
                        await PopPopupAsync();
                    }))
                .DisableBackgroundHide(false);
            await Popup(popup);
        }

        private ElroFenLink CreatePauseCustomRatingLink()
        {
            var lnkPauseCustomRating = ElroFenLink("pause")
                .DontRecolorOnClick()
                .FaSolid();

            lnkPauseCustomRating.MakeClickable(() =>
            {
                Pref.IsCustomRatingPaused = !Pref.IsCustomRatingPaused;
                Data.NotifyPlayerListChanged();
                if (Pref.IsCustomRatingPaused)
                {
                    lnkPauseCustomRating.RedLink();
                }
                else
                {
                    lnkPauseCustomRating.GrayLink();
                }
            });

            if (Pref.IsCustomRatingPaused)
            {
                lnkPauseCustomRating.RedLink();
            }
            else
            {
                lnkPauseCustomRating.GrayLink();
            }

            return lnkPauseCustomRating.MapVisible(nameof(DmClubInfo.HasPremium), DmClubInfo);
        }

        public StackLayout CreateAboutCustomRatingStack(bool allowNavigation)
        {
            var stack = StackVertical.Add(
                    BigHeaderLabel("Custom Rating"),
                    OrangeLabel("How does Custom Rating work?"),
                    Label("The default Rating is a jack of all trades.").AirBelow(),
                    Label("For the manager who knows what to look for in a player, Custom Rating enables specifying the importance of every skill (e.g. tackling) for every role (gk, def, ...).")
                    .AirBelow(),
                    Label("This produces a new, custom, rating - one that reflects your own 'Player Score'. This custom rating is then displayed on all players in the game for effortless assessment or comparison.")
                );

            if (!DmClubInfo.HasPremium)
            {
                stack.Add(OrangeLabel("Premium feature").AirAboveBig());
                stack.Add(Label("Sidelines Premium is required to display Custom Rating instead of (default) Rating"));
                if (allowNavigation)
                {
                    stack.Add(
                        Button("Get premium", async () =>
                        {
                            await Toolkit.CloseAllPopupsAsync(false);
                            await App.Page.ClubTabAccountant.NavigateTo(true, true);
                            Data.NotifyClubInfoChanged();
                        })
                        .AirAboveBig());
                }
            }

            return stack;
        }
        #endregion

        #region Financials
        public StackLayout BuildWageStack(ViewModels.PlayerVm player, bool isMyPlayerOrRecruit, int wageToShowForNotMyPlayer)
        {
            var pnlContainer = StackVertical.Add(BigHeaderLabel(player.FirstNameOrAlias.Genitive() + " wage"));

            if (isMyPlayerOrRecruit)
            {
                if (player.IsYouthWaitingToBeSigned)
                {
                    if (ClubInfo?.ClubReputation > 0)
                    {
                        pnlContainer.Add(Label(player.FirstNameOrAlias + " is very eager to join your reputable club."));
                    }
                }
                else if (player.IsInInitialClub)
                {
                    pnlContainer.Add(Label(player.FirstNameOrAlias + " feels at home in this club."));
                    if (ClubInfo?.ClubReputation > 0)
                    {
                        var youthWagePct = FormulaService.GetClubRepYouthWagePct(ClubInfo!.ClubReputation);
                        var lblYouthWagePct = LabelFromSpans(
                            Span("Wages reduced by "),
                            Span(string.Format("{0:N1}%", youthWagePct)).LinkColor().MakeClickable(PopupYouthWageReductionInfo));

                        pnlContainer.Add(
                            OrangeLabel("In his initial club").UpperSmall().AirAboveMedium(),
                            lblYouthWagePct
                        );
                    }
                }
                else
                {
                    pnlContainer.Add(
                        Label(player.FirstNameOrAlias + " enjoys being a part of " + ClubInfo?.TeamName + ".")
                    );
                }

                pnlContainer.Add(MediumAir);
            }

            if (isMyPlayerOrRecruit && player.NumGamesCurrentClub > 0)
            {
                var pctDiscount = FormulaService.GetWageLoyaltyMp(player.NumGamesCurrentClub);
                var longActualBaseWage = Convert.ToInt64(player.Salary / pctDiscount);
                pnlContainer.Add(
                    OrangeLabel("Club veterancy").UpperSmall(),
                    Label($"Appreciating his {player.NumGamesCurrentClub} match{(player.NumGamesCurrentClub == 1 ? string.Empty : "es")} for the club, " +
                        $"he's now requiring a wage of {player.Salary.ShortNum()}, down from {longActualBaseWage.ShortNum()}.")
                    .AirBelowMedium()
                );
            }

            var wageToShow = isMyPlayerOrRecruit ? player.Salary : wageToShowForNotMyPlayer;

            pnlContainer.Add(
                OrangeLabel("Match wages").UpperSmall(),
                LabelFromSpans(
                    Span("When playing: "),
                    Span(wageToShow.ShortNum()).Cream(),
                    Span(" per match")
                ),
                LabelFromSpans(
                    Span("When not playing: "),
                    Span((wageToShow * .25).ToInt().ShortNum()).Cream(),
                    Span(" per match")
                ),
                InfoLabel("Base wage is determined by Rating", color: ColorGreen).AirAboveMedium()
            );

            return pnlContainer;
        }

        private void PopupYouthWageReductionInfo()
        {
            App.Page.HomeTabLeague?.ShowMoreInfoYouthWageReduction();
        }
        #endregion
        #region Common
        public List<Span> PositionNameSpansMultiRole(
            int gkPct, int defPct, int midPct, int attPct, int currentPosition, 
            int shortenIfAtLeastNPositions = 3)
        {
            const int minEligibility = 95;
            var posSpans = new List<Span>(4);
            if (gkPct >= minEligibility)
            {
                posSpans.Add(
                    Span("Goalkeeper").Color(currentPosition == 1 ? ColorCream : ColorWhite));
            }
            if (defPct >= minEligibility)
            {
                if (posSpans.Any())
                    posSpans.Add(Span(" | ").Color(ColorLightGray));

                posSpans.Add(
                    Span("Defender").Color(currentPosition == 2 ? ColorCream : ColorWhite));
            }
            if (midPct >= minEligibility)
            {
                if (posSpans.Any())
                    posSpans.Add(Span(" | ").Color(ColorLightGray));

                posSpans.Add(
                    Span("Midfielder").Color(currentPosition == 3 ? ColorCream : ColorWhite));
            }
            if (attPct >= minEligibility)
            {
                if (posSpans.Any())
                    posSpans.Add(Span(" | ").Color(ColorLightGray));

                posSpans.Add(
                    Span("Attacker").Color(currentPosition == 4 ? ColorCream : ColorWhite));
            }

            if (posSpans.Count(span => span.Text.Trim().Length > 3) >= shortenIfAtLeastNPositions)
            {
                foreach (var span in posSpans)
                {
                    if (span.Text.Trim().Length > 3)
                    {
                        span.Text = span.Text.Substring(0, 3);
                    }
                }
            }

            foreach (var span in posSpans)
            {
                span.FontSize(16);
            }

            return posSpans;
        }

        private async Task SetPlayerRoleAsync(ViewModels.PlayerVm player, byte newPositionId)
        {
            var newPositionName = SharedConsts.Position.PositionName(newPositionId).ToLower();

            await PopupConfirmationAsync("Set new primary role?", $"Change the primary role for {player.FirstNameOrAlias} to {newPositionName}?",
                async () =>
                {
                    await SpinnerStartAsync("Configuring...");
                    var result = await App.Api.SetPosition(player.Guid, newPositionId);
                    if (result.ResultCode == 1)
                    {
                        await App.PeriodicRefreshService.RunNow("PeriodicPlayerListRefresh");
                    }
                    await SpinnerStopAsync();

                    if (result.ResultCode == 635)
                    {
                        await Popup("Player is for sale", "A player's primary role can not be changed while he's listed for sale.");
                    }
                    else if (await ContinueWithAsync(result, true))
                    {
                        await Toolkit.CloseAllPopupsAsync(false);
                        await PopupSuccess($"{player.FirstNameOrAlias} now considers himself a {newPositionName}");
                    }
                });
        }
        #endregion

        #region PlayerSkills
        public Color GetRoleSkillColor(int skill)
        {
            if (skill >= 95)
                return ColorGreen;
            if (skill >= 50)
                return ColorVeryLightGray;
            return ColorRed;
        }

        public ElroFenLink BuildSkillLink(int skillId, bool onlyFirstThreeLetters = false, bool forceUppercase = false)
        {
            var skillName = GetSkillName(skillId) ?? string.Empty;
            if (onlyFirstThreeLetters)
            {
                skillName = skillName.SubstrSafe(0, 3);
            }
            if (forceUppercase)
            {
                skillName = skillName.ToUpper();
            }

            return ElroFenLink(skillName, async () =>
            {
                if (skillId == 8 && Pref.TutorialLearnEnergy)
                {
                    Pref.TutorialLearnEnergy = false;
                    Data.NotifyTutorialFlagsChanged();
                }

                await Popup(BuildSkillInfoView(skillId));
            }).HorizCenter();
        }        

        private async Task LinkPlayer(Guid playerGuid, string? playerName, bool allowNavigatingToPub)
        {
            await PopupConfirmationAsync("Link player?", "Display a link to view this player in your pub?",
                async () =>
                {
                    await SpinnerStartAsync("Linking...");
                    var response = await App.Api.SetPubLink(playerGuid);
                    await SpinnerStopAsync();
                    if (await ContinueWithAsync(response, false))
                    {
                        await Popup("Configuration updated", $"{playerName} is now considered an attraction in your pub.",
                            buttonAction: () =>
                            {
                                if (allowNavigatingToPub)
                                {
                                    var _ = App.Link.NavigateToOrderTab(true);
                                }
                                App.Page.HomeTabPub?.PubStackLayout?.ReRender();
                            });
                    }
                });
        }
        #endregion

        #region PlayerSkillDescriptions
        public string? GetSkillName(int skillId)
        {
            return SkillDescription.GetBySkillId(skillId)?.Name;
        }

        private StackLayout BuildSkillInfoView(int skillId)
        {
            var description = SkillDescription.GetBySkillId(skillId);

            return BuildPopupContainer().Add(
                BigPopupHeaderLabel(description?.Name),
                Label(description?.Description).HorizCenter().TextHorizCenter()
            );
        }
        #endregion
    }
}
