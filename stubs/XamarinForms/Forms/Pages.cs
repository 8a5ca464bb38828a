// Stand-in for Xamarin.Forms pages and the application (not served here). A page gets OnAppearing when it becomes
// the shown page (MainPage, current tab, top of a stack) and OnDisappearing when it stops being it; the host answers
// DisplayAlert/DisplayPromptAsync (see Xamarin.Forms.StandIn.HostDialogs).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms.StandIn;

namespace Xamarin.Forms
{
    public class Page : VisualElement
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create<Page, string>(nameof(Title));

        private bool _hasAppeared;

        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public INavigation Navigation => Application.AppNavigation;

        protected virtual void OnAppearing() { }
        protected virtual void OnDisappearing() { }
        protected virtual bool OnBackButtonPressed() => false;

        /// <summary>The back button as the platform passes it on; true when the page handled it.</summary>
        public bool SendBackButtonPressed() => OnBackButtonPressed();

        internal virtual Page ShownChild => null;

        internal bool HasAppeared => _hasAppeared;

        internal void SendAppearing()
        {
            if (_hasAppeared) return;
            _hasAppeared = true;
            OnAppearing();
            ShownChild?.SendAppearing();
        }

        internal void SendDisappearing()
        {
            if (!_hasAppeared) return;
            ShownChild?.SendDisappearing();
            _hasAppeared = false;
            OnDisappearing();
        }

        public Task DisplayAlert(string title, string message, string cancel)
            => HostDialogs.Ask("alert", title, message, new[] { cancel });

        /// <summary>
        /// True only when the host's answer equals the accept text. If accept and cancel have the
        /// same text, either choice gives true, whereas Xamarin.Forms tells the two buttons apart.
        /// </summary>
        public async Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
            => await HostDialogs.Ask("confirm", title, message, new[] { accept, cancel }) == accept;

        /// <summary>The typed text (cut to maxLength), or null when cancelled.</summary>
        public async Task<string> DisplayPromptAsync(string title, string message, string accept = "OK", string cancel = "Cancel",
            string placeholder = null, int maxLength = -1, Keyboard keyboard = null, string initialValue = "")
        {
            // Only title, message and initialValue reach the host; accept, cancel, placeholder and
            // keyboard are ignored. Xamarin.Forms limits typing to maxLength inside the dialog,
            // but this stub cuts the returned text afterwards, so "abcdef" with maxLength 4 gives
            // "abcd".
            var text = await HostDialogs.Ask("prompt", title, message, new string[0], initialValue);
            return text != null && maxLength >= 0 && text.Length > maxLength ? text.Substring(0, maxLength) : text;
        }

        /// <summary>The picked button's text (cancel and destruction come first), or null when dismissed.</summary>
        public Task<string> DisplayActionSheet(string title, string cancel, string destruction, params string[] buttons)
            => HostDialogs.Ask("actionsheet", title, null, new[] { cancel, destruction }.Where(b => b != null).Concat(buttons));
    }

    public class ContentPage : Page
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create<ContentPage, View>(nameof(Content),
            propertyChanged: (b, o, n) => { ((Element)b).Release(o as Element); ((Element)b).Adopt(n as Element); });

        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }

        public override IEnumerable<Element> LogicalChildren => new Element[] { Content };
    }

    public abstract class MultiPage<T> : Page where T : Page
    {
        private T _currentPage;

        protected MultiPage() { Children = new ElementList<T>(this, OnChildrenChanged); }

        public IList<T> Children { get; }

        /// <summary>The selected tab; setting it is what a tap on the tab does.</summary>
        public T CurrentPage
        {
            get => _currentPage;
            set
            {
                if (ReferenceEquals(_currentPage, value)) return;
                var old = _currentPage;
                _currentPage = value;
                if (HasAppeared) { old?.SendDisappearing(); value?.SendAppearing(); }
                OnPropertyChanged();
                OnCurrentPageChanged();
                HostScreen.RaiseChanged();
            }
        }

        public event EventHandler CurrentPageChanged;

        public override IEnumerable<Element> LogicalChildren => Children;

        internal override Page ShownChild => CurrentPage;

        protected virtual void OnCurrentPageChanged() => CurrentPageChanged?.Invoke(this, EventArgs.Empty);

        protected override bool OnBackButtonPressed() => CurrentPage?.SendBackButtonPressed() ?? false;

        private void OnChildrenChanged()
        {
            if (CurrentPage == null || !Children.Contains(CurrentPage)) CurrentPage = Children.FirstOrDefault();
        }
    }

    public class TabbedPage : MultiPage<Page>
    {
        public Color BarBackgroundColor { get; set; } = Color.Default;
        public Color SelectedTabColor { get; set; } = Color.Default;
    }

    public class Application : Element
    {
        internal static readonly AppNavigationStacks AppNavigation = new AppNavigationStacks();
        private Page _mainPage;

        public Application() { Current = this; }

        public static Application Current { get; set; }

        public Page MainPage
        {
            get => _mainPage;
            set
            {
                if (ReferenceEquals(_mainPage, value)) return;
                var old = _mainPage;
                old?.SendDisappearing();
                Release(old);
                _mainPage = value;
                Adopt(value);
                if (AppNavigation.Top == null) value?.SendAppearing();
                OnPropertyChanged();
                HostScreen.RaiseChanged();
            }
        }

        public override IEnumerable<Element> LogicalChildren => new Element[] { MainPage };
    }
}
