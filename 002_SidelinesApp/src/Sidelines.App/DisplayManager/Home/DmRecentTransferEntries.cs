/*
 * Keeps the five newest transfers and fills five rows from them. The constructor once, and each
 * OnRecentTransfersChanged event after that, merges the transfers Data holds into a private list
 * under a lock. Merging alone changes no row: Update copies the list and fills the rows, fading
 * each row further down. Cleanup removes the event handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sidelines.App.DisplayManager.Base;
using Sidelines.App.Extensions;
using Sidelines.Shared;
using Sidelines.ViewModels;

namespace Sidelines.App.DisplayManager.Home
{
	public class DmRecentTransferEntries : ElroFenGridItemEntryCollection<DmRecentTransferEntry>
	{
		private const int NumEntries = 5;

		// The newest transfers known, newest first; the server only sends transfers newer than the last one retrieved
		private readonly List<TransferEntryVm> _transfers = new List<TransferEntryVm>();
		private readonly object _transfersLock = new object();

		public DmRecentTransferEntries() : base(NumEntries)
		{
			Data.OnRecentTransfersChanged += DataOnOnRecentTransfersChanged;
			// Merges whatever Data already holds, so transfers retrieved before this object was
			// made are included.
			OnNewTransfers();
		}

		private void DataOnOnRecentTransfersChanged(object sender, EventArgs e)
		{
			OnNewTransfers();
		}

		public IDisposable Cleanup()
		{
			Data.OnRecentTransfersChanged -= DataOnOnRecentTransfersChanged;
			return this;
		}

		private void OnNewTransfers()
		{
			var newTransfers = Data?.RecentTransfers?.Transfers;
			// When NoItems reports no transfers, the kept list stays as it is.
			if (newTransfers.NoItems())
				return;

			lock (_transfersLock)
			{
				// Transfers already kept are matched by TransferId, so a transfer sent again is
				// not added twice. Null entries are dropped.
				var known = _transfers.Select(t => t.TransferId).ToHashSet();
				_transfers.AddRange(newTransfers.Where(t => t != null && !known.Contains(t.TransferId)));
				// A higher TransferId counts as newer. For example, kept ids 10 to 14 plus new ids
				// 15 and 16 leave 16, 15, 14, 13, 12.
				var newest = _transfers.OrderByDescending(t => t.TransferId).Take(NumEntries).ToList();
				_transfers.Clear();
				_transfers.AddRange(newest);
			}
		}

		public void Update()
		{
			List<TransferEntryVm> transfers;
			lock (_transfersLock)
			{
				// The copy is taken under the lock, so FillItems runs without holding it while
				// OnNewTransfers may change the list.
				transfers = new List<TransferEntryVm>(_transfers);
			}

			FillItems(transfers, (item, transfer, i) =>
			{
				item.HasData = true;
				// Row 0 gets opacity 1 and each following row gets 0.15 less, so row 4 ends at
				// 0.4.
				item.Opacity = 1 - 0.15 * i;
				item.PlayerGuid = transfer.PlayerGuid;
				item.PlayerName = transfer.PlayerName;
				item.PositionName = SharedConsts.Position.PositionName(transfer.PositionId);
				item.RatingText = DmCustomRating.CustomRatingOrDefault(transfer).NiceNumber();
				item.PriceText = transfer.PriceLong.ShortNum();
				item.TeamFrom = transfer.TeamFrom;
				item.TeamTo = transfer.TeamTo;
			});
		}
	}
}
