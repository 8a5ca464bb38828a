/*
 * Gives every display manager the app's services and data, plus the page helpers (spinner, popups,
 * labels, buttons) it needs to build views from outside a page. The service shortcuts read
 * AndroidHooks.App on each access. The helpers all run through one private page, which is made the
 * first time a helper is called. Dispose releases that page, and a later helper call makes a new
 * one.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Sidelines.App.Builder;
using Sidelines.App.DisplayManager.Global;
using Sidelines.App.Domain.Controls;
using Sidelines.App.Page.Base;
using Sidelines.App.Service;
using Sidelines.ViewModels;
using Xamarin.Forms;

namespace Sidelines.App.DisplayManager.Base
{
    /// <summary>
    /// Derives from MvvmHelpers.ObservableObject, so a setter that goes through SetProperty raises
    /// PropertyChanged for bindings only when the value actually changes.
    /// </summary>
    public abstract class DmBase : MvvmHelpers.ObservableObject, IDisposable
    {
        /// <summary>
        /// Each shortcut reads AndroidHooks.App again on every access, so a display manager never
        /// holds its own copy of a service. ClubInfo is null when the app has no DmClubInfo, or
        /// when that DmClubInfo has not yet been given a club info object.
        /// </summary>
        protected App App => AndroidHooks.App;
        protected ApiService Api => App.Api;
        protected DataService Data => App.Data;
        protected PreferencesService Pref => App.Pref;
        protected Toolkit Toolkit => App.Toolkit;
        protected ClubInfoVm ClubInfo => App.DmClubInfo?.ClubInfoObj;
        protected DmCustomRating DmCustomRating => App.DmCustomRating;
        protected PlayerViewBuilder PlayerViewBuilder => App.PlayerViewBuilder;

        /// <summary>
        /// With this overload a setter can pass just a change callback while CallerMemberName still
        /// fills in the property name. It only reorders the arguments for the base SetProperty,
        /// which runs the callback only when the value changed.
        /// </summary>
        protected bool SetProperty<T>(ref T backingStore, T value, Action onChanged, [CallerMemberName] string propertyName = "")
        {
            return SetProperty(ref backingStore, value, propertyName, onChanged);
        }

        // The page helpers (popups, spinner, labels...) are the page's own; a display manager reaches them through a page without view
        private PageHelpers _pageHelpers;
        private PageHelpers HelperPage => _pageHelpers ??= new PageHelpers();

        /// <summary>
        /// Each of these wrappers forwards to the helper page, creating it on first use. The
        /// defaults live here rather than on the page: for example, Button gets a 1500 ms click
        /// cooldown and ContinueWithAsync gets showSuccessToast true.
        /// </summary>
        protected Task<List<PlayerVm>> BuildPlayerListCopyAsync() => HelperPage.BuildPlayerListCopyAsync();
        protected Task UpdateClubInfo() => HelperPage.UpdateClubInfo();
        protected Task<bool> ContinueWithAsync(BasicResponseVm result, bool showSuccessToast = true) => HelperPage.ContinueWithAsync(result, showSuccessToast);
        protected Task SpinnerStartAsync(string loadingText) => HelperPage.SpinnerStartAsync(loadingText);
        protected Task SpinnerStopAsync() => HelperPage.SpinnerStopAsync();
        protected Task Popup(string title, string text) => HelperPage.Popup(title, text);
        protected Task Popup(StackLayout stack) => HelperPage.Popup(stack);
        protected Task PopupInsufficientTokens(int cost) => HelperPage.PopupInsufficientTokens(cost);
        protected Task<ElroFenGrid> FeatureNotUnlockedAsync(Func<MeritVm, bool> meritSelectionFunc, bool compactMode = false) => HelperPage.FeatureNotUnlockedAsync(meritSelectionFunc, compactMode);
        protected StackLayout StackVertical => HelperPage.StackVertical;
        protected StackLayout StackHorizontal => HelperPage.StackHorizontal;
        protected Label BigHeaderLabel(string text = "") => HelperPage.BigHeaderLabel(text);
        protected Label Label(string text = "") => HelperPage.Label(text);
        protected ElroFenNeoButton Button(string text, Action onClickAction = null, int clickCooldownMs = 1500) => HelperPage.Button(text, onClickAction, clickCooldownMs);
        protected StackLayout TokenIconStackWithText(string text, long amount = 0, bool autosize = false) => HelperPage.TokenIconStackWithText(text, amount);
        protected Span Span(string text = "") => HelperPage.Span(text);
        protected ElroFenLabel LabelFromSpans(IList<Span> spans) => HelperPage.LabelFromSpans(spans);
        protected ElroFenLabel LabelFromSpans(params Span[] spans) => HelperPage.LabelFromSpans(spans);

        /// <summary>
        /// Only the helper page is released here. Data event handlers are removed by the Cleanup
        /// methods of the subclasses that have them.
        /// </summary>
        public void Dispose()
        {
            _pageHelpers?.Dispose();
            // Clearing the field makes the next helper call build a fresh page instead of reaching
            // the disposed one.
            _pageHelpers = null;
        }

        /// <summary>
        /// A page that is never shown. It re-declares the base page's helpers with new as public
        /// members so that DmBase can call them through an instance.
        /// </summary>
        private sealed class PageHelpers : ElroFenContentPage
        {
            public PageHelpers() : base(true, false)
            {
            }

            /// <summary>
            /// Each member calls the base helper of the same name with its arguments unchanged and
            /// adds no defaults of its own.
            /// </summary>
            public new Task<List<PlayerVm>> BuildPlayerListCopyAsync() => base.BuildPlayerListCopyAsync();
            public new Task UpdateClubInfo() => base.UpdateClubInfo();
            public new Task<bool> ContinueWithAsync(BasicResponseVm result, bool vibrateOnSuccess) => base.ContinueWithAsync(result, vibrateOnSuccess);
            public new Task SpinnerStartAsync(string loadingText) => base.SpinnerStartAsync(loadingText);
            public new Task SpinnerStopAsync() => base.SpinnerStopAsync();
            public new Task Popup(string title, string text) => base.Popup(title, text);
            public new Task Popup(StackLayout stack) => base.Popup(stack);
            public new Task PopupInsufficientTokens(int cost) => base.PopupInsufficientTokens(cost);
            public new Task<ElroFenGrid> FeatureNotUnlockedAsync(Func<MeritVm, bool> meritSelectionFunc, bool compactMode) => base.FeatureNotUnlockedAsync(meritSelectionFunc, compactMode);
            public new StackLayout StackVertical => base.StackVertical;
            public new StackLayout StackHorizontal => base.StackHorizontal;
            public new Label BigHeaderLabel(string text) => base.BigHeaderLabel(text);
            public new Label Label(string text) => base.Label(text);
            public new ElroFenNeoButton Button(string text, Action onClickAction, int clickCooldownMs) => base.Button(text, onClickAction, clickCooldownMs);
            public new StackLayout TokenIconStackWithText(string text, long amount) => base.TokenIconStackWithText(text, amount);
            public new Span Span(string text) => base.Span(text);
            public new ElroFenLabel LabelFromSpans(IList<Span> spans) => base.LabelFromSpans(spans);
            public new ElroFenLabel LabelFromSpans(params Span[] spans) => base.LabelFromSpans(spans);
        }
    }
}
