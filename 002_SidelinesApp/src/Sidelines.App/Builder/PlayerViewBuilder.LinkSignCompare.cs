/*
 * Links a player into the pub chat, passes signing on to the market page, and builds a popup for
 * picking a player to compare against. LinkPlayer wraps the API call in a spinner, then shows a
 * success popup or an error message based on the result code. The success popup can offer a link
 * that refreshes pub chat data, closes all popups and opens the pub page. BuildCompareToPopup
 * turns a copy of the player list into a grouped selector and rebuilds the player view from the
 * player it resolves.
 */
using Sidelines.App.Domain;
using Sidelines.App.Domain.Controls;
using Sidelines.App.Extensions;
using Sidelines.App.Page.Base;
using Sidelines.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Sidelines.App.Builder
{
    public partial class PlayerViewBuilder : ElroFenContentPage
    {
        #region Methods

        public async Task LinkPlayer(
            Guid playerGuid,
            string playerName,
            bool allowNavigatingToPub = true)
        {
            // The spinner covers only the API call and is stopped before any result popup opens.
            await this.SpinnerStartAsync("Linking...");

            var result = await this.App.Api.LinkPlayer(playerGuid, playerName);

            await this.SpinnerStopAsync();

            // Only Success shows the confirmation. YouAreNotInAPub gets its own message, and every
            // other code falls through to a generic failure.
            if (result.ResultCode == Sidelines.Shared.ResultCode.Success)
            {
                var popupContent = this.StackVertical
                    .Add(this.BigHeaderLabel("Success"))
                    .Add(this.Label(playerName + " linked in pub chat").HorizCenter())
                    .Add(this.ElroFenLink("Go to pub", NavigateToPubAction).AirAboveBig().ShowWhen(allowNavigatingToPub).HorizCenter());

                await this.Popup(popupContent.ToPopup());
            }
            else if (result.ResultCode == Sidelines.Shared.ResultCode.YouAreNotInAPub)
                await this.PopupError("You must be part of a pub to perform this action");
            else
                await this.PopupError("Failed to link player");
        }

        /// <summary>
        /// Because it is async void for use as a link action, exceptions thrown here reach no
        /// awaiting caller.
        /// </summary>
        private async void NavigateToPubAction()
        {
            await this.SpinnerStartAsync();

            // Pub chat data is refreshed before the popups close and navigation begins.
            this.Data.UpdatePubChat();

            //Close popup
            await this.Toolkit.CloseAllPopupsAsync(true);

            await this.App.Page.Pub.NavigateTo(true, true);

            //Stop spinner
            await this.SpinnerStopAsync();
        }

        /// <summary>
        /// Signing is done entirely by the market page.
        /// </summary>
        public async Task BuildSignPlayerAsync(PlayerVm player)
        {
            await this.App.Page.MarketPage.SignPlayer(player);
        }

        public async Task BuildCompareToPopup(
            PlayerVm player,
            short[] skillsToCompareTo,
            bool isMyPlayer = false,
            bool showActionMenuForMyPlayer = false,
            Action<Guid> renameAction = null,
            Action<Guid> raiseAction = null,
            Action<PlayerVm> listUnListAction = null,
            Action<Guid> sackAction = null,
            string nameToCompareTo = null,
            bool includeGamesGoalsTransferStats = false,
            int? roleMastery = null,
            bool allowNavigating = true,
            StatOffsets statOffsets = null,
            bool allowCompare = true,
            bool allowLinking = true,
            bool hideInjuryAndBanInfo = false,
            List<PlayerVm> playersToSwipeTo = null,
            List<(Guid, int)> playerGuidsAndWagesToSwipeTo = null
            )
        {
            // Every option comes from this copy, and the same copy is passed to the selection
            // handler, so a chosen Guid is resolved against the list it was offered from.
            var playerListCopy = await BuildPlayerListCopyAsync();

            // Players in the same role, without the current player, sorted by name.
            var otherPlayersOfSameRole = playerListCopy.Where(p => p.PositionId == player.PositionId && p.Guid != player.Guid).Select(p => new SelectListOption
            {
                GuidKey = p.Guid,
                DisplayName = p.FullName
            }).OrderBy(p => p.DisplayName).ToList();

            // The current player shares its own PositionId, so it never lands in this group.
            var otherPlayersOfDifferentRole = playerListCopy.Where(p => p.PositionId != player.PositionId).ToList();

            if (otherPlayersOfDifferentRole.Any())
            {
                // This is a non-selectable header with a fresh random Guid, added only when other
                // roles exist. For example, 2 same-role and 3 other-role players give None, 2
                // names, header, 3 names: 7 entries.
                otherPlayersOfSameRole.Add(new SelectListOption(0, Guid.NewGuid(), string.Empty, "Players in another role")
                {
                    IsSelectable = false
                });
                otherPlayersOfSameRole.AddRange(otherPlayersOfDifferentRole.Select(p => new SelectListOption
                {
                    GuidKey = p.Guid,
                    DisplayName = p.FullName
                }).OrderBy(p => p.DisplayName));
            }

            // This fixed Guid identifies the "None" entry and is handed to
            // OnComparedPlayerSelected with the list.
            var optionIdEndComparison = new Guid("B3486EF0-DC0A-4660-B8E5-B2D646F18EC6");

            // It is inserted after both groups are built, so it stays first.
            otherPlayersOfSameRole.Insert(0, new SelectListOption
            {
                GuidKey = optionIdEndComparison,
                DisplayName = "- None -"
            });

            // A non-null player is shown compared against this player's skills and name, with no
            // my-player actions. A null player rebuilds this player's own view with all its
            // original options.
            var popupContent = Selector("Select player to compare to", otherPlayersOfSameRole, null,
                nameToCompareTask => OnComparedPlayerSelected(nameToCompareTask, optionIdEndComparison, playerListCopy,
                    otherPlayer => otherPlayer != null
                        ? BuildAsync(otherPlayer, skillsToCompareTo: player.Skills, nameToCompareTo: player.FullName, allowNavigating: allowNavigating, statOffsets: statOffsets,
                            allowCompare: allowCompare, allowLinking: allowLinking)
                        : BuildAsync(player, skillsToCompareTo: skillsToCompareTo, allowNavigating: allowNavigating, statOffsets: statOffsets, isMyPlayer: isMyPlayer,
                            showActionMenuForMyPlayer: showActionMenuForMyPlayer, renameAction: renameAction, raiseAction: raiseAction,
                            listUnListAction: listUnListAction, sackAction: sackAction, allowCompare: allowCompare, allowLinking: allowLinking,
                            hideInjuryAndBanInfo: hideInjuryAndBanInfo, playersToSwipeTo: playersToSwipeTo, playerGuidsAndWagesToSwipeTo: playerGuidsAndWagesToSwipeTo))
            );

            await this.Popup(popupContent.ToPopup());
        }

        private async Task LinkPlayerAsync(PlayerVm player, bool allowNavigating)
        {
            await this.LinkPlayer(player.Guid, player.FullName, allowNavigating);
        }

        private void OpenCustomRatingFormulaPopupForPlayer(PlayerVm player, bool allowNavigating)
        {
            this.OpenCustomRatingFormulaPopup(player.PositionId, allowNavigating, player);
        }

        /// <summary>
        /// x must be a valid index into Skills.
        /// </summary>
        private static short GetSkillFromXIndex(PlayerVm player, int x)
        {
            return player.Skills[x];
        }

        /// <summary>
        /// A null entry list counts as no match instead of throwing.
        /// </summary>
        private static bool HasMatchPerfEntryForPlayer(PlayerMatchRatingHistory.MatchPerf p, PlayerVm player)
        {
            return p.MatchPerfEntries != null && p.MatchPerfEntries.Any(e => e.PlayerGuid == player.Guid);
        }

        /// <summary>
        /// Matches on Guid alone.
        /// </summary>
        private static bool IsPlayer(PlayerMatchRatingHistory.MatchPerf.PlayerMatchPerfEntry e, PlayerVm player)
        {
            return e.PlayerGuid == player.Guid;
        }

        /// <summary>
        /// Two view models with the same Guid count as the same player.
        /// </summary>
        private static bool IsPlayer(PlayerVm p, PlayerVm player)
        {
            return p.Guid == player.Guid;
        }

        #endregion
    }
}
