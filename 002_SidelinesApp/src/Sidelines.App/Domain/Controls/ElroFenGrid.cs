/*
 * Grid with no row or column spacing that fills horizontally and tracks a current column index,
 * starting at 0, and a current row index, starting at -1.
 */
using Xamarin.Forms;

namespace Sidelines.App.Domain.Controls
{
    public class ElroFenGrid : Grid
    {
        public int CurrColIdx { get; set; }
        public int CurrRowIdx { get; set; } = -1;

        public ElroFenGrid()
        {
            ColumnSpacing = 0;
            RowSpacing = 0;
            HorizontalOptions = LayoutOptions.FillAndExpand;
        }
    }
}
