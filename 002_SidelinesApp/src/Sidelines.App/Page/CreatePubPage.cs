/*
 * Shows a pub-creation form to a club that has unlocked pub creation, and a feature-not-unlocked
 * panel otherwise, rebuilding the view each time the page is navigated to. The Create pub button
 * passes trimmed inputs to CreatePub. CreatePub checks pub membership, name and description
 * length, and available cash locally before calling the API. It then handles a server cooldown or
 * rejection reasons. On success it clears seen chat ids, refreshes club info and the pub refresh
 * jobs, and navigates to the pub page.
 */
using System.Threading.Tasks;
using Sidelines.App.Extensions;
using Sidelines.App.Page.Base;
using Sidelines.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Sidelines.App.Page
{
    public class CreatePubPage : ElroFenContentPage
    {
        private Entry _txtPubName;
        private Entry _txtPubDescription;
        private readonly StackLayout _stackCreation;
        private readonly Label _lblGotWhatItTakes;
        private readonly StackLayout _stackFeatureNotUnlocked;

        public CreatePubPage()
            : base(true, true)
        {
            BackPage = App.Page.HomeTabOverview;

            Container.Add
            (
                BigHeaderLabel("Create a pub"),
                _lblGotWhatItTakes = Label("Got what it takes to run a pub?").Hide(),
                Air,
                _stackFeatureNotUnlocked = StackVertical,
                BigAir,
                _stackCreation = StackVertical
            );

            // Rebuilding on every visit makes the visible sections follow the current unlock state
            // and gives a fresh, empty form.
            OnNavigatedTo += async (_, _) =>
            {
                await UpdateView();
            };
        }

        private async Task UpdateView()
        {
            // The panel is awaited here, outside the main-thread block, because that lambda is
            // synchronous; an unlocked club gets Placeholder and never uses it.
            View notUnlockedGrid = ClubInfo.HasUnlockedCreatePubs
                ? Placeholder
                : await FeatureNotUnlockedAsync(x => x.WillUnlockPubCreation);

            await SpinnerStartAsync();

            // All visibility and content changes happen on the main thread.
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                _stackCreation.ShowWhen(ClubInfo.HasUnlockedCreatePubs);
                _lblGotWhatItTakes.ShowWhen(ClubInfo.HasUnlockedCreatePubs);
                _stackFeatureNotUnlocked.ShowWhen(!ClubInfo.HasUnlockedCreatePubs);

                if (!ClubInfo.HasUnlockedCreatePubs)
                    _stackFeatureNotUnlocked.SetContent(notUnlockedGrid);

                // Each call builds new Entry controls and reassigns the fields, so earlier typed
                // text is discarded and the button always reads the latest entries.
                if (ClubInfo.HasUnlockedCreatePubs)
                {
                    var stack = StackVertical;

                    stack.Add
                    (
                        OrangeHeaderLabel("Pub name"),
                        Label("5 - 40 characters").AirBelowSmall(),
                        _txtPubName = Entry("The name of your pub", returnType: ReturnType.Next),
                        BigAir,
                        OrangeHeaderLabel("Pub description"),
                        Label("Up to 160 characters").AirBelowSmall(),
                        _txtPubDescription = Entry("A description for your pub", returnType: ReturnType.Done),
                        HugeAir,
                        CashIconStackWithText("Establishment cost:", Sidelines.Shared.SharedConsts.Pub.EstablishmentCost),
                        Air,
                        Button("Create pub", async () => await CreatePub(_txtPubName.Text.TrimSafe(), _txtPubDescription.Text.TrimSafe()))
                    );

                    _stackCreation.SetContent(stack);
                }
            });

            await SpinnerStopAsync();
        }

        private async Task CreatePub(string pubName, string description)
        {
            // A null ClubInfo yields false, which is treated as not being in a pub.
            if (ClubInfo?.Pub.IsNotEmpty() ?? false)
            {
                await Popup("Already in a pub", "To create a new pub, you must first leave your current one.");
                return;
            }

            // Name
            if (pubName.Length is < 5 or > 40)
            {
                // Reached for trimmed lengths 0–4 or 41 and up; for example "Pub" (3) fails, while
                // 5 and 40 pass.
                await Popup("Name error", "Name length must be between 5 and 40 characters");
                return;
            }

            // Description
            if (description.Length > 160)
            {
                // Exactly 160 characters is still accepted.
                await Popup("Description error", "Max pub description length is 160 characters");
                return;
            }

            // Cash equal to the establishment cost passes.
            if (DmClubInfo.AvailableCash < Sidelines.Shared.SharedConsts.Pub.EstablishmentCost)
            {
                await PopupInsufficientCash(Sidelines.Shared.SharedConsts.Pub.EstablishmentCost);
                return;
            }

            // Set before the spinner starts and cleared only after the refreshes below.
            Toolkit.ShouldKeepSpinning = true;

            await SpinnerStartAsync("Creating pub...");

            var result = await App.Api.CreatePub(pubName, description);

            // A positive expiry means the server refused on cooldown; the shown time is converted
            // to local time with 5 seconds added.
            if (result.CooldownExpiryTimeUtcTicks > 0)
            {
                await Popup("Action on cooldown", $"Joining a pub is on cooldown until {Toolkit.ServerUtcTicksToLocalTime(result.CooldownExpiryTimeUtcTicks).AddSeconds(5).ToLongTimeString()}");
                return;
            }

            if (result.NameUnacceptableReason.IsNotEmpty())
            {
                await Popup("Name error", result.NameUnacceptableReason);
                return;
            }

            if (result.DescriptionUnacceptableReason.IsNotEmpty())
            {
                await Popup("Description error", result.DescriptionUnacceptableReason);
                return;
            }

            // A false result stops here, skipping the refreshes and navigation.
            if (!await ContinueWithAsync(result, true))
                return;

            // Seen chat ids are cleared before the pub chat refresh runs.
            App.Data.SeenChatEntryIds.Clear();

            // Club info is updated first, then both named refresh jobs run immediately rather than
            // waiting for their period.
            await Data.UpdateClubInfo();
            await App.PeriodicRefreshService.RunNow("PubInfoRefresh");
            await App.PeriodicRefreshService.RunNow("PubChatRefresh");

            Toolkit.ShouldKeepSpinning = false;

            await SpinnerStopAsync();
            // Navigation happens only after the spinner is stopped.
            await App.Page.Pub.NavigateTo();
        }
    }
}
