/*
 * Handles the player view's Custom Rating settings, player and merit comparison, and short
 * information popups. Each checkbox handler writes its value into a Pref setting, then signals
 * Data that the player list changed and refreshes the DmCustomRating example, so displayed ratings
 * follow the new setting. Slider handlers pass their work to DmCustomRating and, once a change
 * settles, save it behind a spinner. The comparison handler resolves a chosen player from a list
 * copy, builds the comparison view, then replaces any open popups with it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Sidelines.App.Extensions;
using Sidelines.App.Page.Base;
using Sidelines.ViewModels;
using Xamarin.Forms;

namespace Sidelines.App.Builder
{
    public partial class PlayerViewBuilder : ElroFenContentPage
    {
        #region custom rating
        /// <summary>
        /// Sets the preference before notifying, so list and example recompute with the new value
        /// rather than the old one.
        /// </summary>
        void AllowRaisesDeltaChanged(CheckedChangedEventArgs args)
        {
            Pref.CustomRatingWeightByMastery = args.Value;
            Data.NotifyPlayerListChanged();
            DmCustomRating.UpdateExample();
        }

        /// <summary>
        /// Worked example shown to users: 200 rating times 60% mastery gives 120.
        /// </summary>
        StackLayout AboutRegardRoleMastery() => StackVertical.Add(
            BigPopupHeaderLabel("Regard role mastery"),
            Label("Multiplies Custom Rating for a role by the player's mastery level of that role." +
                  Environment.NewLine +
                  Environment.NewLine +
                  "For a 200 Custom Rating player (based on skills) in a role with 60% mastery, this means his Custom Rating will instead be set to 120." +
                  Environment.NewLine +
                  Environment.NewLine +
                  "This setting applies to Custom Ratings for all player positions." +
                  Environment.NewLine +
                  Environment.NewLine +
                  "Default: ON").FullHorizCenter()
        );

        /// <summary>
        /// Same order as the mastery handler: store the preference, then refresh the list and the
        /// example.
        /// </summary>
        void AllowRaisesLevelChanged(CheckedChangedEventArgs args)
        {
            Pref.CustomRatingNormalize = args.Value;
            Data.NotifyPlayerListChanged();
            DmCustomRating.UpdateExample();
        }

        StackLayout AboutDivide() => StackVertical.Add(
            BigPopupHeaderLabel("Shrink Custom Rating"),
            Label("Shrinks the Custom Rating number by dividing it by the total Importance allotted." +
                  Environment.NewLine +
                  Environment.NewLine +
                  "This setting applies to Custom Ratings for all player positions.").FullHorizCenter()
        );

        StackLayout CreateAboutCustomRatingPopup(bool allowNavigation) => CreateAboutCustomRatingStack(allowNavigation).ToPopup();

        /// <summary>
        /// These four openers differ only in the fixed number passed to
        /// OpenCustomRatingFormulaPopup.
        /// </summary>
        void OpenAboutMeritsRatingsCalcStack(bool allowNavigation)
        {
            OpenCustomRatingFormulaPopup(1, allowNavigation);
        }

        void OpenAboutSkillsRatingsCalcStack(bool allowNavigation)
        {
            OpenCustomRatingFormulaPopup(2, allowNavigation);
        }

        void OpenAboutPositionsRatingsCalcStack(bool allowNavigation)
        {
            OpenCustomRatingFormulaPopup(3, allowNavigation);
        }

        void OpenAboutMasteryCalcStack(bool allowNavigation)
        {
            OpenCustomRatingFormulaPopup(4, allowNavigation);
        }

        /// <summary>
        /// The spinner is stopped before either outcome, so the error popup is not left beneath it;
        /// the player list is refreshed only when the save succeeded.
        /// </summary>
        async void OnSliderSettled(double val)
        {
            await SpinnerStartAsync("Saving changes");

            var saved = await DmCustomRating.SliderSettledAsync();

            await SpinnerStopAsync();

            if (saved)
            {
                Data.NotifyPlayerListChanged();
            }
            else
            {
                await PopupError("Changes could not be saved");
            }
        }

        /// <summary>
        /// Each slider change goes straight to DmCustomRating; saving waits for the settled event.
        /// </summary>
        async void OnSliderChanged(byte skillIdCopy, ValueChangedEventArgs args)
        {
            await DmCustomRating.SliderChangedAsync(skillIdCopy, args);
        }
        #endregion

        #region comparison
        /// <summary>
        /// Choosing the end-comparison option leaves comparedTo null, and the builder is still
        /// called with null.
        /// </summary>
        async void OnComparedPlayerSelected(
            Guid selectedMyPlayerId,
            Guid optionIdEndComparison,
            List<PlayerVm> playerListCopy,
            Func<PlayerVm, Task<StackLayout>> buildComparedTo)
        {
            PlayerVm comparedTo = null;
            if (selectedMyPlayerId != optionIdEndComparison)
            {
                comparedTo = playerListCopy.FirstOrDefault(p => p.Guid == selectedMyPlayerId);
                // An id not found in the list copy ends the handler quietly, with the current
                // popups left open.
                if (comparedTo == null)
                {
                    return;
                }
            }

            var stackComparedTo = await buildComparedTo(comparedTo);

            // Open popups are closed before the comparison is shown, so it replaces them instead
            // of stacking on top.
            await Toolkit.CloseAllPopupsAsync(false);

            await Popup(stackComparedTo);
        }

        async void ShowComparison(MeritVm merit)
        {
            // Builds the merit view through the shared MeritFetcher and shows it wrapped as a
            // popup.
            var stackComparedTo = await App.MeritFetcher.BuildMeritBarebonesAsync(merit, false, true);
            await Popup(stackComparedTo.ToPopup());
        }
        #endregion

        #region popup
        async void OpenCustomRatingStack(bool allowNavigation)
        {
            await Popup(CreateAboutCustomRatingStack(allowNavigation).ToPopup());
        }

        /// <summary>
        /// These three popups show the reason text passed in under a fixed title.
        /// </summary>
        async void ShowSkillTooLow(string cantSellReason)
        {
            await Popup("Skill too low", cantSellReason);
        }

        async void ShowCantSellYet(string cantSellReason)
        {
            await Popup("Can't sell yet", cantSellReason);
        }

        async void ShowCantSackYet(string cantSackReason)
        {
            await Popup("Can't sack yet", cantSackReason);
        }
        #endregion
    }
}
