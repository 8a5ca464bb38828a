/*
 * Builds the "Feats" home tab, which has two sections: a weekly AI challenge and a spotlight of
 * well-performing managers. Both section stacks are built once in the constructor and swapped
 * inside one ContentPresenter, so switching sections never rebuilds views. The data managers
 * (DmFeats, DmWeekly, DmSpotlightEntries, DmWeeklyChallengeScoreEntries) are created first because
 * nearly every control binds to their properties through MapText, MapVisible, MapColor or
 * MapEnabled. On the first OnAppearing, a menu link is clicked to pick the starting section;
 * ShowSection then records _currentSectionId, which the more-info icon reads to choose its popup.
 * Periodic refresh jobs are registered through the two public Add...Timer methods, and the data
 * managers are cleaned up and disposed when the page is disposed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Rg.Plugins.Popup.Extensions;
using Sharpnado.Shadows;
using Sidelines.App.DisplayManager.Home;
using Sidelines.App.Domain.Controls;
using Sidelines.App.Extensions;
using Sidelines.App.Page.Base;
using Sidelines.App.Page.Squad;
using Sidelines.Shared;
using Sidelines.ViewModels;
using Sidelines.ViewModels.InitData;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Shapes;
using static Sidelines.App.Extensions.FluentExt;

namespace Sidelines.App.Page.Home;

[SuppressMessage("Performance", "HAA0601:Value type to reference type conversion causing boxing allocation", Justification = "<Pending>")]
public class HomeTabFeats : ElroFenContentPage {
	/// <summary>
	/// Order matters here: the data managers must exist before WeeklyCreateViews and
	/// SpotlightCreateViews run, because those builders bind controls to them. CreateMainMenu,
	/// called inside Container.Add, assigns _lnkWeekly and _lnkSpotlight, which OnAppearing later
	/// clicks.
	/// </summary>
	public HomeTabFeats() : base( true, true ) {
		TabContainer = App.Page.HomeTabContainer;
		Title = "FEATS";
		
		_dmFeats = new DmFeats();
		_dmWeekly = new DmWeekly();
		_dmSpot = new DmSpotlightEntries();
		_dmWeeklyScoreEntries = new DmWeeklyChallengeScoreEntries();
		// Both sections are built eagerly and kept in fields, so ShowSection only swaps which
		// stack the presenter shows.
		_stackWeekly = StackVertical.Add( WeeklyCreateViews() );
		_stackSpotlight = StackVertical.Add( SpotlightCreateViews() );
		Container.Add( BigHeaderLabel( "Feats of strength" ), CreateMainMenuWithMoreInfoIcon(), _presenterMainContent = new ContentPresenter() );
	}
	
	/// <summary>
	/// These ids are compared in ShowSection and OnMoreInfoClickedAsync. ShowSection treats any
	/// value other than SectionIdSpotlight as the weekly section.
	/// </summary>
	public const int SectionIdWeekly = 1;
	public const int SectionIdSpotlight = 3;
	/// <summary>
	/// This starts at 0, which matches neither section id, so the more-info icon opens nothing
	/// until a section has been shown.
	/// </summary>
	private int _currentSectionId;
	private readonly ContentPresenter _presenterMainContent;
	private readonly StackLayout _stackWeekly;
	private readonly StackLayout _stackSpotlight;
	private readonly DmFeats _dmFeats;
	private readonly DmWeekly _dmWeekly;
	private readonly DmSpotlightEntries _dmSpot;
	private readonly DmWeeklyChallengeScoreEntries _dmWeeklyScoreEntries;
	/// <summary>
	/// These are assigned while CreateMainMenu runs rather than directly in the constructor, so
	/// they cannot be readonly.
	/// </summary>
	private ElroFenLink _lnkWeekly;
	private ElroFenLink _lnkSpotlight;
	/// <summary>
	/// A hidden label bound to the normalized AI manager name. GetAiManagerNameAsync reads it so
	/// popup text uses the current bound name instead of the constant.
	/// </summary>
	private Label _lblWeeklyAiManagerNamePlaceholder;
	/// <summary>
	/// The time of the last accepted click on a manager name in the high score list, used to ignore
	/// a second click that arrives within half a second.
	/// </summary>
	private DateTime _weeklyLastTimeManagerNameClicked;

	/// <summary>
	/// Each data manager's Cleanup result is disposed, one per manager, matching the four created
	/// in the constructor.
	/// </summary>
	protected override void OnElroFenContentPageDisposing() {
		_dmFeats.Cleanup().Dispose();
		_dmWeekly.Cleanup().Dispose();
		_dmSpot.Cleanup().Dispose();
		_dmWeeklyScoreEntries.Cleanup().Dispose();
	}

	/// <summary>
	/// Guards the one-time initialization in OnAppearing. The existing note says OnAppearing can
	/// run concurrently.
	/// </summary>
	private readonly object _lockOnAppearing = new();
	private bool _isInitialized;
	
	protected override void OnAppearing() {
		base.OnAppearing();
		
		// Lock-free fast path for every appearance after the first; the flag is re-checked inside
		// the lock.
		if( _isInitialized ) {
			return;
		}

		lock( _lockOnAppearing ) {
			if( _isInitialized ) {
				// onappearing is called repeatedly and concurrently
				return;
			}
			
			// The flag is set before the section selection is dispatched, so a caller waiting on
			// the lock returns without selecting a section a second time.
			_isInitialized = true;
			
			// The starting section is chosen from club info. For example, DivisionId 7 with any
			// manager other than the ElroFen public manager opens Spotlight; DivisionId 6, or the
			// ElroFen manager in any division, opens the weekly challenge. Selection goes through
			// the menu links, so it takes the same path as a user tap.
			Uif( () => {
				if( ClubInfo.DivisionId > 6 && ClubInfo.MyPublicManagerGuid != SharedConsts.PublicManagerGuidElroFen ) {
					// Show spotlight view
					_lnkSpotlight.ClickAsync();
				}
				else {
					_lnkWeekly.ClickAsync();
				}
			} );
		}
	}

	/// <summary>
	/// A single star column where the more-info icon is added to the same cell as the centered
	/// menu, aligned top-right, so it overlays the menu row instead of taking its own column.
	/// </summary>
	private ElroFenGrid CreateMainMenuWithMoreInfoIcon() {
		return Grid( GridLength.Star )
				.AddRow().Add( CreateMainMenu() )
				.AddToPrevCell( MoreInfoLinkSmall( OnMoreInfoClickedAsync ).VertiStart().HorizEnd().MarginTop( 4 ).AirRightSmall() );
	}

	private StackLayout CreateMainMenu() {
		// The link colors are bound to DmFeats properties, so the highlighted menu item follows
		// DmFeats state rather than being set here.
		return StackWithSeparatedItems( StackHorizontal.Add(
					   _lnkWeekly = ElroFenLinkMvm( SharedConsts.WeeklyNormalized.AiManagerName, ShowWeekly ).UpperSmall().MapColor( nameof(DmFeats.ColorMenuItemWeekly), _dmFeats ),
					   _lnkSpotlight = ElroFenLinkMvm( "Spotlight", ShowSpotlight ).UpperSmall().MapColor( nameof(DmFeats.ColorMenuItemSpotlight), _dmFeats )
				   ) )
		                      .HorizCenter()
		                      .AirBelowSmall();
	}

	/// <summary>
	/// The popup depends on the section last shown by ShowSection. While _currentSectionId is still
	/// 0, nothing happens.
	/// </summary>
	private async Task OnMoreInfoClickedAsync() {
		if( _currentSectionId == SectionIdWeekly ) {
			var stack = await WeeklyBuildInfoPopupStackAsync();
			await Popup( stack );
		}
		else if( _currentSectionId == SectionIdSpotlight ) {
			await Popup( SpotlightBuildInfoPopupStack() );
		}
	}

	private void ShowWeekly() => ShowSection( SectionIdWeekly );

	private void ShowSpotlight() => ShowSection( SectionIdSpotlight );

	/// <summary>
	/// Declared async void because it is used as a plain link callback. The spinner is shown only
	/// when IsOnPageSafeAsync reports this page as current. The presenter swap, the field update
	/// and the DmFeats notification all run inside one Uif call, so they happen together.
	/// </summary>
	private async void ShowSection( int sectionNum ) {
		// see if spinner should be used
		var shouldUseSpinner = await IsOnPageSafeAsync( App.Page.HomeTabFeats );

		if( shouldUseSpinner ) {
			await SpinnerStartAsync();
		}

		Uif( () => {
			if( sectionNum == SectionIdSpotlight ) {
				_currentSectionId = SectionIdSpotlight;
				_presenterMainContent.Show( _stackSpotlight );
			}
			else {
				_currentSectionId = SectionIdWeekly;
				_presenterMainContent.Show( _stackWeekly );
			}
			
			_dmFeats.OnSwitchedSection( _currentSectionId );
		} );

		if( shouldUseSpinner ) {
			await SpinnerStopAsync();
		}
	}

	/// <summary>
	/// Builds the weekly challenge section: intro text, a challenge-versus-AI panel, best score,
	/// play button, prize table and the high score list. Its result is added in order to
	/// _stackWeekly.
	/// </summary>
	private Xamarin.Forms.View[] WeeklyCreateViews() {
		var grid = Grid( GridLength.Auto, GridLength.Star ).RowSpacing( 2.5 );
		
		// Add prize rows
		AddPrizeRow( grid, 1, 1000, 75 );
		AddPrizeRow( grid, 2, 750, 50 );
		AddPrizeRow( grid, 3, 500, 25 );
		
		// The interpolated constants are formatted with the current culture, so the decimal
		// separator of 0.2 follows device settings.
		var linkInspiration = LabelFromSpans(
			Span( "Inspiration " ).LinkColor().MakeClickable( OpenInspirationInfoPopup ),
			Span( $"+{1} per " + $"{0.2} Score attained" )
		);
		
		// This final row covers every placement from fourth down and links to the same Inspiration
		// popup as the medal rows.
		grid.AddRow().Add( Label( "#4+" ).AirRight().VertiCenter().AirAboveSmall() ).Add( linkInspiration.AirAboveSmall() );
		
		// The out parameter returns the inner header label so its text can be bound separately
		// from the frame's visibility.
		var headerFrame = BoxHeaderMvm( out Label lblBestScoreHeader ).AirAboveHuge()
		                  .MapVisible( nameof(DmWeekly.ShouldShowHighScoreHeader), _dmWeekly );

		lblBestScoreHeader.MapText( nameof(DmWeekly.HighScoreHeader), _dmWeekly );
		
		return new View[] {
			HugeAir,
			
			_lblWeeklyAiManagerNamePlaceholder = Label().MapText( nameof(DmWeekly.NameNormalizedAiManagerName), _dmWeekly ).Hide(),

			LabelFromSpans(
				Span( "Beat " ),
				Span().MapText( nameof(DmWeekly.NameNormalizedAiManagerName), _dmWeekly ),
				Span( "'s team of the week on " ),
				Span( "equal terms!" ).LinkColor().MakeClickable( () => { OnMoreInfoClickedAsync(); } )
			).FullHorizCenter().AirBelow(),
			
			Grid( GridLength.Star, GridLength.Auto, GridLength.Star )
				.AddRow()
				.Add(
					StackVertical.Add(
						// 01| CHALLENGE
						OrangeLabel( "Challenge" ).Upper().HorizCenter(),
						// 02| 17-20 hours left
						Label( "" ).MapText( nameof(DmWeekly.ChallengeTimeLeftHeader), _dmWeekly ).UpperSmall().HorizCenter(),
						// 03| 18 hours
						Label( "" ).MapText( nameof(DmWeekly.ChallengeTimeLeftText), _dmWeekly ).UpperSmall().HorizCenter()
					).ToSmoothFrame() )
				.Add(
					Label( "robot" ).FaSolid().FontSize( 45 ).Opacity( 0.75 ).MarginBottom( 9 ).VertiCenter().HorizCenter().AirLeftHuge().AirRightHuge() )
				.Add(
					StackVertical.Add(
						// 01| AI MANAGER 1
						OrangeLabel( "" ).MapText( nameof(DmWeekly.NameNormalizedAiManagerName), _dmWeekly ).Upper().HorizCenter(),
						// 02| AI team name
						Label( "" ).MapText( nameof(DmWeekly.NameNormalizedAiTeamName), _dmWeekly ).UpperSmall().HorizCenter(),
						// 03| View
						ElroFenLink( "View", ViewAiTeam, true ).HorizCenter()
					).ToSmoothFrame()
				),
			
			HugeAir,

			StackHorizontal.Add(
				               // 01| BEST SCORE
				               CreamLabel( "BEST SCORE: " ).VertiCenter(),
				               // 02| 1,237.8122
				               GreenLabel().MapText( nameof(DmWeekly.BestScoreText), _dmWeekly ).Upper().VertiCenter(),
				               // 03| Results pending
				               VeryLightGrayLabel().MapText( nameof(DmWeekly.PendingScoreText), _dmWeekly ).Upper().VertiCenter().MapVisible( nameof(DmWeekly.ShouldShowIndividualResults), _dmWeekly )
			               )
			               .HorizCenter(),

			VeryLightGrayLabel().MapText( nameof(DmWeekly.IndividualResultsText), _dmWeekly ).HorizCenter().MapVisible( nameof(DmWeekly.ShouldShowIndividualResults), _dmWeekly ),
			
			// 04| Play AI Challenge!
			Button( _dmWeekly.OnPlayButtonClicked, 1500 ).MapText( nameof(DmWeekly.PlayButtonText), _dmWeekly ).MapEnabled( nameof(DmWeekly.CanClickPlayButton), _dmWeekly ).AirAboveSmall(),

			BigAir,

			// Weekly prizes header
			BoxHeader( "Weekly Prizes" ).AirAboveHuge(),			
			grid.ToSmoothFrame(),
			
			headerFrame,
			
			// 07| High score reveal ETA
			CreamLabel().HorizCenter().MapText( nameof(DmWeekly.HighScoreRevealEtaText), _dmWeekly ).ToSmoothFrame().AirBelow().MapVisible( nameof(DmWeekly.IsHighScoreHidden), _dmWeekly ),
			
			// 08| High score stack
			WeeklyBuildHighScoreStack(),
			
			// 09| Nested MapVisible, Stack
			StackVertical.Add(
				// 01| More button
				Button( "More", () => _dmWeeklyScoreEntries.SetBigView(), 1500 ).AirAboveSmall().MapVisible( nameof(DmWeeklyChallengeScoreEntries.CanShowMore), _dmWeeklyScoreEntries ),
				// 02| Less button
				Button( "Less", () => _dmWeeklyScoreEntries.SetSmallView(), 1500 ).AirAboveSmall().MapVisible( nameof(DmWeeklyChallengeScoreEntries.CanShowLess), _dmWeeklyScoreEntries )
			).MapVisible( nameof(DmWeekly.IsHighScoreRevealed), _dmWeekly )
		};
	}

	/// <summary>
	/// Adds one grid row with the medal image in the auto column and the prize text in the star
	/// column. For example, AddPrizeRow(grid, 2, 750, 50) yields "Stadium", a padded "750" span,
	/// "+750 seats, ", a clickable "Inspiration" and " +50".
	/// </summary>
	private void AddPrizeRow( ElroFenGrid grid, int pos, int numSeats, int numInspiration ) {
		grid.AddRow()
		    .Add( MedalImage( pos ).AirRight() )
		    .Add( LabelFromSpans(
			    Span( $"Stadium " ),
			    PaddingSpan( numSeats.ToString(), 4 ),
			    Span( $"+{numSeats} seats, " ),
			    Span( "Inspiration" ).LinkColor().MakeClickable( OpenInspirationInfoPopup ),
			    Span( $" +{numInspiration}" )
		    ).VertiCenter() );
	}

	[SuppressMessage( "Maintainability", "AV1540:Event handlers should be async void with try/catch blocks", Justification = "<Pending>" )]
	private async void ViewAiTeam() {
		// only if data has loaded
		if( _dmWeekly.AiLineUpPlayers.HasItems() && _dmWeekly.AiFormationId > 0 &&
		    InitData?.Formations?.HasItems() == true && App.Page?.SquadTabTactics is not null ) {
			
			// If no formation matches the AI formation id, the first known formation is used, so
			// the layout still renders.
			var formation = InitData.Formations.FirstOrDefault( f => f.Id == _dmWeekly.AiFormationId ) ?? InitData.Formations.FirstOrDefault();
			// Reuses the tactics tab's position layout builder, with isMyPlayers false and without
			// the games/goals/transfer stats.
			var stack = await App.Page.SquadTabTactics.BuildPlayerPositionsAsync( formation, _dmWeekly.AiLineUpPlayers, isMyPlayers: false, includeGamesGoalsTransferStats: false );
			// Every insert goes to index 0, so the final top-down order is the reverse of these
			// calls: manager name header, small air, robot icon with team name, huge air,
			// formation text, playstyle text, air, then the player positions.
			stack.Children.Insert( 0, Air );
			stack.Children.Insert( 0, Label().MapText( nameof(DmWeekly.AiManagerCombinedPlaystyleText), _dmWeekly ).FullHorizCenter() );
			stack.Children.Insert( 0, Label( "", null, false, default, true ).MapText( nameof(DmWeekly.AiFormationText), _dmWeekly ).Upper().FullHorizCenter() );
			stack.Children.Insert( 0, HugeAir );
			stack.Children.Insert( 0, StackHorizontal.HorizCenter().Add(
				                  Label( "robot" ).FontSize( 18 ).FaSolid().VertiCenter(),
				                  CreamHeaderLabel( _dmWeekly.NameNormalizedAiTeamName ).VertiCenter().AirLeft().AirRightSmall()
			                  ) );
			stack.Children.Insert( 0, SmallAir );
			stack.Children.Insert( 0, BigHeaderLabel( _dmWeekly.NameNormalizedAiManagerName ).MarginBottom( 0 ) );
			await Popup( stack.ToPopup() );
		}
	}
	
	/// <summary>
	/// The placeholder is a UI label, so it is read on the main thread. If the label or its text is
	/// null, the shared constant name is used instead.
	/// </summary>
	private Task<string> GetAiManagerNameAsync() =>
		MainThread.InvokeOnMainThreadAsync( () => _lblWeeklyAiManagerNamePlaceholder?.Text ?? SharedConsts.WeeklyNormalized.AiManagerName );
	
	/// <summary>
	/// Builds the weekly challenge rules popup, inserting the current AI manager name wherever the
	/// text mentions it.
	/// </summary>
	private async Task<StackLayout> WeeklyBuildInfoPopupStackAsync() {
		var aiManagerName = await GetAiManagerNameAsync();
		
		return StackVertical.Add(
			BigPopupHeaderLabel( "The " + aiManagerName + " Challenge" ),
			OrangeLabel( "A different type of challenge" ).UpperSmall(),
			Label( "This weekly event puts your skills to a new test!" ).AirBelow(),
			Label( $"Every Wednesday, the mythical {aiManagerName} manager will have a new team ready for you to challenge!" ).AirBelow(),
			Label( "The average player Rating in its line-up is 1000." ),
					
			OrangeLabel( "Rating normalization" ).UpperSmall().AirAboveBig(),
			Label( "As you play this team, your own players will receive a performance boost, or penalty, depending on how far from 1000 Rating they are." ).AirBelow(),
					
			Label( "A 2000 Rating player will receive a 0.5x match performance adjustment, " +
			       "while 250 Rating players receive 4.0x performance boosts. " +
			       "Max boost: 10x." ),
					
			OrangeLabel( "How to participate" ).UpperSmall().AirAboveBig(),
			Label( $"Build the most Rating-effective line-up you can, optimize your tactics and match rules, and take on {aiManagerName}'s tireless lads in an 8-match series!" ).AirBelow(),
			Label( $"Your average goal diff constitutes your weekly Score." ).AirBelow(),
			Label( "Got the same Score as another manager? The one with the most goals for is ranked higher. If still equal, the one who achieved this Score first is ranked higher." ),
					
			OrangeLabel( "Keep your best Score" ).UpperSmall().AirAboveBig(),
			Label( "Unsatisfied with your Score, got ideas for improvement, or simply got unlucky? " + "Retry the challenge for as long as it is open, keeping your best 8-match Score!" ),
					
			OrangeLabel( "Things to note" ).UpperSmall().AirAboveBig(),
			Label( "Most merits do not gain progress from matches played in this game mode." ).AirBelowSmall(),
			Label( "Additionally, " ),
			Label( "• Raise performance increases are ignored." ),
			Label( "• Player performance history is not modified." ),
			Label( "• Energy is ignored (as if 100%, and not spent)." ),
			Label( "• Attendance based home advantage is ignored." ),
			LabelFromSpans(
				Span( "• Role mastery, cards and injuries" ),
				Span( " do", true ),
				Span( " apply." )
			),
					
			OrangeLabel( "Same setup, different outcome?" ).UpperSmall().AirAboveBig(),
			Label( "Most match interactions do not have a guaranteed outcome." ).AirBelowSmall(),
			Label( "Even if your striker usually scores on most of his shots, he can have a terrible day - while the opposing GK delivers his best performance this season." ).AirBelowSmall(),
			Label( "Or it could be the other way around." ).AirBelowSmall(),
			Label( $"Over time, your average result closes in on the expected." ),
					
			Button( "Close popup", () => { Toolkit.CloseLastPopupAsync( false ); }, 1500 ).AirAboveBig()
		).ToPopup();
	}

	#region Weekly view

	/// <summary>
	/// Opens the public manager view for a clicked high score row. A click within 0.5 seconds of
	/// the last accepted one is dropped.
	/// </summary>
	private async Task WeeklyOnManagerNameInHighScoreClicked( WeeklyChallengeScoreEntryVm entry ) {
		// don't handle if popup just was closed
		if( _weeklyLastTimeManagerNameClicked.SecondsSince( 1 ) <= 0.5 ) {
			return;
		}

		// The entry comes from the link's view model at click time and may be null. The timestamp
		// is updated before awaiting, so a repeat click during the await is also debounced.
		if( entry?.ManagerName is not null ) {
			_weeklyLastTimeManagerNameClicked = DateTime.Now;
			
			await ManagerViewBuilder.ShowManagerAsync( entry.PublicManagerGuid, entry.ManagerName, entry.TeamName, entry.ShowPremium, entry.DivisionId );
		}
	}
	
	/// <summary>
	/// Shows a popup breaking down one entry's best score into goals scored and conceded per game.
	/// </summary>
	private async Task WeeklyOnScoreClicked( WeeklyChallengeScoreEntryVm entry ) {
		// guard
		if( _dmWeekly is null || string.IsNullOrEmpty( entry?.BestForJson ) ) {
			// no goals stored yet
			return;
		}
		
		// Only the text part of the returned tuple is used here.
		var text = _dmWeekly.GetIndividualResultsText( entry.BestForJson, entry.BestAgainstJson ).Item2;
		// The third tuple element is discarded; only the two averages feed the popup rows.
		var (avgGoalsFor, avgGoalsAgainst, _) = DmWeekly.TryGetAvgGoalsForAndAgainstFromJson( entry.BestForJson, entry.BestAgainstJson );
		
		// The grid reads as an equation, scored minus conceded equals Score, all formatted with
		// two decimals. The Score row shows the entry's stored table value rather than recomputing
		// it from the two averages.
		var stack = StackVertical.Add(
			// Weekly best score
			BigHeaderLabel( "Weekly best score" ),
			// Manager name
			SubBigHeaderLabel( entry.ManagerName ).AirBelowBig(),

			// M-D-D-K...
			VeryLightGrayLabel( text ).HorizCenter().AirBelow(),
			
			// goal diff
			Grid( GridLength.Auto, GridLength.Auto, GridLength.Auto ).AirAboveSmall().HorizCenter()
				.AddRow()
				.Add( Placeholder ).Add(
					Label( "Scored per game" ).AirRight() ).Add(
					GreenLabel( avgGoalsFor.ToString( $"N{2}" ) ).HorizEndExp() )
				.AddRow()
				.Add( Label( "- \u00A0" ) ).Add(
					Label( "Conc. per game" ).AirRight() ).Add(
					RedLabel( avgGoalsAgainst.ToString( $"N{2}" ) ).HorizEndExp() )
				.AddRow()
				.Add( Label( "= \u00A0" ) ).Add(
					Label( "Score" ).AirRight() ).Add(
					Label( entry.BestScoreOnHighScoreTable.ToString( $"N{2}" ) ).HorizEndExp() )
		);

		await Popup( stack.ToPopup() );
	}
	
	/// <summary>
	/// Builds one row per entry present in _dmWeeklyScoreEntries.Items when the page is
	/// constructed. Rows are never added or removed later; each row and its divider are hidden by
	/// binding to the entry's HasData.
	/// </summary>
	private StackLayout WeeklyBuildHighScoreStack() {
		var count = 0;
		var stack = StackVertical;

		foreach( var entry in _dmWeeklyScoreEntries.Items ) {
			count++;

			// Binding VmJson to the entry lets the click handlers fetch the entry's current view
			// model from the link at click time through GetVm.
			var lnkManagerName = ElroFenLink()
			                     .MapVmJson( "VmJson", entry )
			                     .MapText( nameof(WeeklyChallengeScoreEntryVm.ManagerName), entry )
			                     .MapColor( nameof(DmWeeklyChallengeScoreEntry.ManagerNameColor), entry );

			// The lambda captures the link, not a view model snapshot, so a click always uses the
			// row's latest data.
			lnkManagerName.MakeClickable( async () => await WeeklyOnManagerNameInHighScoreClicked( lnkManagerName.GetVm<WeeklyChallengeScoreEntryVm>() ) );

			var spanPremium = LabelPremium().MapText( nameof(DmWeeklyChallengeScoreEntry.SpanPremiumText), entry );
			var divisionText = LightGrayLabel().Smaller().Smaller().MarginTop( 2 ).MapText( nameof(DmWeeklyChallengeScoreEntry.DivisionText), entry );
			
			// 01| Manager name | premium | division
			// 02| Team name
			var header = StackVertical.Add(
				StackHorizontal.Add( lnkManagerName, spanPremium, divisionText ),
				VeryLightGrayLabel().MapText( nameof(WeeklyChallengeScoreEntryVm.TeamName), entry )
			);

			// A small line under the score showing when it was achieved, refreshed by the periodic
			// job that updates time-since values.
			var secondRow = VeryLightGrayLabel().Smaller().Smaller().Smaller().MapText( nameof(DmWeeklyChallengeScoreEntry.ScoreAchievedAtText), entry );

			// Border it
			var firstRow = Grid( GridLength.Auto, GridLength.Star, GridLength.Auto )
			               .AddRow()
			               .Add( MetalRankImage( 1, 25 ).MapImageSource( nameof(DmWeeklyChallengeScoreEntry.MetalRankImgSource), entry ).MapOpacity( nameof(DmWeeklyChallengeScoreEntry.MetalRankImgOpacity), entry ).MarginRight( 10 ) )
			               .Add( header )
			               .Add( StackVertical.Add(
				               ElroFenLinkMvm( new Action( async () => 
					               await WeeklyOnScoreClicked( lnkManagerName.GetVm<WeeklyChallengeScoreEntryVm>() )
				               ), false )
					               .FontSize( 17 )
					               .HorizEnd().AirRightSmall()
					               .MapText( nameof(DmWeeklyChallengeScoreEntry.ScoreText), entry ),
							
				               secondRow.HorizEnd().AirRightSmall()
			               ) );

			// Rows are wrapped in a frame and hidden entirely when their entry has no data, so
			// empty slots take no space.
			stack.Add( 
				firstRow.ToSmoothFrame().MapVisible( nameof(DmWeeklyChallengeScoreEntry.HasData), entry )
			);

			// After the third row the gap is SmallAir and elsewhere NanoAir, which visually
			// separates the top three from the rest.
			var divider = count == 3 ? SmallAir : NanoAir;
			stack.Add(
				divider.MapVisible( nameof(DmWeeklyChallengeScoreEntry.HasData), entry )
			);
		}

		// The whole list is also gated by DmWeekly.ShouldShowHighScoreBody, on top of each row's
		// HasData.
		return stack
		       .MapVisible( nameof(DmWeekly.ShouldShowHighScoreBody), _dmWeekly );
	}

	/// <summary>
	/// Registers a refresh job every 59 seconds. It runs only when DmWeekly exists and this tab is
	/// the current page; otherwise it is skipped.
	/// </summary>
	public void AddWeeklyCountdownUpdateTimer() {
		// Check every 59s if time has been shifted and countdown needs updating
		async Task<bool> ShouldRun( DmWeekly dmWeekly ) => ( dmWeekly is not null && await IsOnPageSafeAsync( App.Page.HomeTabFeats ) );
		App.PeriodicRefreshService.AddJob( "WeeklyCountdownUpdateTimerAsync", 59, () => ShouldRun( _dmWeekly ), null, _dmWeekly.UpdateCountdownTimerLocked );
	}
	
	/// <summary>
	/// Registers a 59-second job that updates both the time-dependent high score header data and
	/// each entry's time-since text, under the same visibility check.
	/// </summary>
	public void AddWeeklyUpdateHighScoreStuffDependentOnTimeTimer() {
		// Check every 59s if time-dependent high score info needs updating
		async Task<bool> ShouldRun( DmWeekly dmWeekly, DmWeeklyChallengeScoreEntries dmWeeklyScoreEntries ) =>
			( dmWeekly is not null && dmWeeklyScoreEntries is not null && await IsOnPageSafeAsync( App.Page.HomeTabFeats ) );

		// The two updates run one after the other in the same job tick, so the header and the list
		// refresh together.
		App.PeriodicRefreshService.AddJob( "WeeklyUpdateHighScoreStuffDependentOnTime", 59, () => ShouldRun( _dmWeekly, _dmWeeklyScoreEntries ), null, () => {
			_dmWeekly.UpdateHighScoreStuffDependentOnTimeLocked();			
			_dmWeeklyScoreEntries.UpdateHighScoreAchievedAtTimeSinceLocked();
		} );
	}
	#endregion Weekly view

	#region Spotlight view

	/// <summary>
	/// Builds the spotlight section in display order and adds it to _stackSpotlight: metric menu,
	/// intro text, entry list, and More/Less buttons bound to DmSpotlightEntries.
	/// </summary>
	private Xamarin.Forms.View[] SpotlightCreateViews() {
		return new View[] {
			// 01| menu
			SpotlightBuildMenu(),

			// 02|
			Label( "A shout-out to managers currently performing particularly well in various aspects" ).TextHorizCenter().HorizCenter().AirAboveHuge().AirBelowBig(),
		
			// 03|
			SpotlightBuildEntriesStack(),
			
			// 04| View more and less buttons
			Button( "More", () => _dmSpot.SetBigView(), 1500 ).AirAboveSmall().MapVisible( nameof(DmSpotlightEntries.CanShowMore), _dmSpot ),
			Button( "Less", () => _dmSpot.SetSmallView(), 1500 ).AirAboveSmall().MapVisible( nameof(DmSpotlightEntries.CanShowLess), _dmSpot )
		};
	}

	/// <summary>
	/// Debounce timestamp for spotlight manager clicks, separate from the weekly one so the two
	/// lists do not block each other.
	/// </summary>
	private DateTime _spotlightLastTimeEntryClicked;
	/// <summary>
	/// Used only in the spotlight info popup text, which then reads "last 10 matches" for goals and
	/// fan increase.
	/// </summary>
	private const int SpotlightNumMatchesLookedAt = 10;
	
	/// <summary>
	/// Each link asks DmSpotlightEntries to show one metric by passing a single named flag, and the
	/// colors are bound so the active metric is highlighted.
	/// </summary>
	private StackLayout SpotlightBuildMenu() {
		return StackWithSeparatedItems( StackHorizontal.Add(
					   ElroFenLinkMvm( "Goals", () => _dmSpot.Show( showGoals: true ) ).UpperSmall().MapColor( nameof(DmSpotlightEntries.ColorGoals), _dmSpot ),
					   ElroFenLinkMvm( "Merit score", () => _dmSpot.Show( showMerits: true ) ).UpperSmall().MapColor( nameof(DmSpotlightEntries.ColorMeritScore), _dmSpot ),
					   ElroFenLinkMvm( "Fan inc.", () => _dmSpot.Show( showFanInc: true ) ).UpperSmall().MapColor( nameof(DmSpotlightEntries.ColorFanInc), _dmSpot )
				   ) )
				   .HorizCenter();
	}
	
	/// <summary>
	/// Same row layout as the weekly high score list, with a division position label added and a
	/// plain value label in place of a clickable score. Row count is fixed at build time, and
	/// visibility follows each entry's HasData.
	/// </summary>
	private StackLayout SpotlightBuildEntriesStack() {
		var count = 0;
		var stack = StackVertical;
		
		foreach( var entry in _dmSpot.Items ) {
			count++;

			var lnkManagerName = ElroFenLink()
			                     .MapVmJson( "VmJson", entry )
			                     .MapText( nameof(SpotlightEntryVm.ManagerName), entry )
			                     .MapColor( nameof(DmSpotlightEntry.ManagerNameColor), entry );

			lnkManagerName.MakeClickable( async () => await SpotlightOnEntryClicked( lnkManagerName.GetVm<SpotlightEntryVm>() ) );

			var spanPremium = LabelPremium().MapText( nameof(DmSpotlightEntry.SpanPremiumText), entry );
			var divisionText = LightGrayLabel().Smaller().Smaller().MarginTop( 2 ).MapText(nameof(DmSpotlightEntry.DivisionText), entry);
			var divisionPosText = LightGrayLabel().Smaller().Smaller().AirLeftTiny().MarginTop( 2 ).MapText( nameof( DmSpotlightEntry.DivisionPosText ), entry );

			// 01| Manager name | premium | division | position
			// 02| Team name
			var header = StackVertical.Add(
				StackHorizontal.Add( lnkManagerName, spanPremium, divisionText,divisionPosText  ),
				VeryLightGrayLabel().MapText( nameof(SpotlightEntryVm.TeamName), entry )
			);
			
			// Border it
			var firstRow = Grid( GridLength.Auto, GridLength.Star, GridLength.Auto )
			               .AddRow()
			               .Add( MetalRankImage( 1, 25 ).MapImageSource( nameof(DmSpotlightEntry.MetalRankImgSource), entry ).MapOpacity( nameof(DmSpotlightEntry.MetalRankImgOpacity), entry ).MarginRight( 10 ) )
			               .Add( header )
			               .Add( 
				               Label( "" ).HorizCenter().VertiCenter().FontSize( 15 ).MapText( nameof(DmSpotlightEntry.ValueText), entry )
			               );
			
			stack.Add( 
				firstRow.ToSmoothFrame().MapVisible( nameof(DmSpotlightEntry.HasData), entry )
			);

			// As in the weekly list, the larger gap comes after the third entry.
			var divider = count == 3 ? SmallAir : NanoAir;
			stack.Add(
				divider.MapVisible( nameof(DmSpotlightEntry.HasData), entry )
			);
		}

		return stack;
	}

	/// <summary>
	/// Shows the chance for a talent increase at the current Inspiration, and the chance after
	/// gaining another 75, both computed by FormulaService and formatted with two decimals.
	/// </summary>
	private async void OpenInspirationInfoPopup() {
		var coefficient = FormulaService.GetTalentIncreaseChanceAtInspiration(_dmWeekly.MyInspiration);
		
		var stack = StackVertical.Add(
			BigHeaderLabel().MapText( nameof(DmWeekly.InspirationHeader), _dmWeekly ),

			SubBigHeaderLabel( "Passive ability" ).AirBelowBig(),
			LabelFromSpans(
				Span( "One of your players has a " ),
				Span( $"{coefficient:N2}% chance" ).Orange(),
				Span( " to gain a " ),
				Span( "talent increase" ).Orange(),
				Span( " on participating in a league match win!" )
			),
			LabelFromSpans(
				Span( "Gain +75 Inspiration to increase this chance to " ),
				Span( $"{FormulaService.GetTalentIncreaseChanceAtInspiration( 75 + _dmWeekly.MyInspiration ):N2}%" ).Orange()
			).AirAbove(),
			
			Label( "Inspiration's effect is doubled in your first league match win of the day." ).AirAbove()
		);

		await Popup( stack.ToPopup() );
	}
	
	/// <summary>
	/// Explains the three spotlight metrics; the goals and fan-increase texts include
	/// SpotlightNumMatchesLookedAt.
	/// </summary>
	private StackLayout SpotlightBuildInfoPopupStack() {
		return StackVertical.Add(
			BigPopupHeaderLabel( "Spotlight" ),

			// What does the number mean for each metric?
			OrangeLabel( "What does the number mean for each metric?", false, default, true ).AirBelow(),
			
			CreamLabel( "Goals" ).UpperSmall(),
			Label( $"Displays the number of goals scored per match, averaging the last {SpotlightNumMatchesLookedAt} matches" ).AirBelow(),
			
			CreamLabel( "Merit score" ).UpperSmall(),
			Label( $"Lists the managers with the highest Merit Score" ).AirBelow(),
			
			CreamLabel( "Fan increase" ).UpperSmall(),
			Label( $"Displays the total number of new fans this club gained from its last {SpotlightNumMatchesLookedAt} matches" )
		).ToPopup();
	}

	/// <summary>
	/// Opens the manager view for a spotlight entry, ignoring a click within 0.5 seconds of the
	/// last accepted one. Unlike the weekly handler, only a null entry is rejected, not a null
	/// manager name.
	/// </summary>
	private async Task SpotlightOnEntryClicked( SpotlightEntryVm entry ) {
		if( _spotlightLastTimeEntryClicked.SecondsSince( 1 ) <= 0.5 ) {
			// avoid close...view
			return;
		}

		if( entry is not null ) {
			// The timestamp is set before awaiting the manager view, so quick repeat taps during
			// the await are dropped.
			_spotlightLastTimeEntryClicked = DateTime.Now;
			
			await ManagerViewBuilder.ShowManagerAsync( entry.PublicManagerGuid, entry.ManagerName, entry.TeamName, entry.ShowPremium, entry.DivisionId );
		}
	}

	#endregion Spotlight view
}
