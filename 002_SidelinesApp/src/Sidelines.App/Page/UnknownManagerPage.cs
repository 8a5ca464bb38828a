/*
 * Handles a device with no known manager. Each time the page is navigated to, it either resumes
 * entry of a reclaim code that is still valid or starts Google account selection.
 * `OnReceivedChosenAccountInfo` takes the chosen email and finds a server host, asking the hub if
 * needed. It then sends the user to new-manager creation or requests a reclaim code, storing the
 * code's expiry, message and email in `Pref` so that `SetInitialView` can resume later. A
 * submitted code is cleaned, checked for length and sent to `ReclaimManagerId`. Success stores the
 * email and manager id and restarts the app, while cooldown or expiry exits it.
 */
using Sidelines.App.Domain.Controls;
using Sidelines.App.Extensions;
using Sidelines.App.Page.Base;
using Sidelines.App.Service;
using Sidelines.Shared;
using Sidelines.ViewModels;
using Sidelines.ViewModels.Hub;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Exception = System.Exception;

namespace Sidelines.App.Page
{
    public class UnknownManagerPage : ElroFenContentPage
    {
        /// <summary>
        /// `_txtCode` is created once through `??=` in `SetViewEnterCodeAsync`, so every rebuild of
        /// the content reuses the same `Entry`, and `OnSubmitCodeAsync` reads from that `Entry`.
        /// </summary>
        private Entry _txtCode;
        private readonly StackLayout _stackContent;
        private readonly Label _header;

        public UnknownManagerPage(): base(true, true)
        {
            Container.Add(_header = BigHeaderLabel("Sidelines"));
            Container.Add(_stackContent = StackVertical);

            // Runs on every navigation to this page, not just the first, so the choice between
            // resuming and selecting an account is made again each time.
            OnNavigatedTo += (sender, args) => SetInitialView();
        }

        void SetInitialView()
        {
            Uif(async () =>
            {
                // The code must stay valid for more than one more minute. For example, valid until
                // 10:05 with the clock at 10:03 resumes code entry, but at 10:04:30 the account
                // selection starts again.
                if (Pref.LastReclaimCodeAssociatedEmail.IsNotEmpty() &&
                    Pref.LastReclaimCodeValidUntil > DateTime.Now.AddMinutes(1))
                {
                    _header.Text = "Account restoration";
                    await SetViewEnterCodeAsync(Pref.LastReclaimCodeAssociatedEmail);
                }
                else
                {
                    // Without a pending code, the flow begins by asking the user to pick a Google
                    // account instead of showing any content here.
                    AndroidHooks.HaveUserSelectGoogleAccountAction();
                }
            });
        }

        private async Task SetViewEnterCodeAsync(string email)
        {
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                // Replaces the whole content each time; the code info message is joined directly
                // before the "valid until" sentence, and the expiry is shown as a local long time.
                _stackContent.SetContent(
                    StackVertical.Add(
                       OrangeLabel("A code has been e-mailed to you"),
                       Label(Pref.LastReclaimCodeInfo + 
                            "The code is valid until " + 
                            Pref.LastReclaimCodeValidUntil.ToLongTimeString())
                   ).Add(BigAir)
                    .Add(
                       OrangeLabel("Enter the code:"),
                       _txtCode ??= Entry("Click this box and enter the code")
                   ).Add(Air)
                    .Add(Button("Submit code",
                        async () => await OnSubmitCodeAsync(email), 1500)));
            });
        }

        async Task OnSubmitCodeAsync(string email)
        {
            // Null text becomes empty, and the rest is trimmed with inner spaces removed, so " 12
            // 34 " becomes "1234" and passes the four-character minimum, while "123" gets the
            // popup.
            var code = _txtCode.Text.DefaultTo(string.Empty).Trim().ReplaceSafe(" ", string.Empty);
            if (code.Length < 4)
            {
                await Popup("Code needed", "Please enter the code e-mailed to you");
            }
            else
            {
                // Not awaited; the verification runs inside its own `Uif` block, and the button's
                // own delay argument limits repeat submits.
                OnEnteredRecoveryCode(code, email);
            }
        }

        void OnEnteredRecoveryCode(string code, string email)
        {
            Uif(async () =>
            {
                await SpinnerStartAsync("Verifying...");

                var mid = await App.Api.ReclaimManagerId(email, code);
                // Result codes 190, 191 and 200 are all treated as an invalid code and lead back
                // to the entry view.
                if (mid.ResultCode.In(190, 191, 200))
                {
                    await PopupError("The provided code is not valid");
                    await Toolkit.WaitUntilAllPopupsClosed();
                    
                    // Change the UI back to the enter-the-code view
                    await SetViewEnterCodeAsync(email);

                    // The text is cleared after the rebuild, and because the same `Entry` is
                    // reused, the cleared box is the one shown.
                    _txtCode.Text = string.Empty;
                }
                else if (mid.ResultCode == ResultCode.ActionIsOnCooldown)
                {
                    // The code has been entered too many times, and might be 
                    // hacking / abusive / or a bot. Do not allow more attempts 
                    // until new one is sent and we have waited a bit.
                    
                    await Popup("Recover account is on cooldown", "Please wait until " + Toolkit.ServerUtcTicksToLocalTime(mid.CooldownExpiryTimeUtcTicks).AddSeconds(5).ToLongTimeString() + " before trying again.");
                    // The popup shows the server cooldown expiry converted to local time plus five
                    // seconds. The app exits once it is closed, so the user cannot retry at once.
                    await Toolkit.WaitUntilAllPopupsClosed();
                    
                    Toolkit.ExitApplication();
                }
                else if (mid.ResultCode == ResultCode.CodeExpired)
                {
                    await PopupError("This code has expired. Please restart the app and try again.");
                    await Toolkit.WaitUntilAllPopupsClosed();
                    
                    // An expired code cannot be retried from this view; the app exits after the
                    // error popup is closed.
                    Toolkit.ExitApplication();
                }
                else if (mid.ResultCode == ResultCode.Success)
                {
                    // The email and manager id are stored before the restart, so the restarted app
                    // starts up as this manager.
                    Pref.AccountEmail = email;
                    Pref.ManagerId = mid.ManagerId;
                    Pref.TutorialSquadLineUp = false; // if user logs in again, we open a tutorial

                    await PopupSuccess($"Account restored! Welcome back, {mid.ManagerName}.");
                    await Toolkit.WaitUntilAllPopupsClosed();
                    
                    await Toolkit.RestartApplicationAsync();
                }
                else
                {
                    // Any other result code goes to the shared `ContinueWithAsync` handling with
                    // `true` passed as its second argument.
                    await ContinueWithAsync(mid, true);
                }
            });
        }

        public void OnReceivedChosenAccountInfo(string accountEmail)
        {
            Uif(async () =>
            {
                // An empty email shows a popup and exits the app, so nothing below ever runs with
                // an empty address.
                if (accountEmail.IsEmpty())
                {
                    await Popup("Account info invalid");
                    await Toolkit.WaitUntilAllPopupsClosed();
                    Toolkit.ExitApplication();
                    return;
                }

                // Before the normal process, ask the main Global Hub for the 
                // server host of this account if none is known yet.
                
                await SpinnerStartAsync("Checking for existing game account");
                
                // A null `ServerHost` makes this lifted comparison false, so the hub lookup runs
                // only for a non-null host shorter than five characters.
                if (Pref.ServerHost?.Length < 5)
                {
                    var hubAccount = await Api.GetHubAccountAsync(accountEmail);
                    // The hub's answer is used only when its email matches the chosen one
                    // case-insensitively and it offers a host of at least five characters.
                    if (!string.IsNullOrEmpty(hubAccount?.Email) && hubAccount.Email.EqualsCi(accountEmail))
                    {
                        if (hubAccount.ServerHost?.Length >= 5)
                        {
                            Pref.ServerHost = hubAccount.ServerHost;
                            Toolkit.LogInfoText($"Loaded serverhost={hubAccount.ServerHost} from Hub for email {accountEmail.WithoutEmailDomain()}. Pref.ServerHost now = {Pref.ServerHost}");
                        }
                    }
                }
                
                // Checked again after the hub lookup: a host that is still short means no known
                // server, so the user goes straight to creating a new manager without requesting a
                // code.
                if (Pref.ServerHost?.Length < 5)
                {
                    await SpinnerStopAsync();

                    App.Page.CreateNewManagerPage.Email = accountEmail;
                    await App.Page.CreateNewManagerPage.NavigateTo();

                    return;
                }
                
                var mid = await App.Api.ForgotManagerId(accountEmail);
                await SpinnerStopAsync();

                // Codes 190 and 191 are handled as having no existing manager for this email.
                if (mid.ResultCode.In(190, 191))
                {
                    // Proceed directly to create new manager page
                    App.Page.CreateNewManagerPage.Email = accountEmail;
                    await App.Page.CreateNewManagerPage.NavigateTo();
                }
                else if (mid.ResultCode == ResultCode.Success)
                {
                    // The expiry is stored in local time, matching the `DateTime.Now` comparison
                    // in `SetInitialView` that decides whether to resume.
                    Pref.LastReclaimCodeValidUntil = DateTime.Now.AddMinutes(mid.NumMinutesCodeIsValidFor);
                    Pref.LastReclaimCodeInfo = mid.Message;
                    Pref.LastReclaimCodeAssociatedEmail = accountEmail;

                    // The tester path needs both a valid tester guid and a host, and an email
                    // accepted by one of the two testing checks. It then skips code entry, stores
                    // the account directly and restarts the app.
                    if (mid.CustomTesterGuid.IsValid() && mid.CustomTesterServerHost.IsNotEmpty())
                    {
                        if (Testing.IsGoogleTestEmail(accountEmail) || Testing.IsSidelinesTesterEmail(accountEmail))
                        {
                            Pref.AccountEmail = accountEmail;
                            Pref.ManagerId = mid.CustomTesterGuid;
                            Pref.ServerHost = mid.CustomTesterServerHost;
                            Pref.HidePubWidget = true;

                            await Toolkit.RestartApplicationAsync();
                            return;
                        }
                    }

                    // Default "enter the code" view
                    await SetViewEnterCodeAsync(accountEmail);
                }
                else if (mid.ResultCode == ResultCode.ActionIsOnCooldown)
                {
                    // The code has been entered too many times, and might be 
                    // hacking / abusive / or a bot. Do not allow more attempts 
                    // until new one is sent and we have waited a bit.
                    
                    await Popup("Recover account is on cooldown", "Please wait until " + Toolkit.ServerUtcTicksToLocalTime(mid.CooldownExpiryTimeUtcTicks).AddSeconds(5).ToLongTimeString() + " before trying again.");
                    await Toolkit.WaitUntilAllPopupsClosed();
                    
                    Toolkit.ExitApplication();
                    return;
                }
                else
                {
                    // Any other result code is passed to `HandleError`, and the page content stays
                    // as it was.
                    await HandleError(mid);
                }
            });
        }
    }
}
