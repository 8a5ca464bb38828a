using Sidelines.App.DisplayManager.Base;
using Xamarin.Forms;

namespace Sidelines.App.DisplayManager.Home
{
	public class DmWeeklyChallengeScoreEntry : ElroFenGridItemEntry
	{
		private bool _hasData;
		public override bool HasData
		{
			get => _hasData;
			set => SetProperty(ref _hasData, value);
		}

		private long _scoreAchievedAtUtcTicks;
		public long ScoreAchievedAtUtcTicks
		{
			get => _scoreAchievedAtUtcTicks;
			set => SetProperty(ref _scoreAchievedAtUtcTicks, value);
		}

		private string _managerName;
		public string ManagerName
		{
			get => _managerName;
			set => SetProperty(ref _managerName, value);
		}

		private Color _managerNameColor;
		public Color ManagerNameColor
		{
			get => _managerNameColor;
			set => SetProperty(ref _managerNameColor, value);
		}

		private string _spanPremiumText;
		public string SpanPremiumText
		{
			get => _spanPremiumText;
			set => SetProperty(ref _spanPremiumText, value);
		}

		private string _divisionText;
		public string DivisionText
		{
			get => _divisionText;
			set => SetProperty(ref _divisionText, value);
		}

		private string _teamName;
		public string TeamName
		{
			get => _teamName;
			set => SetProperty(ref _teamName, value);
		}

		private string _scoreAchievedAtText;
		public string ScoreAchievedAtText
		{
			get => _scoreAchievedAtText;
			set => SetProperty(ref _scoreAchievedAtText, value);
		}

		private string _metalRankImgSource;
		public string MetalRankImgSource
		{
			get => _metalRankImgSource;
			set => SetProperty(ref _metalRankImgSource, value);
		}

		private double _metalRankImgOpacity;
		public double MetalRankImgOpacity
		{
			get => _metalRankImgOpacity;
			set => SetProperty(ref _metalRankImgOpacity, value);
		}

		private string _scoreText;
		public string ScoreText
		{
			get => _scoreText;
			set => SetProperty(ref _scoreText, value);
		}
	}
}
