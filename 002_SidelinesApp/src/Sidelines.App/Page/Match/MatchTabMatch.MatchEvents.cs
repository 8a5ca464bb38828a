/*
 * Turns each match event into what the match tab shows: a rich-text line for the event feed,
 * injury markers, ball-holder and pass-target labels placed across a possession box, stat
 * counters, and short centred pop-ins for skill-ups, formation, playstyle, substitution and
 * strength estimates. Some state is carried from one event to the next. _playerGuidsInPreviousText
 * lets a player named again in the next template text appear by last word only, and
 * _currTargetGuid remembers the last pass target for the next ball-holder update.
 * _numSkillUpsWaitingToShow together with _lockSkillInc queues the pop-ins so they take turns in
 * _containerSkillup. View changes are made through Uif or MainThread.InvokeOnMainThreadAsync, and
 * several methods are async void, so callers cannot await them.
 */
using Acr.UserDialogs;
using Microsoft.Extensions.Logging;
using Nito.AsyncEx;
using Sidelines.App.Domain.Controls;
using Sidelines.App.Extensions;
using Sidelines.App.Page.Base;
using Sidelines.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Sidelines.App.Page.Match
{
    public partial class MatchTabMatch : ElroFenContentPage
    {
        /// <summary>
        /// Returns the formatted feed text and its character count. A literal matchEvent.Text is
        /// used as is; otherwise a template is picked from the TextCollection matching
        /// TextCategoryId and filled with player names by BuildTextFromSpans. A newline span is
        /// always placed first, and its characters are included in the returned length.
        /// </summary>
        private (FormattedString text, int length) BuildMatchEventRichText(
            MatchEventVm matchEvent,
            List<Shared.TextCollection> texts)
        {
            var labelSpans = new List<Span>();
            // Events that carry literal text skip the template path and leave
            // _playerGuidsInPreviousText untouched, so name shortening continues across them.
            if (matchEvent.Text == null)
            {
                var texts1 = texts.FirstOrDefault(t => t.CategoryId == matchEvent.TextCategoryId);
                if (texts1 == null)
                {
                    // Shown when no collection exists for the event's category id; nothing is
                    // added to _playerGuidsInPreviousText in that case either.
                    labelSpans.Add(Span("Text missing. Please update the app to the latest version!"));
                }
                else
                {
                    var numIdx = texts1.Entries.Length;
                    var idx = matchEvent.TextIdx;
                    // Clamps the template index into the entries. With 3 entries, TextIdx 5
                    // becomes 2 and TextIdx -1 becomes 0.
                    if (idx > numIdx - 1)
                    {
                        idx = numIdx - 1;
                    }
                    else if (idx < 0)
                    {
                        idx = 0;
                    }

                    var selectedText = texts1.Entries[idx].DefaultTo(string.Empty);
                    var player1 = GetPlayerName(matchEvent.Player1Guid);
                    var player2 = GetPlayerName(matchEvent.Player2Guid);
                    // A player named in the immediately preceding template text is shortened to
                    // the last word, e.g. "Anna Berg" then "Berg". An invalid guid never counts as
                    // previously named.
                    var shortenNameP1 = matchEvent.Player1Guid.IsValid() && _playerGuidsInPreviousText.Contains(matchEvent.Player1Guid);
                    var shortenNameP2 = matchEvent.Player2Guid.IsValid() && _playerGuidsInPreviousText.Contains(matchEvent.Player2Guid);
                    labelSpans.AddRange(
                        BuildTextFromSpans(
                            selectedText,
                            shortenNameP1 ? player1.LastWord() : player1,
                            shortenNameP2 ? player2.LastWord() : player2,
                            matchEvent.IsPlayer1Home,
                            matchEvent.IsPlayer2Home));

                    // The set is replaced, not accumulated, so shortening only applies to
                    // back-to-back mentions; only valid guids are stored.
                    _playerGuidsInPreviousText.Clear();
                    _playerGuidsInPreviousText.AddRange(new[] { matchEvent.Player1Guid, matchEvent.Player2Guid }
                        .Where(x => x.IsValid()));
                }
            }
            else
            {
                labelSpans.Add(Span(matchEvent.Text));
            }

            // Inserted after the body so every feed entry starts on a new line.
            labelSpans.Insert(0, Span(Environment.NewLine));
            var formattedText = LabelFromSpans(labelSpans.ToArray()).FormattedText;
            // Counts the newline span too, so the length is the body plus Environment.NewLine's
            // length.
            var textLength = labelSpans.Sum(x => x.Text.Length);
            return (formattedText, textLength);
        }

        /// <summary>
        /// Looks in the _allPlayers dictionary first and falls back to a linear search of
        /// _playerListCopy. "??" is returned only on the fallback path, when the player is absent
        /// or has no name there.
        /// </summary>
        private string GetPlayerName(Guid playerGuid)
        {
            if (!_allPlayers.TryGetValue(playerGuid, out var player))
            {
                return _playerListCopy.FirstOrDefault(p => p.Guid == playerGuid)?.VeryShortenedName
                    ?? "??";
            }

            return player.VeryShortenedName;
        }

        /// <summary>
        /// Builds one injury row (minute, red medkit icon, last word of the player's name) that
        /// opens the player when tapped, and adds it to the injured player's side.
        /// </summary>
        private void AddInjury(MatchEventVm matchEvent)
        {
            var playerName = GetPlayerName(matchEvent.Player1Guid);
            // An empty name stops here. An unknown player gets "??" from GetPlayerName, so it
            // still produces a marker.
            if(playerName.IsEmpty())
            {
                return;
            }

            var injStack = StackHorizontal
                .Add(Label(matchEvent.Minute.Width(2) + "'").AirRightSmall())
                .Add(RedLabel("medkit")
                        .FaSolid()
                        .FontSize(13)
                        .MarginTop(0.4)
                        .VertiCenter()
                        .AirRightSmall())
                .Add(RedLabel(playerName.LastWord()))
                .MakeClickable(() => OnPlayerClickedAsync(matchEvent.Player1Guid));

            // Away-side markers are aligned to the end so they sit on the away column.
            if (!matchEvent.IsPlayer1Home)
            {
                injStack.HorizEnd();
            }

            // The same row is added both to the side's injury list and to its goal stack, on the
            // UI thread.
            Uif(() =>
            {
                (matchEvent.IsPlayer1Home ? _homeInjuryStacks : _awayInjuryStacks).Add(injStack);
                (matchEvent.IsPlayer1Home ? _stackHomeGoals : _stackAwayGoals).Add(injStack);
            });
        }

        /// <summary>
        /// Maps an action position to a horizontal offset: 1–8 run from -88 to 65 percent, and 5 as
        /// well as any other value maps to 0 (centre). Away players are mirrored, and the
        /// percentage of screen width is halved. For example, position 2 gives -65 for home and +65
        /// for away before conversion.
        /// </summary>
        private double GetXPositionBallHolder(int actionPosition, bool isPlayerHome)
        {
            var pos = actionPosition switch
            {
                1 => -88,
                2 => -65,
                3 => -45,
                4 => -25,
                5 => 0,
                6 => 25,
                7 => 45,
                8 => 65,
                _ => 0
            };
            if (!isPlayerHome)
            {
                pos *= -1;
            }

            return Toolkit.WidthAsPercent(pos) / 2;
        }

        /// <summary>
        /// Reveals the ball-holder area once per page. The flag is set before the first await, so a
        /// second call made while the animation is still running returns immediately instead of
        /// replaying it.
        /// </summary>
        private async Task EnsureBallHolderLineIsVisibleAsync(bool isFastForward)
        {
            if (_hasFadedInBallholderView)
            {
                return;
            }

            _hasFadedInBallholderView = true;
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                _gridBallHolderPos.Show();
                _posBoxBottomBorder.BgColor(_homeColor);
                // Grows _posBox1 in steps of 2 up to, but not including, PossessionBoxHeight. For
                // a height of 10 that is 2, 4, 6 and 8, with a 2 ms pause per step unless
                // fast-forwarding.
                for (var i = 2; i < PossessionBoxHeight; i += 2)
                {
                    _posBox1.HeightRequest = i;
                    if (!isFastForward)
                    {
                        await Task.Delay(2);
                    }
                }

                // Making the label invisible before showing it lets the 100 ms fade to full
                // opacity reveal it, and the target label only appears after that fade ends.
                _lblBallHolder.Invisible();
                _lblBallHolder.Show();
                await _lblBallHolder.FadeToAsync(1, 100);
                _lblTarget.Show();
            });
        }

        /// <summary>
        /// Moves the ball-holder label and sets or clears the pass-target label for one event. The
        /// previous target is kept in oldTargetGuid and _currTargetGuid is cleared, so it stays
        /// empty unless this event sets a new target.
        /// </summary>
        private async void UpdateBallHolderPositionAsync(MatchEventVm evt, bool isFastForward, int fadeTime)
        {
            var oldTargetGuid = _currTargetGuid;
            _currTargetGuid = Guid.Empty;
            var newBallHolderGuid = (evt.IsBallHolderPlayer1 ? evt.Player1Guid : evt.Player2Guid);
            _allPlayers.TryGetValue(newBallHolderGuid, out var newBallHolderPlayer);
            // An event with no pitch position, or whose ball holder is not in _allPlayers, blanks
            // both labels and leaves no current target.
            if (evt.ActionPosition < 1 || newBallHolderPlayer == null)
            {
                Uif(() =>
                {
                    _lblBallHolder.Text = string.Empty;
                    _lblTarget.Text = string.Empty;
                });
                return;
            }

            var oldBallHolderText = _lblBallHolder.Text;
            // Label text is the last word of the name, upper-cased and cut to a screen-dependent
            // length based on 4, e.g. "Anna Berg" becomes "BERG".
            var newBallHolderText = newBallHolderPlayer.VeryShortenedName.LastWord()
                .ToUpperSafe()
                .SubstrSafe(0, Toolkit.AdaptHorizCountToScreen(4));
            // A new holder is detected by comparing label text, not guid, so two players whose
            // truncated names match count as the same holder.
            var isNewBallHolder = oldBallHolderText != newBallHolderText;
            var isNewBallHolderOldTarget = newBallHolderGuid == oldTargetGuid;
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                // ========================= TARGET =========================
                var targetGuid = evt.IsTargetP1
                    ? evt.Player1Guid
                    : (evt.IsTargetP2 ? evt.Player2Guid : Guid.Empty);
                // A target is shown only if one of the two players is flagged as target, its guid
                // is valid, it stands at a different position from the ball holder, and it is
                // found in _allPlayers. This is the only place _currTargetGuid is set.
                if (targetGuid.IsValid()
                    && evt.TargetActionPosition != evt.ActionPosition
                    && _allPlayers.TryGetValue(targetGuid, out var targetPlayer))
                {
                    _currTargetGuid = targetGuid;
                    _lblTarget.Opacity = 0.6;
                    _lblTarget.Text = targetPlayer.VeryShortenedName.LastWord()
                        .ToUpperSafe()
                        .SubstrSafe(0, Toolkit.AdaptHorizCountToScreen(4));
                    _lblTarget.Color(evt.IsTargetHome ? _homeColor : _awayColor);
                    _lblTarget.TranslationX = GetXPositionBallHolder(evt.TargetActionPosition, evt.IsTargetHome);
                }
                else
                {
                    _lblTarget.Text = string.Empty;
                }

                // ========================= BALL HOLDER =========================
                if (isNewBallHolder)
                {
                    _lblBallHolder.Text = newBallHolderText;
                    _lblBallHolder.Color(evt.IsBallHolderHome ? _homeColor : _awayColor);
                    _posBoxBottomBorder.BgColor(evt.IsBallHolderHome ? _homeColor : _awayColor);
                }

                var newXPosition = GetXPositionBallHolder(evt.ActionPosition, evt.IsBallHolderHome);
                // On fast-forward or a new holder the label jumps to its spot and fades in. It
                // starts from 0.6 when the new holder was the previous target, matching the target
                // label's 0.6 opacity, and from 0 otherwise.
                if (isFastForward || isNewBallHolder)
                {
                    _lblBallHolder.Opacity = isNewBallHolderOldTarget ? 0.6 : 0;
                    _lblBallHolder.TranslationX = newXPosition;
                    await _lblBallHolder.FadeToAsync(1, StandardFadeTime);
                }
                else if (Math.Abs(newXPosition - _lblBallHolder.TranslationX) > 1)
                {
                    // Otherwise the label slides only if it moved by more than 1 unit. The
                    // duration is clamped to 1–1000 ms, so a fadeTime of 0 gives 1 ms and 5000
                    // gives 1000 ms.
                    await _lblBallHolder.TranslateTo(
                        newXPosition,
                        0,
                        (uint)(fadeTime.AtLeast(1).AtMost(1000)));
                }
            });
        }

        /// <summary>
        /// Picks at most two counter labels from the event type and increments them. The side is
        /// chosen from IsPlayer1Home, but DribbleIntercept and CornerAwarded pick the opposite
        /// side's labels. Unlisted types change nothing.
        /// </summary>
        private async void UpdateStats(MatchEventVm evt)
        {
            Label? toChangeLabel = null;
            Label? toChangeLabel2 = null;

            if (evt.EventTypeEnumId == (int)Sidelines.Shared.MatchEventTypeEnum.Pass)
            {
                toChangeLabel = evt.IsPlayer1Home ? _lblHomePassAttempts : _lblAwayPassAttempts;
            }
            else if (evt.EventTypeEnumId == (int)Sidelines.Shared.MatchEventTypeEnum.PassSuccess)
            {
                toChangeLabel = evt.IsPlayer1Home ? _lblHomePassSuccess : _lblAwayPassSuccess;
            }
            else if (evt.EventTypeEnumId == (int)Sidelines.Shared.MatchEventTypeEnum.DribbleIntercept)
            {
                toChangeLabel = evt.IsPlayer1Home ? _lblNumAwayTackles : _lblNumHomeTackles;
            }
            else if (evt.EventTypeEnumId == (int)Sidelines.Shared.MatchEventTypeEnum.PassIntercept)
            {
                toChangeLabel = evt.IsPlayer1Home ? _lblNumHomeTackles : _lblNumAwayTackles;
            }
            else if (evt.EventTypeEnumId == (int)Sidelines.Shared.MatchEventTypeEnum.Dribble)
            {
                toChangeLabel = evt.IsPlayer1Home ? _lblHomeDribbleAttempts : _lblAwayDribbleAttempts;
            }
            else if (evt.EventTypeEnumId == (int)Sidelines.Shared.MatchEventTypeEnum.DribbleSuccess)
            {
                toChangeLabel = evt.IsPlayer1Home ? _lblHomeDribbleSuccess : _lblAwayDribbleSuccess;
            }
            else if (evt.EventTypeEnumId == (int)Sidelines.Shared.MatchEventTypeEnum.Shot
                     || evt.EventTypeEnumId == (int)Sidelines.Shared.MatchEventTypeEnum.ShotHeader
                     || evt.EventTypeEnumId == (int)Sidelines.Shared.MatchEventTypeEnum.ShotLong)
            {
                toChangeLabel = evt.IsPlayer1Home ? _lblHomeShotAttempts : _lblAwayShotAttempts;
            }
            else if (evt.EventTypeEnumId == (int)Sidelines.Shared.MatchEventTypeEnum.ShotSaved
                     || evt.EventTypeEnumId == (int)Sidelines.Shared.MatchEventTypeEnum.Goal)
            {
                toChangeLabel = evt.IsPlayer1Home ? _lblHomeShotsOnTarget : _lblAwayShotsOnTarget;
            }
            else if (evt.EventTypeEnumId == (int)Sidelines.Shared.MatchEventTypeEnum.CornerAwarded)
            {
                toChangeLabel = evt.IsPlayer1Home ? _lblAwayNumCorners : _lblHomeNumCorners;
                // A corner also increments the same side's shots-on-target counter as the corner
                // counter.
                toChangeLabel2 = evt.IsPlayer1Home ? _lblAwayShotsOnTarget : _lblHomeShotsOnTarget;
            }
            else if (evt.EventTypeEnumId == (int)Sidelines.Shared.MatchEventTypeEnum.PenaltyAwarded)
            {
                toChangeLabel = evt.IsPlayer1Home ? _lblHomeNumPenalties : _lblAwayNumPenalties;
            }

            foreach (var label in new[] { toChangeLabel, toChangeLabel2 })
            {
                if (label != null)
                {
                    // Text that does not parse, such as an empty label, counts as 0, so the first
                    // increment shows "1".
                    int.TryParse(label.Text, out var labelNumber);
                    var newLabelNumber = labelNumber + 1;
                    label.Text = newLabelNumber.ToString();

                    // The second label's increment waits for the first label's pop animation to
                    // finish.
                    await PopIn(label);
                    label.Opacity = 1;
                }
            }
        }

        /// <summary>
        /// Sets the view to maxScale at once and shrinks it back to 1 over 75 ms, giving a brief
        /// pop.
        /// </summary>
        private async Task PopIn(View view, double maxScale = 1.2)
        {
            view.Scale = maxScale;
            await view.ScaleTo(1, 75);
        }

        /// <summary>
        /// Builds the skill-up view: the player name in the team colour over the upper-cased skill
        /// name and an up arrow. It starts at 0.7 scale unless fast-forwarding, so ShowSkillup's
        /// spring animation can enlarge it.
        /// </summary>
        private async Task<StackLayout> CreateSkillUpStackAsync(
            string name,
            int skillId,
            Color color,
            bool isFastForward)
        {
            await Task.Delay(1);
            var sinTxt = PlayerViewBuilder.GetSkillName(skillId);
            var lblSkillName = Label(sinTxt.ToUpper(), null, false, default, true)
                .AirRightSmall()
                .VertiCenter();
            var stackImprove = StackHorizontal
                .Add(lblSkillName)
                .Add(UpArrow().Smaller());
            var stack = StackVertical
                .Add(HeaderLabel(name).Color(color).HorizCenter().VertiCenter())
                .Add(stackImprove.HorizCenter().VertiCenter());
            stack.Scale = isFastForward ? 1 : 0.7;

            return stack;
        }

        private async void ShowSkillup(string name, int skillId, Color color, bool isFastForward)
        {
            // Counted before building, so pop-ins queued meanwhile see this one as waiting; the
            // count drops once this call holds the lock.
            _numSkillUpsWaitingToShow++;
            try
            {
                var stack = await Task.Run(() => CreateSkillUpStackAsync(name, skillId, color, isFastForward));
                // The async lock shared with ShowPopInCenter makes skill-ups and centre pop-ins
                // take turns in _containerSkillup.
                using (await _lockSkillInc.LockAsync())
                {
                    _numSkillUpsWaitingToShow--;
                    await MainThread.InvokeOnMainThreadAsync(async () =>
                    {
                        if (!Toolkit.IsWideScreen)
                        {
                            // On narrow screens the goal stacks are dimmed to 0.3 while the pop-in
                            // covers them.
                            _stackHomeGoals.Opacity = _stackAwayGoals.Opacity = 0.3;
                        }

                        _containerSkillup.SetContent(stack);
                        _containerSkillup.Visible();
                        var scoreHeight = _lblCurrentScore.Height;
                        // The container is made at least as tall as the score label.
                        if (_containerSkillup.Height < scoreHeight)
                        {
                            _containerSkillup.HeightRequest = scoreHeight;
                        }

                        await Task.Delay(2);
                        if (!isFastForward)
                        {
                            await stack.ScaleTo(1.075, 75, Easing.SpringOut);
                            stack.Scale = 1.0;
                        }

                        // Twelve waits set the display time. Fast-forward gives 12 × 50 = 600 ms.
                        // Otherwise each wait is 150 ms divided by the waiting count clamped to
                        // 1–2: 1800 ms when nothing waits and 900 ms when others are queued. The
                        // count is re-read each step, so the display shortens as soon as another
                        // pop-in queues.
                        for (var t = 0; t < 12; t++)
                        {
                            await Task.Delay(
                                isFastForward
                                    ? 50
                                    : 150 / _numSkillUpsWaitingToShow.AtLeast(1).AtMost(2));
                        }

                        if (!isFastForward)
                        {
                            await stack.FadeToAsync(0.5, 150, Easing.Linear);
                        }

                        _containerSkillup.Invisible();
                        // Goal stacks get full opacity back only when no other pop-in is waiting,
                        // so a queued one keeps them dimmed.
                        if (_numSkillUpsWaitingToShow < 1)
                        {
                            _stackHomeGoals.Opacity = _stackAwayGoals.Opacity = 1;
                        }
                    });
                }
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Shows a prepared grid in the centre container using the same queue counter and lock as
        /// ShowSkillup. Unlike skill-ups it does not dim the goal stacks, and all exceptions are
        /// discarded.
        /// </summary>
        private async void ShowPopInCenter(Grid grid, bool isFastForward, int durationMp = 1)
        {
            _numSkillUpsWaitingToShow++;
            try
            {
                using (await _lockSkillInc.LockAsync())
                {
                    _numSkillUpsWaitingToShow--;
                    grid.Opacity = isFastForward ? 1 : 0.7;
                    await MainThread.InvokeOnMainThreadAsync(async () =>
                    {
                        _containerSkillup.SetContent(grid);
                        _containerSkillup.Visible();
                        var scoreHeight = _lblCurrentScore.Height;
                        if (_containerSkillup.Height < scoreHeight)
                        {
                            _containerSkillup.HeightRequest = scoreHeight;
                        }

                        if (!isFastForward)
                        {
                            await grid.FadeToAsync(1, StandardFadeTime);
                        }

                        // Hold time is 2250 ms, or 50 ms on fast-forward, multiplied by
                        // durationMp; a value of 2 gives 4500 ms.
                        await Task.Delay((isFastForward ? 50 : 2250) * durationMp);

                        if (!isFastForward)
                        {
                            await grid.FadeToAsync(0.7, StandardFadeTime);
                        }

                        // The container is hidden only when nothing is queued; otherwise the next
                        // pop-in replaces the hidden grid's content.
                        grid.Hide();
                        if (_numSkillUpsWaitingToShow == 0)
                        {
                            _containerSkillup.Invisible();
                        }
                    });
                }
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Three-row card with a title and minute, the team name in its colour, and the new
        /// formation. It is handed to ShowPopInCenter without waiting.
        /// </summary>
        private void ShowFormationChange(
            string teamName,
            string formationName,
            int minute,
            Color color,
            bool isFastForward)
        {
            var stack = Grid(GridLength.Auto)
                .AddRow()
                .AddToAllCells(WhiteHeaderLabel(string.Format("Formation {0}'", minute)).HorizCenter())
                .AddRow()
                .Add(HeaderLabel(teamName).Color(color).HorizCenter().VertiCenter())
                .AddRow()
                .Add(WhiteHeaderLabel(formationName).HorizCenter().VertiCenter());
            ShowPopInCenter(stack, isFastForward);
        }

        /// <summary>
        /// Same layout as the formation card, titled "Playstyle" and showing the new playstyle
        /// text.
        /// </summary>
        private void ShowPlaystyleChange(
            string teamName,
            string text,
            int minute,
            Color color,
            bool isFastForward)
        {
            var stack = Grid(GridLength.Auto)
                .AddRow()
                .AddToAllCells(WhiteHeaderLabel(string.Format("Playstyle {0}'", minute)).HorizCenter())
                .AddRow()
                .Add(HeaderLabel(teamName).Color(color).HorizCenter().VertiCenter())
                .AddRow()
                .Add(WhiteHeaderLabel(text).HorizCenter().VertiCenter());
            ShowPopInCenter(stack, isFastForward);
        }

        /// <summary>
        /// Two-column card with the minute in the header, then the incoming and outgoing player
        /// names marked by green and red icons.
        /// </summary>
        private void ShowSubstitution(string nameOut, string nameIn, int subMinute, Color color, bool isFastForward)
        {
            var stack = Grid(GridLength.Auto, GridLength.Auto)
                .AddRow()
                .Add(WhiteHeaderLabel("Subst."))
                .Add(WhiteHeaderLabel(string.Format("{0}'", subMinute)))
                .AddRow()
                .Add(HeaderLabel(nameIn).Color(color).AirRight().VertiCenter())
                .Add(HeaderLabel("sign-in-alt").AirLeftSmall().FaSolid().Green().VertiCenter())
                .AddRow()
                .Add(HeaderLabel(nameOut).Color(color).AirRight().VertiCenter())
                .Add(HeaderLabel("sign-out-alt").AirLeftSmall().FaSolid().Red().VertiCenter());
            ShowPopInCenter(stack, isFastForward);
        }

        /// <summary>
        /// Shows a progress bar in the home and away colours set to 65, held for twice the normal
        /// time (4500 ms, or 100 ms on fast-forward).
        /// </summary>
        private void ShowOpponentStrengthEstimate(string strengthValue, Color opponentColor, bool isFastForward)
        {
            var progress = ElroFenProgress((System.Drawing.Color)_homeColor, (System.Drawing.Color)_awayColor, 20).SetProgress(65);
            var stack = Grid(GridLength.Star)
                .AddRow()
                .Add(Label("LINE-UP STRENGTH ESTIMATE").HorizCenter().UpperSmall().AirBelowSmall())
                .AddRow()
                .Add(progress);
            ShowPopInCenter(stack, isFastForward, 2);
        }
    }
}
