/*
 * Builds the club assistant tab. The constructor sets navigation and adds the stacks that one
 * DmAssistant creates, then starts an unawaited step that appends the sponsorship section. The
 * refresh job and the button query both delegate to that same instance.
 */
namespace Sidelines.App.Page.Club
{
    using DisplayManager.Club;
    using Extensions;
    using Page.Base;
    using Xamarin.Essentials;
    using Xamarin.Forms;

    public class ClubTabAssistant : ElroFenContentPage
    {
        private readonly DmAssistant _dm;

        public ClubTabAssistant() : base(true, true)
        {
            Title = Toolkit.IsWideScreen ? "ASSISTANT" : "ASSIST";
            BackPage = App.Page.HomeTabOverview;
            TabContainer = App.Page.ClubTabContainer;
            _dm = new DmAssistant();
            Container.Add(
                 BigHeaderLabel("Assistant"),
             _dm.CreateHireAssistantStack(),
                _dm.CreateMyAssistantStack(),
                _dm.CreateScoutingReportStack(),
                _dm.NoSponsorshipStack(),
                _dm.CreateExistingSponsorshipStack());
            // This call is not awaited, so the constructor returns first and the sponsorship stack
            // is added after the header and the stacks above.
            InitAsync();
        }

        private async void InitAsync()
        {
            var view = await _dm.CreateSponsorshipNotUnlockedStackAsync();
            var stack = StackVertical.AirAboveHuge().Add(
                BoxHeader("Club sponsorship"),
                view.ToSmoothFrame()).MapVisible("HasNotYetUnlockedSponsorshipContracts", _dm);
            // The code after the await may not run on the UI thread, so the container change is
            // marshalled there.
            await MainThread.InvokeOnMainThreadAsync(() => Container.Add(stack));
        }

        public void AddKeepSponsorshipTerminateButtonStateUpdatedTimer()
        {
            // The condition requires _dm to exist and this page to be showing; the action
            // refreshes the terminate-button state.
            App.PeriodicRefreshService.AddJob("KeepSponsorshipTerminateButtonStateUpdated", 1, async () =>
                    _dm != null && await IsOnPageSafeAsync(App.Page.ClubTabAssistant), null, _dm.UpdateShouldShowTerminateSponsorshipContractButton);
        }

        public bool ShouldShowTerminateSponsorshipContractButton() => _dm?.ShouldShowTerminateSponsorshipContractButton ?? false;
    }
}
