using System.Collections.Generic;
using System.Windows.Media;

namespace USHistoryFlashcards
{
    /// <summary>
    /// The solid colour brushes that BrushPickerDropDown offers before any custom colour.
    /// </summary>
    public static class StockSolidBrushes
    {
        /// <summary>
        /// Gets a new list of the stock brushes, so each picker owns its entries.
        /// </summary>
        public static IEnumerable<SolidColorBrush> Brushes
        {
            get
            {
                return new List<SolidColorBrush>
                {
                    new SolidColorBrush(Colors.Black),
                    new SolidColorBrush(Colors.DarkGray),
                    new SolidColorBrush(Colors.Gray),
                    new SolidColorBrush(Colors.LightGray),
                    new SolidColorBrush(Colors.White),
                    new SolidColorBrush(Colors.Red),
                    new SolidColorBrush(Colors.Orange),
                    new SolidColorBrush(Colors.Yellow),
                    new SolidColorBrush(Colors.Green),
                    new SolidColorBrush(Colors.Cyan),
                    new SolidColorBrush(Colors.Blue),
                    new SolidColorBrush(Colors.Purple),
                    new SolidColorBrush(Colors.Magenta),
                    new SolidColorBrush(Colors.Brown)
                };
            }
        }
    }
}
