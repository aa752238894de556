/*
 * A DataGrid that applies CssStyle classes when it is constructed and rebinds while keeping the
 * page index in range. It also builds the record-count text and icon-link markup.
 */
namespace Zentenor.ExLib.WebControl
{
	using System.Data;
	using System.Web.UI.WebControls;

	public class exDataGrid : DataGrid
	{
		public exDataGrid()
		{
			CssClass = CssStyle.DataGridStyle;
			ItemStyle.CssClass = CssStyle.DataGridItemStyle;
			AlternatingItemStyle.CssClass = CssStyle.DataGridAItemStyle;
			SelectedItemStyle.CssClass = CssStyle.DataGridSItemStyle;
			PagerStyle.CssClass = CssStyle.DataGridPagerStyle;
			HeaderStyle.CssClass = CssStyle.DataGridHeaderStyle;
		}

		public void exDataBind(ref DataView dvData)
		{
			int beforeIndex = CurrentPageIndex;

			// Binding first on page 0 avoids an invalid page index when the new data has fewer
			// pages. The saved index is then clamped and bound again, e.g. index 4 with 3 pages
			// becomes 2.
			CurrentPageIndex = 0;

			this.DataSource = dvData;
			this.DataBind();

			if(beforeIndex > 0)
			{
				if(beforeIndex >= PageCount)
				{
					CurrentPageIndex = (PageCount - 1);
				}
				else
				{
					CurrentPageIndex = beforeIndex;
				}

				this.DataBind();
			}
		}

		public string exCountDescript()
		{
			// Counts all DataView rows when bound to a DataView, and otherwise only the rows on
			// the current page. With no items on the page it returns the no-records text.
			if(Items.Count > 0) return "共 " + (DataSource is DataView ? ((DataView)DataSource).Count : Items.Count) + " 条数据记录";

			return "没有数据记录";
		}

		public string exIconURL(string strALT, string strIcon, string strURL)
		{
			return "<A HREF='" + strURL + "'><IMG ALT='" + strALT + "' SRC='" + strIcon + "'></A>";
		}
	}
}
