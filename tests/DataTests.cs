/*
 * Checks that exDataView.CellValue reads a cell by column position or by column name. It also
 * checks that an exDataObject built without a database link answers calls with a fixed message or
 * the literal null instead of failing.
 */
using System;
using System.Data;
using Xunit;
using Zentenor.ExLib.Data;
using Zentenor.ExLib.Database;

public class DataViewTests
{
	[Fact]
	public void CellValueByIndexAndName()
	{
		DataTable table = new DataTable();
		table.Columns.Add("name", typeof(string));
		table.Columns.Add("age", typeof(int));
		table.Rows.Add("张三", 30);
		// The second row holds database nulls, so reading it by name or by position yields an
		// empty string.
		table.Rows.Add(null, null);
		DataView dv = new DataView(table);

		Assert.Equal("张三", exDataView.CellValue(ref dv, 0, 0));
		// The name matches regardless of case, and the integer cell comes back as its text form.
		Assert.Equal("30", exDataView.CellValue(ref dv, 0, "AGE"));
		Assert.Equal("", exDataView.CellValue(ref dv, 1, "name"));
		Assert.Equal("", exDataView.CellValue(ref dv, 1, 1));
	}
}

public class DataObjectWithoutLinkTests
{
	[Fact]
	public void EveryCallSaysThatNoLinkIsSet()
	{
		exDataObject obj = new exDataObject(null);
		DataView dv = new DataView();
		Assert.Equal("没有设置数据库对象", obj.OpenDatabase());
		Assert.Equal("没有设置数据库对象", obj.Query("select 1", ref dv));
		Assert.Equal("没有设置数据库对象", obj.Error);
		Assert.Equal("null", obj.ConvertString("x"));
		Assert.Equal("null", obj.ConvertDate(DateTime.Now));
	}
}
