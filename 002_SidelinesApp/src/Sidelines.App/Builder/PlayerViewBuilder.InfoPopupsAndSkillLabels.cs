/*
 * Builds the popups and skill labels that a player's detail view shows: a rating breakdown by
 * role, a yellow-card notice, a training notice, a two-player skill comparison and a rebuilt
 * player popup for swiping. GetSkillLabelWithAppropriateColor makes one skill value label and
 * wires its tap either to the comparison popup or to the training popup, depending on which mode
 * it picked. RenewPopupWithPlayerInfoAsync loads full player data when only a summary is held,
 * builds the new content through BuildAsync, then closes the last popup and shows the new one. The
 * async void methods are fire-and-forget handlers, so callers cannot await them or catch their
 * exceptions.
 */
using Xamarin.Forms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Sidelines.App.Extensions;
using Sidelines.App.Page.Base;
using Sidelines.App.Domain.Controls;
using Sidelines.ViewModels;

using static Sidelines.App.Domain.Styling;
using static System.Environment;

namespace Sidelines.App.Builder {
    public partial class PlayerViewBuilder : ElroFenContentPage {
        
        /// <summary>
        /// Stacks a header, an optional customize link, the explanatory text and a GK/DEF/MID/ATT
        /// rating grid into one popup, and awaits its display.
        /// </summary>
        async void PopupPlayerRatingHelpAsync(PlayerVm player, bool isMyPlayer) {

            var spans = new List<Span> {
                Span($"A player's Rating is an estimate of his general skill level.{NewLine}{NewLine}"),

                Span($"Rating is computed by multiplying skill values (like Shooting) by their importance. Importance depends on role, i.e. 10 Shooting will increase Rating more for an attacker than for a defender.{NewLine}{NewLine}The default importance of each skill is a jack of all trades, and may differ from your own preference.{NewLine}{NewLine}To assign skill importance and create your own Custom Rating for easy assessment or comparison, check out 'Customize Rating' above.")
            };
            var lbl = LabelFromSpans(spans).AirBelowBig();

            // The link shows when the club has premium or the player is the user's own. Otherwise
            // a hidden vertical stack fills the slot, so the Add call below always receives the
            // same items.
            var slTop = DmClubInfo.HasPremium || isMyPlayer
                ? StackHorizontal
                    .NoAirVisiStyleContainer()
                    .Add(
                        VeryLightGrayLabel("edit")
                            .FaSolid()
                            .HorizCenter()
                            .AirRightSmall()
                            .VertiCenter()
                            .Smaller()
                            .Smaller()
                            .MarginTop(2),
                        ElroFenLink("Customize Rating", () => OpenCustomRatingFormulaPopupForPlayer(player, true), true, false, 1000)
                    )
                    .HorizCenter()
                    .VertiCenter()
                    .AirBelowBig()
                : StackVertical.Hide();

            // Four equal star columns, one per role. The first row holds the role headers, and
            // each later Add fills the next cell of the current row.
            var gr = Grid(GridLength.Star, GridLength.Star, GridLength.Star, GridLength.Star)
                .HorizCenter()
                .AddRow()
                .Add(CreamLabel("GK").AirLeftBig().UpperSmall())
                .Add(CreamLabel("DEF").AirLeftBig().UpperSmall())
                .Add(CreamLabel("MID").AirLeftBig().UpperSmall())
                .Add(CreamLabel("ATT").AirLeftBig().UpperSmall());

            // With a custom rating active, the custom values go first in orange. They are followed
            // by a "Default rating" caption across all cells and a second header row, so the
            // default values added below sit under that second header.
            if (DmCustomRating.IsUsingCustomRating) {
                var (g, d, m, a) = DmCustomRating.GetCustomRatings(player);

                gr
                    .AddRow()
                    .Add(SexyLabel(g.ShortNum()).HorizStart().Orange().AirLeftBig())
                    .Add(SexyLabel(d.ShortNum()).HorizStart().Orange().AirLeftBig())
                    .Add(SexyLabel(m.ShortNum()).HorizStart().Orange().AirLeftBig())
                    .Add(SexyLabel(a.ShortNum()).HorizStart().Orange().AirLeftBig())
                    .AddRow()
                    .AddToAllCells(
                        Label("Default rating")
                            .AirLeftBig()
                            .AirAboveBig()
                            .AirBelowTiny()
                    )
                    .AddRow()
                    .Add(CreamLabel("GK").AirLeftBig().UpperSmall())
                    .Add(CreamLabel("DEF").AirLeftBig().UpperSmall())
                    .Add(CreamLabel("MID").AirLeftBig().UpperSmall())
                    .Add(CreamLabel("ATT").AirLeftBig().UpperSmall());
            }

            // The default role ratings are always the last row: the only row when no custom rating
            // is used, or the row under the "Default rating" caption otherwise.
            gr
                .AddRow()
                .Add(
                    SexyLabel(player.GkRating.ShortNum())
                        .HorizStart()
                        .AirLeftBig()
                )
                .Add(
                    SexyLabel(player.DefRating.ShortNum())
                        .HorizStart()
                        .AirLeftBig()
                )
                .Add(
                    SexyLabel(player.MidRating.ShortNum())
                        .HorizStart()
                        .AirLeftBig()
                )
                .Add(
                    SexyLabel(player.AttRating.ShortNum())
                        .HorizStart()
                        .AirLeftBig()
                );

            // The explanatory text is swapped for Placeholder while a custom rating is active,
            // because the grid then already contrasts custom and default values.
            var helpSl = StackVertical
                .Add(
                    BigPopupHeaderLabel($"{player.FirstNameOrAlias.Genitive()} rating"),
                    slTop,
                    !DmCustomRating.IsUsingCustomRating ? lbl : Placeholder,
                    gr
                );

            await Popup(helpSl.ToPopup());
        }

        /// <summary>
        /// Passes the player's market price to the shared insufficient-cash popup.
        /// </summary>
        async void PopupPlayerStrafedWithInsifficientCash(PlayerVm player) {
            await PopupInsufficientCash(player.MarketPriceLong);
        }

        async void PopupAccruedYellowCardInfo(PlayerVm player) {
            
            // The thresholds (10 cards, a 2-match ban, the 100-match exemption) are literal
            // numbers inside the interpolated text and are not read from any setting.
            await Popup(
                "Yellow cards", 

                $"{player.FullName} has accrued {player.NumYellowCardsAccumulated} yellow {"card".Plur(player.NumYellowCardsAccumulated)}.{NewLine}{NewLine}" +

                $"At {10} cards, " +
                
                $"he's banned from all matches until you've played another {2} league matches.{NewLine}" +
                $"{NewLine}" +

                $"Managers with less than {100} league matches are exempt from yellow cards."
            );
        }

        async void PopupSkillTrainingInProgress(PlayerVm player) {
  
            await Popup(
                "Trained skill", 
                $"{player.FirstNameOrAlias.FirstWord()} is working to improve this skill"
            );
        
        }

        /// <summary>
        /// Returns "??" for a negative skillId. Compare mode applies only when skillsToCompareTo is
        /// non-null and skillId is 1 to 7. Example: player 12 against 9 shows +3 in green, and 0 is
        /// also green. Without compare mode the raw value shows in orange when training, else in
        /// baseLabelColor or white. Example: threshold 15 with boldIfHigh gives 18 in bold at size
        /// 16 and 14 at normal size 15.
        /// </summary>
        public Label GetSkillLabelWithAppropriateColor(PlayerVm player, short[] skillsToCompareTo, int minSkillValueToBeConsideredHigh, int skillId, string playerName, bool isValuePercentage = false, bool boldIfHigh = false, bool isTrainingThisSkill = false, string comparedToPlayername = null, Color? baseLabelColor = null) {
            
            if (skillId < 0) {
                return Label("??").Color(baseLabelColor ?? ColorWhite);
            }

            // Any skillId outside 1 to 7 falls back to plain display even when comparison skills
            // are supplied.
            var hasCmpTo = skillsToCompareTo != null && skillId >= 1 && skillId <= 7;

            var numSkillResult = hasCmpTo
                ? player.Skills[skillId] - skillsToCompareTo[skillId]
                : player.Skills[skillId];

            var colorSkillResult = hasCmpTo
                ? (numSkillResult >= 0 ? ColorGreen : ColorRed)
                : isTrainingThisSkill
                    ? ColorOrange
                    : (baseLabelColor ?? ColorWhite);

            var strSkillResult = hasCmpTo
                ? numSkillResult.NiceWithPlusOrMinus()
                : numSkillResult.NiceNumber();

            // When isValuePercentage is false, a null second span is passed to LabelFromSpans.
            var lbl = LabelFromSpans(
                Span(
                    strSkillResult,
                    bold: !hasCmpTo && boldIfHigh && numSkillResult >= minSkillValueToBeConsideredHigh
                ).FontSize(!hasCmpTo && boldIfHigh && numSkillResult >= minSkillValueToBeConsideredHigh ? 16 : 15).Color(colorSkillResult),
                isValuePercentage 
                    ? Span("%")
                    : null
            );

            // A tap in compare mode reopens both raw values by name. It reads skillsToCompareTo at
            // tap time, so later changes to that array show up.
            if (hasCmpTo) {
                lbl.MakeClickable(async () => {
                    await PopupCompareSkillScale(
                            skillId, 
                            skillsToCompareTo[skillId], 
                            comparedToPlayername, 
                            player.Skills[skillId], 
                            playerName
                        );
                });
            }
            else if (isTrainingThisSkill) {
                // Training takes the tap only when there is no comparison, matching the color
                // choice above.
                lbl.MakeClickable(() => PopupSkillTrainingInProgress(player));
            }

            return lbl;
        }

        // The comparison of one skill between the two players of a compare view
        Task PopupCompareSkillScale(int skillId, int otherValue, string otherName, int myValue, string myName) =>
            Popup($"{GetSkillName(skillId)} comparison", $"{myName}: {myValue.NiceNumber()}{NewLine}{otherName}: {otherValue.NiceNumber()}");

        /// <summary>
        /// Rebuilds the player popup with the given options and replaces the currently shown popup.
        /// Nothing is shown when p is null or its loading fails.
        /// </summary>
        async void RenewPopupWithPlayerInfoAsync(PlayerVm p, bool hasPlayerGuidsToSwipeTo, bool isMyPlayer, bool showActionMenuForMyPlayer,
            bool includeGamesGoalsTransferStats, Action<Guid> renameAction, Action<Guid> raiseAction, Action<PlayerVm> listUnListAction,
            Action<Guid> sackAction, short[] skillsToCompareTo, string nameToCompareTo, bool allowCompare, bool allowLinking, Domain.StatOffsets statOffsets,
            bool hideInjuryAndBanInfo, List<PlayerVm> playersToSwipeTo, List<(Guid Guid, int Wage)> playerGuidsAndWagesToSwipeTo) {
            StackLayout slPopup = null;

            if (p != null) {

                // A Rating below 1 is taken to mean that only summary data is held for a swiped-to
                // player, so the full data is loaded by Guid. The salary is captured first, and
                // only a positive value is copied onto the loaded player.
                if (hasPlayerGuidsToSwipeTo && p.Rating < 1) {
                    var wage = p.Salary;

                    p = await GetOrLoadPlayerDataOrShowErrorAsync(p.Guid);

                    if (wage > 0 && p != null) {
                        p.Salary = wage;
                    }
                }

                if (p != null) {
                    var offsetToRank = 0; 

                    // The new content is built before the old popup closes, so the previous popup
                    // stays visible while BuildAsync runs.
                    slPopup = await BuildAsync(
                        player: p,
                        isMyPlayer: isMyPlayer,
                        showActionMenuForMyPlayer: showActionMenuForMyPlayer,
                        includeGamesGoalsTransferStats: includeGamesGoalsTransferStats,
                        renameAction: renameAction,
                        raiseAction: raiseAction,
                        listUnListAction: listUnListAction,
                        sackAction: sackAction,
                        skillsToCompareTo: skillsToCompareTo,
                        nameToCompareTo: nameToCompareTo,
                        allowCompare: allowCompare,
                        allowLinking: allowLinking,
                        statOffsets: statOffsets,
                        hideInjuryAndBanInfo: hideInjuryAndBanInfo,
                        playersToSwipeTo: playersToSwipeTo,
                        playerGuidsAndWagesToSwipeTo: playerGuidsAndWagesToSwipeTo
                    );

                    // Closes the previous popup first, so the new one replaces it instead of
                    // stacking on top.
                    await Toolkit.CloseLastPopupAsync(true);
                    await Popup(slPopup);
                }
            }
        }

    }
}
