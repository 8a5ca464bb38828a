/*
 * Draws a horizontal progress bar as two BoxViews in one grid cell. The filled box is aligned to
 * the start and the background box to the end. SetProgress sizes the filled box to the percentage
 * and the background box to the remainder, both through Toolkit.WidthAsPercent, and records the
 * value in CurrentProgress. Bindings to CustomProgressProperty call SetProgress through
 * CustomProgressChanged.
 */
using Sidelines.App.Extensions;
using Sidelines.App.Service;
using System;
using Xamarin.Forms;

namespace Sidelines.App.Domain.Controls
{
    public class ElroFenProgress : ElroFenGrid
    {
        public App App => AndroidHooks.App;
        private Toolkit Toolkit => App.Toolkit;
        private readonly BoxView _mainBox;
        private readonly BoxView _bgBox;

        public double CurrentProgress { get; private set; }
        /// <summary>
        /// An auto-property kept apart from CustomProgressProperty. Bound values go through
        /// CustomProgressChanged to SetProgress instead.
        /// </summary>
        public double CustomProgress { get; set; }

        #region  Bindable Properties to redraw the progress

        public static readonly BindableProperty CustomProgressProperty = BindableProperty.Create(
            "CustomProgress",
            typeof(double),
            typeof(ElroFenProgress),
            0.0,
            BindingMode.OneWay,
            propertyChanged: CustomProgressChanged);

        private static void CustomProgressChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            if (bindable is ElroFenProgress view)
            {
                view.SetProgress((double)newvalue);
            }
        }

        #endregion

        public ElroFenProgress(Color progressColor, double height, Color? bgColorGray = null)
        {
            // create child boxes
            _mainBox = new BoxView().BgColor(progressColor).HorizFillExp();
            _mainBox.HeightRequest = height;
            _mainBox.HorizontalOptions = LayoutOptions.Start;
            _bgBox = new BoxView();
            // Passing Transparent leaves the background box without a color. Passing null is not
            // equal to Transparent, so it falls back to dark gray.
            if (bgColorGray != Color.Transparent)
                _bgBox.BgColor(bgColorGray ?? Styling.ColorDarkGray);
            _bgBox.HorizFillExp();
            _bgBox.HeightRequest = height;
            _bgBox.HorizontalOptions = LayoutOptions.End;
            
            // set self defaults
            HorizontalOptions = LayoutOptions.FillAndExpand;
            Margin = 0;
            Padding = 0;
            
            // set grid defaults
            ColumnSpacing = 0;
            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            
            // add boxes to grid
            Children.Add(_mainBox, 0, 0);
            Children.Add(_bgBox, 0, 0);
            
            // initialize
            SetProgress(0);
        }

        public ElroFenProgress SetProgress(double percent)
        {
            // edge cases for invalid
            if (percent.Equals(double.NaN))
            {
                percent = 0;
            }
            else
            {
                // Clamps the value to the range 0 to 100. For example, 130 becomes 100 and -5
                // becomes 0.
                percent = Math.Max(0, Math.Min(100, percent));
            }
            
            // The two widths add up to 100 percent. For example, 30 gives the filled box 30 and
            // the background box 70.
            _mainBox.WidthRequest = Toolkit.WidthAsPercent(percent);
            _bgBox.WidthRequest = Toolkit.WidthAsPercent(100 - percent);
            CurrentProgress = percent;
            return this;
        }
    }
}
