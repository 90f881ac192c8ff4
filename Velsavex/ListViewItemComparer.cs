using System;
using System.Collections;
using System.Windows.Forms;

namespace Velsavex
{
	/// <summary>
	/// Sorts the rows of a ListView by the text of one column. A row still being filled (Mono
	/// sorts each row as it is added) counts as empty in the columns it doesn't have yet.
	/// </summary>
	public class ListViewItemComparer : IComparer
	{
		private int column;

		public ListViewItemComparer(int column)
		{
			this.column = column;
		}

		public int Compare(object x, object y)
		{
			return String.Compare(ColumnText((ListViewItem)x), ColumnText((ListViewItem)y));
		}

		private string ColumnText(ListViewItem item)
		{
			return column < item.SubItems.Count ? item.SubItems[column].Text : "";
		}
	}
}
