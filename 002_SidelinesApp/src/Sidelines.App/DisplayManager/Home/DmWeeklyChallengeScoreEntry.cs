/*
 * Holds one weekly challenge score row for display, stored through SetProperty: the moment the
 * score was reached as UTC ticks, the same moment as text, and the score as text.
 */
namespace Sidelines.App.DisplayManager.Home
{
	public class DmWeeklyChallengeScoreEntry : DmManagerEntry
	{
		private long _scoreAchievedAtUtcTicks;
		public long ScoreAchievedAtUtcTicks
		{
			get => _scoreAchievedAtUtcTicks;
			set => SetProperty(ref _scoreAchievedAtUtcTicks, value);
		}

		private string _scoreAchievedAtText;
		public string ScoreAchievedAtText
		{
			get => _scoreAchievedAtText;
			set => SetProperty(ref _scoreAchievedAtText, value);
		}

		private string _scoreText;
		public string ScoreText
		{
			get => _scoreText;
			set => SetProperty(ref _scoreText, value);
		}
	}
}
