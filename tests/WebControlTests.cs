/*
 * Renders web controls to strings and checks their markup and state. It covers paging and
 * record-count text in exDataGrid, the script call and view state of exDatePicker, the style class
 * of exRadioButton and the base type of TreeNodeMenu.
 */
using System.Data;
using System.IO;
using System.Web.UI;
using Xunit;
using Zentenor.ExLib.Data;
using Zentenor.ExLib.WebControl;

public class WebControlTests
{
	/// <summary>
	/// Writing through an HtmlTextWriter over a StringWriter returns the markup as a string without
	/// needing a page.
	/// </summary>
	static string Render(Control control)
	{
		StringWriter writer = new StringWriter();
		control.RenderControl(new HtmlTextWriter(writer));
		return writer.ToString();
	}

	static DataView Rows(int iCount)
	{
		DataTable table = new DataTable();
		table.Columns.Add("name");
		for(int i = 0; i < iCount; i++) table.Rows.Add("row" + i);
		return new DataView(table);
	}

	[Fact]
	public void DataGridKeepsPageIndexAndClampsItToTheLastPage()
	{
		exDataGrid grid = new exDataGrid();
		grid.AllowPaging = true;
		grid.PageSize = 2;
		DataView dv = Rows(5);
		grid.exDataBind(ref dv);
		// With 5 rows at 2 per page, pages 0 to 2 exist, so index 2 survives the rebind. With 3
		// rows only pages 0 and 1 remain, and the index drops to the last page, 1.
		grid.CurrentPageIndex = 2;
		grid.exDataBind(ref dv);
		Assert.Equal(2, grid.CurrentPageIndex);
		Assert.Equal("共 5 条数据记录", grid.exCountDescript());

		dv = Rows(3);
		grid.exDataBind(ref dv);
		Assert.Equal(1, grid.CurrentPageIndex);
		Assert.Contains("class=\"STDGRID\"", Render(grid));

		dv = Rows(0);
		grid.exDataBind(ref dv);
		Assert.Equal("没有数据记录", grid.exCountDescript());
		// exIconURL wraps an image with the given alt text in a link to the given address.
		Assert.Equal("<A HREF='edit.aspx?id=1'><IMG ALT='编辑' SRC='edit.gif'></A>", grid.exIconURL("编辑", "edit.gif", "edit.aspx?id=1"));
	}

	class DatePicker : exDatePicker
	{
		/// <summary>
		/// Exposes the protected view-state methods so the test can carry state from one picker to
		/// another.
		/// </summary>
		public object Save() { return SaveViewState(); }
		public void Load(object state) { LoadViewState(state); }
	}

	[Fact]
	public void DatePickerOpensTheSelectorForItsInput()
	{
		DatePicker picker = new DatePicker();
		// Surrounding spaces are trimmed before the name goes into the onClick script and into
		// view state; a null name renders nothing.
		picker.ControlName = " txtBirthday ";
		Assert.Contains("onClick=\"ZentenorShowDateSelector('txtBirthday',event);this.blur();\"", Render(picker));

		DatePicker after = new DatePicker();
		after.Load(picker.Save());
		Assert.Equal("txtBirthday", after.ControlName);

		picker.ControlName = null;
		Assert.Equal("", Render(picker));
	}

	[Fact]
	public void RadioButtonAndTreeNodeMenu()
	{
		exRadioButton radio = new exRadioButton();
		radio.ID = "rbMale";
		radio.Text = "男";
		Assert.Contains("class=\"STDRADIOBUTTON\"", Render(radio));

		TreeNodeMenu node = new TreeNodeMenu();
		node.str_dir = "/admin/";
		Assert.IsAssignableFrom<Microsoft.Web.UI.WebControls.TreeNode>(node);
	}
}
