/*
 * Fluent helpers for building Xamarin.Forms layouts: adding and swapping children, filling an
 * ElroFenGrid cell by cell, fading views, attaching tap handlers and building a popup container.
 * The grid helpers share a cursor kept on the grid in CurrRowIdx and CurrColIdx. AddRow or
 * AddAirRow moves the cursor to a new row and resets the column; the cursor-based Add overloads
 * then place views left to right and advance the column by each view's span. Most methods return
 * the element they received, so calls can be chained.
 */
using System;
using System.Threading.Tasks;
using Sidelines.App.Domain;
using Sidelines.App.Domain.Controls;
using Xamarin.Forms;

namespace Sidelines.App.Extensions
{
    using static Sidelines.App.Service.AndroidHooks;

    public static class XamarinElementExtensions
    {
        /// <summary>
        /// At the default speed, fading from 0 to 1 takes about 20 opacity steps.
        /// </summary>
        const double FadingOpacityStepSize = 0.05;

        public static T NoAirVisiStyleContainer<T>(
            this T view)
            where T : View
        {
            // Marks the layout as headless for Xamarin's layout compression and returns the same
            // view for chaining.
            CompressedLayout.SetIsHeadless(view, true);
            return view;
        }

        public static StackLayout Add(
            this StackLayout stack,
            params View[] views)
        {
            // A null array and null entries are ignored; views are appended in argument order.
            foreach (var view in views ?? Array.Empty<View>())
            {
                if (view != null)
                    stack.Children.Add(view);
            }

            return stack;
        }

        public static void Insert(
            this StackLayout stack,
            int index,
            View view)
        {
            // Null views are ignored. The index goes straight to Children.Insert, so it has to lie
            // between 0 and Count.
            if (view != null)
                stack.Children.Insert(index, view);
        }

        public static StackLayout Clear(
            this StackLayout stack)
        {
            // A null stack is tolerated and returned as null.
            stack?.Children.Clear();
            return stack;
        }

        /// <summary>
        /// Sets the child/content view within the given StackLayout, regardless of which index was previously being used
        /// </summary>
        public static StackLayout SetContent(
            this StackLayout view,
            View content)
        {
            // A single existing child is replaced in place at index 0. Two or more children are
            // cleared first, so the content ends up as the only child.
            if (view.Children.Count > 1)
                view.Children.Clear();

            if (view.Children.None())
                view.Children.Add(content);
            else
                view.Children[0] = content;

            return view;
        }

        public static Frame SetContent(
            this Frame frame,
            View view)
        {
            frame.Content = view;
            return frame;
        }

        public static ElroFenGrid AddToPrevCell(
            this ElroFenGrid grid,
            View view,
            string viewId = null,
            int toColSpan = 1,
            int rowSpan = 1)
        {
            // Places the view in the column left of the cursor in the current row and leaves the
            // cursor unchanged. This layers the view onto the cell filled by the last
            // single-column Add.
            var currColIdx = grid.CurrColIdx;
            var currRowIdx = grid.CurrRowIdx;

            grid.Add(currRowIdx, currColIdx - 1, view, toColSpan, rowSpan, viewId);

            return grid;
        }

        public static ElroFenGrid AddToAllCells(
            this ElroFenGrid grid,
            View view)
        {
            // Starts at column 0 of the current row and spans every defined column; the cursor
            // does not move.
            grid.Add(grid.CurrRowIdx, 0, view, grid.ColumnDefinitions.Count);
            return grid;
        }

        public static ElroFenGrid Add(
            this ElroFenGrid grid,
            View view,
            string viewId = null,
            int colSpan = 1,
            int rowSpan = 1)
        {
            var currColIdx = grid.CurrColIdx;
            var currRowIdx = grid.CurrRowIdx;
            grid.Add(currRowIdx, currColIdx, view, colSpan, rowSpan, viewId);
            // The column advances by colSpan even when view is null, because the null check sits
            // inside the explicit-position Add.
            grid.CurrColIdx += colSpan;
            return grid;
        }

        public static ElroFenGrid Add(
            this ElroFenGrid grid,
            View view,
            int colSpan)
        {
            var currColIdx = grid.CurrColIdx;
            var currRowIdx = grid.CurrRowIdx;
            grid.Add(currRowIdx, currColIdx, view, colSpan);
            // Cursor handling is the same as in the overload above, without a view id or row span.
            grid.CurrColIdx += colSpan;
            return grid;
        }

        public static ElroFenGrid Add(
            this ElroFenGrid grid,
            int rowNum0,
            int colNum0,
            View view,
            int colSpan = 1,
            int rowSpan = 1,
            string viewId = null)
        {
            // Null views are skipped, so chained calls with optional views need no null checks.
            if (view == null)
                return grid;

            // Children.Add takes the column before the row, the reverse of this method's parameter
            // order.
            grid.Children.Add(view, colNum0, rowNum0);

            // A span of 1 is the grid default, so only larger spans are set.
            if (colSpan > 1)
                Grid.SetColumnSpan(view, colSpan);

            if (rowSpan > 1)
                Grid.SetRowSpan(view, rowSpan);

            if (viewId != null)
                view.AutomationId = viewId;

            return grid;
        }

        public static ElroFenGrid AddRow(
            this ElroFenGrid grid,
            GridLength? height = null)
        {
            // Defaults to an Auto-height row. The cursor then moves down one row and back to
            // column 0 for the Add calls that follow.
            grid.RowDefinitions.Add(new()
            {
                Height = height ?? GridLength.Auto,
            });

            grid.CurrRowIdx++;
            grid.CurrColIdx = 0;
            return grid;
        }

        public static ElroFenGrid AddAirRow(
            this ElroFenGrid grid,
            int height)
        {
            // The int converts implicitly to an absolute GridLength of that many units, which
            // gives a fixed-height spacer row.
            grid.RowDefinitions.Add(new()
            {
                Height = height,
            });

            grid.CurrRowIdx++;
            grid.CurrColIdx = 0;
            return grid;
        }

        public static ElroFenGrid AddRowWithSingleView(
            this ElroFenGrid grid,
            View view)
        {
            // AddRow runs first, so the view lands in the new row and spans every column.
            grid.AddRow();
            grid.Add(grid.CurrRowIdx, 0, view, grid.ColumnDefinitions.Count);
            return grid;
        }

        public static async Task FadeIn(
            this View element,
            double fadeSpeedMp = 1)
        {
            // A view that is already fully opaque is left alone.
            if (element.Opacity > 0.999)
                return;

            var stepSize = FadingOpacityStepSize * fadeSpeedMp;
            var opac = element.Opacity;
            // Raises the opacity from its current value by 0.05 × fadeSpeedMp per step, pausing 1
            // ms each time. Starting from 0, that is about 20 steps at speed 1 and about 10 at
            // speed 2.
            while (opac < 1)
            {
                element.Opacity = opac;
                await Task.Delay(1);
                opac += stepSize;
            }

            // Setting exactly 1 corrects the last step, which can stop short of 1.
            element.Opacity = 1;
        }

        public static async Task FadeOut(
            this View element,
            double fadeSpeedMp = 1,
            double targetOpacityMp = 0)
        {
            // The check runs before the target is clamped, so an out-of-range target only matters
            // once the view is more opaque than it.
            if (element.Opacity <= targetOpacityMp)
                return;

            targetOpacityMp = targetOpacityMp.AtLeast(0).AtMost(1);

            var stepSize = FadingOpacityStepSize * fadeSpeedMp;
            // Starts at the current opacity capped at 1 and steps down toward the clamped target,
            // then sets the target exactly.
            var opac = element.Opacity.AtMost(1);
            while (opac > targetOpacityMp)
            {
                element.Opacity = opac;
                await Task.Delay(1);
                opac -= stepSize;
            }

            element.Opacity = targetOpacityMp;
        }

        public static Label MakeClickable(this Label element, Action onClickAction)
        {
            // ElroFenLink is also a Label, so it can land in this overload. That only raises a
            // debug notice, and the handler is still attached.
            if (element is ElroFenLink)
                App.Toolkit.NotifyDebug("Label version of MakeClickable triggered for ElroFenLink", 1.5);

            // Every call adds another recognizer, so calling MakeClickable twice runs the action
            // twice per tap.
            element.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    // The vibration request comes before the action in every MakeClickable
                    // overload.
                    App.Toolkit.VibrateRequestReceived();
                    onClickAction();
                })
            });
            return element;
        }

        public static ElroFenGrid MakeClickable(this ElroFenGrid element, Action onClickAction)
        {
            element.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    App.Toolkit.VibrateRequestReceived();
                    onClickAction();
                })
            });
            return element;
        }

        public static Span MakeClickable(this Span element, Action onClickAction)
        {
            element.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    App.Toolkit.VibrateRequestReceived();
                    onClickAction();
                })
            });
            return element;
        }

        public static Frame MakeClickable(this Frame element, Action onClickAction)
        {
            element.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    App.Toolkit.VibrateRequestReceived();
                    onClickAction();
                })
            });
            return element;
        }

        public static BoxView MakeClickable(this BoxView element, Action onClickAction)
        {
            element.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    App.Toolkit.VibrateRequestReceived();
                    onClickAction();
                })
            });
            return element;
        }

        public static IconView MakeClickable(this IconView element, Action onClickAction)
        {
            element.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    App.Toolkit.VibrateRequestReceived();
                    onClickAction();
                })
            });
            return element;
        }

        public static T MakeClickable<T>(this T element, Action onClickAction)
            where T : Layout<View>
        {
            element.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    App.Toolkit.VibrateRequestReceived();
                    onClickAction();
                })
            });
            return element;
        }

        public static Task ScrollToStart(
            this ScrollView scrollView,
            bool smoothly = false)
        {
            // Scrolls so the start edge of Content is shown. Animation is off unless smoothly is
            // true.
            return scrollView.ScrollToAsync(
                element: scrollView.Content,
                position: ScrollToPosition.Start,
                animated: smoothly);
        }

        public static Task ScrollToEnd(
            this ScrollView scrollView,
            bool smoothly = false)
        {
            // Scrolls to the end edge of Content, with the same animation rule.
            return scrollView.ScrollToAsync(
                element: scrollView.Content,
                position: ScrollToPosition.End,
                animated: smoothly);
        }

        public static StackLayout BuildPopupContainer()
        {
            // Builds a vertical stack with no spacing on a translucent black background.
            return new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 0,
            }
            .HorizFillExp()
            .VertiFill()
            .BgColor(Color.FromHex("#55000000"))
            .Margin(8)
            .ExtraAir(bottom: 5);
        }

        public static StackLayout ToPopup(
            this View view)
        {
            // Wraps the view as the only child of a new popup container.
            return BuildPopupContainer().SetContent(view);
        }
    }
}
