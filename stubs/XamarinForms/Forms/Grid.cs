// Stand-in for Xamarin.Forms' Grid (not served here): children with their row/column attached values; no measuring.
using System.Collections.Generic;

namespace Xamarin.Forms
{
    public sealed class RowDefinition
    {
        public GridLength Height { get; set; }
    }

    public sealed class ColumnDefinition
    {
        public GridLength Width { get; set; }
    }

    public class Grid : Layout<View>
    {
        public static readonly BindableProperty RowProperty = BindableProperty.Create<Grid, int>("Row");
        public static readonly BindableProperty ColumnProperty = BindableProperty.Create<Grid, int>("Column");
        public static readonly BindableProperty RowSpanProperty = BindableProperty.Create<Grid, int>("RowSpan", 1);
        public static readonly BindableProperty ColumnSpanProperty = BindableProperty.Create<Grid, int>("ColumnSpan", 1);
        public static readonly BindableProperty RowSpacingProperty = BindableProperty.Create<Grid, double>(nameof(RowSpacing), 6.0);
        public static readonly BindableProperty ColumnSpacingProperty = BindableProperty.Create<Grid, double>(nameof(ColumnSpacing), 6.0);

        public Grid() { Children = new GridList(base.Children); }

        public new IGridList<View> Children { get; }
        public IList<RowDefinition> RowDefinitions { get; } = new List<RowDefinition>();
        public IList<ColumnDefinition> ColumnDefinitions { get; } = new List<ColumnDefinition>();
        public double RowSpacing { get => (double)GetValue(RowSpacingProperty); set => SetValue(RowSpacingProperty, value); }
        public double ColumnSpacing { get => (double)GetValue(ColumnSpacingProperty); set => SetValue(ColumnSpacingProperty, value); }

        public static int GetRow(BindableObject view) => (int)view.GetValue(RowProperty);
        public static int GetColumn(BindableObject view) => (int)view.GetValue(ColumnProperty);
        public static int GetRowSpan(BindableObject view) => (int)view.GetValue(RowSpanProperty);
        public static int GetColumnSpan(BindableObject view) => (int)view.GetValue(ColumnSpanProperty);
        public static void SetRow(BindableObject view, int value) => view.SetValue(RowProperty, value);
        public static void SetColumn(BindableObject view, int value) => view.SetValue(ColumnProperty, value);
        public static void SetRowSpan(BindableObject view, int value) => view.SetValue(RowSpanProperty, value);
        public static void SetColumnSpan(BindableObject view, int value) => view.SetValue(ColumnSpanProperty, value);

        public interface IGridList<T> : IList<T> where T : View
        {
            void Add(View view, int left, int top);
        }

        private sealed class GridList : System.Collections.ObjectModel.Collection<View>, IGridList<View>
        {
            public GridList(IList<View> inner) : base(inner) { }

            /// <summary>
            /// A negative left or top is stored as given, and any RowSpan or ColumnSpan already set
            /// is kept. Xamarin.Forms throws ArgumentOutOfRangeException for a negative position
            /// and resets both spans to 1.
            /// </summary>
            public void Add(View view, int left, int top)
            {
                SetColumn(view, left);
                SetRow(view, top);
                Add(view);
            }
        }
    }
}
