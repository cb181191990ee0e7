using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace USHistoryFlashcards
{
    /// <summary>
    /// A DataGrid that reports a click and a double click on one of its rows.
    /// </summary>
    public class DoubleClickDataGrid : DataGrid
    {
        #region Events
        /// <summary>
        /// Raised on a single click on a row, after the grid has selected it.
        /// </summary>
        public event EventHandler<DataGridRowClickedArgs> RowClicked;

        /// <summary>
        /// Raised on the second click of a double click on a row.
        /// </summary>
        public event EventHandler<DataGridRowClickedArgs> RowDoubleClick;
        #endregion

        #region Constructor
        public DoubleClickDataGrid()
        {
            // The cells mark the button press as handled once they have selected the row, so the
            // handler asks for handled events too.
            AddHandler(UIElement.MouseLeftButtonDownEvent, new MouseButtonEventHandler(DoubleClickDataGrid_MouseLeftButtonDown), true);
        }
        #endregion

        private void DoubleClickDataGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DependencyObject element = e.OriginalSource as DependencyObject;

            // Walk up from the clicked element to its row; clicks outside the rows are ignored.
            while (element != null && !(element is DataGridRow))
            {
                element = VisualTreeHelper.GetParent(element);
            }

            DataGridRow row = element as DataGridRow;

            if (row == null)
            {
                return;
            }

            if (e.ClickCount == 2)
            {
                if (RowDoubleClick != null)
                {
                    RowDoubleClick(this, new DataGridRowClickedArgs(row));
                }
            }
            else if (e.ClickCount == 1)
            {
                if (RowClicked != null)
                {
                    RowClicked(this, new DataGridRowClickedArgs(row));
                }
            }
        }
    }
}
