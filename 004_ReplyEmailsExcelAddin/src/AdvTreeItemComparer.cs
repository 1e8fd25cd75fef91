using System;
using System.Collections;
using System.Windows.Forms;

using DevComponents.AdvTree;
using DevComponents.DotNetBar;

namespace ReplyEmailsExcelAddin
{
	/// <summary>
	/// Orders AdvTree nodes by the TagString of cell col, in ascending or descending order.
	/// </summary>
	internal class AdvTreeItemComparer : IComparer 
	{
		public SortOrder order = SortOrder.Ascending;
		public bool ascending = false;
		private Utils.ColumnType type;
		int col;
		private readonly DateTime now = DateTime.Now;
		public AdvTreeItemComparer()
		{
			col = 0;
		}
		public AdvTreeItemComparer(int column, bool sortAscending, Utils.ColumnType columnType)
		{
			col = column;
			ascending = sortAscending;
			type = columnType;
		}

        public int Compare(object x, object y)
        {
            string string_x = ((Node)x).Cells[col].TagString;
            string string_y = ((Node)y).Cells[col].TagString;

            // Equal dates give 0 in either direction.
            if (type == Utils.ColumnType.DateTime)
            {
                DateTime dateTime_x = GetDate(string_x);
                DateTime dateTime_y = GetDate(string_y);
                if (ascending)
                {
                    return DateTime.Compare(dateTime_x, dateTime_y);
                }
                return DateTime.Compare(dateTime_y, dateTime_x);
            }

            if (ascending)
            {
                // Case-insensitive comparison under the current culture.
                return String.Compare(string_x, string_y, true);
            }
            else
            {
                return String.Compare(string_y, string_x, true);
            }
        }

        private DateTime GetDate(string value)
        {
            // Empty or unparsable text becomes the time the comparer was made, the same for every
            // such node, so they sort with the newest dates.
            DateTime dateTime = now;
            if(value!= null && value.Length>0)
            {
                try
                {
                    dateTime = Convert.ToDateTime(value);
                }
                catch
                {
                }
            }
            return dateTime;
        }
 	}
}
