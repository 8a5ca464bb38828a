/*
 * Builds the popup and list-row views that show a manager's public profile in this Xamarin.Forms
 * app. ShowManagerAsync fetches the manager's public info through LocalCache and shows a first
 * popup with name, team, tags and kits. Once that popup is awaited, it appends recent matches,
 * merits, league placements and tournament stats to the same container. The private Build* helpers
 * each return one of those sections. BuildManagerAndTeamNameWithMetalStack makes the compact
 * name-and-team row whose manager name, when tapped, calls ShowManagerAsync, so the two public
 * methods share the same optional callbacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Sidelines.App.Domain;
using Sidelines.App.Domain.Controls;
using Sidelines.App.Extensions;
using Sidelines.App.Page.Base;
using Sidelines.App.Service;
using Sidelines.Shared;
using Sidelines.ViewModels;
using Xamarin.Forms;
using static Sidelines.App.Domain.Styling;

namespace Sidelines.App.Builder
{
    public class ManagerViewBuilder : ElroFenContentPage
    {
        public ManagerViewBuilder() : base(true, false)
        {
        }

        /// <summary>
        /// Optional arguments act as fallbacks: a null managerName is taken from the fetched info,
        /// and divisionId 0 means "not given" and is replaced by the manager's own division. The
        /// mute and insert-name links are only added when their delegates are supplied.
        /// </summary>
        public async Task ShowManagerAsync(Guid publicManagerGuid,
            string? managerName, string teamName, bool showPremium,
            byte divisionId = 0,
            int divisionPos = 0,
            Action? insertNameAction = null,
            Action? toggleMuteManagerAction = null,
            Func<Guid, bool>? isMutedFunc = null)
        {
            // The public info is cached under a key built from the manager's guid, so repeat opens
            // of the same manager can reuse the earlier fetch.
            var publicInfoTask = LocalCache.GetOrAddAsync($"ManagerInfo_{publicManagerGuid}", () => App.Api.GetPublicManagerInfo(publicManagerGuid), 15);
            // The spinner only appears when the task has not already finished, so a result the
            // cache can return at once shows no spinner. SpinnerStopAsync below is still called on
            // both paths.
            if (!publicInfoTask.IsCompleted)
            {
                await SpinnerStartAsync("Fetching manager data...");
            }
            var publicInfo = await publicInfoTask;
            await SpinnerStopAsync();
            managerName ??= publicInfo.ManagerName;

            if (divisionId == 0)
            {
                divisionId = publicInfo.ManagerDivisionId;
            }

            // Single star-column grid whose first row holds the name. The mute and insert-name
            // links are placed into that same cell with AddToPrevCell and aligned start and end,
            // so they sit beside the name. Under it, the team line shows only the team name when
            // divisionId is 0 or less, otherwise "D{id}", and "#{pos}" only when divisionPos is 1
            // or more.
            var stack = Grid(1.0.AsGridStar());

            if (showPremium)
            {
                stack.AddRow()
                    .Add(StackHorizontal.HorizCenter()
                        .Add(BigHeaderLabel(managerName!, new Thickness(0)),
                            LabelFromSpans(Span("\u00A0\u00A0"),
                                    SpanPremium()
                                        .FontSize(15))
                                .MarginTop(5)));
            }
            else
            {
                stack.AddRow()
                    .Add(BigHeaderLabel(managerName!, new Thickness(0)));
            }

            // The mute link needs both the toggle action and the state query, and it is never
            // shown for the viewing club's own manager.
            if (toggleMuteManagerAction != null && isMutedFunc != null && publicManagerGuid != ClubInfo?.MyPublicManagerGuid)
            {
                // Declared as null first so the click lambda can capture the link and change its
                // own icon. After the toggle, the icon is read again from isMutedFunc, so it shows
                // the state the caller reports rather than a locally flipped flag.
                ElroFenLink? lnkMute = null;
                lnkMute = ElroFenLink(isMutedFunc(publicManagerGuid) ? "\uF6A9" : "\uF028", () =>
                {
                    toggleMuteManagerAction();
                    lnkMute!.Text = isMutedFunc(publicManagerGuid) ? "\uF6A9" : "\uF028";
                }).FaSolid().FontSize(20).HorizStart().VertiCenter().AirLeftSmall();
                stack.AddToPrevCell(lnkMute);
            }

            if (insertNameAction != null)
            {
                stack.AddToPrevCell(ElroFenLink("at", async () =>
                {
                    // Every open popup is closed before insertNameAction runs, so the caller acts
                    // on an uncluttered page.
                    await Toolkit.CloseAllPopupsAsync();
                    insertNameAction();
                }).FaSolid().FontSize(20)
                .HorizEnd().VertiCenter().AirRightSmall());
            }

            // render popup
            var popupContainer = BuildPopupContainer()
                .Add(stack.MarginBottom(25))
                .Add(divisionId <= 0
                    ? WhiteHeaderLabel(teamName).HorizCenter().MarginTop(-20)
                    : LabelFromSpans(Span(teamName, true).FontSize(17), Span($"\u00A0\u00A0D{divisionId}").Color(ColorLighterGray),
                        divisionPos >= 1 ? Span($"\u00A0#{divisionPos}", fontSizeAdjustment: -2).Color(ColorLighterGray) : null
                    ).MarginTop(-20).HorizCenter());
            // Each tag is upper-cased and given a 5-unit right margin, except the last one. For
            // three tags, the margins are 5, 5 and 0.
            if (publicInfo?.ManagerTags?.HasItems() == true)
            {
                int n = publicInfo.ManagerTags.Count;
                StackLayout tags = StackHorizontal.AirAboveSmall().HorizCenter();
                for (int i = 0; i < n; i++)
                {
                    var tag = publicInfo.ManagerTags![i];
                    tags.Add(GreenLabel(tag.ToUpperSafe() ?? "").Smaller().Smaller().Smaller().MarginRight(i < n - 1 ? 5 : 0));
                }
                popupContainer.Add(tags);
            }

#pragma warning disable CS0612 // Type or member is obsolete
#pragma warning disable CS0618 // Type or member is obsolete
            // The kits are shown only when both the home and away JSON parse. If either one is
            // missing or invalid, the whole kit section is skipped.
            if (JsonTools.TryFromJson(publicInfo?.KitHomeJson, out KitVm? kitHome) && JsonTools.TryFromJson(publicInfo?.KitAwayJson, out KitVm? kitAway))
#pragma warning restore CS0618 // Type or member is obsolete
#pragma warning restore CS0612 // Type or member is obsolete
            {
                var height = Toolkit.HeightAsPercent(15);
                var grid = Grid(1.0.AsGridStar(), 1.0.AsGridStar()).AirAboveHuge().AddRow();
                // Each kit goes into the next of the two star columns: home on the left, away on
                // the right. Within a cell, the three images are stacked in order: background,
                // then design, then outline. Grid children added later draw on top, so the outline
                // stays visible over the tinted layers.
                foreach (KitVm kit in new[] { kitHome, kitAway })
                {
                    // The background and design images are tinted with the kit's RGB colours
                    // through Foreground. The design image file is picked from the kit's
                    // ShirtDesignNum.
                    var shirtBg = new IconView()
                    {
                        HeightRequest = height,
                        Source = Toolkit.Resource("kit_shirt_bg.png"),
                        Foreground = Color.FromRgb(kit!.ShirtBgColor!.Red, kit.ShirtBgColor!.Green, kit.ShirtBgColor!.Blue)
                    };
                    var shirtDesign = new IconView()
                    {
                        HeightRequest = height,
                        Source = Toolkit.Resource(SharedConsts.KitDesigner.FileNameShirtDesign(kit.ShirtDesignNum)), 
                        Foreground = Color.FromRgb(kit!.ShirtDesignColor!.Red, kit.ShirtDesignColor!.Green, kit.ShirtDesignColor!.Blue)
                    };
                    var shirtOutline = Image(Toolkit.Resource("kit_shirt_outline.png"), height);
                    grid.Add(shirtBg)
                        .AddToPrevCell(shirtDesign)
                        .AddToPrevCell(shirtOutline);
                }
                // The second row labels the columns, matching the order of the kit array above.
                grid
                    .AddRow()
                    .Add(OrangeLabel("Home Kit").UpperSmall().Smaller().HorizCenter())
                    .Add(CreamLabel("Away Kit").UpperSmall().Smaller().HorizCenter());
                popupContainer.Add(grid);
            }

            // This placeholder is shown in the first popup. It is hidden when the detailed
            // sections load, or turned into a red "No data available" message otherwise.
            var loadingLabel = Label("Loading data...", bold: true).AirAbove().HorizCenter();
            popupContainer.Add(loadingLabel);

            // Everything added after this await goes into the same popupContainer object already
            // passed to Popup.
            await Popup(popupContainer);

            // Detailed sections need both a success result code and at least one previous match. A
            // successful response with an empty match list falls through to the "No data
            // available" branch.
            if (publicInfo?.ResultCode == ResultCode.Success && publicInfo.PrevMatches.HasItems())
            {
                loadingLabel.Hide();
                var prevMatchesStack = StackVertical
                    .Add(BoxHeader("Recent matches").AirBelowSmall().AirAboveHuge());
                foreach (var result in publicInfo.PrevMatches!)
                {
                    prevMatchesStack.Add(BuildMatchRecord(teamName, result));
                }
                popupContainer.Add(prevMatchesStack);

                if (publicInfo.MeritScore > 0)
                {
                    // For private merits, an empty set stands in for the claimed ids, so later
                    // code that reads the set does not depend on the JSON.
                    HashSet<int>? claimedMeritIds = publicInfo.AreMeritsPrivate ? new HashSet<int>() : Toolkit.DeserializeClaimedMeritIds(publicInfo.ClaimedMeritIdsJson);

                    // The header link differs by privacy. Private merits get a lock link that only
                    // explains the privacy. Public merits get an award link that builds this
                    // manager's claimed-merit list.
                    var lnkBehindTheScenes = publicInfo.AreMeritsPrivate
                        ? ElroFenLink("lock", async () =>
                        {
                            await Popup(StackVertical.Add(BigPopupHeaderLabel("Merits private"),
                                CreamLabel("This manager has opted for private merits").TextHorizCenter()).ToPopup());
                        }).FaSolid().Bigger()
                        : ElroFenLink("award", async () =>
                            {
                                await SpinnerStartAsync("Gathering stats...");
                                // The stack is built and converted to a popup before the spinner
                                // stops, so the spinner covers the merit fetches.
                                var otherManagersMeritStack = await BuildOtherManagersMeritsAsync(managerName!, claimedMeritIds!, divisionId);
                                var otherManagersMeritPopup = otherManagersMeritStack.ToPopup();
                                await SpinnerStopAsync();
                                await Popup(otherManagersMeritPopup);
                            }).FaSolid()
                            .Bigger().Bigger().Bigger();
                    popupContainer
                        .Add(StackVertical
                            .Add(BoxHeader("Recent Merits", lnkBehindTheScenes).AirBelowSmall().AirAboveHuge(),
                                await BuildMeritsGridAsync(publicInfo.MeritScore, publicInfo.AreMeritsPrivate, claimedMeritIds!)));
                }

                // Placements worse than 50th are removed from publicInfo's list in place. After
                // that, the first four remaining entries in list order are shown. No sorting
                // happens here.
                publicInfo.BestSeasonPlacements?.RemoveAll(x => x.Position > 50);
                if (publicInfo.BestSeasonPlacements != null && publicInfo.BestSeasonPlacements.HasItems())
                {
                    var top4 = publicInfo.BestSeasonPlacements.Take(4).ToList();
                    StackLayout top4Placements = StackVertical
                        .Add(BoxHeader("Top league feats").AirAboveHuge().AirBelowSmall())
                        .Add(BuildSeasonPlacementsGrid(top4));
                    popupContainer.Add(top4Placements);
                }

                // The tournament section appears when any quarter-final, semi-final or final count
                // is positive. Wins alone do not trigger it.
                if (publicInfo.NumTournamentQuarterFinals > 0 || publicInfo.NumTournamentSemiFinals > 0 || publicInfo.NumTournamentFinals > 0)
                {
                    StackLayout top4Placements = StackVertical
                        .Add(BoxHeader("Top Tournament feats").AirAboveHuge().AirBelowSmall())
                        .Add(BuildTournamentStatsGrid(publicInfo));
                    popupContainer.Add(top4Placements);
                }

                popupContainer.Add(Button("Close popup", () => Toolkit.CloseLastPopupAsync(),1500).AirAboveBig());
            }
            else
            {
                loadingLabel.Text = "No data available";
                loadingLabel.Red();
            }
        }

        /// <summary>
        /// Lists each merit that is in the main list, claimed and not disabled, judged against the
        /// given claimed-id set rather than the viewer's own. The header uses the genitive of the
        /// manager's first word. A note is added when the manager's division differs from the
        /// viewing club's division.
        /// </summary>
        private async Task<StackLayout> BuildOtherManagersMeritsAsync(string managerName, HashSet<int> customClaimedMeritIds, byte managerDiv)
        {
            StackLayout stack = StackVertical
                .Add(BigHeaderLabel(managerName.FirstWord().Genitive() + " merits"));

            if (managerDiv != ClubInfo!.DivisionId)
            {
                stack.Add(SubBigHeaderLabel($"Cash rewards scaled to D{ClubInfo.DivisionId} levels").Smaller().Smaller().AirBelowHuge());
            }

            var merits = await App.MeritFetcher.GetMeritsAsync(true, true, customClaimedMeritIds);
            for (int i = 0; i < merits.Count; i++)
            {
                var merit = merits[i];
                if (merit.IncludeInMainList && merit.IsClaimed && !merit.IsDisabled)
                {
                    var meritStack = await App.MeritFetcher.BuildMeritBarebonesAsync(merit, false, false, customMeritsToUse: customClaimedMeritIds);
                    stack.Add(BoxHeader(merit.Title));
                    stack.Add(meritStack.ToSmoothFrame(padding: 2));
                    // A spacer follows an entry unless that entry has the last index in the merit
                    // list. The test is on the list position, not on the last merit actually
                    // shown.
                    if (i < merits.Count - 1)
                    {
                        stack.Add(HugeAir);
                    }
                }
            }

            return stack;
        }

        
        /// <summary>
        /// Returns a horizontal row with an optional metal rank image, a multi-span label and an
        /// optional trailing action view. The spans are, in order: manager name, premium mark,
        /// tags, then the team on a new line with division and position.
        /// </summary>
        public StackLayout BuildManagerAndTeamNameWithMetalStack(
            string? managerName,
            string teamName,
            Guid publicManagerGuid,
            bool showPremium,
            int? metalRankId = null,
            Color? teamColor = null,
            byte divisionId = 0,
            int divisionPos = 0,
            Color? customManagerColor = null,
            List<string>? managerTags = null,
            View? actionElement = null,
            Action? insertNameAction = null,
            Action? muteManagerAction = null,
            Func<Guid, bool>? isMutedFunc = null)
        {
            bool isMe = publicManagerGuid == ClubInfo!.MyPublicManagerGuid;
            var isMyDivMgr = App.Data.PubInfo?.Members?.Any(m => m.PublicManagerGuid == publicManagerGuid) ?? false;
            // Colour precedence for the name: customManagerColor, then orange for the viewing
            // manager, then cream for a member of the viewer's division, then the link colour for
            // any non-empty guid, else white. The name is bold only for the viewing manager.
            var spanManager = Span(managerName, isMe).Color(customManagerColor ?? (isMe ? ColorOrange : isMyDivMgr ? ColorCream : publicManagerGuid != Guid.Empty ? LinkColor : ColorWhite));
            // An empty guid gives plain, non-clickable text. Any other guid opens ShowManagerAsync
            // with the same team, division and callback arguments.
            if (publicManagerGuid != Guid.Empty)
            {
                spanManager.MakeClickable(() => ShowManagerAsync(publicManagerGuid, managerName, teamName, showPremium, divisionId, divisionPos, insertNameAction, muteManagerAction, isMutedFunc));
            }

            var stack = StackHorizontal.HorizFillExp();

            if (metalRankId != null)
            {
                stack.Add(MetalRankImage(metalRankId.Value).AirRightSmall());
            }

            // labels
            var spans = new List<Span>
            {
                spanManager,
            };
            if (showPremium)
            {
                spans.Add(Span("\u00A0\u00A0"));
                spans.Add(SpanPremium());
            }

            if (managerTags != null && managerTags.HasItems())
            {
                spans.Add(Span("\u00A0"));
                foreach (string tag in managerTags!)
                {
                    spans.Add(Span("\u00A0\u00A0" + tag.ToUpperSafe())
                        .Green()
                        .Smaller()
                        .Smaller()
                        .Smaller()
                        .Smaller());
                }
            }
            // The division and position spans are passed as null when below 1, so a manager with
            // division 0 and position 0 gets only the team name on the second line.
            spans.AddMany(
                Span($"{Environment.NewLine}{teamName}").Color(teamColor ?? ColorVeryLightGray),
                divisionId < 1 ? null : Span($"\u00A0\u00A0D{divisionId}", fontSizeAdjustment: -2).Color(ColorLighterGray),
                divisionPos < 1 ? null : Span($"\u00A0#{divisionPos}", fontSizeAdjustment: -2).Color(ColorLighterGray));
            var labelStack = stack.Add(LabelFromSpans(spans).AirRight());

            if (actionElement != null)
            {
                labelStack.Add(actionElement.AirRightSmall().HorizEndExp());
            }

            return labelStack;
        }

        /// <summary>
        /// Shows the merit score with a "Score" caption. When merits are public and any ids are
        /// claimed, it also shows up to three merit descriptions as links that open that merit's
        /// popup.
        /// </summary>
        private async Task<ElroFenGrid> BuildMeritsGridAsync(int meritScore, bool meritsAreKeptPrivate, HashSet<int> claimedMeritIds)
        {
            var grid = Grid(1.0.AsGridStar())
                .AddRow().AddRow()
                .Add(BigHeaderLabel(meritScore.ToString(), new Thickness(0)).Color(ColorOrange).VertiCenter().AirBelowSmall().AirAboveSmall())
                .AddRow()
                .Add(Label("Score").UpperSmall().HorizCenter().TextHorizCenter().VertiStart().Color(ColorLighterGray).MarginTop(-5));
            
            if (!meritsAreKeptPrivate && claimedMeritIds != null && claimedMeritIds.Any())
            {
                // The ids are copied into a list and reversed, so the walk runs backwards over the
                // set's enumeration order. The loop stops once three merits with a non-empty
                // description are found. Ids whose merit is null or has no description are skipped
                // and do not count.
                var lastIds = new List<int>(claimedMeritIds);
                lastIds.Reverse();
                var meritsToShow = new List<MeritVm>();
                foreach (int lastId in lastIds)
                {
                    var merit = await App.MeritFetcher.GetMeritAsync(lastId, claimedMeritIds);
                    if (!string.IsNullOrEmpty(merit?.Description))
                    {
                        meritsToShow.Add(merit!);
                        if (meritsToShow.Count >= 3)
                        {
                            break;
                        }
                    }
                }

                if (meritsToShow.Any())
                {
                    // The 10-unit spacer row is added only when at least one description will
                    // follow it.
                    grid.AddAirRow(10);
                }
                // Shortest descriptions come first. Lengths 20, 8 and 14 are shown as 8, 14, 20.
                foreach (var merit in meritsToShow.OrderBy(x => x.Description.Length))
                {
                    grid.AddRow().Add(ElroFenLink(
                        merit.Description ?? "",
                        async () => await Popup((await App.MeritFetcher.BuildMeritBarebonesAsync(merit, false, true)).ToPopup())).HorizCenter().TailTruncate().AirLeftSmall().AirRightSmall());
                }
            }

            return grid;
        }

        /// <summary>
        /// Four equal columns: counts in the first row and captions below. The order is wins,
        /// finals, semi-finals, quarter-finals, so the captions must stay in the same order as the
        /// counts.
        /// </summary>
        private ElroFenGrid BuildTournamentStatsGrid(PublicManagerInfoVm info)
        {
            return Grid(1.0.AsGridStar(), 1.0.AsGridStar(), 1.0.AsGridStar(), 1.0.AsGridStar())
                .AddRow()
                .Add(BigHeaderLabel(info.NumTournamentWins.ToString(), new Thickness(0)).Color(ColorCream).VertiCenter().AirBelowSmall())
                .Add(BigHeaderLabel(info.NumTournamentFinals.ToString(), new Thickness(0)).Color(ColorCream).VertiCenter().AirBelowSmall())
                .Add(BigHeaderLabel(info.NumTournamentSemiFinals.ToString(), new Thickness(0)).Color(ColorCream).VertiCenter().AirBelowSmall())
                .Add(BigHeaderLabel(info.NumTournamentQuarterFinals.ToString(), new Thickness(0)).Color(ColorCream).VertiCenter().AirBelowSmall())
                .AddRow()
                .Add(Label("Wins").UpperSmall().HorizCenter().TextHorizCenter().VertiStart().Color(ColorLighterGray).MarginTop(-5))
                .Add(Label("Final").UpperSmall().HorizCenter().TextHorizCenter().VertiStart().Color(ColorLighterGray).MarginTop(-5))
                .Add(Label("Semi").UpperSmall().HorizCenter().TextHorizCenter().VertiStart().Color(ColorLighterGray).MarginTop(-5))
                .Add(Label("Quarter").UpperSmall().HorizCenter().TextHorizCenter().VertiStart().Color(ColorLighterGray).MarginTop(-5));
        }

        /// <summary>
        /// One star column per placement. Positions 1 to 3 show a medal image, and any other
        /// position shows "#n". For example, positions 2 and 7 give a medal and "#7", with "Div"
        /// captions beneath them.
        /// </summary>
        private ElroFenGrid BuildSeasonPlacementsGrid(List<DivisionIdAndPositionVm> divisionIdAndPositionList)
        {
            var gridLengthStars = new List<GridLength>();
            for (int i = 0; i < divisionIdAndPositionList.Count; i++)
            {
                gridLengthStars.Add(GridLength.Star);
            }

            var grid = Grid(gridLengthStars);
            // When any medal appears, 4-unit spacer rows are added above and below the value row,
            // leaving room around the medal images. With no medals, the rows sit directly against
            // each other.
            bool atLeastOneTopPosition = divisionIdAndPositionList.Any(x => x.Position is >= 1 and <= 3);
            if (atLeastOneTopPosition)
            {
                grid.AddAirRow(4);
            }
            grid.AddRow();
            foreach (var item in divisionIdAndPositionList)
            {
                if (item.Position is >= 1 and <= 3)
                {
                    grid.Add(MedalImage(item.Position).HorizCenter().VertiCenter().AirBelowSmall());
                }
                else
                {
                    grid.Add(BigHeaderLabel("#" + item.Position, new Thickness(0)).Color(ColorCream).VertiCenter().AirBelowSmall());
                }
            }
            if (atLeastOneTopPosition)
            {
                grid.AddAirRow(4);
            }
            grid.AddRow();
            foreach (var item in divisionIdAndPositionList)
            {
                grid.Add(Label($"Div {item.DivisionId}").UpperSmall().HorizCenter().TextHorizCenter().VertiStart().Color(ColorLighterGray).MarginTop(-5));
            }

            return grid;
        }

        /// <summary>
        /// Four columns: left team name, left score, right score, right team name. The left side
        /// always uses HomeScore and the home team, which is teamName when IsOwnerHome is 1 and the
        /// opponent otherwise, so the two names swap sides with it.
        /// </summary>
        private ElroFenGrid BuildMatchRecord(string teamName, TinyMatchResultVm match)
        {
#pragma warning disable CS0612 // Type or member is obsolete
            int ourScore = match.HomeScore;
            string ourTeamName = match.IsOwnerHome == 1 ? teamName : match.OpponentTeamName!;
            int oppScore = match.AwayScore;
            string oppTeamName = match.IsOwnerHome == 1 ? match.OpponentTeamName! : teamName;
#pragma warning restore CS0612 // Type or member is obsolete
            // The higher score gets an orange background with black text, and the other side gets
            // black with white text. In a draw, both sides stay black. For 2–1, the left side is
            // orange and the right side black.
            var ourBgColor = ourScore > oppScore ? ColorOrange : Color.Black;
            var ourFgColor = ourScore > oppScore ? Color.Black : ColorWhite;
            var oppBgColor = ourScore < oppScore ? ColorOrange : Color.Black;
            var oppFgColor = ourScore < oppScore ? Color.Black : ColorWhite;

            StackLayout ourScoreStack = StackVertical.HorizCenter().VertiCenter().Add(
                Label(ourScore.ToString(), bold: true)
                    .Color(ourFgColor)
                    .HorizEnd()
                    .VertiCenter());
            StackLayout oppScoreStack = StackVertical.HorizCenter().VertiCenter().Add(
                Label(oppScore.ToString(), bold: true)
                    .Color(oppFgColor)
                    .HorizStart()
                    .VertiCenter());

            var grid = Grid(1.0.AsGridStar(), GridLength.Auto, GridLength.Auto, 1.0.AsGridStar())
                .AddRow()
                .Add(Box(ourBgColor).Opacity(0.8))
                .AddToPrevCell(
                    Label((ourTeamName).ToUpperSafe(), bold: match.IsOwnerHome == 1)
                        .TailTruncate()
                        .Color(ourFgColor)
                        .AirAbove()
                        .AirBelow()
                        .AirLeftSmall());

            grid.Add(Box(ourBgColor).Opacity(0.8));
            grid.AddToPrevCell(ourScoreStack.AirLeftSmall().AirRightSmall().HorizEnd());

            grid.Add(Box(oppBgColor).Opacity(0.8));
            grid.AddToPrevCell(oppScoreStack.AirLeftSmall().AirRightSmall().HorizStart());

            grid.Add(Box(oppBgColor).Opacity(0.8));
            grid.AddToPrevCell(
                Label((oppTeamName).ToUpperSafe(), bold: match.IsOwnerHome == 0)
                    .MiddleTruncate()
                    .Color(oppFgColor)
                    .AirAbove()
                    .AirBelow()
                    .AirRightSmall()
                    .HorizEnd());

            // The 1-unit spacer row keeps consecutive match records apart when they are stacked.
            grid.AddAirRow(1);

            return grid;
        }
    }
}
