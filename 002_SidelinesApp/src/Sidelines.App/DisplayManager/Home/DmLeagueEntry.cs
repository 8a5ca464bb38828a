/*
 * A league table row: the manager row from DmManagerEntry plus the manager's public guid and the
 * rank and score texts, each of which notifies bindings when set.
 */
using System;

namespace Sidelines.App.DisplayManager.Home
{
	public class DmLeagueEntry : DmManagerEntry
	{
		private Guid _publicManagerGuid;
		public Guid PublicManagerGuid
		{
			get => _publicManagerGuid;
			set => SetProperty(ref _publicManagerGuid, value);
		}

		private string _rankText;
		public string RankText
		{
			get => _rankText;
			set => SetProperty(ref _rankText, value);
		}

		private string _scoreText;
		public string ScoreText
		{
			get => _scoreText;
			set => SetProperty(ref _scoreText, value);
		}
	}
}
