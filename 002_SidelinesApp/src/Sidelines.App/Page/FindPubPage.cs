/*
 * Lets the user search for open pubs by an optional name, shows each result as a framed card with
 * a Join button, and joins a pub after confirmation. The constructor builds the layout once and
 * keeps the filter entry, the no-results label and the results stack in fields. FindPubs refills
 * those from the API response, and each card's Join button calls JoinPub with that pub's id and
 * name. JoinPub checks local club info, asks for confirmation, calls the API, handles cooldown
 * results, refreshes pub data and then navigates to the pub page.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Sidelines.App.Domain.Controls;
using Sidelines.App.Extensions;
using Sidelines.App.Page.Base;
using Sidelines.ViewModels;
using Xamarin.Forms;
using Pub = Sidelines.Shared.Texts.Pub;

namespace Sidelines.App.Page
{
    public class FindPubPage : ElroFenContentPage
    {
        private readonly Entry _txtNameFilter;
        private readonly Label _lblNoResults;
        private readonly StackLayout _stackResults;

        public FindPubPage() : base(true, true)
        {
            BackPage = App.Page.HomeTabOverview;
            Container.Add(
                BigHeaderLabel("Find a pub"),
                Label(Shared.Texts.Pub.Info),
                HugeAir,
                _txtNameFilter = Entry("Specific pub name (optional)", null, ReturnType.Search).AirBelowSmall(),
                Button("List pubs", async () => await FindPubs()),
                BigAir,
                _lblNoResults = Label(""),
                _stackResults = StackVertical
            );
            // Hidden until a search runs, so nothing shows under the button before the first
            // search.
            _lblNoResults.IsVisible = false;
        }

        private async Task FindPubs()
        {
            // Clears the message from any earlier search before the new one starts.
            _lblNoResults.IsVisible = false;
            await SpinnerStartAsync("Searching pub directory...");
            var result = await App.Api.FindOpenPubs(_txtNameFilter.Text.TrimSafe());
            // A rejected name gets its own popup and is checked before ContinueWithAsync sees the
            // result.
            if (result.ResultCode == Sidelines.Shared.ResultCode.NameUnacceptable)
                await Popup("Invalid name", "The supplied pub name is not valid");
            else if (await ContinueWithAsync(result))
            {
                // A fresh stack is built and swapped in with SetContent, so earlier results are
                // replaced rather than appended to.
                var stack = StackVertical;
                _lblNoResults.IsVisible = false;
                // The message depends on the filter: "Red" with no hits gives the search message,
                // while a blank filter gives the division message.
                if (result.Pubs.NoItems())
                {
                    _lblNoResults.IsVisible = true;
                    if (_txtNameFilter.Text.IsNotEmpty())
                        _lblNoResults.Text = "No open pubs found matching your search";
                    else
                        _lblNoResults.Text = "Found no pubs open to managers in your division";
                }
                // A null list falls back to an empty one, so the loop adds nothing and the results
                // area is cleared.
                foreach (var pub in result.Pubs ?? new List<PubEntryVm>())
                    stack.Add(CreatePubBox(pub).AirBelow());
                _stackResults.SetContent(stack);
                await SpinnerStopAsync();
            }
        }

        private StackLayout CreatePubBox(PubEntryVm pub)
        {
            // In the grid, a DivisionRequirement below 1 shows "None" and 3 shows "D3". An
            // Activity of 0 shows "None" and is still coloured by GetPubActivityColor. Members
            // read like "4 of 10".
            return StackVertical.Add(
                BoxHeader(pub.Name, "Join", () => JoinPub(pub.Id, pub.Name), true).AirAboveBig().AirBelowTiny(),
                StackVertical.Add(
                    CreamLabel(pub.Description).ShowWhen(pub.Description.IsNotEmpty())
                        .AirBelowMedium().FullHorizCenter(),
                    Grid(GridLength.Auto, GridLength.Auto)
                        .HorizCenter()
                        .AddRow()
                        .Add(SexyLabel("Owner").Upper().FontSize(20).AirLeftBig().AirRightBig())
                        .Add(SexyLabel("Div req").Upper().FontSize(20).AirLeftBig().AirRightBig())
                        .AddRow()
                        .Add(Label(pub.Owner).Orange().HorizCenter().AirLeftBig().AirRightBig())
                        .Add(Label(pub.DivisionRequirement < 1 ? "None" : $"D{pub.DivisionRequirement}")
                            .HorizCenter().AirLeftBig().AirRightBig())
                        .AddAirRow(20)
                        .AddRow()
                        .Add(SexyLabel("Activity").Upper().FontSize(20).AirLeftMedium().AirRightBig())
                        .Add(SexyLabel("Members").Upper().FontSize(20).AirLeftMedium().AirRightBig())
                        .AddRow()
                        .Add(Label(pub.Activity < 1 ? "None" : pub.Activity.ToString())
                            .Color(Pub.GetPubActivityColor(pub.Activity)).HorizCenter().AirLeftBig().AirRightBig())
                        .Add(Label($"{pub.NumMembers} of {pub.MaxNumMembers}").HorizCenter().AirLeftBig().AirRightBig())
                ).ToSmoothFrame());
        }

        private async Task JoinPub(Guid pubId, string pubName)
        {
            //If user is already in a pub, show popup about not being able to do that
            var clubInfo = ClubInfo;
            // A null ClubInfo is treated the same as already being in a pub, so joining is blocked
            // until club info is loaded.
            if (clubInfo == null || clubInfo.Pub.IsNotEmpty())
            {
                await Popup("Already in a pub", "To join a new pub, you must first leave your current one.");
                return;
            }

            // The join work runs only if the user confirms.
            await PopupConfirmationAsync("Join pub?", $"Join the pub {pubName}?", async () =>
            {
                // Set before the spinner starts and cleared only on the success path, just before
                // SpinnerStopAsync.
                Toolkit.ShouldKeepSpinning = true;
                await SpinnerStartAsync("Joining pub...");
                var result = await App.Api.JoinPub(pubId);
                // Cooldown popups need a positive expiry. Otherwise the result falls through to
                // ContinueWithAsync. The shown time is the server expiry in local time plus 5
                // seconds, so 14:30:00 shows as 14:30:05.
                if (result.ResultCode == Sidelines.Shared.ResultCode.ActionIsOnCooldown && result.CooldownExpiryTimeUtcTicks > 0)
                    await Popup("Action on cooldown", "Joining a pub is on cooldown until " + Toolkit.ServerUtcTicksToLocalTime(result.CooldownExpiryTimeUtcTicks).AddSeconds(5).ToLongTimeString());
                else if (result.ResultCode == Sidelines.Shared.ResultCode.OnPubCooldownFromBeingKicked && result.CooldownExpiryTimeUtcTicks > 0)
                    await Popup("Action on cooldown", "You were kicked from your last pub. Joining a new pub is on cooldown until " + Toolkit.ServerUtcTicksToLocalTime(result.CooldownExpiryTimeUtcTicks).AddSeconds(5).ToLongTimeString());
                else if (await ContinueWithAsync(result))
                {
                    // Seen chat ids are cleared before the chat refresh runs, so the new pub's
                    // entries are not checked against ids from the old pub.
                    App.Data.SeenChatEntryIds.Clear();
                    await Data.UpdateClubInfo();
                    await App.PeriodicRefreshService.RunNow("PubInfoRefresh");
                    await App.PeriodicRefreshService.RunNow("PubChatRefresh");
                    Toolkit.ShouldKeepSpinning = false;
                    await SpinnerStopAsync();
                    // Navigation happens only after club info and both refreshes have finished.
                    await App.Page.Pub.NavigateTo(true);
                }
            });
        }
    }
}
