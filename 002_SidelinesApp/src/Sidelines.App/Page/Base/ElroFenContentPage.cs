/*
 * Builds the base page's visual frame and page-wide listeners. The constructor layers wallpaper,
 * content (scrollable or not), the notification panel and a connection-down warning in one grid
 * cell; later layers draw on top. hasView false skips all of it, leaving these views null, which
 * is why the Notify methods check _hasView. Dispose unsubscribes the connectivity and dismiss
 * handlers. A static expiry time, polled by MonitorNotifyPanelLifetime, decides when the panel
 * hides.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Nito.AsyncEx;
using Sidelines.App.Domain;
using Sidelines.App.Domain.Controls;
using Sidelines.App.Extensions;
using Sidelines.App.Service;
using Xamarin.Essentials;
using Xamarin.Forms;
using static Xamarin.Forms.GridLength;

namespace Sidelines.App.Page.Base {
	public abstract partial class ElroFenContentPage : ContentPage, IDisposable {
		private readonly bool _hasView;

		protected ElroFenTabbedPage TabContainer;
		protected ElroFenContentPage BackPage;

		protected readonly ScrollView ScrollView;
		protected readonly StackLayout Container;

		private readonly BoxView _notifyBorderBoxLower;
		private readonly BoxView _notifyBorderBoxUpper;
		private readonly ElroFenGrid _notifyGrid;
		private readonly StackLayout _notifyCellLeft;
		private readonly StackLayout _notifyCellCenter;
		private readonly StackLayout _notifyCellRight;
		/// <summary>
		/// Serializes Notify and ExtendNotifyDuration so that content, colour and expiry change
		/// together.
		/// </summary>
		private readonly AsyncLock _notifyLock = new AsyncLock();
		private readonly Task<bool> _trueTask = Task.FromResult(true);

		private static DateTime _backShouldExitUntil;

		protected event EventHandler OnNavigatedTo;

		private readonly StackLayout _stackConnectionDown;

		private IProgressDialog _spinnerDialog;

		protected ElroFenContentPage(bool wrapInScrollView = true, bool hasView = true) {
			_hasView = hasView;

			if (hasView) {
				Image bg = new Image() {
					Source = Styling.Wallpaper,
					BackgroundColor = Color.Black,
					Aspect = Aspect.Fill,
					HeightRequest = Styling.ScreenHeight,
					WidthRequest = Styling.ScreenWidth,
					IsOpaque = true
				};

				Container = StackVertical
					.HorizFillExp()
					.VertiFillExp()
					.Margin(8);

				// The banner is the first child of Container, so it scrolls with page content.
				Container.Add(CreateBannerGrid());

				// scroll
				if (wrapInScrollView) {
					ScrollView = new ScrollView() {
						Content = Container,
						VerticalScrollBarVisibility = ScrollBarVisibility.Never
					};
				}

				ElroFenGrid content = Grid(Star);

				content
					.AddRow(Star);

				content
					.Add(0, 0, bg, 1, 1, null);

				if (wrapInScrollView) {
					content
						.Add(0, 0, ScrollView, 1, 1, null);
				} else {
					content
						.Add(0, 0, Container, 1, 1, null);
				}

				_notifyCellLeft = StackVertical
					.ClickThrough();

				_notifyCellCenter = StackVertical;

				_notifyCellRight = StackVertical
					.ClickThrough();

				_notifyBorderBoxUpper = Box(Styling.ColorOrange, 1, 1, 0);
				_notifyBorderBoxLower = Box(Styling.ColorOrange, 1, 1, 0);

				// Rows: upper border, 5-unit gap, the three content cells, gaps of 5 and 2, lower
				// border. The side columns are Auto and the centre Star.
				_notifyGrid = Grid(Auto, Star, Auto)
					.VertiStart()
					.MarginTop(1)
					.BgColor(Styling.ColorEvenLessTransparentBlack)
					.Hide()
					.AddRow()
					.AddToAllCells(_notifyBorderBoxUpper)
					.AddAirRow(5)
					.AddRow()
					.Add(_notifyCellLeft)
					.Add(_notifyCellCenter)
					.Add(_notifyCellRight)
					.AddAirRow(5)
					.AddAirRow(2)
					.AddRow()
					.AddToAllCells(_notifyBorderBoxLower);

				content
					.Add(0, 0, _notifyGrid, 1, 1, null);

				_stackConnectionDown = StackVertical
					.Hide()
					.Add(Label("\uf1eb").FaSolid().Red().FontSize(50)
						.HorizCenter()
						.AirAboveSmall(), Label("Internet connection down")
						.HorizCenter()
						.AirBelow(), ElroFenLink("Dismiss", () => {
							Data.NotifyShouldDismissInternetDownMessage();
							Notify("Dismissed. For permanent disabling of this message, see Options 👍", 3);
						}, true, false, 1000, null)
						.AirBelowSmall()
						.HorizCenter())
					.BgColor(Styling.ColorBlack)
					.Opacity(.95)
					.VertiStart();

				content
					.Add(0, 0, _stackConnectionDown, 1, 1, null);

				Content = content;

				Connectivity.ConnectivityChanged += OnConnectivityChanged;
				Data.OnDismissInternetDownRequested += OnDismissInternetDownRequested;
			}
		}

		protected virtual void OnElroFenContentPageDisposing() { }

		/// <summary>
		/// Unsubscribes before the subclass hook runs.
		/// </summary>
		public void Dispose() {
			Connectivity.ConnectivityChanged -= OnConnectivityChanged;
			Data.OnDismissInternetDownRequested -= OnDismissInternetDownRequested;

			OnElroFenContentPageDisposing();
		}

		private void OnDismissInternetDownRequested(object sender, EventArgs e) {
			Uif(() => _stackConnectionDown?.Hide());
		}

		/// <summary>
		/// Shows the warning whenever network access is anything but full internet, unless the
		/// preference disables it.
		/// </summary>
		private void OnConnectivityChanged(object sender, ConnectivityChangedEventArgs e) {
			bool isConnectionDown = Connectivity.NetworkAccess != NetworkAccess.Internet;

			bool shouldHideWarning = Pref?.DisableInternetConnectionDownNotification ?? false;

			Uif(() => _stackConnectionDown?.ShowWhen(isConnectionDown && !shouldHideWarning));
		}

		/// <summary>
		/// True when services are not ready, while spinning or forced work is active, when this
		/// page is visible, or while a spinner shows.
		/// </summary>
		protected async Task<bool> CanDoEventBasedUpdateViewsAsync() {
			if (Toolkit == null || App == null) {
				return true;
			}

			bool result = Toolkit.ShouldKeepSpinning || Toolkit.ForceCanWorkUntil > DateTime.Now;

			if (!result) {
				result = await IsOnThisPageAsync();
			}

			return result || HasSpinner(); // extra is needed on some pages to ensure good UX without lags
		}

		/// <summary>
		/// Visibility and text bind to DmClubInfo's ShouldShowBanner and BannerText, framed by red
		/// lines.
		/// </summary>
		private ElroFenGrid CreateBannerGrid() {
			return Grid(Star)
				.BgColor(Styling.ColorEvenLessTransparentBlack)
				.MarginTop(1)
				.VertiStart()
				.MapVisible("ShouldShowBanner", DmClubInfo)
				.AddRow()
				.Add(Box(Styling.ColorRed, 1, 1, 0))
				.AddRow()
				.Add(RedLabel()
						.AirAboveSmall()
						.AirBelowSmall()
						.TextHorizCenter()
						.HorizCenter()
						.MapText("BannerText", DmClubInfo))
				.AddRow()
				.Add(Box(Styling.ColorRed, 1, 1, 0).AirBelow());
		}

		private static DateTime _notifyPanelInfoExpiryTimeUtc;

		/// <summary>
		/// Polls every 100 ms, so hiding lags expiry by up to that.
		/// </summary>
		private async void MonitorNotifyPanelLifetime() {
			while (DateTime.UtcNow < _notifyPanelInfoExpiryTimeUtc) {
				await Task.Delay(100);
			}

			ClearNotification();
		}

		public void ClearNotification() {
			Uif(() => {
				Toolkit.Try(() => _notifyGrid?.Hide());
			});
		}
	}
}
