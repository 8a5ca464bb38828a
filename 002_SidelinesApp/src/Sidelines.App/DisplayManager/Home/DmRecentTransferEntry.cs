/*
 * One row of the recent transfers list. It holds the player, position, rating, price and both
 * teams as texts, plus the row's opacity and the player guid. DmRecentTransferEntries.Update sets
 * every field of the rows it fills, and FillItems sets HasData to false on rows left without a
 * transfer.
 */
using System;
using Sidelines.App.DisplayManager.Base;

namespace Sidelines.App.DisplayManager.Home
{
	public class DmRecentTransferEntry : ElroFenGridItemEntry
	{
		private bool _hasData;
		/// <summary>
		/// Overridden with change notification so that a bound row reacts when HasData flips.
		/// </summary>
		public override bool HasData
		{
			get => _hasData;
			set => SetProperty(ref _hasData, value);
		}

		/// <summary>
		/// Set per row position by Update, starting at 1 and falling by 0.15 each row.
		/// </summary>
		private double _opacity;
		public double Opacity
		{
			get => _opacity;
			set => SetProperty(ref _opacity, value);
		}

		private Guid _playerGuid;
		public Guid PlayerGuid
		{
			get => _playerGuid;
			set => SetProperty(ref _playerGuid, value);
		}

		private string _playerName;
		public string PlayerName
		{
			get => _playerName;
			set => SetProperty(ref _playerName, value);
		}

		private string _positionName;
		public string PositionName
		{
			get => _positionName;
			set => SetProperty(ref _positionName, value);
		}

		private string _ratingText;
		public string RatingText
		{
			get => _ratingText;
			set => SetProperty(ref _ratingText, value);
		}

		private string _priceText;
		public string PriceText
		{
			get => _priceText;
			set => SetProperty(ref _priceText, value);
		}

		private string _teamFrom;
		public string TeamFrom
		{
			get => _teamFrom;
			set => SetProperty(ref _teamFrom, value);
		}

		private string _teamTo;
		public string TeamTo
		{
			get => _teamTo;
			set => SetProperty(ref _teamTo, value);
		}
	}
}
