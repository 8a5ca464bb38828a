/*
 * Holds one display row of the pub widget: a short name, its color and a formatted chat text, each
 * raising change notification. DmPubWidgetEntries fills these and clears HasData on rows it has no
 * entry for.
 */
using Sidelines.App.DisplayManager.Base;
using Xamarin.Forms;

namespace Sidelines.App.DisplayManager.Home
{
	public class DmPubWidgetEntry : ElroFenGridItemEntry
	{
		private string _name;
		public string Name
		{
			get => _name;
			set => SetProperty(ref _name, value);
		}

		private Color _color;
		public Color Color
		{
			get => _color;
			set => SetProperty(ref _color, value);
		}

		private FormattedString _text;
		public FormattedString Text
		{
			get => _text;
			set => SetProperty(ref _text, value);
		}

		private bool _hasData;

		public override bool HasData
		{
			get => _hasData;
			set => SetProperty(ref _hasData, value);
		}
	}
}
