using System;
using System.Collections.Generic;
using System.Linq;
using Nito.AsyncEx;
using Sidelines.App.DisplayManager.Base;
using Sidelines.App.Extensions;
using Sidelines.App.Service;

namespace Sidelines.App.DisplayManager.Home
{
	/// <summary>
	/// Holds a fixed pool of MaxNumEntries items; each update fills the first ones and hides the
	/// rest.
	/// </summary>
	public class DmPubWidgetEntries  : ElroFenGridItemEntryCollection<DmPubWidgetEntry>
	{
		// Keeps overlapping updates from running while the entries are being fetched & processed
		private readonly AsyncLock _singleAccessLock = new AsyncLock();

		#region Column Heights

		private int NumPubEntriesToDisplay {
			get {
				// A custom height is used as is when it is 1 to MaxNumEntries, even below
				// MinNumEntries. Otherwise the screen-adapted default is clamped to 4 to 10.
				if (!(Pref?.CustomThePubWidgetHeight > 0) || Pref.CustomThePubWidgetHeight > MaxNumEntries) {
					var num = Toolkit.AdaptVertiCountToScreenOnlyUpwards(DefaultNumEntries).AtLeast(MinNumEntries).AtMost(MaxNumEntries);
					return num;
				}
				return Pref.CustomThePubWidgetHeight;
			}
		}

		const int MinNumEntries = 4;
		const int DefaultNumEntries = 4;
		public const int MaxNumEntries = 10;
		#endregion

		public DmPubWidgetEntries() : base(MaxNumEntries)
		{
			// ReSharper disable once PossibleNullReferenceException
			Data.OnPubInfoChanged += OnShouldUpdate;
			Data.OnPubChatChanged += OnShouldUpdate;
		}

		private void OnShouldUpdate(object sender, EventArgs e)
		{
			Update();
		}

		public IDisposable Cleanup()
		{
			// ReSharper disable once PossibleNullReferenceException
			Data.OnPubInfoChanged -= OnShouldUpdate;
			Data.OnPubChatChanged -= OnShouldUpdate;
			return this;
		}

		private async void Update()
		{
			// Held for the whole method, including the wait for the pub page, so a queued update
			// always sees the previous one finished.
			using var _ = await _singleAccessLock.LockAsync(); // Waits until a lock can be obtained.

			if (Pref.HidePubWidget) {
				// Returns without touching Items, so rows filled earlier stay as they are.
				return;  // User disabled the widget
			}

			// Create member lookup dictionary so it's quicker to lookup later
			var memberDict = new List<ViewModels.PubEntryMemberDetailsVm>(Data?.PubInfo?.Members ?? new List<ViewModels.PubEntryMemberDetailsVm>())
				.Where(m => m != null)
				.Distinct(m => m.PublicManagerGuid)
				.ToDictionary(m => m.PublicManagerGuid, m => m);
			
			// Find the entries that should be displayed. (Skips empty + system messages.) 
			var limitedListOfPubChatEntriesToDisplay = (await Toolkit.GetPubChatEntriesCopyAsync(
					e => e != null && e.Text.IsNotEmpty() && !e.IsSystemMessage && e.PostedByPublicManagerGuid != Guid.Empty && memberDict.ContainsKey(e.PostedByPublicManagerGuid)
				))
				.TakeLast(NumPubEntriesToDisplay)
				.ToList();

			// Wait for the pub page to be initialized before updating the display items
			if (!await Toolkit.WaitFor(() => App.Page?.Pub?.IsInitialized == true, "Pub widget is waiting for pub to initialize")) return;

			// Fill the display items with the latest entries
			for (var i = 0; i < Math.Min(Items.Count, limitedListOfPubChatEntriesToDisplay.Count); i++) {
				var chatEntry = limitedListOfPubChatEntriesToDisplay[i];
				memberDict.TryGetValue(chatEntry.PostedByPublicManagerGuid, out var postMember);
				
				// Set display item content. The view will handle the color stuff
				var item = Items[i];
				item.HasData = true;
				// The name is cut to its first four characters.
				item.Name = postMember?.Name.SubstrSafe(0, 4);
				item.Color = App.Page.Pub.GetNameColor(postMember);
				item.Text = LabelFromSpans(App.Page.Pub.PubWidgetCreateRichText(chatEntry.Text)).FormattedText;
			}

			// If there are more display items than entries, hide the remaining display items
			for (var i = limitedListOfPubChatEntriesToDisplay.Count; i < Items.Count; i++) {
				Items[i].HasData = false;
			}
		}
	}
}
