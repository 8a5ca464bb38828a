// Stand-in for Xamarin.Forms navigation (not served here): one navigation stack and one modal stack for the app,
// shown above Application.MainPage; no transitions.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms.StandIn;

namespace Xamarin.Forms
{
    public interface INavigation
    {
        IReadOnlyList<Page> NavigationStack { get; }
        IReadOnlyList<Page> ModalStack { get; }
        Task PushAsync(Page page);
        Task<Page> PopAsync();
        Task PushModalAsync(Page page);
        Task<Page> PopModalAsync();
    }

    internal sealed class AppNavigationStacks : INavigation
    {
        private readonly List<Page> _pushed = new List<Page>();
        private readonly List<Page> _modal = new List<Page>();

        /// <summary>The root (MainPage) followed by the pushed pages.</summary>
        public IReadOnlyList<Page> NavigationStack
            => new[] { Application.Current?.MainPage }.Where(p => p != null).Concat(_pushed).ToList();

        public IReadOnlyList<Page> ModalStack => _modal.ToList();

        /// <summary>The pushed or modal page shown above MainPage, if any.</summary>
        public Page Top => _modal.LastOrDefault() ?? _pushed.LastOrDefault();

        /// <summary>
        /// The page is pushed at once and a completed task comes back. In Xamarin.Forms the task
        /// completes only after the page transition has run.
        /// </summary>
        public Task PushAsync(Page page) => Push(_pushed, page);
        public Task<Page> PopAsync() => Task.FromResult(Pop(_pushed));
        public Task PushModalAsync(Page page) => Push(_modal, page);
        public Task<Page> PopModalAsync() => Task.FromResult(Pop(_modal));

        private Task Push(List<Page> stack, Page page)
        {
            Shown?.SendDisappearing();
            stack.Add(page);
            page.Parent = Application.Current;
            page.SendAppearing();
            HostScreen.RaiseChanged();
            return Task.CompletedTask;
        }

        private Page Pop(List<Page> stack)
        {
            var page = stack.LastOrDefault();
            if (page == null) return null;
            page.SendDisappearing();
            stack.RemoveAt(stack.Count - 1);
            page.Parent = null;
            Shown?.SendAppearing();
            HostScreen.RaiseChanged();
            return page;
        }

        private Page Shown => Top ?? Application.Current?.MainPage;
    }
}
