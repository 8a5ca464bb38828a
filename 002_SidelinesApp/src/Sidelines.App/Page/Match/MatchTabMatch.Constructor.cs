/*
 * Builds the whole match screen in the constructor as one nested layout expression and keeps most
 * of its controls in fields, so the rest of the partial class can update them in place. The cog
 * link runs OnCogClicked and the exit button runs ExitMatchScreen. Many controls start hidden or
 * invisible and the possession bar starts at 50, so the page shows a neutral, mostly empty state
 * until it is filled in. The two frames built before the main layout are not added to Container
 * here.
 */
using System;
using System.Collections.Generic;
using Nito.AsyncEx;
using Rg.Plugins.Popup.Extensions;
using Sidelines.App.Domain;
using Sidelines.App.Domain.Controls;
using Sidelines.App.Extensions;
using Sidelines.App.Page.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Sidelines.App.Page.Match
{
    public partial class MatchTabMatch : ElroFenContentPage
    {
        /// <summary>
        /// An AsyncLock from Nito.AsyncEx lets only one async section hold it at a time, so awaited
        /// work inside it cannot overlap with another caller. The constructor never takes it.
        /// </summary>
        private readonly AsyncLock _lockSkillInc = new AsyncLock();
        /// <summary>
        /// Home and away colours are used for the team names and as the two ends of the possession
        /// bar, so the bar reads with the same colours as the teams.
        /// </summary>
        private readonly Color _homeColor = Styling.ColorOrange;
        private readonly Color _awayColor = Styling.ColorCream;

        /// <summary>
        /// Everything is created inside Container.Add, in the order the controls appear on screen
        /// from top to bottom.
        /// </summary>
        public MatchTabMatch() : base(true, true)
        {
            BackPage = this;

            // The home and away player stacks are kept in fields while the assignment is nested
            // inside the Add call. The frame that wraps them is stored for later use.
            _playerViewWrapperFrame = StackVertical.Add(_playerViewHome = StackVertical, _playerViewAway = StackVertical).ToSmoothFrame();
            _containerGridMatchStats = StackHorizontal;
            // The stats stack is kept separately from its frame. Rows can then be added to the
            // stack while the frame is placed or shown on its own.
            _frameMatchStats = _containerGridMatchStats.ToSmoothFrame();

            // The header grid has Auto, Star and Auto columns. The left cell holds the same cog
            // glyph, size and margins as the real link on the right, but it is made invisible.
            // Both Auto columns can then match in width, which keeps the stadium name centered. In
            // the team grid, the minute and score labels are added with extra cell arguments, so
            // they sit across the middle between the home and away columns.
            Container.Add(Grid(GridLength.Auto, GridLength.Star, GridLength.Auto).MarginBottom(25).AddRow()
                    .Add(Label("cog")
                        .FaSolid().FontSize(20).MarginLeft(3).AirRightSmall().Invisible(), null)
                    .Add(_lblStadiumName = BigHeaderLabel(string.Empty, 0).HorizCenter().TextHorizCenter(), null)
                    .Add(_lnkMatchPrefs = ElroFenLink("cog", async () => await OnCogClicked()).FaSolid().FontSize(20).MarginLeft(3).AirRightSmall(), null),
                _lblNumSpectators = SubBigHeaderLabel("").Smaller(), 
                _lblMatchDate = VeryLightGrayLabel("").HorizCenter().AirBelowTiny(),
                StackHorizontal.HorizCenter().Add(
                    _lblWeeklyTitle = Label("AI-1000").AirRight().Color(Styling.ColorGreen).TextHorizCenter().HorizCenter(),
                    _lblTournamentTitle = Label("Tournament").AirRight().Color(Styling.ColorGreen).TextHorizCenter().HorizCenter(),
                    _lblFriendlyTitle = Label("Friendly").AirRight().Color(Styling.ColorGreen).TextHorizCenter().HorizCenter(),
                    _lblReplayTitle = Label("Replay").AirRight().Color(Styling.ColorGreen).TextHorizCenter().HorizCenter(),
                    _lblSpectatingTitle = Label("Spectating").Color(Styling.ColorGreen).TextHorizCenter().HorizCenter()),
                _gridTeamInfos = Grid(GridLength.Star).AirAbove().RowSpacing(2).AddRow().Add(StackHorizontal.Add(_homeMetalRankImage = MetalRankImage(1).AirRightSmall().Hide(), _lblHomeManagerName = ElroFenLink(string.Empty, null).Promote(), _lblHomePremium = LabelFromSpans(new[] { SpanPremium().FontSize(11) }).MarginTop(5).Hide()).WrapInShadow(), null)
                .AddToPrevCell(_lblCurrentMinute = HeaderLabel("").HorizCenter().TextHorizCenter().VertiEnd(), null, 1, 2)
                .AddToPrevCell(StackHorizontal.HorizEndExp().Add(_awayMetalRankImage = MetalRankImage(1).AirRightSmall().Hide(), _weeklyBotImgLabel = Label("robot").MarginTop(2).FaSolid().AirRight().Hide(),  _lblAwayManagerName = ElroFenLink(string.Empty, null).Promote(), _lblAwayPremium = LabelFromSpans(new[] { SpanPremium().FontSize(11) }).MarginTop(5).Hide()).WrapInShadow()).AddRow()
                .Add(_lblHomeTeamName = Label().WordWrap().Color(_homeColor))
                .AddToPrevCell(_lblAwayTeamName = Label().WordWrap().Color(_awayColor).HorizEndExp()).AddRow()
                .Add(_lblHomeExtraInfo1 = Label())
                .AddToPrevCell(_lblAwayExtraInfo1 = Label().HorizEndExp())
                .AddToPrevCell(_lblCurrentScore = HeaderLabel("").HorizCenter().TextHorizCenter().VertiStart(), null, 1, 2).AddRow()
                .Add(_lblHomeExtraInfo2 = Label())
                .AddToPrevCell(_lblAwayExtraInfo2 = Label().HorizEndExp()),
                Grid(GridLength.Star).AirAbove().AddRow()
                    .Add(_stackAwayGoals = StackVertical.HorizEnd())
                    .AddToPrevCell(_stackHomeGoals = StackVertical.HorizStart())
                    .AddToPrevCell(_containerSkillup = StackVertical.HorizCenter().ClickThrough()),
                HugeAir,
                _frameLastEvent = Frame().BgColor(Color.Transparent).Hide().HorizFillExp().SetContent(_lblLastEvent = OrangeLabel("").HorizFillExp().TextHorizCenter()),
                Air,
                _frameGoal = Frame(2, null, null, null, null, Styling.ColorDarkGray).BgColor(Styling.ColorOrange).HorizFillExp().SetContent(Label("GOAL !!!", Color.Black,false, default, true, false, 48).VertiCenter().TextVertiCenter().HorizCenter()).Hide(),
                _lblPossessionValue = HeaderLabel("").HorizCenter().MarginTop(15).AirBelowTiny().Invisible(),
                _possessionBar = ElroFenProgress(_homeColor, _awayColor, 5).SetProgress(50),
                _gridBallHolderPos = Grid(GridLength.Star).AddRow()
                    .Add(_posBox1 = Box(Styling.ColorMoreTransparentBlack), null)
                    .AddToPrevCell(_lblBallHolder = Label().Hide().VertiCenter().HorizCenter().FontSize(14))
                    .AddToPrevCell(_lblTarget = Label().Hide().VertiCenter().HorizCenter().FontSize(14))
                    .AddToPrevCell(_posBoxBottomBorder = Box().HorizFillExp().VertiEnd())
                    .Hide(),
                _btnExitGame = Button(string.Empty, async () => await ExitMatchScreen(), 30000).Hide().AirBelow().AirAbove(),
                HugeAir,
                Placeholder.VertiEndExp(),
                _presenterBottomView = new ContentPresenter().Invisible(),
                TinyAir,
                _lblLongestText = Label($"{Environment.NewLine}{Environment.NewLine}{Environment.NewLine}").TextHorizCenter().Invisible()
            );
        }

        
        /// <summary>
        /// Starts at 0.5, which matches the possession bar's initial SetProgress(50): 0.5 is shown
        /// as 50 out of 100.
        /// </summary>
        private double _possession = 0.5;
        
        /// <summary>
        /// The field is readonly, so this one list instance stays for the page's lifetime and only
        /// its contents change. It starts empty.
        /// </summary>
        private readonly List<Guid> _playerGuidsInPreviousText = new List<Guid>();

    }
}
