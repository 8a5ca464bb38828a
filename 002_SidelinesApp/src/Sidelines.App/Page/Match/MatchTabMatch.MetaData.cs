/*
 * Fills the match page header from _match: stadium, kick-off time, both managers, premium flags,
 * team names, division or formation text, form strings and metal-rank badges. It then resets the
 * score and minute display, replaces the per-side score and injury lists with empty ones, and
 * rebuilds the match stats grid with every counter at "0". Home and away go through the same
 * steps. Weekly challenge matches show only the formation name and hide the second info line.
 * Non-empty form strings passed in are kept in _homeForm and _awayForm, and the method ends by
 * passing attendance and ticket price to SetAttendanceNumber.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Acr.UserDialogs;
using Microsoft.AppCenter.Crashes;
using MvvmHelpers;
using Nito.AsyncEx;
using Rg.Plugins.Popup.Services;
using Sharpnado.Shadows;
using Sidelines.App.Domain;
using Sidelines.App.Domain.Controls;
using Sidelines.App.Extensions;
using Sidelines.App.Page.Base;
using Sidelines.Shared;
using Sidelines.ViewModels;
using Sidelines.ViewModels.InitData;
using Xamarin.Essentials;
using Xamarin.Forms;
using static Sidelines.App.Domain.Styling;

namespace Sidelines.App.Page.Match
{
    public partial class MatchTabMatch : ElroFenContentPage
    {
        /// <summary>
        /// Needs _match and its StadiumMatchData to be set before the call, because both are
        /// dereferenced without checks. _homeColor and _awayColor colour both the score spans and
        /// the stat counters built here.
        /// </summary>
        private void DisplayMatchMetaData(string homeForm, string awayForm)
        {
            _btnExitGame.Hide();
            
            _lblStadiumName.Text = _match.StadiumMatchData.StadiumName;

            // PlayedTimeUtcTicks holds server UTC ticks, so it is converted to local time before
            // it is formatted for display.
            _lblMatchDate.Text = "Kick-off " + Toolkit.ServerUtcTicksToLocalTime(_match.PlayedTimeUtcTicks).ShortDateTime();

            // HOME TEAM

            _lblHomeManagerName.Text = _match.HomeManager;
            // A manager only gets a click handler when a public guid is present. The true argument
            // marks the home side, and the home division id goes to OnManagerClicked.
            if (_match.HomePublicManagerGuid != Guid.Empty)
            {
                _lblHomeManagerName.MakeClickable(async () => { await OnManagerClicked(_match, true, _match.HomeDivisionId); });
            }
            
            // Uses the same guid test as above, so link colouring and clickability always agree.
            _lblHomeManagerName.Color(_match.HomePublicManagerGuid != Guid.Empty ? Styling.LinkColor : Styling.ColorWhite);
            
            _lblHomePremium.ShowWhen(_match.HomeShowPremium);
            
            _lblHomeTeamName.Text = _match.HomeTeam;

            // In weekly challenge matches the first info line holds the formation name. It falls
            // back to empty text when no formation in InitData.Formations has HomeFormationId.
            if (_isWeeklyChallengeMatch)
            {
                _lblHomeExtraInfo1.Text = InitData.Formations.FirstOrDefault(f => f.Id == _match.HomeFormationId)?.Name 
                                          ?? string.Empty; // Ensure there's no text
                _lblHomeExtraInfo2.Hide();
            }
            else
            {
                // Division text is written only when both sides have a positive division id.
                // Otherwise the first info line keeps whatever text it already had. Example:
                // division 3 with rank 7 gives "Div 3 " followed by GetRankText(7), while rank 0
                // or 30 gives just "Div 3".
                if (_match.HomeDivisionId > 0 && _match.AwayDivisionId > 0)
                {
                    _lblHomeExtraInfo1.Text = _match.HomeDivisionRank > 0 && _match.HomeDivisionRank <= 25
                        ? $"Div {_match.HomeDivisionId} {GetRankText(_match.HomeDivisionRank)}"
                        : $"Div {_match.HomeDivisionId}";
                }
                
                // The second info line starts with the formation name, or empty text when the id
                // is not found.
                _lblHomeExtraInfo2.Text = InitData.Formations.FirstOrDefault(f => f.Id == _match.HomeFormationId)?.Name ?? string.Empty;

                // The form string is appended straight after the formation name with no separator
                // in between.
                if (homeForm.IsNotEmpty())
                {
                    _homeForm = homeForm;
                    _lblHomeExtraInfo2.Text += _homeForm;
                }
            }

            // Only Source and Opacity of the image built by MetalRankImage are used. The badge is
            // hidden when there is no source or when opacity is 0.01 or less.
            var homeMetalRankImg = MetalRankImage(_match.HomeMetalRank, 20);
            _homeMetalRankImage.Source = homeMetalRankImg.Source;
            _homeMetalRankImage.IsVisible = homeMetalRankImg.Source != null && homeMetalRankImg.Opacity > 0.01;
            
            // AWAY TEAM
            
            _lblAwayManagerName.Text = _match.AwayManager;
            // Mirrors the home branch: false marks the away side for OnManagerClicked.
            if (_match.AwayPublicManagerGuid != Guid.Empty)
            {
                _lblAwayManagerName.MakeClickable(async () => { await OnManagerClicked(_match, false, _match.AwayDivisionId); });
            }
            _lblAwayManagerName.Color(_match.AwayPublicManagerGuid != Guid.Empty ? Styling.LinkColor : Styling.ColorWhite);

            _lblAwayPremium.ShowWhen(_match.AwayShowPremium);
                
            _lblAwayTeamName.Text = _match.AwayTeam;

            if (_isWeeklyChallengeMatch)
            {
                _lblAwayExtraInfo1.Text = InitData.Formations.FirstOrDefault(f => f.Id == _match.AwayFormationId)?.Name 
                                          ?? string.Empty; // Ensure there's no text
                _lblAwayExtraInfo2.Hide();
            }
            else
            {
                // Uses the same both-divisions-positive test as the home side, with the operands
                // in the other order.
                if (_match.AwayDivisionId > 0 && _match.HomeDivisionId > 0)
                {
                    _lblAwayExtraInfo1.Text = _match.AwayDivisionRank > 0 && _match.AwayDivisionRank <= 25
                        ? $"Div {_match.AwayDivisionId} {GetRankText(_match.AwayDivisionRank)}"
                        : $"Div {_match.AwayDivisionId}";
                }
                // Same formation lookup as the home side, keyed by AwayFormationId.
                _lblAwayExtraInfo2.Text = InitData.Formations.FirstOrDefault(f => f.Id == _match.AwayFormationId)?.Name ?? string.Empty;

                if (awayForm.IsNotEmpty())
                {
                    _awayForm = awayForm;
                    _lblAwayExtraInfo2.Text += _awayForm;
                }
            }
            
            var awayMetalRankImg = MetalRankImage(_match.AwayMetalRank, 20);
            _awayMetalRankImage.Source = awayMetalRankImg.Source;
            // Unlike the home badge, the away badge is also hidden in weekly challenge matches,
            // where _weeklyBotImgLabel is shown instead.
            _awayMetalRankImage.IsVisible =
                !_isWeeklyChallengeMatch && awayMetalRankImg.Source != null && awayMetalRankImg.Opacity > 0.01;

            _weeklyBotImgLabel.IsVisible = _isWeeklyChallengeMatch;

            // MATCH, MINUTES, GOALS & MATCH STATS

            _lblCurrentScore.FormattedText = LabelFromSpans(
                Span(0.ToString(), true).Color(_homeColor).FontSize(26),
                Span(" - ").FontSize(26),
                Span(0.ToString(), true).Color(_awayColor).FontSize(26)).FormattedText;
            // The leading apostrophe is drawn transparent so it takes the same width as the
            // trailing one around the minute text.
            _lblCurrentMinute.FormattedText = LabelFromSpans(
                Span("'").FontSize(24).Color(Color.Transparent),
                Span("1'").FontSize(24)).FormattedText;
            // New lists on every call drop any score records kept from an earlier display of the
            // page.
            _homeScoreRecords = new List<ScoreRecord>();
            _awayScoreRecords = new List<ScoreRecord>();
            
            // Injury stacks are reset the same way, one list per side.
            _homeInjuryStacks = new List<StackLayout>();
            _awayInjuryStacks = new List<StackLayout>();

            // The last-event frame is made visible with empty text.
            _lblLastEvent.Text = string.Empty;
            _frameLastEvent.IsVisible = true;
            // Opacity and font sizes shared by every counter and title in the stats grid below.
            const double opacity = .5;
            const int number = 16;
            const int title = 15;
            
            // Three equal star columns, holding the home value, the stat title and the away value.
            var g = Grid(GridLength.Star, GridLength.Star, GridLength.Star);
            // The header row puts its border line, toggler link, hitbox and caption into all three
            // cells. The toggler runs ToggleBottomViewAsync without a click cooldown, and
            // CreateHitbox widens its touch area.
            g.AddRow()
                .AddToAllCells(CreateBorder(ColorCream, verti: LayoutOptions.End).Opacity(0.15))
                .AddToAllCells(_togglerInMatchStatsBox = ElroFenLink("exchange-alt", ToggleBottomViewAsync).FaSolid().AirLeftSmall().VertiCenter().Opacity(0.4).MarginBottom(4)
                    .NoClickCooldown())
                .AddToAllCells(CreateHitbox(_togglerInMatchStatsBox))
                .AddToAllCells(Label("Match stats").UpperSmall().HorizCenter().VertiCenter().AirBelowSmall().WrapInShadow());
            // AddAirRow(10) inserts a spacer row between stat groups.
            g.AddAirRow(10);
            // Each AddRow is followed by three Add calls in column order: home counter, title,
            // away counter.
            g.AddRow();
            // Counter labels are kept in fields so later updates can change their text. Each
            // starts at "0" with half opacity.
            g.Add(_lblHomePassAttempts = Label("0").FontSize(number).Opacity(opacity).Color(_homeColor).HorizCenter().TextHorizCenter());
            g.Add(Label("PASSES").FontSize(title).Color(ColorVeryLightGray).HorizCenter().TextHorizCenter());
            g.Add(_lblAwayPassAttempts = Label("0").FontSize(number).Opacity(opacity).Color(_awayColor).HorizCenter().TextHorizCenter());
            // The success row sits under its attempts row without a spacer, so the two read as one
            // group.
            g.AddRow();
            g.Add(_lblHomePassSuccess = Label("0").FontSize(number).Opacity(opacity).Color(_homeColor).HorizCenter().TextHorizCenter());
            g.Add(Label("SUCCESS").FontSize(title).Color(ColorVeryLightGray).HorizCenter().TextHorizCenter());
            g.Add(_lblAwayPassSuccess = Label("0").FontSize(number).Opacity(opacity).Color(_awayColor).HorizCenter().TextHorizCenter());

            g.AddAirRow(10);
            g.AddRow();
            g.Add(_lblHomeDribbleAttempts = Label("0").FontSize(number).Opacity(opacity).Color(_homeColor).HorizCenter().TextHorizCenter());
            g.Add(Label("DRIBBLES").FontSize(title).Color(ColorVeryLightGray).HorizCenter().TextHorizCenter());
            g.Add(_lblAwayDribbleAttempts = Label("0").FontSize(number).Opacity(opacity).Color(_awayColor).HorizCenter().TextHorizCenter());
            g.AddRow();
            g.Add(_lblHomeDribbleSuccess = Label("0").FontSize(number).Opacity(opacity).Color(_homeColor).HorizCenter().TextHorizCenter());
            g.Add(Label("SUCCESS").FontSize(title).Color(ColorVeryLightGray).HorizCenter().TextHorizCenter());
            g.Add(_lblAwayDribbleSuccess = Label("0").FontSize(number).Opacity(opacity).Color(_awayColor).HorizCenter().TextHorizCenter());

            g.AddAirRow(10);
            g.AddRow();
            // Tackles form a group of one row, with no success row.
            g.Add(_lblNumHomeTackles = Label("0").FontSize(number).Opacity(opacity).Color(_homeColor).HorizCenter().TextHorizCenter());
            g.Add(Label("TACKLES").FontSize(title).Color(ColorVeryLightGray).HorizCenter().TextHorizCenter());
            g.Add(_lblNumAwayTackles = Label("0").FontSize(number).Opacity(opacity).Color(_awayColor).HorizCenter().TextHorizCenter());

            g.AddAirRow(10);
            g.AddRow();
            g.Add(_lblHomeShotAttempts = Label("0").FontSize(number).Opacity(opacity).Color(_homeColor).HorizCenter().TextHorizCenter());
            g.Add(Label("SHOTS").FontSize(title).Color(ColorVeryLightGray).HorizCenter().TextHorizCenter());
            g.Add(_lblAwayShotAttempts = Label("0").FontSize(number).Opacity(opacity).Color(_awayColor).HorizCenter().TextHorizCenter());
            g.AddRow();
            g.Add(_lblHomeShotsOnTarget = Label("0").FontSize(number).Opacity(opacity).Color(_homeColor).HorizCenter().TextHorizCenter());
            g.Add(Label("ON TARGET").FontSize(title).Color(ColorVeryLightGray).HorizCenter().TextHorizCenter());
            g.Add(_lblAwayShotsOnTarget = Label("0").FontSize(number).Opacity(opacity).Color(_awayColor).HorizCenter().TextHorizCenter());

            g.AddAirRow(10);
            g.AddRow();
            g.Add(_lblHomeNumCorners = Label("0").FontSize(number).Opacity(opacity).Color(_homeColor).HorizCenter().TextHorizCenter());
            g.Add(Label("CORNERS").FontSize(title).Color(ColorVeryLightGray).HorizCenter().TextHorizCenter());
            g.Add(_lblAwayNumCorners = Label("0").FontSize(number).Opacity(opacity).Color(_awayColor).HorizCenter().TextHorizCenter());
            g.AddRow();
            g.Add(_lblHomeNumPenalties = Label("0").FontSize(number).Opacity(opacity).Color(_homeColor).HorizCenter().TextHorizCenter());
            g.Add(Label("PENALTIES").FontSize(title).Color(ColorVeryLightGray).HorizCenter().TextHorizCenter());
            g.Add(_lblAwayNumPenalties = Label("0").FontSize(number).Opacity(opacity).Color(_awayColor).HorizCenter().TextHorizCenter());

            // The finished grid becomes the content of the stats container.
            _containerGridMatchStats.SetContent(g);
            
            // Attendance and ticket price both come from StadiumMatchData, which was already used
            // for the stadium name.
            SetAttendanceNumber(_match.StadiumMatchData.Attendance, _match.StadiumMatchData.TicketPrice);
        }
    }
}
