using System;
using System.Windows.Controls;

namespace USHistoryFlashcards
{
    /// <summary>
    /// Event arguments for DoubleClickDataGrid.RowClicked and RowDoubleClick.
    /// </summary>
    public class DataGridRowClickedArgs : EventArgs
    {
        public DataGridRowClickedArgs(DataGridRow row)
        {
            Row = row;
        }

        /// <summary>
        /// The row that was clicked.
        /// </summary>
        public DataGridRow Row { get; private set; }
    }
}
