/*
 * Builds the page where players learn the recruit-a-friend rewards, share a store link and view or
 * set their own referral code. The constructor lays out all controls once. Each navigation to the
 * page calls OnCodeChanged, which reads ClubInfo.MyReferralCode to pick either the "has code"
 * stack or the "no code" stack. Typing in the entry revalidates the input and toggles the hint and
 * the save button. Saving sends the trimmed code to the API, stores it in ClubInfo only after the
 * server accepts it, and then refreshes the view.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Sidelines.App.Domain;
using Sidelines.App.Domain.Controls;
using static Sidelines.App.Domain.Styling;
using Sidelines.App.Extensions;
using Sidelines.App.Page.Base;
using Xamarin.Essentials;
using Xamarin.Forms;
using static Sidelines.App.Domain.Controls.ElroFenLink;

namespace Sidelines.App.Page {
    public class RecruitAFriendPage : ElroFenContentPage {
        /// <summary>
        /// Both bounds are inclusive and serve the hint text, local validation and the choice of
        /// stack alike: an 8-character code is accepted and a 7-character one is not.
        /// </summary>
        private const int MyReferralCodeMinLength = 8;
        private const int MyReferralCodeMaxLength = 30;

        private readonly Entry _txtMyReferralCode;
        private readonly ElroFenNeoButton _btnActivateReferralCode;
        private readonly Label _lblInputError;
        private readonly StackLayout _stackNoCode;
        private readonly StackLayout _stackHasCode;
        private readonly Label _lblMyCode;

        public RecruitAFriendPage() : base(true, true) {
            BackPage = App.Page.ClubTabOffice;
            // Both code stacks are added here and stay visible until OnCodeChanged first runs on
            // navigation. The save button starts hidden and appears only once the entry holds a
            // valid code.
            Container.Add(
                BigHeaderLabel("Recruit a friend"), 
                SubBigHeaderLabel("Play SL with friends and get rewards!").AirBelowBig(), 
                Label("user-friends").FaSolid().HorizCenter().FontSize(40), 
                Air,
                HugeAir,
                BoxHeader("How does this work?"),
                LabelFromSpans(
                    Span("For every 20 league matches a friend wins, you gain "),
                    Span("coins ").FaSolid().Color(ColorOrange).Smaller().Smaller(),
                    Span("50").Color(ColorOrange), 
                    Span(", up to \u00A0"),
                    Span("coins ").FaSolid().Color(ColorOrange).Smaller().Smaller(),
                    Span(1000.NiceNumber() + " ").Color(ColorOrange),
                    Span("per friend (max 10)")
                ).ToSmoothFrame(),
                HugeAir,
                BoxHeader("How do I recruit?"),
                StackVertical.Add(
                    Label("To recruit a friend, have him use your code when he's creating his manager."),
                    LabelFromSpans(
                        Span("Using your code grants him an extra \u00A0"),
                        Span("coins ").FaSolid().Color(ColorOrange).Smaller().Smaller(),
                        Span("250").Color(ColorOrange)
                    ).AirAboveSmall(),
                    StackHorizontal.AirAbove().Add(
                        ElroFenLink("share-alt", async () => await ShareSidelinesLinkAsync()).FaSolid().AirRight().MarginTop(1),
                        ElroFenLink("Link Sidelines (Android)", async () => await ShareSidelinesLinkAsync())
                    )
                ).ToSmoothFrame(),
                HugeAir,
                _stackHasCode = StackVertical.Add(
                    BoxHeader("My code"),
                    StackHorizontal.Add(
                        ElroFenLink("edit", OnChangeCodeClicked).FaSolid().VertiCenter().AirRight().MarginTop(1.5),
                        _lblMyCode = HeaderLabel("").Green().VertiCenter()
                    ).ToSmoothFrame()
                ),
                _stackNoCode = StackVertical.Add(
                    BoxHeader("My code"),
                    StackVertical.Add(
                        Label("Specify the code your friends should use during signup to hook them up as your recruits."),
                        Air,
                        _lblInputError = GreenLabel($"* Enter {MyReferralCodeMinLength} - {MyReferralCodeMaxLength} characters"),
                        SmallAir,
                        _txtMyReferralCode = Entry("", OnReferralCodeTextChanged, ReturnType.Done),
                        BigAir,
                        _btnActivateReferralCode = Button("Set this as my referral code", async () => await OnBtnActivateReferralCodeClickedAsync(), 10000).Hide()
                    ).ToSmoothFrame()
                )
            );
            // The view is rebuilt on every navigation, not just once in the constructor, so a code
            // stored in ClubInfo since the last visit is shown.
            OnNavigatedTo += (sender, args) => { OnCodeChanged(); };
        }

        /// <summary>
        /// Null is treated as empty, so length 0 selects the no-code stack. The two conditions are
        /// exact complements, so one stack is shown and the other hidden. For example, a
        /// 12-character code shows the has-code stack, and a 31-character one shows the entry
        /// again. The entry is pre-filled so that editing starts from the current code.
        /// </summary>
        private void OnCodeChanged() {
            Uif(() => {
                _lblMyCode.Text = ClubInfo.MyReferralCode ?? string.Empty;
                _txtMyReferralCode.Text = ClubInfo.MyReferralCode ?? string.Empty;
                _stackNoCode.ShowWhen(ClubInfo.MyReferralCode.DefaultTo(string.Empty).Length < MyReferralCodeMinLength ||
                                      ClubInfo.MyReferralCode.DefaultTo(string.Empty).Length > MyReferralCodeMaxLength);
                _stackHasCode.ShowWhen(ClubInfo.MyReferralCode.DefaultTo(string.Empty).Length >= MyReferralCodeMinLength &&
                                       ClubInfo.MyReferralCode.DefaultTo(string.Empty).Length <= MyReferralCodeMaxLength);
            });
        }

        /// <summary>
        /// Both the share icon and the text link call this, sharing a fixed title, message and
        /// store URI through the platform share sheet.
        /// </summary>
        private async Task ShareSidelinesLinkAsync() {
            await Xamarin.Essentials.Share.RequestAsync(new ShareTextRequest {
                Title = "Sidelines ⚽",
                Subject = "Sidelines ⚽",
                Text = "Enjoying this Soccer Manager, recommend trying it out!" + Environment.NewLine,
                Uri = "https://play.google.com/store/apps/details?id=com.ejaydev.sidelines"
            });
        }

        /// <summary>
        /// Only the visibility of the two stacks is swapped. The entry keeps the text that
        /// OnCodeChanged put there, so the user edits the existing code.
        /// </summary>
        private void OnChangeCodeClicked() {
            _stackHasCode.Hide();
            _stackNoCode.Show();
        }
        /// <summary>
        /// The hint and the save button are never visible together, because each is keyed to the
        /// opposite result. The hint text set in the constructor is non-empty, so an invalid input
        /// turns it red and a valid one turns it back to green.
        /// </summary>
        private void OnReferralCodeTextChanged() {
            var ok = IsInputCodeValid(out _);
            _lblInputError.ShowWhen(!ok);
            _btnActivateReferralCode.ShowWhen(ok);
            if (!ok && _lblInputError.Text.IsNotEmpty()) _lblInputError.Red(); else _lblInputError.Green();
        }

        /// <summary>
        /// Surrounding spaces do not count: "  abcdefg " trims to 7 characters and fails. The
        /// trimmed value is what gets sent to the API.
        /// </summary>
        private bool IsInputCodeValid(out string code) {
            code = _txtMyReferralCode.Text.DefaultTo(string.Empty).Trim();
            return code.Length >= MyReferralCodeMinLength && code.Length <= MyReferralCodeMaxLength; 
        }
        
        private async Task OnBtnActivateReferralCodeClickedAsync() {
            // The check is repeated here because the entry can change after the button became
            // visible.
            if (!IsInputCodeValid(out var code)) {
                await Popup("Code format invalid", $"Enter {MyReferralCodeMinLength} - {MyReferralCodeMaxLength} characters"); return;
            }
            // The flag is set before the spinner starts, and every exit from this method after
            // this point ends with a popup.
            Toolkit.ShouldKeepSpinning = true;
            await SpinnerStartAsync("Storing referral code...");
            var resp = await App.Api.SetMyReferralCode(code);
            // The server can reject codes that pass the local length check, which is why this
            // message adds the digits-and-letters rule.
            if (resp.ResultCode == Sidelines.Shared.ResultCode.ReferralCodeInvalid) {
                await Popup("Code format invalid", $"Enter {MyReferralCodeMinLength} - {MyReferralCodeMaxLength} digits and/or letters (A to Z)"); return;
            } 
            if (resp.ResultCode == Sidelines.Shared.ResultCode.ReferralCodeInUse) {
                await Popup("Code in use", "Sorry - someone else is using this code. Please choose a different code."); return;
            }
            // Other failures are handled inside ContinueWithAsync. The code is stored locally only
            // when it returns true.
            if (!await ContinueWithAsync(resp, true))  return;
            // The code must be written before OnCodeChanged runs, because that method reads
            // ClubInfo to switch to the has-code stack.
            ClubInfo.MyReferralCode = code;
            OnCodeChanged();
            await PopupSuccess("Your code is now active!" + Environment.NewLine + Environment.NewLine +
                               "Have your friends enter that code when they create their team");
        }
    }
}
