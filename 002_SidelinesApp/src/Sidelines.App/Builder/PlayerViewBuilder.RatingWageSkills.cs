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
    public partial class PlayerViewBuilder : ElroFenContentPage
    {
        #region CustomRating
        private async void OpenCustomRatingFormulaPopup(byte positionId, bool allowNavigation, ViewModels.PlayerVm? customPlayer = null)
        {
            if (customPlayer == null)
            {
                await SpinnerStartAsync("Loading...");
                var response = await App.Api.GetPlayerList();
                await SpinnerStopAsync();

                if (!await ContinueWithAsync(response))
                    return;

                DmCustomRating.LoadDataForPosition(positionId, response.Players);
            }
            else
            {
                DmCustomRating.LoadDataForPosition(positionId, new List<ViewModels.PlayerVm>(), customPlayer);
            }

            Pref.HasOpenedCustomizeRatingDialog = true;

            var pager = new SkillFormulaPagerWrapper(this, allowNavigation, customPlayer);
            await pager.RenderAsync();

            var pnlTitle = StackVertical
            .Add(
                LightGrayLabel("Build " + SharedConsts.Position.PositionName(positionId)).UpperSmall().AirBelowTiny(),
                pager.PagerBar);

            var pnlContainer = BuildPopupContainer()
                .Add(pnlTitle,
                    Label().MapText(nameof(DmCustomRating.ImportanceLabelText), DmCustomRating).AirAboveSmall().AirBelowSmall(),
                    pager.Frame);

            await Popup(pnlContainer);
        }

        // The custom rating editor of the loaded position: links to the other positions, and the importance of each skill
        private class SkillFormulaPagerWrapper
        {
            private readonly PlayerViewBuilder _page;
            private readonly bool _allowNavigation;
            private readonly ViewModels.PlayerVm? _customPlayer;

            public SkillFormulaPagerWrapper(PlayerViewBuilder page, bool allowNavigation, ViewModels.PlayerVm? customPlayer)
            {
                _page = page;
                _allowNavigation = allowNavigation;
                _customPlayer = customPlayer;
            }

            public View PagerBar { get; private set; } = null!;

            public View Frame { get; private set; } = null!;

            public Task RenderAsync()
            {
                var p = _page;
                var dm = p.DmCustomRating;

                PagerBar = p.StackHorizontal.HorizCenter().Add(
                    PositionLink("GK", 1, nameof(dm.PosGkColor)),
                    PositionLink("DEF", 2, nameof(dm.PosDefColor)),
                    PositionLink("MID", 3, nameof(dm.PosMidColor)),
                    PositionLink("ATT", 4, nameof(dm.PosAttColor)),
                    p.CreatePauseCustomRatingLink());

                var skills = p.Grid(GridLength.Auto, GridLength.Star, GridLength.Auto);

                for (byte skillId = 1; skillId <= 7; skillId++)
                {
                    var id = skillId;
                    skills.AddRow()
                        .Add(p.Label(p.GetSkillName(id)).VertiCenter().AirRight())
                        .Add(p.Slider(args => p.OnSliderChanged(id, args), 0, 100, dm.GetWeightPctInSelectedPosition(id), p.OnSliderSettled))
                        .Add(p.Label().MapText(dm.GetPropNameForSkillWeightText(id), dm).VertiCenter().AirLeft());
                }

                Frame = p.StackVertical.Add(
                    p.StackHorizontal.HorizCenter().Add(
                        p.CreamLabel().MapText(nameof(dm.PlayerName), dm).AirRight(),
                        p.Label().MapText(nameof(dm.PlayerCustomRatingText), dm)),
                    skills.AirAboveSmall(),
                    p.StackHorizontal.Add(p.Checkbox(p.Pref.CustomRatingWeightByMastery, p.AllowRaisesDeltaChanged),
                        p.Label("Regard role mastery").VertiCenter(), p.MoreInfoLink(p.AboutRegardRoleMastery).VertiCenter()),
                    p.StackHorizontal.Add(p.Checkbox(p.Pref.CustomRatingNormalize, p.AllowRaisesLevelChanged),
                        p.Label("Shrink Custom Rating").VertiCenter(), p.MoreInfoLink(p.AboutDivide).VertiCenter()),
                    p.MoreInfoLink(() => p.CreateAboutCustomRatingPopup(_allowNavigation)).HorizCenter());

                return Task.CompletedTask;
            }

            private ElroFenLink PositionLink(string text, byte positionId, string colorPropName)
            {
                return _page.ElroFenLink(text, async () =>
                    {
                        await _page.Toolkit.CloseLastPopupAsync(true);
                        _page.OpenCustomRatingFormulaPopup(positionId, _allowNavigation, _customPlayer);
                    })
                    .MapColor(colorPropName, _page.DmCustomRating)
                    .AirRight();
            }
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
                InfoLabel("Base wage is determined by Rating", iconColor: ColorGreen).AirAboveMedium()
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
                    if (result.ResultCode == ResultCode.Success)
                    {
                        await App.PeriodicRefreshService.RunNow("PeriodicPlayerListRefresh");
                    }
                    await SpinnerStopAsync();

                    if (result.ResultCode == ResultCode.ActionUnavailableOnMarketedPlayers)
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

#if false // LinkPlayer stands in PlayerViewBuilder.LinkSignCompare.cs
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
#endif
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
