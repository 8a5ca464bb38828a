/*
 * Walks a newly signed-in user through creating a manager: typing a name, optionally entering a
 * referral code, picking a game server, and then calling the API to create the manager before
 * moving to the team introduction page. One long async flow started by the submit button drives
 * the work. It polls shared state every 100 ms: the two referral radio buttons,
 * SelectedServerHost, ReferrerPublicManagerGuid and whether popups are open. Event handlers and
 * button callbacks set that state. SetInitialView must run first, on navigation, because it
 * creates the controls the other methods use. If the chosen host cannot be stored in Pref, the app
 * exits instead of creating the account.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Sidelines.App.Domain;
using Sidelines.App.Domain.Controls;
using Sidelines.App.Extensions;
using Sidelines.App.Page.Base;
using Sidelines.ViewModels.Hub;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Sidelines.App.Page;

public class CreateNewManagerPage : ElroFenContentPage
{
    /// <summary>
    /// The view is built only when the page is navigated to, so the control fields stay null until
    /// that event has fired.
    /// </summary>
    public CreateNewManagerPage() : base(true, true)
    {
        OnNavigatedTo += (_, _) =>
        {
            SetInitialView();
        };
    }

    /// <summary>
    /// Sent to the referral lookup and CreateManager, stored as Pref.AccountEmail on success, and
    /// logged only through WithoutEmailDomain.
    /// </summary>
    public string Email { get; set; } //Passed in from third party sign-in result

    private Entry _txtName;
    private Label _lblInvalidName;
    private ElroFenNeoButton _btnSubmitManagerName;
    /// <summary>
    /// Written by OnNameChanged and read by SetNameError, where it alone decides whether the submit
    /// button is visible.
    /// </summary>
    private bool _isNameValid;
    private StackLayout _stackSelectServer;
    private StackLayout _stackEnterName;
    private StackLayout _stackRecruitAFriend;
    /// <summary>
    /// Empty until either a confirmed referral code or a server button sets it; the submit flow
    /// waits on this becoming non-empty.
    /// </summary>
    private string SelectedServerHost { get; set; }
    private Label _headerLabel;
    private StackLayout _stackChosenName;
    private RadioButton _rdoRafNo;
    private RadioButton _rdoRafYes;
    /// <summary>
    /// Stays Guid.Empty unless a referral code is confirmed, and is reset to Empty each time the
    /// Yes option is checked; it is always passed to CreateManager.
    /// </summary>
    private Guid ReferrerPublicManagerGuid { get; set; }

    private void SetInitialView() =>
        Uif(() =>
        {
            // Only the name section starts visible; the chosen-name stack starts empty and the
            // referral and server stacks stay hidden until the submit flow reveals them.
            Container
                .Add(_headerLabel = BigHeaderLabel("Welcome to Sidelines!"))
                .Add(Air)
                .Add(_stackEnterName = StackVertical
                    .Add(Label("Let's get your club established!"))
                    .Add(Label("You'll need a manager name:"))
                    .Add(Air)
                    .Add(_txtName = Entry("Enter name...", OnNameChanged)
                        .AirBelowTiny())
                    .Add(SmallAir)
                    .Add(_lblInvalidName = RedLabel(""))
                    .Add(BigAir)
                    .Add(_btnSubmitManagerName = Button("This will be my manager name", OnManagerNameSubmitted, 10000).HorizFillExp())
                    .Add(HugeAir)
                )
                .Add(_stackChosenName = StackVertical)
                .Add(_stackRecruitAFriend = StackVertical.Hide())
                .Add(_stackSelectServer = StackVertical.Hide());

            // Because _isNameValid is still false here, this also hides the submit button until
            // OnNameChanged accepts a name.
            SetNameError(string.Empty);
        });

    /// <summary>
    /// If the user backs out of the referral popup before any code is confirmed, the choice is
    /// flipped to No, so the submit flow can continue without a referral.
    /// </summary>
    public async void UserHitBackButton()
    {
        await MainThread.InvokeOnMainThreadAsync(async () =>
        {
            if (await Toolkit.HasPopupsAsync())
                if (_rdoRafYes.IsChecked && ReferrerPublicManagerGuid.NotValid())
                {
                    _rdoRafYes.IsChecked = false;
                    _rdoRafNo.IsChecked = true;
                }
        });
    }

    /// <summary>
    /// A single async flow whose steps run in order: show the chosen name, wait for a referral
    /// answer, get a server host, persist it, wait out maintenance, then create the account. The
    /// early returns leave the page where the user can act again.
    /// </summary>
    private void OnManagerNameSubmitted() => Uif(async () =>
    {
        // Validity was already enforced by OnNameChanged, which hides the button for names outside
        // 3 to 16 characters; trimming here matches that check.
        var managerName = (_txtName.Text ?? string.Empty).Trim();
        _stackEnterName.Hide();
        _headerLabel.Text = "Sidelines";

        await Task.Delay(50);
        _stackChosenName.Clear()
            .Add(WhiteHeaderLabel("Creating manager").HorizCenter())
            .Add(GreenLabel(managerName).FontSize(17).HorizCenter())
            .Add(HugeAir)
            .Add(HugeAir);

        await Task.Delay(100);
        // The first loop waits for either radio to be checked. The second keeps waiting while a
        // popup is open, or while Yes is checked but no referral has yet supplied a host.
        ShowRecruitAFriendSection();

        //Wait until we've given R3f answer or we're serving from other GameServer
        while (_rdoRafNo.IsChecked == false && _rdoRafYes.IsChecked == false)
            await Task.Delay(100);

        //Wait on R3f
        while (await Toolkit.HasPopupsAsync() || _rdoRafYes.IsChecked && SelectedServerHost.IsEmpty())
            await Task.Delay(100);

        // A successful referral already set the host to the recruiter's server, so the server list
        // is fetched and shown only without one.
        if (SelectedServerHost.IsEmpty())
        {
            //Get all game servers from default server
            await SpinnerStartAsync("Loading game server list...");
            var gameServerList = await App.Api.GetGameServerListAsync();
            // The list is retried once after 500 ms if it is missing, empty, or lacks the default
            // host.
            if (gameServerList == null || gameServerList.Servers.NoItems() || gameServerList.Servers.All(s => s.ServerHost != Toolkit.DefaultServerHost))
            {
                await Task.Delay(500);
                gameServerList = await App.Api.GetGameServerListAsync();
            }

            await SpinnerStopAsync();
            //Is Api down?
            if (gameServerList == null || gameServerList.Servers.NoItems() || gameServerList.Servers.All(s => s.ServerHost != Toolkit.DefaultServerHost))
            {
                Toolkit.LogErrorText(gameServerList is null
                    ? "App, create manager, game server list null"
                    : $"App, create manager, game server list not proper: {JsonConvert.SerializeObject(gameServerList)}");

                await Popup("Oh no", "The server list could not be retrieved (network issue?). Please try again in a minute!");
                while (await Toolkit.HasPopupsAsync())
                    await Task.Delay(100);

                Toolkit.ExitApplication(); //no app restart here since pref would be on default
                return;
            }

            // Only the domain-stripped email goes into telemetry, along with the host names
            // offered.
            Toolkit.Tele($"New user {managerName} ({Email.WithoutEmailDomain()}). Game servers={JsonConvert.SerializeObject(gameServerList.Servers.Select(x => x.ServerHost).ToList())}");
            ShowServerSelector(gameServerList);

            //Wait until user selected server
            while (SelectedServerHost.IsEmpty() || await Toolkit.HasPopupsAsync())
                await Task.Delay(100);
        }

        Pref.ServerHost = SelectedServerHost;
        // A stored value shorter than five characters is treated as a failed write. It is replaced
        // with the default host, then checked again after a 5 s wait before giving up.
        if (Pref.ServerHost?.Length < 5)
        {
            var serverHostOverrideError = Pref.ServerHost;         
            Pref.ServerHost = Toolkit.DefaultServerHost;

            Toolkit.LogErrorText($"Pref.ServerHost was attempted set to SelectedServerHost ({SelectedServerHost}) but became {serverHostOverrideError}. Attempted force overwrite to EW. Now, Pref.ServerHost={Pref.ServerHost}");
        }
        if (Pref.ServerHost?.Length < 5)
            await Task.Delay(5000);
        if (Pref.ServerHost?.Length < 5)
        {
            Toolkit.LogErrorText($"New user {managerName} ({Email.WithoutEmailDomain()}) tried to save serverhost={SelectedServerHost} | Pref got set to: {Pref.ServerHost}");
            await PopupError("Your device has denied this app access to store critical data like game server info."+Environment.NewLine + Environment.NewLine +
                "To proceed, please allow writing to storage."+Environment.NewLine + Environment.NewLine +
                "To proceed, you may need to kill and restart, or uninstall and start, the app.");

            while (await Toolkit.HasPopupsAsync()) //this ensures we do not kill the app/mngrview will initiate start into sign in view at next start
                await Task.Delay(100);

            Toolkit.ExitApplication();
            return;
        }
        Toolkit.LogInfoText($"New user {managerName} ({Email.WithoutEmailDomain()}) stored game server: {Pref.ServerHost}");

        // Polls maintenance status once a second, restarting the spinner text each round, until
        // maintenance ends.
        do
        {
            await Data.UpdateIsMaintenance();
            if (Data.IsMaintenance)
            {
                await SpinnerStartAsync("Waiting for maintenance end (5m or less)");
                await Task.Delay(1000);
            }
        } while (Data.IsMaintenance);

        await SpinnerStopAsync();
        await SpinnerStartAsync("Creating account...");
        var result = await App.Api.CreateManager(managerName, Email, Pref.ServerHost, ReferrerPublicManagerGuid);
        // For name problems, the name section is shown again so another name can be submitted;
        // that restarts this whole flow from the top.
        if (result.ResultCode == Sidelines.Shared.ResultCode.NameUnavailable || result.ResultCode == Sidelines.Shared.ResultCode.NameUnacceptable)
        {
            await SpinnerStopAsync();
            if (result.NameUnacceptableReason.IsNotEmpty())
                await Popup("Manager name unavailable", result.NameUnacceptableReason);
            else
                await PopupError("Sorry, this name is unavailable.");

            _stackEnterName.Show();
            return;
        }
        if(result.ResultCode == Sidelines.Shared.ResultCode.ReferrerDataUnavailable)
        {
            await SpinnerStopAsync();
            await PopupError("Data on your recruiter is unavailable." + Environment.NewLine + Environment.NewLine + "Please try again later, or without a referral code");
            return;
        }
        //Return nags on cooldown
        var cooldownExpiryUtcAt = result.CooldownExpiryTimeUtcTicks;
        // The cooldown counts as active if its expiry is later than five seconds ago. For example,
        // an expiry 30 s from now is greater than now minus 5 s, so the cooldown message appears.
        var nowMinusMinute = DateTime.UtcNow.AddSeconds(-5);
        if (cooldownExpiryUtcAt > nowMinusMinute.Ticks)
        {
            await SpinnerStopAsync();
            await PopupError("This action is on cooldown");
            return;
        }
        if (result.ResultCode != Sidelines.Shared.ResultCode.Success)
        {
            await SpinnerStopAsync();
            await HandleError(result);
            return;
        }

        // The id is converted to text and parsed as a Guid. Only a parseable, non-empty id is
        // saved to Pref and leads on to the team page.
        if (Guid.TryParse(result.ManagerId.ToString(), out Guid managerId) && managerId != Guid.Empty)
        {
            Pref.ManagerId = result.ManagerId;
            Pref.AccountEmail = Email;

            //Our start package might not have been generated yet, so we fetch it
            await Data.GetStartPackage();

            await SpinnerStopAsync();
            await App.Page.TeamIntroductionPage.NavigateTo(true, true);
        }
        else
        {
            await SpinnerStopAsync();
            await PopupError("Sorry! Club creation failed. Please try again in a few minutes.");
        }
    });

    /// <summary>
    /// Both radios share one group, so checking one unchecks the other. Only Yes gets a handler;
    /// checking No simply satisfies the submit flow's first wait loop.
    /// </summary>
    private void ShowRecruitAFriendSection()
    {
        _stackRecruitAFriend.Clear()
            .Add(OrangeLabel("Optional: Got a referral code from a friend?"))
            .Add(Air)
            .Add(StackHorizontal
                .Add(_rdoRafNo = new RadioButton { GroupName = "Foo" })
                .Add(Label("Continue without code").AirLeftSmall().VertiCenter()))
            .Add(SmallAir)
            .Add(StackHorizontal
                .Add(_rdoRafYes = new RadioButton { GroupName = "Foo" })
                .Add(Label("Yes, I have a code from a friend").AirLeftSmall().VertiCenter()))
            .Add(HugeAir)
            .Add(HugeAir).Show();
        _rdoRafYes.CheckedChanged += OnRafYes;
    }

    /// <summary>
    /// CheckedChanged also fires on uncheck, so only the checked state opens the popup. Any
    /// previously confirmed referrer is cleared first.
    /// </summary>
    private async void OnRafYes(object sender, CheckedChangedEventArgs e)
    {
        if (_rdoRafYes.IsChecked)
        {
            ReferrerPublicManagerGuid = Guid.Empty;

            var container = BuildPopupContainer();
            var txtReferralCode = Entry("Click here to enter code...", null, ReturnType.Done);
            container
                .Add(BigHeaderLabel("Got a code"))
                .Add(Label("Enter the code your friend provided you with:").AirBelowSmall())
                .Add(txtReferralCode.AirBelowHuge());

            container
                .Add(StackHorizontal
                    .Add(Button("Cancel", async () =>
                    {
                        // Switching back to No ends the second wait loop in the submit flow once
                        // the popups close, and the flow then goes on to the server list.
                        Uif(() =>
                        {
                            _rdoRafYes.IsChecked = false;
                            _rdoRafNo.IsChecked = true;
                        });

                        await Toolkit.CloseAllPopupsAsync();
                    }, 1500).AirRight())
                    .Add(Button("Use this code", async () =>
                        await OnRafCodeEnteredAsync((txtReferralCode.Text ?? string.Empty).Trim().ToLower()), 1500)));

            await Popup(container);
        }
    }
    private async Task OnRafCodeEnteredAsync(string codeLower)
    {
        // Codes are lower-cased and trimmed by the caller and must be 8 to 30 characters. For
        // example, a 7-character code is rejected here with no API call.
        if (codeLower.Length < 8 || codeLower.Length > 30)
        {
            await Popup("Invalid code", "This code does not look valid");
            return;
        }
        
        Toolkit.ShouldKeepSpinning = true;
        await SpinnerStartAsync("Checking referral code...");
        var result = await App.Api.GetReferralCodeInfoAsync(Email, codeLower);

        if (result is null)
            await Popup("Code not in use", "This code does not seem to be in use.");
        else if (result.ReferrerPublicManagerGuid.NotValid() || result.ServerHost.DefaultTo(string.Empty).ToLower().Contains("http") is false)
            await PopupError("Sorry - there was an error retrieving data on your recruiter." + Environment.NewLine + Environment.NewLine +
                "Please try again in a minute, or continue without a referral code.");
        else
        {
            await Toolkit.CloseAllPopupsAsync();
            await Task.Delay(100);
            // The success popup is shown for about 1.5 s, then all popups are closed with
            // forceClose.
            Toolkit.DontClosePopupsBefore = DateTime.Now.AddSeconds(2.0);
            await PopupSuccess("Referral set up! Joining their server...");
            await Task.Delay(1500);
            await Toolkit.CloseAllPopupsAsync(forceClose: true);

            // Setting these releases the submit flow's waits and makes it skip the server list,
            // joining the recruiter's server.
            SelectedServerHost = result.ServerHost;
            ReferrerPublicManagerGuid = result.ReferrerPublicManagerGuid;
        }
    }

    private void ShowServerSelector(GameServerListVm gameServerList)
    {
        // With several servers, a header is shown and one button per server is labelled with its
        // description. With exactly one server, only a single Continue button is shown for it.
        var showSelector = gameServerList.Servers.Count > 1;
        var stack = StackVertical;
        if (showSelector)
            stack
                .Add(OrangeLabel("Select game server"))
                .Add(Label("Choose the closest one for best latency."));

        stack
            .Add(LabelFromSpans(
                    Span("Note: "),
                    Span("inactive", false, 0).LinkColor().MakeClickable(async () =>
                    {
                        await Popup(BuildPopupContainer()
                            .Add(BigHeaderLabel("Inactive clubs"))
                            .Add(Label($"Clubs with no league matches for {100} days straight may be deleted, unless frozen.").AirBelow())
                            .Add(Label($"Supporting the game through a purchase increases this limit to {300} days.").AirBelowBig())
                            .Add(OrangeLabel("How to close this box"))
                            .Add(Label("Hit your device's back button or click outside this box to close it 👍")));
                    }),
                    Span(" clubs may be removed.")).AirBelowBig());
        // Each button only assigns SelectedServerHost; the waiting submit flow picks that up on
        // its next 100 ms poll.
        foreach (var server in gameServerList.Servers.OrderBy(s => s.Description))
            stack
                .Add(Button(showSelector ? server.Description : "Continue", () =>
                {
                    Toolkit.Tele($"User {Email.WithoutEmailDomain()} | Execute SelectedServerHost = {server.ServerHost}");
                    SelectedServerHost = server.ServerHost;
                }, 1500).AirBelowSmall());

        Uif(() => _stackSelectServer.SetContent(stack).Show());
    }

    /// <summary>
    /// Runs on every text change. Exceptions are swallowed, so a failure leaves _isNameValid false
    /// and the submit button as it was.
    /// </summary>
    private async void OnNameChanged()
    {
        try
        {
            _isNameValid = false;
            // If device storage fails its test, the name is never marked valid, so the submit
            // button stays hidden.
            if (Toolkit.TestStorage() is false)
            {
                await PopupError("Unable to load and save crucial manager data to device. Please give the necessary permissions.");
                return;
            }

            var name = (_txtName.Text ?? string.Empty).Trim();
            // An empty name returns without calling SetNameError, so the label and button keep
            // their previous state.
            if (name.Length < 1)
                return;
            // For example, "ab" shows the length error and "abc" clears it and reveals the submit
            // button.
            if (name.Length < 3 || name.Length > 16)
            {
                SetNameError($"Name must contain {3} to {16} characters");
                return;
            }

            _isNameValid = true;
            SetNameError(null);
        }
        catch { }
    }

    private void SetNameError(string error)
    {
        // Null or empty hides the label with empty text; the submit button's visibility follows
        // _isNameValid whatever the message is.
        _lblInvalidName.Text = error.DefaultTo(string.Empty);
        _lblInvalidName.IsVisible = error.IsNotEmpty();
        _btnSubmitManagerName.IsVisible = _isNameValid;
    }
}
