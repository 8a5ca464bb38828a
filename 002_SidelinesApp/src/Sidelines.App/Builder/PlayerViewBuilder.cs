/*
 * Builds the player card shown in a popup and returns it as a StackLayout. BuildAsync assembles it
 * from top to bottom: a name and position header, and status labels for role mastery, injury, ban,
 * match adjustment and market listing. Then come an action menu, a wage, skills and rating grid,
 * and either a skill comparison grid or skill bars with the match rating average. The games, goals
 * and transfer section reads the shared ProcessGamesStats property, so switching between
 * current-club and career stats rebuilds only that section. When a list of players is supplied,
 * swipe recognizers replace the popup with the neighbouring player's card, and OnPopupClosing ties
 * the close of the popup to a one-shot action.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Plugin.InAppBilling;
using Rg.Plugins.Popup.Events;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using Sharpnado.Shadows;
using Sidelines.App.Domain;
using Sidelines.App.Domain.Controls;
using Sidelines.App.Extensions;
using Sidelines.App.Page.Base;
using Sidelines.App.Page.Match;
using Sidelines.App.Service;
using Sidelines.Shared;
using Sidelines.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using static Sidelines.App.Domain.Styling;
using Span = Xamarin.Forms.Span;

namespace Sidelines.App.Builder
{
    public partial class PlayerViewBuilder : ElroFenContentPage
    {
        /// <summary>
        /// Takes a player and many optional switches and callbacks, and appends each section to one
        /// container in a fixed order. Each action callback is wired to its link only when it is
        /// non-null. nameToCompareTo switches between comparison mode and the normal wage,
        /// skill-bar and stats sections. The two swipe lists turn on swipe navigation, and the
        /// swipe handlers call this method again for the neighbouring player.
        /// </summary>
        public async Task<StackLayout> BuildAsync(
            PlayerVm player,
            bool isMyPlayer = false,
            bool showActionMenuForMyPlayer = false,
            bool includeGamesGoalsTransferStats = true,
            int roleMastery = 0,
            Action<Guid> renameAction = null,
            Action<Guid> raiseAction = null,
            Action<PlayerVm> listUnListAction = null,
            Action<Guid> sackAction = null,
            short[] skillsToCompareTo = null,
            string nameToCompareTo = null,
            bool allowCompare = true,
            bool allowLinking = true,
            StatOffsets statOffsets = null,
            bool hideInjuryAndBanInfo = false,
            List<PlayerVm> playersToSwipeTo = null,
            List<(Guid Guid, int Wage)> playerGuidsAndWagesToSwipeTo = null,
            bool allowNavigating = true,
            double normalizedMp = -1, int? customWage = null)
        {
            // Any exception while building is logged, and a short error view is returned in its
            // place, so callers get a view back rather than an exception.
            try
            {
                // Every section below is added to this container, and the swipe gesture
                // recognizers are attached to it at the end.
                var content = BuildPopupContainer();

                // With no club info or no player, the empty container is returned as it is,
                // without logging anything.
                if (ClubInfo == null || player == null)
                {
                    return content;
                }
                
                // Only skill indexes 1 to 7 go into the threshold below; skills 8 and 9 are shown
                // as plain numbers in the wage row instead.
                var skillValues = new List<int>();

                for (var i = 1; i <= 7; i++)
                {
                    skillValues.Add(player.Skills[i]);
                }

                // The "high skill" threshold is 75% of the best of those seven skills.
                // Convert.ToInt32 rounds half to even, so a best skill of 83 gives 62.25, which
                // becomes 62. It is used only by the comparison grid.
                var minSkillValueToBeConsideredHigh = Convert.ToInt32(skillValues.OrderByDescending(v => v).First() * 0.75);

                // The previous and next chevrons start hidden. Only the swipe handlers show and
                // animate them.
                var lnkViewPrev = ElroFenLink(" chevron-left", null, true, false, 0)
                    .FaSolid()
                    .VertiCenter()
                    .Opacity(0.9)
                    .Hide();

                // The next chevron is the mirror of the previous one. It is placed at the end of
                // the same header cell as the name.
                var lnkViewNext = ElroFenLink("chevron-right ", null, true, false, 0)
                    .FaSolid()
                    .VertiCenter()
                    .Opacity(0.9)
                    .Hide();

                // The grid has a single star column, so the previous link, the name and the
                // end-aligned next link all share one cell, layered over each other.
                content.Add(
                    Grid(GridLength.Star)
                        .AirBelowSmall()
                        .AddRow()
                        .Add(lnkViewPrev)
                        .AddToPrevCell(BigHeaderLabel(player.FullName, 0))
                        .AddToPrevCell(lnkViewNext.HorizEnd())
                );
                // The position text is built from the player's four role percentages together with
                // the primary position id.
                var positionSpans = PositionNameSpansMultiRole(
                    player.GkPct,
                    player.DefPct,
                    player.MidPct,
                    player.AttPct,
                    player.PositionId);
                
                // A hacky way to eliminate the line break between lines - ideally we'd want
                // to use margin, but that would also bring any action link to the side which is not what we want
                positionSpans.Add(Span("  ").FontSize(16));
                
                // The plus-circle span opens the role mastery view. It passes on whether this is
                // the user's player and whether own-player actions are shown.
                positionSpans.Add(Span("plus-circle").FaSolid().FontSize(16).LinkColor().MakeClickable(async () => await ShowRoleMastery(isMyPlayer, player, showActionMenuForMyPlayer)));

                // The spans are joined into one label, so the position text and the icon flow on
                // the same line.
                var positionNameLbl = LabelFromSpans(positionSpans.ToArray());
                
                content.Add(positionNameLbl.HorizCenter());

                // These two specific player guids each get a legend badge. Because of the else-if,
                // at most one badge is shown.
                if (player.Guid == SharedConsts.Player.PlayerGuidAinsleyTyler)
                {
                    content.Add(GreenLabel("⭐ DMG Legend ⭐").FullHorizCenter().AirAboveSmall());
                }
                else if (player.Guid == SharedConsts.Player.PlayerGuidFirstLove)
                {
                    content.Add(GreenLabel("⭐ PINK STAR Legend ⭐").FullHorizCenter().AirAboveSmall());
                }

                // A role mastery qualifier is shown only for values 1 to 99. For example, 60 gives
                // "New in this role", 70 gives "Eager to improve", 90 gives "Proficient" and 95
                // gives "Mastering". A value of 0 or 100 shows nothing.
                if (roleMastery > 0 && roleMastery < 100)
                {
                    var rmQualifier = roleMastery <= 60
                        ? "New in this role. Reduced performance."
                        : roleMastery <= 75
                            ? "Eager to improve in his new role"
                            : roleMastery <= 85
                                ? "Getting the hang of his new role"
                                : roleMastery <= 94
                                    ? "Proficient in his new role"
                                    : "Mastering his new role";

                    content.Add(StackHorizontal.Add(InfoLabel(rmQualifier)).AirAboveSmall().HorizCenter());
                }

                // The injury line is shown only when the player is injured and the caller has not
                // hidden injury and ban info. One game reads "1 game"; three reads "3 games".
                if (player.NumGamesInjured > 0 && !hideInjuryAndBanInfo)
                {
                    content.Add(
                        StackHorizontal.Add(
                            InfoLabel(
                                $"Injured for {player.NumGamesInjured} game{(player.NumGamesInjured == 1 ? string.Empty : "s")}",
                                ColorRed,
                                "info-circle",
                                ColorRed)).AirAboveSmall().HorizCenter());
                }

                // The ban line follows the same rules and pluralisation as the injury line above
                // it.
                if (player.NumGamesBanned > 0 && !hideInjuryAndBanInfo)
                {
                    content.Add(
                        StackHorizontal.Add(
                            InfoLabel(
                                $"Banned for {player.NumGamesBanned} game{(player.NumGamesBanned == 1 ? string.Empty : "s")} after 10 yellow cards",
                                ColorRed,
                                "info-circle",
                                ColorRed)).AirAboveSmall().HorizCenter());
                }

                // The default of -1 leaves out the match adjustment line, and so does 0. Only a
                // positive multiplier is shown, rounded to two places.
                if (normalizedMp > 0)
                {
                    content.Add(
                        StackHorizontal.Add(
                            InfoLabel($"Performance adjustment this match: {normalizedMp.Round(2)}x",
                                null,
                                "info-circle",
                                ColorGreen)).AirAboveSmall().HorizCenter());
                }

                // A listing expires 48 hours after the listing time, which is converted from
                // server UTC ticks to local time before the hours are added.
                if (player.IsForSale())
                {
                    var expireTime = Toolkit.ServerUtcTicksToLocalTime(player.ListedForSaleDateUtcTicks)
                        .AddHours(48);

                    // Under three minutes left, including an expiry that has already passed and
                    // gives a negative value, the card shows "will soon expire" instead of a
                    // countdown.
                    if (expireTime.Subtract(DateTime.Now).TotalMinutes < 3)
                    {
                        content.Add(
                            StackHorizontal.Add(
                                InfoLabel("Market listing will soon expire")).AirAboveSmall()
                                .HorizCenter());
                    }
                    else
                    {
                        // Otherwise the remaining time is shown as relative text, together with
                        // the short form of the market price.
                        var expireText = expireTime.TimeSinceOrTo();

                        content.Add(
                            StackHorizontal.Add(
                                InfoLabel(
                                    $"Listed for {expireText}, at {player.MarketPriceLong.ShortNum()}",
                                    null,
                                    "info-circle",
                                    ColorGreen)).AirAboveSmall().HorizCenter());
                    }
                }

                // Spacer between the status labels and the action menu.
                content.Add(BigAir);
                
                // Links are collected here. The menu is added to the card only if at least one
                // link ends up in it.
                var playerActionMenu = StackHorizontal.HorizCenter().AirBelowBig();

                // For the user's own players, actions appear only when showActionMenuForMyPlayer
                // is set. The Buy path further down is reached only for players that are not the
                // user's.
                if (isMyPlayer)
                {
                    if (showActionMenuForMyPlayer)
                    {
                        // The yellow card count is shown as a small square icon beside the number.
                        // Tapping it explains that any further warning leads to a ban.
                        if (player.NumYellowCardsAccumulated > 0)
                        {
                            playerActionMenu.Add(
                                StackHorizontal.Add(Label("square-full")
                                    .VertiCenter()
                                    .FaSolid()
                                    .LinkColor()
                                    .Smaller().Smaller().Smaller()
                                    .ScaleX(0.8)
                                    .MarginTop(0.5) // Because the factors above have skewed the visual center
                                    .AirRightSmall(),
                                    Label(player.NumYellowCardsAccumulated.ToString()).VertiCenter()).MakeClickable(
                                    async () =>
                                    {
                                        // The title and the message use the same singular or
                                        // plural rule as the injury line.
                                        await DisplayAlert(
                                            $"{player.NumYellowCardsAccumulated} yellow card warning{(player.NumYellowCardsAccumulated == 1 ? string.Empty : "s")}",
                                            $"The player has {player.NumYellowCardsAccumulated} yellow card warning{(player.NumYellowCardsAccumulated == 1 ? string.Empty : "s")} - any new warnings will result in a ban",
                                            "OK");
                                    }));
                        }

                        // The Nick link is added only when a rename callback was given, and that
                        // callback receives the player's guid.
                        if (renameAction != null)
                        {
                            playerActionMenu.Add(
                                ElroFenLink(
                                        "Nick",
                                        async () =>
                                        {
                                            renameAction(player.Guid);
                                        },
                                        allowNav: true)
                                    .UpperSmall());
                        }

                        // Raise follows the same pattern: the callback is called with the player's
                        // guid.
                        if (raiseAction != null)
                        {
                            playerActionMenu.Add(
                                ElroFenLink(
                                        "Raise",
                                        async () =>
                                        {
                                            raiseAction(player.Guid);
                                        },
                                        allowNav: true)
                                    .UpperSmall());
                        }

                        // The first branch that matches decides the single list-related link. If
                        // the player is already listed, it is Keep. Otherwise, if selling is
                        // locked, it is an explanation. Otherwise, if the rating is under the
                        // market minimum, or the resell lock is still running, it is a refusal
                        // popup. Only when none of these apply does Sell call the callback.
                        if (listUnListAction != null)
                        {
                            if (player.IsForSale())
                            {
                                playerActionMenu.Add(
                                    ElroFenLink(
                                        "Keep",
                                        async () =>
                                        {
                                            listUnListAction(player);
                                        },
                                        allowNav: true).UpperSmall());
                            }
                            else if (!ClubInfo.HasUnlockedSelling)
                            {
                                // The "how to unlock" popup is built now, while the card is being
                                // built, so BuildAsync waits for the merit fetch before the card
                                // can be returned.
                                var howToUnlockSellingPopup = BuildPopupContainer().HorizCenter();
                                howToUnlockSellingPopup.Add(BigHeaderLabel("Feature not yet unlocked"));

                                var milestones = await App.MeritFetcher.GetMeritsAsync(true, true);

                                // The first merit flagged as unlocking player selling is used. A
                                // null merit list falls through to the generic message.
                                var merit = milestones?.FirstOrDefault(x => x.WillUnlockPlayerSelling);

                                if (merit != null)
                                {
                                    // When the target amount appears only in the sub-description,
                                    // it is appended to the title, as in "Title | 10K", so the
                                    // amount still shows in the link.
                                    var meritName = merit.Title + (merit.IsAmountInSubDescriptionOnly
                                                    ? (" | " + merit.TargetAmount.ShortNum())
                                                    : string.Empty);

                                    // The bracketed merit name is a clickable span that opens the
                                    // Merits tab. The text around it stays plain.
                                    var description = LabelFromSpans(
                                        Span("Complete "),
                                        Span($"[ {meritName} ]").MakeClickable(async () => await ShowMeritsTab()).Color(LinkColor),
                                        Span(" to unlock this feature!"));

                                    howToUnlockSellingPopup.Add(description.TextHorizCenter());
                                }
                                else
                                {
                                    howToUnlockSellingPopup.Add(
                                        Label("A merit is required to unlock this feature. Visit the Merits page to learn more.").TextHorizCenter());
                                }

                                // The extra "Visit the Merits page" link is added only when the
                                // caller allows navigation.
                                if (allowNavigating)
                                {
                                    howToUnlockSellingPopup.Add(BigAir);
                                    
                                    howToUnlockSellingPopup.Add(ElroFenLink("Visit the Merits page", async () => await ShowMeritsTab(), allowNav: true).HorizCenter());
                                }

                                // Tapping Sell here opens the unlock explanation; nothing is
                                // listed.
                                playerActionMenu.Add(
                                    ElroFenLink(
                                        "Sell",
                                        async () =>
                                        {
                                            await Popup(howToUnlockSellingPopup);
                                        }, allowNav: true).UpperSmall());
                            }
                            else if (player.Rating < ClubInfo.MinRatingToListOnMarket)
                            {
                                // The message names the club's current minimum rating, so it
                                // changes with ClubInfo.MinRatingToListOnMarket.
                                var cantSellReason = $@"Players with a skill below {ClubInfo.MinRatingToListOnMarket} can not be listed on the market.{Environment.NewLine}{Environment.NewLine}" +
                                                     "They can however be sacked.";
                                
                                playerActionMenu.Add(
                                    ElroFenLink(
                                        "Sell",
                                        async () =>
                                        {
                                            await Popup(
                                                "Cannot be listed on the market",
                                                cantSellReason);
                                        },
                                        allowNav: true).UpperSmall());
                            }
                            else if (Toolkit.IsServerTimeUtcProbablyInTheFuture(player.EarliestResellTimeUtcTicks))
                            {
                                // The earliest resell time is converted to local time, and five
                                // seconds are added before it is formatted for the message.
                                var cantSellReason = "This player was recently bought and cannot be resold before " +
                                    Toolkit.ServerUtcTicksToLocalTime(player.EarliestResellTimeUtcTicks).AddSeconds(5).ShortDateTime();
                                
                                playerActionMenu.Add(
                                    ElroFenLink(
                                        "Sell",
                                        async () =>
                                        {
                                            await Popup(
                                                "Cannot be resold yet",
                                                cantSellReason);
                                        },
                                        allowNav: true).UpperSmall());
                            }
                            else
                            {
                                playerActionMenu.Add(
                                    ElroFenLink(
                                        "Sell",
                                        async () =>
                                        {
                                            listUnListAction(player);
                                        },
                                        allowNav: true).UpperSmall());
                            }
                        }

                        // The Sack link is added only when a sack callback was given. Tapping it
                        // before the earliest sack time only shows the earliest allowed time.
                        if (sackAction != null)
                        {
                            if (Toolkit.IsServerTimeUtcProbablyInTheFuture(player.EarliestSackTimeUtcTicks))
                            {
                                // The earliest sack time is shown the same way as the resell time:
                                // converted to local time, with five seconds added.
                                var cantSackReason = "This player was recently bought and cannot be sacked before " +
                                    Toolkit.ServerUtcTicksToLocalTime(player.EarliestSackTimeUtcTicks).AddSeconds(5).ShortDateTime();

                                playerActionMenu.Add(
                                    ElroFenLink(
                                        "Sack",
                                        async () =>
                                        {
                                            await Popup(
                                                "Cannot be sacked yet",
                                                cantSackReason);
                                        },
                                        allowNav: true).UpperSmall());
                            }
                            else
                            {
                                playerActionMenu.Add(
                                    ElroFenLink(
                                        "Sack",
                                        async () =>
                                        {
                                            sackAction(player.Guid);
                                        },
                                        allowNav: true).UpperSmall());
                            }
                        }
                    }
                }
                else if (player.IsForSale() && ClubInfo.Stadium.StadiumLevel > 0)
                {
                    // Buying is offered only for listed players, and only when the club's stadium
                    // level is above 0. A price exactly equal to the available cash still reaches
                    // the real purchase flow; only a higher price shows the "not enough cash"
                    // alert.
                    if (player.MarketPriceLong > DmClubInfo.AvailableCash)
                    {
                        playerActionMenu.Add(
                            ElroFenLink(
                                "Buy",
                                async () =>
                                {
                                    await DisplayAlert(
                                        "Not enough cash for this purchase",
                                        "Either wait for more cash to arrive, or sell a player to raise cash",
                                        "Yeah");
                                },
                                allowNav: true).UpperSmall());
                    }
                    else
                    {
                        playerActionMenu.Add(
                            ElroFenLink(
                                "Buy",
                                async () =>
                                {
                                    // This starts the signing flow for the listed player.
                                    await BuildSignPlayerAsync(player);
                                },
                                allowNav: true).UpperSmall());
                    }
                }

                // Compare passes the same own-player flags, callbacks and stat offsets into the
                // comparison popup, with null as the second player.
                if (allowCompare)
                {
                    playerActionMenu.Add(
                        ElroFenLink(
                            "Compare",
                            async () =>
                            {
                                await BuildCompareToPopup(player, null, isMyPlayer, showActionMenuForMyPlayer, renameAction, raiseAction,
                                    listUnListAction, sackAction, statOffsets: statOffsets);
                            },
                            allowNav: true).UpperSmall());
                }

                if (allowLinking)
                {
                    // The share link needs both allowLinking and a non-empty ClubInfo.Pub.
                    if (ClubInfo.Pub.IsNotEmpty())
                    {
                        playerActionMenu.Add(
                        ElroFenLink("share-alt", async () =>
                            {
                                await LinkPlayerAsync(player, allowNavigating);
                            },
                            allowNav: true).FaSolid().FontSize(13).MarginTop(0.8d));
                    }
                }

                // The menu is wrapped with separators between its items, and only when at least
                // one link was added.
                if (playerActionMenu.Children.Any())
                {
                    content.Add(StackWithSeparatedItems(playerActionMenu));
                }

                if (nameToCompareTo == null)
                {
                    // The wage popup is built here from customWage when one is given, otherwise
                    // from the player's salary. The Wage link below opens it only for players that
                    // are not the user's.
                    var wageStack = BuildWageStack(player, isMyPlayer, customWage ?? player.Salary);
                    // "Rating (!)" draws attention for premium clubs whose user has never opened
                    // the custom rating dialog.
                    var showCustomRatingOnInterval = DmClubInfo.HasPremium && !Pref.HasOpenedCustomizeRatingDialog;

                    var editCustomRatingBtn = ElroFenLink(
                        text: showCustomRatingOnInterval
                            ? "Rating (!)"
                            : "Rating",
                        onClickAction: () => OpenCustomRatingFormulaPopupForPlayer(player, allowNavigating),
                        allowNav: true);
                    
                    // A four-column grid: the first row holds the Wage, skill 8, skill 9 and
                    // Rating links, and the second row holds their values in the same columns.
                    var vm = Grid(GridLength.Star, GridLength.Star, GridLength.Star, GridLength.Star)
                            .AddRow()
                            .Add(ElroFenLink("Wage",
                                    async () =>
                                    {
                                        // For the user's own players the Wage link does nothing.
                                        if (!isMyPlayer)
                                        {
                                            await Popup(wageStack.ToPopup());
                                        }
                                    },
                                    allowNav: true)
                                .UpperSmall()
                                .TextHorizCenter()
                                .HorizCenter()
                                .VertiStart())
                            .Add(BuildSkillLink(8, false, false)
                                .UpperSmall()
                                .TextHorizCenter()
                                .HorizCenter()
                                .VertiStart())
                            .Add(BuildSkillLink(9, false, false)
                                .UpperSmall()
                                .TextHorizCenter()
                                .HorizCenter()
                                .VertiStart())
                            .Add(editCustomRatingBtn
                                .UpperSmall()
                                .TextHorizCenter()
                                .HorizCenter()
                                .VertiStart())
                        .AddRow()
                            .Add(BigHeaderLabel(
                                Convert.ToInt64(customWage ?? player.Salary).ShortNum(1), 0)
                                .VertiCenter()
                                .Color(Styling.ColorLighterGray))
                            .Add(BigHeaderLabel(player.Skills[8].ToString(), 0).VertiCenter().Color(Styling.ColorLighterGray))
                            .Add(BigHeaderLabel(player.Skills[9].ToString(), 0).VertiCenter().Color(Styling.ColorLighterGray))
                            .Add(BigHeaderLabel(DmCustomRating.CustomRatingOrDefault(player).NiceNumber(), 0).VertiCenter().Color(DmCustomRating.IsUsingCustomRating
                                ? Styling.ColorOrange
                                : Styling.ColorLighterGray));

                    content.Add(vm);
                }

                // Skill indexes in display order, read as pairs (-1,1), (5,2), (6,3) and (7,4).
                // The -1 is a slot with no skill behind it. Both the comparison grid and the skill
                // bars walk this list.
                var skillList = new List<int>
                {
                    -1, 1, 5, 2, 6, 3, 7, 4
                };

                // In comparison mode the skills are laid out as a grid against the named player's
                // skills, instead of as bars.
                if (nameToCompareTo != null)
                {
                    content.Add(MediumAir);

                    content.Add(CreamLabel("Compared to " + nameToCompareTo).HorizCenter().AirBelowSmall());
                    
                    var skillsGridForComparison = Grid(GridLength.Star, GridLength.Star, GridLength.Star, GridLength.Star)
                        .SomeRowSpacing();

                    // A bit hacky but we can use the skillList and add a section
                    // between each sub-list of 2. The idea is to add skills to the
                    // list in a sequence and add a blank and the pair would go on the
                    // same row
                    for (var skillListIdx = 0; skillListIdx < skillList.Count; skillListIdx += 1)
                    {
                        // The grid fills one row per pair: at an even index the row is [link,
                        // value], and the odd index completes it with [value, link]. A row
                        // therefore reads link, value, value, link.
                        var skill = skillList[skillListIdx];

                        // Before each pair, a spacer row spanning all four columns is added,
                        // followed by the row the pair fills. Index 0 adds both rows, and index 1
                        // adds into the same row.
                        if (skillListIdx % 2 == 0)
                        {
                            skillsGridForComparison.AddRow();

                            skillsGridForComparison.Add(
                                skillsGridForComparison.CurrRowIdx,
                                0,
                                SmallAir,
                                skillsGridForComparison.ColumnDefinitions.Count);

                            skillsGridForComparison.AddRow();
                        }

                        var evenIdx = skillListIdx % 2 == 0;
                        // The link name is reused for both sides. It goes in before the value on
                        // even indexes and after it on odd ones.
                        var gkSkillLink = BuildSkillLink(skill, false, true).UpperSmall();

                        if (evenIdx)
                        {
                            skillsGridForComparison.Add(gkSkillLink);
                        }

                        // The colour rule uses the other player's skills and the 75% threshold.
                        // The training marker is passed only when this skill is being trained and
                        // the player is the user's.
                        skillsGridForComparison.Add(
                            GetSkillLabelWithAppropriateColor(player, skillsToCompareTo, minSkillValueToBeConsideredHigh, skill,
                                player.FullName,
                                false,
                                true,
                                player.TrainingSkillId == skill && isMyPlayer,
                                nameToCompareTo).HorizCenter());

                        if (!evenIdx)
                        {
                            skillsGridForComparison.Add(gkSkillLink);
                        }
                    }

                    content.Add(skillsGridForComparison);
                }
                else
                {
                    // Performance Grid, when not comparing to a different player
                    const int boxHeight = 26;
                    // The skill bars are 26 high with a spacing of 2, and the match average bar
                    // reuses both values.
                    const int boxSpacing = 2;

                    // Each column of bars may use up to 42% of the width given by
                    // Toolkit.WidthAsPercent. The match bar below uses twice that.
                    var boxesWidthPercent = 42;
                    var boxTotalWidth = Toolkit.WidthAsPercent(boxesWidthPercent);

                    // The highest of the seven real skills, skipping -1, is the width reference
                    // for all the bars.
                    var maxSkillVal = skillList.Where(x => x >= 1)
                        .Select(x => player.Skills[x])
                        .Max();

                    var performanceGrid = Grid(GridLength.Star, GridLength.Star)
                        .AirLeft()
                        .AirRight()
                        .AirAboveHuge()
                        .AirBelow();

                    content.Add(performanceGrid);
                    
                    // The second item is the multiplier for the player's raise level. Each orange
                    // bar is drawn at width divided by this multiplier, and the dark-orange bar at
                    // the full width. For example, with a multiplier of 1.1 and a width of 100,
                    // the orange bar is 90.9 wide and the dark strip shows the remaining 9.1. A
                    // multiplier of 1 leaves no strip.
                    var raisedWageMp = FormulaService.GetRaisedWageMpAndPerfMp(player.RaiseLvl).Item2;
                    
                    // Steps two at a time: the first item of each pair is the left bar and the
                    // second is the right bar.
                    for (var idx = 0; idx < skillList.Count; idx += 2)
                    {
                        // The left index of a pair can be -1, which is then treated as unknown.
                        // The right index is always a real skill.
                        var gkIdx = skillList[idx - 0];
                        var dfIdx = skillList[idx + 1];

                        // An unknown left slot shows "??", takes half the width, is not divided by
                        // the multiplier and gets a placeholder instead of the dark box.
                        var gkUnknown = gkIdx < 1;
                        var isGkRaiseSkill = isMyPlayer && player.TrainingSkillId == gkIdx;
                        var isDfRaiseSkill = isMyPlayer && player.TrainingSkillId == dfIdx;

                        var gkSkillStr = gkUnknown ? "??" : player.Skills[gkIdx].ToString();
                        var dfSkillStr = player.Skills[dfIdx].ToString();
                        
                        // The minimum width fraction grows with the length of the number's text.
                        // "??" or "85" gives 0.17, and "100" gives 0.245.
                        var gkNumCharsMin = 0.02 + gkSkillStr.Length * 0.075;
                        var dfNumCharsMin = 0.02 + dfSkillStr.Length * 0.075;

                        // The best skill fills 95% of the width, and the others scale against it,
                        // but never below the text-based minimum. With a maximum of 80, a skill of
                        // 40 gives 0.475, while a skill of 4 would give 0.0475 and is raised to
                        // the 0.095 floor for one digit.
                        var gkSkillWidthPercentage = Math.Max(gkNumCharsMin,
                            gkUnknown ? 0.5 : (player.Skills[gkIdx] * 0.95) / maxSkillVal);
                        var dfSkillWidthPercentage = Math.Max(dfNumCharsMin,
                            (player.Skills[dfIdx] * 0.95d) / maxSkillVal);

                        // For an unknown slot the division uses 1, so the orange bar keeps its
                        // full half width.
                        var gkSkillWidth = boxTotalWidth * gkSkillWidthPercentage;
                        var raisedGkSkillWidth = gkSkillWidth / (gkUnknown ? 1d : raisedWageMp);

                        var dfSkillWidth = boxTotalWidth * dfSkillWidthPercentage;
                        var raisedDfSkillWidth = dfSkillWidth / raisedWageMp;

                        // Both bars are built for each side: the orange bar at the reduced width,
                        // and the dark-orange bar stretched back to the full width.
                        var gkBoxLb = Box(
                            ColorOrange,
                            raisedGkSkillWidth,
                            boxHeight,
                            boxSpacing);

                        var gkBoxLbWr = Box(
                            ColorDarkOrange,
                            raisedGkSkillWidth * raisedWageMp,
                            boxHeight,
                            boxSpacing);

                        var dfBoxLb = Box(
                            ColorOrange,
                            raisedDfSkillWidth,
                            boxHeight,
                            boxSpacing);

                        var dfBoxLbWr = Box(
                            ColorDarkOrange,
                            raisedDfSkillWidth * raisedWageMp,
                            boxHeight,
                            boxSpacing);

                        // A 15-unit air row separates the pairs, but nothing is added above the
                        // first one.
                        if (idx > 0)
                        {
                            performanceGrid.AddAirRow(15);
                        }

                        // The left label is aligned to the start and the right label to the end,
                        // matching the direction in which each bar grows.
                        var gkSkillLink =
                            StackHorizontal
                                .HorizStart()
                                .Add(BuildSkillLink(gkIdx, false, true).UpperSmall());

                        var dfSkillLink =
                            StackHorizontal
                                .HorizEnd()
                                .Add(BuildSkillLink(dfIdx, false, true).UpperSmall());

                        // The training arrow is shown only on the user's own player. On the left
                        // it is added after the label, and on the right it is inserted before the
                        // label, so it sits on the inner side in both cases.
                        if (isGkRaiseSkill)
                        {
                            gkSkillLink.Add(UpArrow()
                                .MarginBottom(0.5)
                                .FontSize(13)
                                .MakeClickable(() => PopupSkillTrainingInProgress(player))
                                .AirLeftSmall());
                        }
                        else if (isDfRaiseSkill)
                        {
                            // Prepend at the front of the stack
                            dfSkillLink.Insert(0, UpArrow()
                                .MarginBottom(0.5)
                                .FontSize(13)
                                .MakeClickable(() => PopupSkillTrainingInProgress(player))
                                .AirRightSmall());
                        }

                        // Each pair adds a label row, a 2-unit air row and a bar row. Each bar
                        // cell stacks its background, the dark-orange bar, the orange bar and the
                        // number, with later views drawn on top. The right side mirrors the left
                        // with end alignment and a darker background.
                        performanceGrid
                            .AddRow()
                            .Add(gkSkillLink)
                            .Add(dfSkillLink)
                            .AddAirRow(2)
                            .AddRow()
                            .Add(
                                Box(ColorEvenLessLightGray, boxTotalWidth, boxHeight, boxSpacing)
                                    .HorizStart())
                            .AddToPrevCell(gkUnknown
                                ? Placeholder
                                : gkBoxLbWr.HorizStart())
                            .AddToPrevCell(gkBoxLb.HorizStart())
                            .AddToPrevCell(BlackLabel(gkSkillStr, true).AirLeftSmall().VertiCenter())
                            .Add(Box(ColorDarkGray, boxTotalWidth, boxHeight, boxSpacing).HorizEnd())
                            .AddToPrevCell(dfBoxLbWr.HorizEnd())
                            .AddToPrevCell(dfBoxLb.HorizEnd())
                            .AddToPrevCell(BlackLabel(dfSkillStr, true).AirRightSmall().VertiCenter().HorizEnd()
                                .VertiCenter());
                    }

                    // The match rating average is shown only for the user's own players.
                    if (isMyPlayer)
                    {
                        // The stored rating history is filtered to matches that have an entry for
                        // this player, sorted newest first.
                        var procMatchPlayerRatings =
                            Toolkit.GetPlayerMatchRatingHistory()
                                .MatchPerformances
                                .Where(
                                    x => x.MatchPerfEntries.FirstOrDefault(
                                             e => e.PlayerGuid == player.Guid) !=
                                         null)
                                .OrderByDescending(
                                    m =>
                                        m.MatchTimeUtcTicks).ToList();

                        if (procMatchPlayerRatings.HasItems())
                        {
                            // These four lists grow together, one item per match at the same
                            // index. They are handed to the performance list popup as a set.
                            var matchIds = new List<Guid>();
                            var myRatings = new List<byte>();
                            var myOpponentNames = new List<string>();
                            var matchTimeUtcTicksList = new List<long>();
                            
                            foreach (var matchPerfEntry in procMatchPlayerRatings)
                            {
                                var opponentName = matchPerfEntry.OpponentName;

                                var playerMatchEntry =
                                    matchPerfEntry.MatchPerfEntries.FirstOrDefault(
                                        x => x.PlayerGuid == player.Guid);

                                // Only matches where this player has an entry add to the four
                                // lists, which keeps their indexes aligned.
                                if (playerMatchEntry != null)
                                {
                                    myRatings.Add(playerMatchEntry.Rating);
                                    matchIds.Add(matchPerfEntry.MatchId);
                                    myOpponentNames.Add(opponentName);
                                    matchTimeUtcTicksList.Add(matchPerfEntry.MatchTimeUtcTicks);
                                }
                            }
                            
                            if (myRatings.HasItems())
                            {
                                // The colour comes from the rounded average. Convert.ToByte rounds
                                // half to even, so an average of 6.5 picks the colour for 6.
                                var myAvg = myRatings.Average(x => x);
                                var perfColor = MatchTabReport.GetMatchPerformanceColor(Convert.ToByte(myAvg));
                                
                                // The bar treats 10 as full: an average of 7.2 fills 72% of the
                                // maximum width, which is twice the width of one skill column.
                                var matchPerfMaxWidth = Toolkit.WidthAsPercent(boxesWidthPercent * 2);
                                var matchPerfWidth = (myAvg / 10d) * matchPerfMaxWidth;

                                // The coloured bar is 0.5% wider than the grey one and is added
                                // before it, so the grey bar covers it. Only a thin coloured edge
                                // shows. With a maximum of 300 and an average of 7, the grey bar
                                // is 210 and the coloured one 211.05. Both are capped so they stay
                                // within the maximum.
                                var perfLbl = Box(ColorLighterGray, matchPerfWidth.AtMost(matchPerfMaxWidth * 0.995),
                                    boxHeight, boxSpacing);
                                var perfLbl2 = Box(perfColor, (matchPerfWidth * 1.005).AtMost(matchPerfMaxWidth), boxHeight, boxSpacing);

                                var matchPerfStack = Grid(GridLength.Star)
                                    .AirLeft()
                                    .AirRight()
                                    .AirAboveBig()
                                    .AirBelow()
                                    .HorizCenter();

                                // The grid's width is fixed to the full bar width, so the centred
                                // grid lines up with the bars it holds.
                                matchPerfStack.WidthRequest = matchPerfMaxWidth;

                                var matchPerfGrid =
                                    matchPerfStack.AddRow()
                                        .AddToAllCells(
                                            StackHorizontal
                                                .AirBelowSmall()
                                                .HorizCenter()
                                                .Add(VeryLightGrayLabel("Performance")
                                                    .UpperSmall()
                                                    .VertiCenter()
                                                    .AirRight())
                                                .Add(ElroFenLink(
                                                        "chart-line",
                                                        async () =>
                                                        {
                                                            // The chart icon opens the per-match list, built
                                                            // from the average and the four aligned lists.
                                                            ShowPerformanceListPopup(player, myAvg, myRatings, matchIds, matchTimeUtcTicksList,
                                                                myOpponentNames, showActionMenuForMyPlayer);
                                                        },
                                                        allowNav: true)
                                                    .FaSolid()
                                                    .Smaller()
                                                    .VertiCenter()))
                                        .AddRow()
                                        .AddToAllCells(
                                            Box(ColorEvenLessLightGray, matchPerfMaxWidth, boxHeight,
                                                boxSpacing).HorizStart())
                                        .AddToAllCells(perfLbl2.HorizStart())
                                        .AddToAllCells(perfLbl.HorizStart())
                                        .AddToAllCells(
                                            BlackLabel(myAvg.NiceNumber(1), true).AirLeftSmall().VertiCenter());
                                
                                // The performance block is added below the skill bars, and only
                                // when at least one rating was found.
                                content.Add(matchPerfStack);
                            }
                        }
                    }
                }

                // The games, goals and transfer section is skipped in comparison mode and when the
                // caller turns it off.
                if (includeGamesGoalsTransferStats && nameToCompareTo == null)
                {
                    // Because when changing between them we need to send a lambda action to update the header,
                    // we need to construct the link in a roundabout away
                    var boxHeader = BoxHeader(string.Empty, out var boxHeaderTitleLbl);

                    // The container is cleared and refilled each time the stats type changes, so
                    // only this section is redrawn.
                    var container = StackVertical;

                    // When current-club and career games are the same count, all three grids are
                    // shown. When they differ, only the games grid is shown, tinted by the career
                    // colour.
                    void UpdateContainerForPlayerWithColor(Frame boxHeaderFrame,
                        bool includeTransferStats, Color?
                            colorForCareerStats)
                    {
                        if (includeTransferStats)
                        {
                            container.Clear().Add(new View[]
                            {
                                CreateGamesGrid(player, mastery: roleMastery, header: boxHeaderFrame),
                                CreateGoalsGrid(player),
                                CreateTransferStatsGrid(player).AirBelowTiny()
                            });
                        }
                        else
                        {
                            container.Clear().Add(new View[]
                            {
                                CreateGamesGrid(player, mastery: roleMastery, header: boxHeaderFrame,
                                    careerColorOverride: colorForCareerStats)
                            });
                        }
                    }

                    // The link is declared first and assigned later, so the action-sheet callback
                    // can refer to it before it exists.
                    ElroFenLink lnkToggleToNextStats = null;

                    // On the first call the games stats are loaded, but only if the property is
                    // still null. The property lives on this page instance, so later cards built
                    // by the same instance reuse it. Every call then sets the header text, refills
                    // the container and shows or hides the toggle.
                    void UpdateWithFlip(bool initialClick, ElroFenLink toggleLink)
                    {
                        if (initialClick)
                        {
                            ProcessGamesStats ??=
                                new ProcessMyPlayerStats<ProcessedMyPlayerGamesStats>()
                                    .GetProcessedPlayerStats(player.Guid);
                        }

                        // The header, the career colour and whether the two stats types differ all
                        // come from the shared stats object.
                        var boxHeaderAndMore = GetBoxHeader(player, roleMastery, ProcessGamesStats);

                        boxHeaderTitleLbl.Text = boxHeaderAndMore.Header;

                        UpdateContainerForPlayerWithColor(boxHeaderFrame: boxHeader,
                            includeTransferStats: boxHeaderAndMore.DiffersFromOtherStats ==
                                               false,
                            colorForCareerStats: boxHeaderAndMore.CareerColor);

                        // Hide/show link depending on whether there are other stats to flip to
                        if (boxHeaderAndMore.DiffersFromOtherStats == false)
                        {
                            // The toggle is hidden when there is nothing different to switch to.
                            toggleLink.Hide();
                        }
                        else
                        {
                            toggleLink.Show();
                        }
                    }

                    void OnGamesStatsTypeSelection()
                    {
                        // Offers the stats types. Only a picked type, not Cancel, reaches the
                        // callback.
                        DisplayActionSheet(
                            "Select games stats",
                            "Cancel",
                            destruction: null,
                            buttons: ProcessedPlayerGamesStats.StatsTypes,
                            action: statsType =>
                            {
                                // Changing StatsType on the shared object is what makes
                                // CreateGamesGrid and CreateGoalsGrid switch between current club
                                // and career on the next refill.
                                ProcessGamesStats.StatsType = statsType;

                                // The choice is not the header, so used false in the call below
                                UpdateWithFlip(initialClick: false, lnkToggleToNextStats);
                            });
                    }

                    // The toggle opens the stats type sheet. Whether it is visible is decided by
                    // UpdateWithFlip.
                    lnkToggleToNextStats = ElroFenLink(
                            "exchange-alt",
                            OnGamesStatsTypeSelection,
                            false,
                            false,
                            0)
                        .FaSolid()
                        .MarginRight(2)
                        .MarginTop(1);

                    // The header and the toggle share one cell, with the toggle aligned to the
                    // end.
                    content.Add(
                        Grid(GridLength.Star)
                            .AirAboveHuge()
                            .AirBelow()
                            .AddRow()
                            .Add(boxHeader)
                            .AddToPrevCell(lnkToggleToNextStats.HorizEnd().VertiCenter()));
                    // The container is added empty, and the first UpdateWithFlip call fills it.
                    content.Add(container);

                    // Inits the container
                    UpdateWithFlip(true, lnkToggleToNextStats);
                }

                // When only guids and wages are given, minimal players are built from them. The
                // flag then makes every swipe load the full player instead of building the card
                // straight away, and it stays set even if full players were passed as well.
                var hasPlayerGuidsToSwipeTo = playerGuidsAndWagesToSwipeTo.HasItems();

                if (hasPlayerGuidsToSwipeTo && playersToSwipeTo.NoItems())
                {
                    playersToSwipeTo =
                        playerGuidsAndWagesToSwipeTo.Select(x => new PlayerVm {Guid = x.Guid, Salary = x.Wage})
                            .ToList();
                }

                if (playersToSwipeTo.HasItems())
                {
                    // If the current player is not in the list, no swipe handling is added.
                    var currPlayerIdx = playersToSwipeTo.FindIndex(x => x.Guid == player.Guid);

                    if (currPlayerIdx > -1)
                    {
                        // The neighbours wrap around: with five players, the left neighbour of
                        // index 0 is index 4, and the right neighbour of index 4 is index 0. With
                        // a single player, both neighbours are the player himself.
                        var playerToTheLeftIdx = currPlayerIdx - 1;

                        if (playerToTheLeftIdx < 0)
                        {
                            playerToTheLeftIdx = playersToSwipeTo.Count - 1;
                        }
                        
                        var playerToTheLeft = playersToSwipeTo[playerToTheLeftIdx];

                        var playerToTheRightIdx = currPlayerIdx + 1;

                        if (playerToTheRightIdx >= playersToSwipeTo.Count)
                        {
                            playerToTheRightIdx = 0;
                        }
                        
                        var playerToTheRight = playersToSwipeTo[playerToTheRightIdx];

                        // This is completed when the popup closes. The IsCompleted check matters
                        // because SetResult throws if it is called a second time.
                        var tcsCalledByLink = new TaskCompletionSource<bool>();

                        // Registers the one-shot close handler. It runs on the next popup Popped
                        // event after this point.
                        OnPopupClosing(OnPopupClosingAction);
                        
                        void OnPopupClosingAction()
                        {
                            if (tcsCalledByLink.Task.IsCompleted == false)
                            {
                                tcsCalledByLink.SetResult(true);
                            }
                        }

                        // A listed player is only his guid and wage: he is loaded before his card is shown
                        void RenewWithListedPlayer(PlayerVm p) => RenewPopupWithPlayerInfoAsync(p, hasPlayerGuidsToSwipeTo, isMyPlayer, true,
                            includeGamesGoalsTransferStats, renameAction, raiseAction, listUnListAction, sackAction, skillsToCompareTo,
                            nameToCompareTo, allowCompare, allowLinking, statOffsets, hideInjuryAndBanInfo, playersToSwipeTo, playerGuidsAndWagesToSwipeTo);

                        // A rightward swipe moves to the left neighbour. It first makes the close
                        // override point at OnPopupClosingAction.
                        void OnSwipedRight(object o, SwipedEventArgs args)
                        {
                            Vibration.Vibrate();

                            IPopupBackgroundProvider.OverrideClose(OnPopupClosingAction);

                            async void GoLeft()
                            {
                                // The override is cleared before the next card is shown, so the
                                // closing of later popups falls back to their own handlers.
                                IPopupBackgroundProvider.OverrideClose(null);

                                if (hasPlayerGuidsToSwipeTo)
                                {
                                    RenewWithListedPlayer(playerToTheLeft);
                                    return;
                                }

                                // The neighbour's card is built first, then after 300 ms every
                                // popup is closed and the new one shown. The neighbour's stored
                                // salary is passed as the wage to display.
                                await Popup(
                                    BuildAsync(
                                        playerToTheLeft,
                                        isMyPlayer,
                                        true,
                                        includeGamesGoalsTransferStats,
                                        roleMastery,
                                        renameAction,
                                        raiseAction,
                                        listUnListAction,
                                        sackAction,
                                        skillsToCompareTo,
                                        nameToCompareTo,
                                        allowCompare,
                                        allowLinking,
                                        statOffsets,
                                        hideInjuryAndBanInfo,
                                        playersToSwipeTo,
                                        playerGuidsAndWagesToSwipeTo,
                                        allowNavigating,
                                        normalizedMp,
                                        playerToTheLeft.Salary),
                                    delayMs: 300,
                                    removeAllPopupsFirst: true);
                            }

                            // The previous chevron is shown and then slides 50 to the right while
                            // it fades out. Tapping it replays the same animation.
                            var swipeLeftLink = lnkViewPrev.HorizStart().Show();

                            void SwipeLeftAnimation()
                            {
                                swipeLeftLink.TranslateTo(50, 0); swipeLeftLink.FadeTo(0);
                            }

                            swipeLeftLink.MakeClickable(SwipeLeftAnimation);

                            SwipeLeftAnimation();

                            // On the thread pool: once the player view has been opened before, the
                            // chevron animation repeats four times and there is a 500 ms wait
                            // before navigating. Otherwise it navigates at once.
                            Task.Run(async () =>
                            {
                                if (Pref.HasOpenedPlayerView)
                                {
                                    lnkViewPrev.HorizStart().AnimationRepeat(4, 0, length: 1,
                                        Easing.CubicOut);
                                    await Task.Delay(500);
                                }

                                GoLeft();
                            }).FireAndForgetSafeAsync();
                        }

                        // A leftward swipe moves to the right neighbour, with the same vibration
                        // and close override as the other direction.
                        void OnSwipedLeft(object o, SwipedEventArgs args)
                        {
                            Vibration.Vibrate();

                            IPopupBackgroundProvider.OverrideClose(OnPopupClosingAction);

                            async void GoRight()
                            {
                                IPopupBackgroundProvider.OverrideClose(null);

                                if (hasPlayerGuidsToSwipeTo)
                                {
                                    RenewWithListedPlayer(playerToTheRight);
                                    return;
                                }

                                await Popup(
                                    BuildAsync(
                                        playerToTheRight,
                                        isMyPlayer,
                                        true,
                                        includeGamesGoalsTransferStats,
                                        roleMastery,
                                        renameAction,
                                        raiseAction,
                                        listUnListAction,
                                        sackAction,
                                        skillsToCompareTo,
                                        nameToCompareTo,
                                        allowCompare,
                                        allowLinking,
                                        statOffsets,
                                        hideInjuryAndBanInfo,
                                        playersToSwipeTo,
                                        playerGuidsAndWagesToSwipeTo,
                                        allowNavigating,
                                        normalizedMp,
                                        playerToTheRight.Salary),
                                    delayMs: 300,
                                    removeAllPopupsFirst: true);
                            }

                            // Unlike the previous chevron, the next chevron starts hidden at an
                            // offset of -50 with zero opacity, then slides in and fades in over
                            // 300 ms.
                            var swipeRightLink = lnkViewNext.HorizEnd().Hide();

                            void SwipeRightAnimation()
                            {
                                swipeRightLink.TranslateTo(-50, 0); swipeRightLink.FadeTo(0);
                            }

                            swipeRightLink.MakeClickable(SwipeRightAnimation);
                            
                            swipeRightLink.TranslationX = -50;
                            swipeRightLink.Opacity = 0;
                            
                            swipeRightLink.Show().TranslateTo(0, 0, 300, Easing.CubicIn); swipeRightLink.FadeTo(1, 300);
                            
                            // The same delayed navigation as the leftward case, but moving to the
                            // right neighbour.
                            Task.Run(async () =>
                            {
                                if (Pref.HasOpenedPlayerView)
                                {
                                    lnkViewNext.HorizEnd().AnimationRepeat(4, 0, easing: Easing.CubicOut);
                                    await Task.Delay(500);
                                }

                                GoRight();
                            }).FireAndForgetSafeAsync();
                        }

                        // A threshold of 1 means a swipe of almost any distance triggers the move.
                        var swipeGestureRecognizerLeft = new SwipeGestureRecognizer
                        {
                            Direction = SwipeDirection.Left, Threshold = 1
                        };
                        
                        swipeGestureRecognizerLeft.Swiped += OnSwipedLeft;
                        
                        // The recognizers are attached to the whole card container, so a swipe
                        // anywhere on the card counts.
                        content.GestureRecognizers.Add(swipeGestureRecognizerLeft);
                        
                        var swipeGestureRecognizerRight = new SwipeGestureRecognizer
                        {
                            Direction = SwipeDirection.Right, Threshold = 1
                        };
                        
                        swipeGestureRecognizerRight.Swiped += OnSwipedRight;

                        content.GestureRecognizers.Add(swipeGestureRecognizerRight);
                    }
                }

                return content;
            }
            catch (Exception ex)
            {
                // The log entry records whether the failed card was for the user's own player.
                Toolkit.LogException(ex, $"PlayerViewBuilder.BuildAsync(). My player: {isMyPlayer}");

                // The fallback is a plain apology label wrapped for showing in a popup.
                return StackVertical.Add(Label("Oh no - this view failed to load. " +
                                               "Please let the developer know if the problem persists!")
                    .ToPopup());
            }
        }

        // The games stats picked for the player view (current club or career)
        private ProcessedMyPlayerGamesStats ProcessGamesStats { get; set; }

        /// <summary>
        /// Career mode is chosen when the selected type equals the second entry of StatsTypes. The
        /// differs flag compares career and current-club game counts. For example, 120 against 40
        /// allows the toggle, while 40 against 40 does not.
        /// </summary>
        private (string Header, Color? CareerColor, bool DiffersFromOtherStats) GetBoxHeader(PlayerVm player, int roleMastery,
            ProcessedPlayerGamesStats stats)
        {
            var isCareer = stats.StatsType == ProcessedPlayerGamesStats.StatsTypes[1];

            return (isCareer ? "Career stats" : "Current club stats", isCareer ? ColorCream : null,
                player.NumGamesCareer != player.NumGamesCurrentClub);
        }

        /// <summary>
        /// A null ProcessGamesStats counts as current-club mode. The same colour override is given
        /// to both cells, and a role mastery column is added only when mastery is above 0.
        /// </summary>
        private View CreateGamesGrid(PlayerVm player, int mastery, Frame header, Color? careerColorOverride = null)
        {
            var isCareer = ProcessGamesStats?.StatsType == ProcessedPlayerGamesStats.StatsTypes[1];
            var colors = new List<Color?> { careerColorOverride, careerColorOverride };

            return mastery > 0
                ? SexyNumberGrid((isCareer ? player.NumGamesCareer : player.NumGamesCurrentClub).NiceNumber(), $"{mastery}%",
                    Label("Games"), Label("Role mastery"), colors)
                : SexyNumberGrid((isCareer ? player.NumGamesCareer : player.NumGamesCurrentClub).NiceNumber(), Label("Games"), colors);
        }

        /// <summary>
        /// Position id 1 gets clean sheets and the stopped-shot percentage, and every other
        /// position gets goals and assists. Both follow the selected stats type.
        /// </summary>
        private View CreateGoalsGrid(PlayerVm player)
        {
            var isCareer = ProcessGamesStats?.StatsType == ProcessedPlayerGamesStats.StatsTypes[1];

            if (player.PositionId == 1)
            {
                var stopped = isCareer ? player.NumShotsStoppedCareer : player.NumShotsStoppedClub;
                var conceded = isCareer ? player.NumShotsConcededCareer : player.NumShotsConcededClub;

                // The percentage is stopped × 100 / (stopped + conceded), so 7 stopped and 3
                // conceded gives 70. Fewer than one stopped gives 0, which also avoids dividing by
                // zero when both are 0.
                return SexyNumberGrid((isCareer ? player.NumCleanSheetsCareer : player.NumCleanSheetsClub).NiceNumber(),
                    (stopped < 1 ? 0 : stopped * 100 / (stopped + conceded)).NiceNumber(),
                    Label("Clean" + Environment.NewLine + "sheets"), Label("Shot %" + Environment.NewLine + "stopped"));
            }

            return SexyNumberGrid((isCareer ? player.NumGoalsCareer : player.NumGoalsCurrentClub).NiceNumber(),
                (isCareer ? player.NumAssistsCareer : player.NumAssistsCurrentClub).NiceNumber(), Label("Goals"), Label("Assists"));
        }

        private View CreateTransferStatsGrid(PlayerVm player)
        {
            // Unparsable JSON and an empty entry list both show the same "no history" label.
            if (!JsonTools.TryFromJson(player.TransferHistoryJson, out TransferHistoryVm history) || history.Entries.NoItems())
            {
                return VeryLightGrayLabel("No transfer history available").HorizCenter();
            }

            var grid = Grid(GridLength.Auto, GridLength.Star).AirAboveSmall();

            // Shows at most the five newest entries. Each row reads "Recruit", "Initial player" or
            // the buying team and price.
            foreach (var entry in history.Entries.OrderByDescending(x => x.DateTimeUtcTicks).Take(5))
            {
                grid.AddRow()
                    .Add(Label(Toolkit.ServerUtcTicksToLocalTime(entry.DateTimeUtcTicks).ShortDate()).AirRight())
                    .Add(Label(entry.IsYouthSign ? "Recruit" : entry.IsFirstClub ? "Initial player"
                        : $"Sold to {entry.PurchasingTeamName} for {entry.PurchaseSum.ShortNum()}").TailTruncate());
            }

            return grid;
        }

        // Action sheet that hands the picked button to the action (not Cancel)
        private async void DisplayActionSheet(string title, string cancel, string destruction, string[] buttons, Action<string> action)
        {
            // Awaits the page's own action sheet. Only a choice that is one of the buttons reaches
            // the action, so Cancel and a dismissed sheet are ignored. Because the method is async
            // void, an exception inside the action does not reach the caller.
            var choice = await DisplayActionSheet(title, cancel, destruction, buttons);

            if (buttons.Contains(choice))
            {
                action(choice);
            }
        }

        // Shows the player view of a swiped-to player in place of the current one
        private async Task Popup(Task<StackLayout> buildView, int delayMs, bool removeAllPopupsFirst)
        {
            // The new card is fully built before the delay and before the old popups are removed.
            var view = await buildView;

            await Task.Delay(delayMs);

            if (removeAllPopupsFirst)
            {
                // The current popups are closed only when asked to, before the new view is pushed.
                await Toolkit.CloseAllPopupsAsync(true);
            }

            await Popup(view);
        }

        // Runs the action once, when the popup showing the player view is closed
        // (or the action a swipe put in its place, see IPopupBackgroundProvider)
        private void OnPopupClosing(Action onClosing)
        {
            // The handler unsubscribes itself on the first Popped event, whichever popup was
            // popped, so the action runs at most once per registration.
            void OnPopped(object sender, PopupNavigationEventArgs args)
            {
                PopupNavigation.Instance.Popped -= OnPopped;
                (IPopupBackgroundProvider.CloseOverride ?? onClosing)();
            }

            PopupNavigation.Instance.Popped += OnPopped;
        }
    }
}
