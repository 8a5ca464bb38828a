/*
 * Builds the tournament screen from Data.Tournament. The screen has a title, the player's own
 * status, a signup or final-result summary, and then the group stage, playoff branch and endgame
 * sections, each written into a header stack and a body stack created once in the constructor.
 * BuildViewAsync runs every time the page is navigated to. It fills the header and summary first,
 * then builds the group and knockout views in parallel thread-pool tasks, and each task hands its
 * finished views to Uif to place into the stacks. Picking another group or branch fetches it
 * through Api, stores it in Data and raises the tournament-changed event, which opens a fresh
 * TournamentPage instead of patching this one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Sidelines.App.Domain;
using Sidelines.App.Domain.Controls;
using Sidelines.App.Domain.Tournament;
using Sidelines.App.Extensions;
using Sidelines.App.Page.Base;
using Sidelines.App.Service;
using Sidelines.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Sidelines.App.Page
{
    public partial class TournamentPage:ElroFenContentPage
    {
        /// <summary>
        /// Title label; set_header replaces its placeholder text with the tournament name.
        /// </summary>
        private readonly Label _lblHeader;
        /// <summary>
        /// Each stage has a header stack and a body stack, so the toggle links can hide a body
        /// while its round and date header stay visible.
        /// </summary>
        private readonly StackLayout _stackGroupHeader;
        private readonly StackLayout _stackGroupBody;
        private readonly StackLayout _stackPlayoffsHeader;
        private readonly StackLayout _stackPlayoffsBody;
        private readonly StackLayout _stackEndgameHeader;
        private readonly StackLayout _stackEndgameBody;
        /// <summary>
        /// Holds the player's status line: runner-up, winner, eliminated, spectator, or the count
        /// of teams remaining.
        /// </summary>
        private readonly StackLayout _stackIntro;
        /// <summary>
        /// Shared by ShowBeforeStartAsync and ShowTournamentEndedAsync, which both use SetContent
        /// on it; BuildViewAsync calls at most one of them per build, and a tournament that is
        /// running gets neither.
        /// </summary>
        private readonly StackLayout _stackBeforeAndAfter;

        /// <summary>
        /// Collapse state of the group body. ShowGroupStage sets it to whether a later stage
        /// exists, and the toggle link flips it.
        /// </summary>
        private bool _isHidingGroupStage;
        /// <summary>
        /// Collapse state of the playoffs body. Both ShowKnockouts calls set it to whether an
        /// endgame exists, so they always write the same value.
        /// </summary>
        private bool _isHidingPlayoffs;

        /// <summary>
        /// Snapshot of Data.Tournament taken at the start of BuildViewAsync; every Show method
        /// reads this field rather than Data.
        /// </summary>
        private TournamentVm _tournament;

        /// <summary>
        /// Created once here and then placed into each rebuilt stage heading with AddToPrevCell, so
        /// their click handlers and glyph state carry over between builds of this page.
        /// </summary>
        private readonly ElroFenLink _lnkToggleGroupStage;
        private readonly ElroFenLink _lnkTogglePlayoffs;

        /// <summary>
        /// Shown in place of a filler team's name in a fixture row.
        /// </summary>
        private const string TeamNameWalkover = "(Walkover)";

        /// <summary>
        /// Filled through ??= on first use. A lookup that finds nothing leaves the field null, so
        /// the merit fetch is repeated on the next build.
        /// </summary>
        private MeritVm _meritUnlockTournaments;
        private MeritVm _meritGetTournamentInvite;

        /// <summary>
        /// Lays out the fixed skeleton once: title row, trophy icon and the empty stacks that
        /// BuildViewAsync fills later.
        /// </summary>
        public TournamentPage():base(true, true)
        {
            BackPage = App.Page.HomeTabOverview;

            // Three-column title row. An invisible copy of the info link in the first Auto column
            // mirrors the visible one in the third, and the header label sits in the Star column
            // between them.
            Container.Add(Grid(GridLength.Auto,GridLength.Star,GridLength.Auto)
                .AddRow()
                .Add(MoreInfoLink(BuildTournamentInfoStack).AirLeft().AirRight().FontSize(20).VertiStart().ExtraAir(0,5,0,0).Invisible())
                .Add(_lblHeader=BigHeaderLabel("Tournament", 0).TextHorizCenter().VertiStart())
                .Add(MoreInfoLink(BuildTournamentInfoStack).AirLeft().AirRight().FontSize(20).VertiStart().ExtraAir(0,5,0,0))
                .MarginBottom(25));
            
            // "trophy" is a Font Awesome glyph name, rendered through FaSolid.
            Container.Add(Label("trophy").FaSolid().Color(Color.Goldenrod).FontSize(50).HorizCenter().AirBelowHuge());

            // The order of these Container.Add calls is the on-screen order: status, summary,
            // group stage, playoffs, endgame.
            Container.Add(_stackIntro = StackVertical);
            Container.Add(_stackBeforeAndAfter = StackVertical);

            Container.Add(_stackGroupHeader = StackVertical);
            Container.Add(_stackGroupBody = StackVertical);

            Container.Add(_stackPlayoffsHeader = StackVertical);
            Container.Add(_stackPlayoffsBody = StackVertical);
            
            Container.Add(_stackEndgameHeader = StackVertical);
            Container.Add(_stackEndgameBody = StackVertical);

            // The link text is a glyph name. "plus-square" marks a collapsed body and
            // "minus-square" an expanded one; it starts collapsed here.
            _lnkToggleGroupStage=ElroFenLink("plus-square", null, false, false, 0).FaSolid().Color(Styling.LinkColor).FontSize(20).VertiStart().HorizEnd();
            _lnkToggleGroupStage.MakeClickable(()=> Uif(() =>
            {
                // Flips only the flag, the glyph and the body's visibility. The stage header is
                // left untouched.
                _isHidingGroupStage = !_isHidingGroupStage;
                _lnkToggleGroupStage.Text = _isHidingGroupStage ? "plus-square" : "minus-square";
                _stackGroupBody.ShowWhen(!_isHidingGroupStage);
            }));

            _lnkTogglePlayoffs=ElroFenLink("plus-square", null, false, false, 0).FaSolid().Color(Styling.LinkColor).FontSize(20).VertiStart().HorizEnd();
            _lnkTogglePlayoffs.MakeClickable(()=> Uif(() =>
            {
                // Same toggle as the group link, applied to the playoffs body.
                _isHidingPlayoffs = !_isHidingPlayoffs;
                _lnkTogglePlayoffs.Text = _isHidingPlayoffs ? "plus-square" : "minus-square";
                _stackPlayoffsBody.ShowWhen(!_isHidingPlayoffs);
            }));
            
            // The page rebuilds on each navigation to it. A tournament change is handled by
            // replacing the whole page rather than rebuilding in place.
            OnNavigatedTo += OnOnNavigatedTo;
            Data.OnTournamentChanged += DataOnOnTournamentChanged;
        }

        private void OnOnNavigatedTo(object sender, EventArgs e)
        {
            BuildViewAsync();
        }

        /// <summary>
        /// Ignores the event unless this page is the current one. Otherwise it navigates to a
        /// brand-new TournamentPage, whose own OnNavigatedTo runs BuildViewAsync against the
        /// updated Data.
        /// </summary>
        private async void DataOnOnTournamentChanged(object sender, EventArgs e)
        {
            if (!await IsOnThisPageAsync())
            {
                return;
            }

            var page = new TournamentPage();
            await page.NavigateTo();
        }

        /// <summary>
        /// Detaches both handlers before Dispose, so this instance no longer rebuilds on navigation
        /// and stops reacting to Data.OnTournamentChanged once it is off screen.
        /// </summary>
        protected override void OnDisappearing()
        {
            OnNavigatedTo -= OnOnNavigatedTo;
            Data.OnTournamentChanged -= DataOnOnTournamentChanged;

            Dispose();
        }
        
        /// <summary>
        /// Shows nothing, and starts no spinner, unless there is a tournament, club info with a
        /// valid manager GUID, and this page is current. It then builds the header, awaits the
        /// summary for a tournament that has not started or has ended, runs the stage builders in
        /// parallel, and stops the spinner only after all of them finish.
        /// </summary>
        private async void BuildViewAsync()
        {
            _tournament = Data.Tournament;

            if (_tournament is not null && ClubInfo is not null && ClubInfo.MyPublicManagerGuid.IsValid())
            {
                if (await IsOnThisPageAsync())
                {
                    await SpinnerStartAsync("Updating view...");

                    {
                        // Taken from the endgame team flags. Both are null when there is no
                        // endgame or no team is flagged yet. The code relies on Endgame.Teams
                        // being non-null whenever Endgame is.
                        var winner = _tournament.Endgame?.Teams!.FirstOrDefault(t => t.IsWinner);
                        var runnerUp = _tournament.Endgame?.Teams!.FirstOrDefault(t => t.IsRunnerUp);

                        // The name is always set, but the status appears only after the start.
                        // Runner-up is checked before winner. A null runnerUp gives a null GUID,
                        // which never equals the valid MyPublicManagerGuid, so the check falls
                        // through to the next case.
                        void set_header()
                        {
                            _lblHeader!.Text = _tournament.Name;

                            if (_tournament!.HasStarted)
                            {
                                if (runnerUp?.PublicManagerGuid == ClubInfo.MyPublicManagerGuid)
                                {
                                    _stackIntro.SetContent(Label("Runner-up!").Color(Styling.ColorGreen).HorizCenter().AirBelowBig());
                                }
                                else if (winner?.PublicManagerGuid == ClubInfo.MyPublicManagerGuid)
                                {
                                    _stackIntro.SetContent(Label("Winner!").Color(Styling.ColorGreen).HorizCenter().AirBelowBig());
                                }
                                else
                                {
                                    // Eliminated takes precedence over spectator. The
                                    // remaining-teams count appears only while the tournament is
                                    // running. For example, a joined, surviving player
                                    // mid-tournament sees only "N teams remain".
                                    var stack = StackVertical;

                                    if (_tournament.IsEliminated)
                                    {
                                        stack.Add(RedLabel("Eliminated").HorizCenter());
                                    }
                                    else if (!_tournament.HasJoined)
                                    {
                                        stack.Add(GreenLabel("Spectator mode").HorizCenter());
                                    }

                                    if (!_tournament.HasEnded)
                                    {
                                        stack.Add(CreamLabel($"{_tournament!.NumTeamsRemaining} teams remain").HorizCenter());
                                    }

                                    stack.Add(Air);
                                    _stackIntro.SetContent(stack);
                                }
                            }
                        }

                        // Both wrap ShowKnockouts. Only the playoffs call passes isPlayoffs true,
                        // which gives that section the collapse toggle.
                        void do_playoffs() => ShowKnockouts(_tournament.PlayoffBranch!, _stackPlayoffsHeader, _stackPlayoffsBody, true);
                        void do_endgame() => ShowKnockouts(_tournament.Endgame!, _stackEndgameHeader, _stackEndgameBody, false);

                        Uif(set_header);

                        // The two branches are exclusive, so a tournament that is running shows
                        // neither the signup nor the final-result summary.
                        if (!_tournament.HasStarted)
                        {
                            await ShowBeforeStartAsync();
                        }
                        else if (_tournament.HasEnded)
                        {
                            await ShowTournamentEndedAsync();
                        }

                        // The stage views are built only when a group exists. Playoffs and endgame
                        // tasks are added only alongside a group. Each task builds its views on
                        // the thread pool and passes the final placement to Uif.
                        if (_tournament.Group != null)
                        {
                            var tasks = new List<Task>
                            {
                                Task.Run(ShowGroupStage)
                            };

                            if (_tournament.PlayoffBranch != null)
                            {
                                tasks.Add(Task.Run(do_playoffs));
                            }

                            if (_tournament.Endgame != null)
                            {
                                tasks.Add(Task.Run(do_endgame));
                            }

                            await Task.WhenAll(tasks);
                        }
                    }
                    
                    // Reached only through the guarded path, so the spinner started above is
                    // always paired with this stop.
                    await SpinnerStopAsync();
                }
            }
        }

        /// <summary>
        /// Builds the whole pre-start panel inside Task.Run, including any merit fetch, and then
        /// assigns it on the main thread through Xamarin.Essentials MainThread.
        /// </summary>
        private async Task ShowBeforeStartAsync()
        {
            var smoothContent = await Task.Run(async () =>
            {
                var content = StackVertical.Add(HeaderLabel(_tournament.IsSignupOpen ? "SIGNUP IS OPEN" : "SIGNUP CLOSED"), WhiteHeaderLabel($"{_tournament.NumJoined.NiceNumber()} teams are in"));

                string txt;

                // Picks one timing line. Before signup opens it shows the opening time; while
                // signup is running it shows the closing time; afterwards it shows the group draw,
                // taken from NextMatchTimeUtcTicks.
                if (Toolkit.IsServerTimeUtcProbablyInTheFuture(_tournament.SignupStartTimeUtcTicks, 5))
                    txt = $"Signup opens {Toolkit.ServerUtcTicksToLocalTime(_tournament.SignupStartTimeUtcTicks).RoundToNearestHourIfClose().ShortDateTime()}";
                else if (Toolkit.IsServerTimeUtcProbablyInTheFuture(_tournament.SignupEndTimeUtcTicks, 5))
                    txt = $"Signup open until {Toolkit.ServerUtcTicksToLocalTime(_tournament.SignupEndTimeUtcTicks).ShortDateTime()}";
                else
                    txt = $"Group draw {Toolkit.ServerUtcTicksToLocalTime(_tournament!.NextMatchTimeUtcTicks).RoundToNearestHourIfClose().ShortDateTime()}";

                content.Add(WhiteHeaderLabel(txt));

                // There are four outcomes. Joined players see a confirmation with their manager
                // and team name. Players who have not unlocked tournaments get the unlock merit.
                // Unlocked players without an invite get the invite merit. Invited players get the
                // join button only when CanJoin is true, and nothing more otherwise.
                if (_tournament.HasJoined)
                {
                    content.Add(HeaderLabel("You're in!").AirAboveBig());
                    content.Add(WhiteHeaderLabel($"{ClubInfo.ManagerName} - {ClubInfo.TeamName}"));
                }
                else
                {
                    if (ClubInfo.HasUnlockedTournaments)
                    {
                        if (ClubInfo.HasInviteToNextTournament)
                        {
                            if (_tournament.CanJoin)
                            {
                                // ShouldKeepSpinning is raised before the spinner starts so it
                                // stays up across the API call. A Failure result shows an error
                                // popup. Only when ContinueWithAsync accepts the response does the
                                // tournament info refresh run at once, after which the flag is
                                // cleared and the spinner stopped.
                                var btn = Button("Join tournament!", async() =>
                                {
                                    Toolkit.ShouldKeepSpinning=true;

                                    await SpinnerStartAsync("Joining...");

                                    var response = await Api.JoinTournament();

                                    if (response.ResultCode == Sidelines.Shared.ResultCode.Failure)
                                    {
                                        await PopupError("Team registration failed");
                                    }
                                    else if (await ContinueWithAsync(response, true))
                                    {
                                        await App.PeriodicRefreshService.RunNow("TournamentInfoRefresh");
                                        Toolkit.ShouldKeepSpinning = false;
                                        await SpinnerStopAsync();
                                    }
                                }, 1500);

                                content.Add(btn.AirAboveBig());
                            }
                        }
                        else
                        {
                            content.Add(BigAir);

                            // The first merit flagged as granting a tournament invite, fetched
                            // once and cached in the field.
                            _meritGetTournamentInvite ??=
                                (await App.MeritFetcher.GetMeritsAsync(true, true)).FirstOrDefault(x => x.WillUnlockTournamentInvite);

                            if (_meritGetTournamentInvite is not null)
                            {
                                // The bracketed link shows the merit title. When
                                // IsAmountInSubDescriptionOnly is set, it also shows the short
                                // target amount after " | ". Tapping it opens the merit's details
                                // in a popup.
                                var lbl = LabelFromSpans(Span("Complete  ")
                                    , Span($"[ {(_meritGetTournamentInvite!.IsAmountInSubDescriptionOnly ? _meritGetTournamentInvite!.Title + " | " + _meritGetTournamentInvite!.TargetAmount.ShortNum() : _meritGetTournamentInvite.Title)} ]").Color(Styling.LinkColor).MakeClickable(async () =>
                                    {
                                        var stack = await App.MeritFetcher.BuildMeritBarebonesAsync(_meritGetTournamentInvite!, false, true);
                                        await Popup(stack.ToPopup());
                                    })
                                    , Span("  to get invited to this tournament!"));

                                content.Add(lbl);
                            }
                            else
                            {
                                // Fallback when no fetched merit grants an invite.
                                content.Add(RedLabel("Tournament invite required"));
                            }
                        }
                    }
                    else
                    {
                        content.Add(BigAir);

                        // The first merit flagged as unlocking tournaments, cached the same way as
                        // the invite merit.
                        _meritUnlockTournaments ??=
                            (await App.MeritFetcher.GetMeritsAsync(true, true)).FirstOrDefault(x => x.WillUnlockTournaments);

                        if (_meritUnlockTournaments is not null)
                        {
                            var lbl = LabelFromSpans(Span("Complete  ")
                                , Span($"[ {(_meritUnlockTournaments!.IsAmountInSubDescriptionOnly ? _meritUnlockTournaments!.Title + " | " + _meritUnlockTournaments!.TargetAmount.ShortNum() : _meritUnlockTournaments.Title)} ]").Color(Styling.LinkColor).MakeClickable(async () =>
                                {
                                    var stack = await App.MeritFetcher.BuildMeritBarebonesAsync(_meritUnlockTournaments!, false, true);
                                    await Popup(stack.ToPopup());
                                })
                                , Span("  to unlock tournaments!"));

                            content.Add(lbl);
                        }
                        else
                        {
                            // Fallback when no fetched merit unlocks tournaments.
                            content.Add(RedLabel("Tournaments not yet unlocked"));
                        }
                    }
                }
                
                return content.ToSmoothFrame();
            });

            // SetContent must run on the UI thread, while the content itself was built on the
            // thread pool.
            await MainThread.InvokeOnMainThreadAsync(() => _stackBeforeAndAfter.SetContent(smoothContent));
        }


        /// <summary>
        /// Runs inside Task.Run. It builds the stage header, a group navigator, the standings table
        /// and the fixtures round by round, then hands all placement and visibility changes to one
        /// Uif call at the end.
        /// </summary>
        private void ShowGroupStage()
        {
            var group = _tournament!.Group!;
            var teamsInGroup = group.Teams!;
            var numGroups = _tournament!.NumGroups;

            // The group stage can only be collapsed when a later stage exists to show instead.
            var canHideGroupStage = _tournament.PlayoffBranch is not null || _tournament.Endgame is not null;

            var outerGrid = Grid(GridLength.Star).AddRow().Add(HeaderLabel("GROUP STAGE").HorizCenter().AirBelow());
            // The shared toggle link is stacked into the heading's cell and aligned to its end, so
            // it sits at the right of the centred title.
            outerGrid.AddToPrevCell(_lnkToggleGroupStage, toColSpan: 1);
            
            var header = StackVertical.Add(outerGrid);

            // The group stage is treated as six rounds. For example, NextRoundNumber 3 on a
            // running tournament shows "Round 3 of 6" and the next match time, while 7, or any
            // ended tournament, shows "Stage complete".
            if (_tournament.NextRoundNumber <= 6 && !_tournament.HasEnded)
            {
                header.Add(Label($"Round {_tournament.NextRoundNumber} of 6").Promote().HorizCenter());
                header.Add(Label($"{Toolkit.ServerUtcTicksToLocalTime(_tournament!.NextMatchTimeUtcTicks).RoundToNearestHourIfClose().ShortDateTime()}").Promote().HorizCenter());
            }
            else
            {
                header.Add(Label("Stage complete").Promote().HorizCenter());
            }

            header = StackVertical.Add(header.ToSmoothFrame().AirAboveSmall());

            // Group navigator. Tapping the number opens an input box. The arrows step one group
            // and are enabled only inside 1..numGroups, so with 8 groups, group 1 disables
            // backward and group 8 disables forward.
            var titleGrid = Grid(GridLength.Star).AddRow()
                .Add(LabelFromSpans(
                    Span("GROUP ").Color(Styling.ColorCream)
                    ,Span($"{group.GroupId.NiceNumber()}").LinkColor()
                    ,Span(" OF ").Color(Styling.ColorCream)
                    ,Span($"{numGroups.NiceNumber()}").Color(Styling.ColorCream)
                ).MakeClickable(()=>OnGroupIdClickedAsync(group.GroupId,numGroups)).HorizCenter().AirAboveTiny().AirBelowTiny())
                .AddToPrevCell(ElroFenLink("backward", ()=>DisplaySpecificGroup((short)(group.GroupId-1))).FaSolid().AirLeftSmall().MarginTop(2.5).EnableWhen(group.GroupId>1), toColSpan:1)
                .AddToPrevCell(ElroFenLink("forward", ()=>DisplaySpecificGroup((short)(group.GroupId+1))).FaSolid().AirRightSmall().MarginTop(2.5).EnableWhen(group.GroupId<numGroups).HorizEnd(), toColSpan:1);

            var body = StackVertical.Add(titleGrid.AirAboveBig());
            // Five columns: team, GF, GA, GD, PTS. Each column heading is a link that opens an
            // explanation popup, and wide screens get the longer "Diff" and "Points" labels.
            var table = Grid(GridLength.Star,GridLength.Auto, GridLength.Auto, GridLength.Auto, GridLength.Auto).SomeRowSpacing().AddRow().Add(Placeholder)
               .Add(ElroFenLink("GF",()=>Popup("Goals for", "The number of goals this team has scored")).AirRight().HorizCenter()).Add(ElroFenLink("GA",()=>Popup("Goals against", "The number of goals this team has conceded")).AirRight().HorizCenter()).Add(ElroFenLink(Toolkit.IsWideScreen?"Diff":"GD",()=>Popup("Goal difference", "Number of goals scored - number of goals conceded")).AirRight().HorizCenter()).Add(ElroFenLink(Toolkit.IsWideScreen?"Points":"PTS",()=>Popup("Points", $"The number of points this team has earned{Environment.NewLine}{Environment.NewLine}Wins award 3 points{Environment.NewLine}Draws award 1 point{Environment.NewLine}Losses award no points")).HorizCenter());

            // Counts only the rows actually drawn. Teams with an empty name are skipped, so a
            // group made up only of such teams shows "This group has no teams".
            var iTeam = 0;
            foreach (var team in teamsInGroup.OrderBy(x => x.Rank).ThenBy(x => x.Manager))
            {
                if (!team.Team.IsEmpty())
                {
                    iTeam++;
                    table.AddRow().Add(ManagerViewBuilder.BuildManagerAndTeamNameWithMetalStack(team.Manager, team.Team, team.PublicManagerGuid, team.ShowPremium, team.ManagerMetalRank.AtLeast(1), divisionId:team.DivisionId).AirRight());
                    table.Add(Label(team.GoalsScoredInGroupStage.NiceNumber()).VertiCenter().HorizCenter().AirRight());
                    table.Add(Label(team.GoalsConcededInGroupStage.NiceNumber()).VertiCenter().HorizCenter().AirRight());
                    // Goal difference is computed here rather than read: 7 scored and 3 conceded
                    // give 4, formatted with its sign.
                    table.Add(Label((team.GoalsScoredInGroupStage - team.GoalsConcededInGroupStage).NiceWithPlusOrMinus()).VertiCenter().HorizCenter().AirRight());
                    table.Add(Label(team.Points.NiceNumber()).VertiCenter().HorizCenter());
                }
            }

            if (iTeam > 0)
                body.Add(table.ToSmoothFrame());
            else
                body.Add(Label("This group has no teams").HorizCenter().TextHorizCenter().AirAbove());

            body.Add(HugeAir.AirBelowSmall());

            // If Rounds is null, the lifted comparison against a null count is false and the loop
            // never runs. The loop stops after the first incomplete round: with rounds 1 to 3
            // complete and round 4 pending, rounds 1 to 4 are shown and later rounds are not.
            for (var i=0;i<group.Rounds?.Count!;i++)
            {
                var round = group.Rounds[i];
                body.Add(CreateRoundNumberView(round.RoundNumber));

                var any = false;

                foreach (var fixture in round.Fixtures!)
                {
                    // Each side is resolved by matching the fixture's manager id against the
                    // group's teams. Group fixtures pass zero penalties, so scores show without a
                    // shootout line. The IsFiller reads assume both ids match a team in this
                    // group.
                    var fixtureView = CreateFixtureView(round.IsComplete, 
                        fixture.Team1Score
                        , teamsInGroup.FirstOrDefault(t => t.PublicManagerGuid == fixture.Team1PublicMgrId)?.Team
                        , fixture.Team2Score
                        , teamsInGroup.FirstOrDefault(t => t.PublicManagerGuid == fixture.Team2PublicMgrId)?.Team
                        , 0
                        , 0
                        , fixture.Team1PublicMgrId == ClubInfo.MyPublicManagerGuid
                        , fixture.Team2PublicMgrId == ClubInfo.MyPublicManagerGuid
                        , teamsInGroup.FirstOrDefault(t => t.PublicManagerGuid == fixture.Team1PublicMgrId)?.Manager
                        , teamsInGroup.FirstOrDefault(t => t.PublicManagerGuid == fixture.Team2PublicMgrId)?.Manager
                        , teamsInGroup.FirstOrDefault(t => t.PublicManagerGuid == fixture.Team1PublicMgrId)!.IsFiller
                        , teamsInGroup.FirstOrDefault(t => t.PublicManagerGuid == fixture.Team2PublicMgrId)!.IsFiller
                        , teamsInGroup.FirstOrDefault(t => t.PublicManagerGuid == fixture.Team1PublicMgrId)?.PublicManagerGuid
                        , teamsInGroup.FirstOrDefault(t => t.PublicManagerGuid == fixture.Team1PublicMgrId)?.ShowPremium
                        , teamsInGroup.FirstOrDefault(t => t.PublicManagerGuid == fixture.Team2PublicMgrId)?.PublicManagerGuid
                        , teamsInGroup.FirstOrDefault(t => t.PublicManagerGuid == fixture.Team2PublicMgrId)?.ShowPremium
                        , teamsInGroup.FirstOrDefault(t => t.PublicManagerGuid == fixture.Team1PublicMgrId)?.DivisionId
                        , teamsInGroup.FirstOrDefault(t => t.PublicManagerGuid == fixture.Team2PublicMgrId)?.DivisionId);

                    // A null view means both sides are fillers. Such fixtures are dropped and do
                    // not count toward "any".
                    if(fixtureView is not null)
                    {
                        body.Add(fixtureView);
                        any = true;
                    }
                }

                if (!any)
                {
                    body.Add(Label("This round has no fixtures").HorizCenter().TextHorizCenter().AirAbove());
                }

                // Spacing goes only between completed rounds, not after the last one. An
                // incomplete round ends the listing.
                if (round.IsComplete)
                {
                    if (i < group.Rounds.Count - 1)
                    {
                        body.Add(BigAir.AirBelowHuge());
                    }
                }
                else
                {
                    break;
                }
            }

            body.Add(HugeAir.AirBelowHuge());

            // Resets the collapse flag to whether collapsing is possible, shows the toggle only in
            // that case, and starts the body collapsed whenever a later stage exists. When a
            // chosen group from Data.TournamentCustomGroup is on view, a programmatic click
            // expands it, flipping the flag back to false and the glyph to minus.
            Uif(() =>
            {
                _stackGroupHeader.SetContent(header);
                _isHidingGroupStage = canHideGroupStage;
                _lnkToggleGroupStage.ShowWhen(canHideGroupStage);
                _stackGroupBody.ShowWhen(!canHideGroupStage);
                _stackGroupBody.SetContent(body);

                if (Data.TournamentCustomGroup is not null && _isHidingGroupStage)
                {
                    _lnkToggleGroupStage.ClickAsync();
                }
            });
        }

        /// <summary>
        /// Accepts 0..maxGroupId, where 0 resets to the default group. Cancelled, blank,
        /// non-numeric or out-of-range input does nothing: with 8 groups, "9" and "-1" are both
        /// ignored.
        /// </summary>
        private async Task OnGroupIdClickedAsync(short currentGroupId, short maxGroupId)
        {
            var inp = (await Toolkit.InputBox("Enter the group number to view.", $"Viewable groups: 1 to {maxGroupId}. {Environment.NewLine}Enter 0 to reset." + Environment.NewLine, currentGroupId.ToString(), "Ok", "Cancel")).DefaultTo(string.Empty).Trim();
            if (short.TryParse(inp, out var asShort) && asShort>=0 && asShort<=maxGroupId)
            {
                await DisplaySpecificGroup(asShort);
            }
        }
        
        /// <summary>
        /// Same rules as the group prompt, applied to branch numbers.
        /// </summary>
        private async Task OnBranchIdClickedAsync(short currentBranchId, short maxBranchId)
        {
            var inp = (await Toolkit.InputBox("Enter the branch number to view.", $"Viewable branches: 1 to {maxBranchId}. {Environment.NewLine}Enter 0 to reset." + Environment.NewLine, currentBranchId.ToString(), "Ok", "Cancel")).DefaultTo(string.Empty).Trim();
            if (short.TryParse(inp, out var asShort) && asShort>=0 && asShort<=maxBranchId)
            {
                await DisplaySpecificBranch(asShort);
            }
        }

        /// <summary>
        /// Zero clears the chosen group in Data. Any other id is fetched and stored only if it
        /// parses and contains at least one team; otherwise Data keeps its previous group.
        /// </summary>
        private async Task DisplaySpecificGroup(short groupId)
        {
            Toolkit.ShouldKeepSpinning = true;
            await SpinnerStartAsync("Loading group data...");

            if (groupId == 0)
            {
                Data.TournamentResetGroup();
            }
            else
            {
                var result = await Api.GetTournamentGroup(groupId);

                if (await ContinueWithAsync(result, true))
                {
                    if (JsonTools.TryFromJson<Tournament3GroupVm>(result?.Data?.ToString(), out var group) &&
                        (group?.Teams?.Any() ?? false))
                    {
                        Data.TournamentSetCustomGroup(group);
                    }
                }
            }

            // Raised even when the fetch was rejected. DataOnOnTournamentChanged then replaces
            // this page, so the view is rebuilt in every case.
            Data.NotifyTournamentChanged();
            
            Toolkit.ShouldKeepSpinning = false;
            await SpinnerStopAsync();
        }
        
        /// <summary>
        /// Mirrors DisplaySpecificGroup for playoff branches: 0 resets, and a fetched branch is
        /// kept only if it has teams, followed by the same change notification and page
        /// replacement.
        /// </summary>
        private async Task DisplaySpecificBranch(short branchId)
        {
            Toolkit.ShouldKeepSpinning = true;
            await SpinnerStartAsync("Loading branch data...");

            if (branchId == 0)
            {
                Data.TournamentResetBranch();
            }
            else
            {
                var result = await Api.GetTournamentBranch(branchId);

                if (await ContinueWithAsync(result, true))
                {
                    if (JsonTools.TryFromJson<Tournament3PlayoffsBranchVm>(result?.Data?.ToString(),
                            out var playoffsBranch) &&
                        (playoffsBranch?.Teams?.Any() ?? false))
                    {
                        Data.TournamentSetCustomBranch(playoffsBranch);
                    }
                }
            }

            Data.NotifyTournamentChanged();
            
            Toolkit.ShouldKeepSpinning = false;
            await SpinnerStopAsync();
        }

        /// <summary>
        /// Shared by the playoff branch and the endgame. Only playoff branches use the tournament's
        /// branch count; the endgame always counts as a single branch, so it never gets a
        /// navigator. Playoffs become collapsible only when an endgame exists.
        /// </summary>
        private void ShowKnockouts(TournamentBranchVm branch, StackLayout headContainer, StackLayout bodyContainer, bool isPlayoffs)
        {
            var header = StackVertical;
            var canHidePlayoffs = _tournament.Endgame is not null;
            var numBranches = branch.IsPlayoffs ? _tournament.NumPlayoffBranches : (short) 1;

            var outerGrid = Grid(GridLength.Star).AddRow().Add(HeaderLabel(branch.IsPlayoffs ? "PLAYOFFS" : "ENDGAME").HorizCenter().AirBelow());
            if (isPlayoffs)
                outerGrid.AddToPrevCell(_lnkTogglePlayoffs, toColSpan: 1);

            var roundInfo = StackVertical.HorizCenter().Add(outerGrid);

            // The header state comes from the last round. An incomplete last round shows its name,
            // the next match time and the arena; a complete one shows "Stage complete"; no rounds
            // leaves only the heading. Rounds must be non-null here.
            var lastRound = branch.Rounds!.LastOrDefault();
            if (lastRound != null)
            {
                if (!lastRound.IsComplete)
                {
                    roundInfo.Add(
                        Label(GetKnockoutRoundName(branch, lastRound)).Promote().HorizCenter());
                    roundInfo.Add(Label($"{Toolkit.ServerUtcTicksToLocalTime( _tournament!.NextMatchTimeUtcTicks).RoundToNearestHourIfClose().ShortDateTime()}").Promote().HorizCenter());
                    roundInfo.Add(Label(branch.IsPlayoffs ? "Arena of Trials" : "Arena of Champions")
                        .Promote().HorizCenter());
                }
                else
                {
                    roundInfo.Add(Label("Stage complete").Promote().HorizCenter());
                }
            }

            header = StackVertical.Add(roundInfo.ToSmoothFrame().AirAboveSmall());

            var body = StackVertical;

            // The navigator is shown only when there is more than one branch. Its arrows step
            // within 1..numBranches, as in the group navigator.
            if (numBranches > 1)
            {
                var titleGrid = Grid(GridLength.Star).AddRow()
                    .Add(LabelFromSpans(
                        Span("BRANCH ").Color(Styling.ColorCream)
                        , Span($"{branch.BranchId.NiceNumber()}").LinkColor()
                        , Span(" OF ").Color(Styling.ColorCream)
                        , Span($"{numBranches.NiceNumber()}").Color(Styling.ColorCream)
                    ).MakeClickable(async () => await OnBranchIdClickedAsync(branch.BranchId, numBranches))
                        .HorizCenter().AirAboveTiny().AirBelowTiny())
                    .AddToPrevCell(
                        ElroFenLink("backward", () => DisplaySpecificBranch((short) (branch.BranchId - 1))).FaSolid()
                            .AirLeftSmall()
                            .MarginTop(2.5).EnableWhen(branch.BranchId > 1), toColSpan: 1)
                    .AddToPrevCell(
                        ElroFenLink("forward", () => DisplaySpecificBranch((short) (branch.BranchId + 1))).FaSolid()
                            .AirRightSmall()
                            .MarginTop(2.5).EnableWhen(branch.BranchId < numBranches).HorizEnd(), toColSpan: 1);

                body.Add(titleGrid.AirAboveBig());
            }

            body.Add(CreateKnockoutStageTeamList(branch.Teams, branch.IsPlayoffs));

            // Unlike the group stage, every round is listed here, including incomplete ones.
            for (var i = 0; i < branch.Rounds.Count; i++)
            {
                var round = branch.Rounds[i];
                body.Add(CreateRoundNumberView(round.RoundNumber, GetKnockoutRoundName(branch, round)));

                // Fixtures are sorted by the text that leads each row: team 1's manager name on
                // wide screens, where rows show "manager - team", and team 1's team name
                // otherwise.
                foreach (var fixture in (Toolkit.IsWideScreen
                    ? round.Fixtures!.OrderBy(f => branch.Teams!.FirstOrDefault(t => t.PublicManagerGuid == f.Team1PublicMgrId)?.Manager)
                    : round.Fixtures!.OrderBy(f => branch.Teams!.FirstOrDefault(t => t.PublicManagerGuid == f.Team1PublicMgrId)?.Team)))
                {
                    var team1 = branch.Teams!.FirstOrDefault(t => t.PublicManagerGuid == fixture.Team1PublicMgrId);
                    var team2 = branch.Teams!.FirstOrDefault(t => t.PublicManagerGuid == fixture.Team2PublicMgrId);

                    // team1 and team2 are null-forgiven for IsFiller, so each fixture id is
                    // expected to match a team in this branch. Penalty goals are passed through
                    // for the shootout display.
                    var view = CreateFixtureView(round.IsComplete, 
                        fixture.Team1Score, 
                        team1?.Team, 
                        fixture.Team2Score, 
                        team2?.Team, 
                        fixture.Team1PenaltiesGoals,
                        fixture.Team2PenaltiesGoals, fixture.Team1PublicMgrId == ClubInfo.MyPublicManagerGuid, fixture.Team2PublicMgrId == ClubInfo.MyPublicManagerGuid, team1?.Manager, team2?.Manager, team1!.IsFiller, team2!.IsFiller, team1?.PublicManagerGuid, team1?.ShowPremium, team2?.PublicManagerGuid, team2?.ShowPremium, team1?.DivisionId, team2?.DivisionId);

                    if (view is not null)
                        body.Add(view);
                }

                if (i < branch.Rounds.Count - 1)
                {
                    body.Add(HugeAir.AirBelowHuge());
                }
            }

            body.Add(HugeAir.AirBelowHuge());

            // The endgame body (isPlayoffs false) is always shown, while the playoffs body starts
            // hidden when an endgame exists. Both knockout calls set the shared playoffs flag and
            // link visibility to the same value. While a chosen branch from
            // Data.TournamentCustomBranch is on view, the link is clicked to expand it.
            Uif(() =>
            {
                headContainer.SetContent(header);
                _isHidingPlayoffs = canHidePlayoffs;
                _lnkTogglePlayoffs.ShowWhen(canHidePlayoffs);
                bodyContainer.ShowWhen(!isPlayoffs || !canHidePlayoffs);
                bodyContainer.SetContent(body);
                
                if (Data.TournamentCustomBranch is not null && _isHidingPlayoffs)
                {
                    _lnkTogglePlayoffs.ClickAsync();
                }
            });
        }

        /// <summary>
        /// Built inside Task.Run. The medal rows appear only when both the winner and the runner-up
        /// are flagged. Position 1 takes the win rewards and position 2 the runner-up rewards from
        /// SharedConsts, and each row gets the matching medal image.
        /// </summary>
        private async Task ShowTournamentEndedAsync()
        {
            var content = await Task.Run(() =>
            {
                var inner = StackVertical;
                // Called only after the tournament has ended, and it relies on the endgame and its
                // team list being present then.
                var winner = _tournament!.Endgame!.Teams!.FirstOrDefault(t => t.IsWinner);
                var runnerUp = _tournament.Endgame!.Teams!.FirstOrDefault(t => t.IsRunnerUp);

                if (winner != null && runnerUp != null)
                {
                    var final = Grid(GridLength.Auto, GridLength.Star, GridLength.Star).SomeRowSpacing();
                    var pos = 1;
                    foreach (var team in new[] {winner, runnerUp})
                    {
                        var cashPrize = pos == 1 ? Sidelines.Shared.SharedConsts.Tournament.WinRewardCash : Sidelines.Shared.SharedConsts.Tournament.RunnerUpRewardCash;
                        var tokenPrize = pos == 1 ? Sidelines.Shared.SharedConsts.Tournament.WinRewardTokens : Sidelines.Shared.SharedConsts.Tournament.RunnerUpRewardTokens;
                        
                        final.AddRow()
                            .Add(MedalImage(pos, 27.5).AirRight())
                            .Add(ManagerViewBuilder.BuildManagerAndTeamNameWithMetalStack(team.Manager, team.Team, team.PublicManagerGuid, team.ShowPremium, divisionId: team.DivisionId).AirRight())
                            .Add(StackHorizontal.HorizEnd()
                                .Add(CashIconStack(cashPrize).AirRight())
                                .Add(TokenIconStack(tokenPrize)));
                        pos++;
                    }

                    inner.Add(final);
                }

                inner.Add(ElroFenLink("Watch the final", async () =>
                {
                    // Sets DontClosePopupsBefore to two seconds ahead before showing the loading
                    // popup, then tries to play the last final.
                    Toolkit.DontClosePopupsBefore = DateTime.Now.AddSeconds(2);
                    await Popup("Loading...");
                    await Toolkit.TryWatchLastTournamentFinal();
                }).HorizCenter().AirAboveBig());

                // A zero or negative tick value means there is no next start time, and the line is
                // omitted.
                if (_tournament.NextTournamentStartTimeUtcTicks > 0)
                {
                    inner.Add(Label("The next tournament opens " + Toolkit.ServerUtcTicksToLocalTime(_tournament.NextTournamentStartTimeUtcTicks).RoundToNearestHourIfClose().ShortDateTime())
                        .TextHorizCenter().HorizCenter().AirAboveSmall());
                }

                var commiserationView = inner.ToSmoothFrame().AirBelowHuge();


                return StackVertical.AirAboveBig().AirBelowHuge().Add(BoxHeader("THE TOURNAMENT HAS FINISHED"),
                    commiserationView);
            });

            Uif(() => _stackBeforeAndAfter.SetContent(content));
        }
        
        /// <summary>
        /// Playoff rounds are always "ROUND n". Endgame rounds are named by fixture count: 1 is the
        /// final, 2 the semi-final and 4 the quarter-final. Any other count, such as 8, or null
        /// fixtures, keeps "ROUND n".
        /// </summary>
        private string GetKnockoutRoundName(TournamentBranchVm branch, TournamentKnockoutFixtureRoundVm round)
        {
            var roundName = $"ROUND {round.RoundNumber}";

            if (!branch.IsPlayoffs)
            {
                if (round.Fixtures?.Count == 1)
                {
                    roundName = "FINAL";
                }
                else if (round.Fixtures?.Count == 2)
                {
                    roundName = "SEMI-FINAL";
                }
                else if (round.Fixtures?.Count == 4)
                {
                    roundName = "QUARTER-FINAL";
                }
            }

            return roundName;
        }

        /// <summary>
        /// Falls back to "ROUND n" when no custom name is given.
        /// </summary>
        private View CreateRoundNumberView(int roundNumber, string customRoundName = null)
        {
            var grid = Grid(GridLength.Star).AddRow();
            grid.Add(Label(customRoundName.DefaultTo($"ROUND {roundNumber}")).Color(Styling.ColorCream).FontSize(15).HorizCenter().AirRightSmall());
            return grid.AirBelowSmall();
        }

        /// <summary>
        /// Returns null when both sides are fillers, and replaces a single filler's name with
        /// "(Walkover)". In a completed round, the higher score gets an orange box with black text.
        /// Draws, pending rounds and losers get black boxes with white text, while filler text is
        /// always very light gray. Scores are shown only for completed rounds.
        /// </summary>
        private ElroFenGrid CreateFixtureView(bool isRoundComplete, int team1Score, string? team1Name, int team2Score, string? team2Name, int team1Penalties, int team2Penalties, bool isTeam1Me, bool isTeam2Me, string manager1Name, string manager2Name, bool isTeam1Filler, bool isTeam2Filler, Guid? team1PublicManagerGuid, bool? showTeam1Premium, Guid? team2PublicManagerGuid, bool? showTeam2Premium, byte? team1Div, byte? team2Div)
        {
            if (isTeam1Filler && isTeam2Filler)
            {
                return null;
            }

            if (isTeam1Filler)
            {
                team1Name = TeamNameWalkover;
            }
            if (isTeam2Filler)
            {
                team2Name = TeamNameWalkover;
            }

            var team1Colour = isRoundComplete && team1Score > team2Score ? Styling.ColorOrange : Color.Black;
            var team1TextColour = isTeam1Filler ? Styling.ColorVeryLightGray :
                    (isRoundComplete && team1Score > team2Score) ? Color.Black : Styling.ColorWhite;
            var team2Colour = isRoundComplete && team1Score < team2Score ? Styling.ColorOrange : Color.Black;
            var team2TextColour = isTeam2Filler ? Styling.ColorVeryLightGray :
                    (isRoundComplete && team1Score < team2Score) ? Color.Black : Styling.ColorWhite;

            var scoreView = StackVertical.VertiCenter().HorizCenter();

            // Scores are taken to include penalty goals. When either penalty count is non-zero,
            // each side shows its regular-time score dimmed, then the total with "p": team1Score 5
            // with 3 penalties shows "2" above "5p".
            if (team1Penalties == 0 && team2Penalties == 0)
            {
                scoreView.Add(Label(team1Score.ToString(), null, false, default, true).VertiCenter().Color(team1TextColour).HorizEnd());
            }
            else
            {
                scoreView.Add(Label((team1Score - team1Penalties).ToString()).VertiCenter().Color(team1TextColour).HorizEnd().Opacity(0.7));
                scoreView.Add(Label($"{team1Score}p", null, false, default, true).VertiCenter().Color(team1TextColour).HorizEnd());
            }

            var scoreView2 = StackVertical.VertiCenter().HorizCenter();

            if (team1Penalties == 0 && team2Penalties == 0)
            {
                scoreView2.Add(Label(team2Score.ToString(), null, false, default, true).VertiCenter().Color(team2TextColour).HorizStart());
            }
            else
            {
                scoreView2.Add(Label((team2Score - team2Penalties).ToString()).VertiCenter().Color(team2TextColour).HorizStart().Opacity(0.7));
                scoreView2.Add(Label($"{team2Score}p", null, false, default, true).VertiCenter().Color(team2TextColour).HorizStart());
            }

            var grid = Grid(GridLength.Star, GridLength.Auto, GridLength.Auto, GridLength.Star);
            // Negative horizontal margins cancel the Container's padding, so the coloured row
            // reaches the screen edges.
            grid.Margin = new Thickness(-Container.Padding.Left, 0, -Container.Padding.Right, 0);
            grid.AddRow();

            var team1Text = Toolkit.IsWideScreen ? $"{manager1Name} - {team1Name}" : $"{team1Name}";
            var team2Text = Toolkit.IsWideScreen ? $"{manager2Name} - {team2Name}" : $"{team2Name}";

            // Four cells: team 1 name, team 1 score, team 2 score, team 2 name. Each cell is a box
            // tinted with that side's colour at 0.8 opacity, and its content is stacked into the
            // same cell.
            grid.Add(Box(team1Colour, 1, 1, 0).Opacity(0.8));
            // Tapping the name opens the manager view only when a manager GUID is known. Missing
            // premium and division values default through GetValueOrDefault.
            grid.AddToPrevCell(Label(team1Text.ToUpperSafe(), null, false, default, isTeam1Me).MakeClickable(async()=>
                {
                    if (team1PublicManagerGuid.HasValue)
                    {
                        await ManagerViewBuilder.ShowManagerAsync(team1PublicManagerGuid.Value, manager1Name, team1Name, showTeam1Premium.GetValueOrDefault(), team1Div.GetValueOrDefault());
                    }
                }).TailTruncate().Color(team1TextColour).AirAbove().AirBelow().AirLeftSmall().ExtraAir(Toolkit.IsWideScreen ? 5 : 0, 0, 0, 0), toColSpan: 1);

            grid.Add(Box(team1Colour, 1, 1, 0).Opacity(0.8));
            if (isRoundComplete)
                grid.AddToPrevCell(scoreView.HorizEnd().AirLeftSmall().AirRightSmall(), toColSpan: 1);
            else
                grid.AddToPrevCell(Placeholder.AirLeftSmall().AirRightSmall(), toColSpan: 1);

            grid.Add(Box(team2Colour, 1, 1, 0).Opacity(0.8));
            if (isRoundComplete)
                grid.AddToPrevCell(scoreView2.HorizStart().AirLeftSmall().AirRightSmall(), toColSpan: 1);
            else
                grid.AddToPrevCell(Placeholder.AirLeftSmall().AirRightSmall(), toColSpan: 1);

            grid.Add(Box(team2Colour, 1, 1, 0).Opacity(0.8));
            // Team 2's name is right-aligned and truncated in the middle, whereas team 1's is
            // truncated at the tail.
            grid.AddToPrevCell(Label(team2Text.ToUpperSafe(), null, false, default, isTeam2Me).MakeClickable(async () =>
                {
                    if (team2PublicManagerGuid.HasValue)
                    {
                        await ManagerViewBuilder.ShowManagerAsync(team2PublicManagerGuid.Value, manager2Name, team2Name, showTeam2Premium.GetValueOrDefault(), team2Div.GetValueOrDefault());
                    }
                }).MiddleTruncate().Color(team2TextColour).AirAbove().AirBelow().AirRightSmall().ExtraAir(0, 0, Toolkit.IsWideScreen ? 5 : 0, 0).HorizEnd(), toColSpan: 1);

            grid.AddAirRow(1);

            return grid;
        }

        /// <summary>
        /// The playoffs table has three columns (team, group points, status) with linked headings.
        /// The endgame table has two columns, and its heading row holds only the placeholder.
        /// </summary>
        private StackLayout CreateKnockoutStageTeamList(List<TournamentKnockoutTeamVm>? teams, bool isPlayoffs)
        {
            var view = StackVertical;

            var table = isPlayoffs
                ? Grid(GridLength.Star, GridLength.Auto, GridLength.Auto).SomeRowSpacing().AddRow().Add(Placeholder).Add(ElroFenLink("GP",()=>Popup("Group points", "The number of points this team earned in the group stage")).AirRight().HorizCenter()).Add(ElroFenLink("STATUS",()=>Popup("Status", "Whether the team has been knocked out or is still participating in the tournament")).HorizCenter())
                : Grid(GridLength.Star, GridLength.Auto).SomeRowSpacing().AddRow().Add(Placeholder);

            // Teams with EliminatedInRound 0 are still in. This count includes teams whose names
            // are empty and are therefore skipped below.
            var remaining = teams!.Count(t => t.EliminatedInRound == 0);

            // Sorted by manager and then by team name. Rows with an empty team name are skipped.
            foreach (var team in teams!.OrderBy(t => t.Manager).ThenBy(t => t.Team))
            {
                if (team.Team.IsEmpty()) continue;

                table.AddRow();
                table.Add(ManagerViewBuilder.BuildManagerAndTeamNameWithMetalStack(team.Manager, team.Team, team.PublicManagerGuid, team.ShowPremium, team.ManagerMetalRank.AtLeast(1), divisionId: team.DivisionId).AirRight());

                if (isPlayoffs)
                {
                    table.Add(Label(team.GroupPoints.NiceNumber()).VertiCenter().HorizCenter().AirRight());
                }

                // The status check runs in order: winner, runner-up, "Lost Rn", then "Qualified"
                // when exactly one team remains, and "Active" otherwise. For example, in a
                // four-team branch with three teams eliminated, the survivor shows "Qualified".
                if (team.IsWinner)
                {
                    table.Add(Label("Winner").VertiCenter().HorizCenter().Color(Styling.ColorGreen));
                }
                else if (team.IsRunnerUp)
                {
                    table.Add(Label("Runner-up").VertiCenter().HorizCenter().Color(Styling.ColorGreen));
                }
                else if (team.EliminatedInRound > 0)
                {
                    table.Add(RedLabel($"Lost R{team.EliminatedInRound}").VertiCenter().HorizCenter());
                }
                else if (remaining == 1)
                {
                    table.Add(Label("Qualified").VertiCenter().HorizCenter().Color(Styling.ColorGreen));
                }
                else
                {
                    table.Add(Label("Active").VertiCenter().HorizCenter());
                }
            }

            view.Add(table.ToSmoothFrame().AirBelowHuge());

            return view;
        }
    }
}
