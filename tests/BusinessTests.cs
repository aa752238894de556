/*
 * Runs the WebShop data objects as a caller would, against Stubs.TdsServer serving a fresh SQLite
 * file for each test instance. The constructor starts the server, points the shared factory at it
 * as SQL Server and loads SQLServer.sql, and Dispose stops the server and deletes the file. One
 * theory also drives the Oracle link over a second SQLite file, and page permissions are inserted
 * directly through SqlClient. The asserts fix the library's conventions: "" means success, and
 * lookups that find nothing give "".
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using Xunit;
using Zentenor.ExLib.Data;
using Zentenor.ExLib.Database;
using WebShop.Business.SysDataObject;
using WebShop.Business.SysPubObject;

// WebShopBusiness's data objects as a caller uses them: DataObjectFactory.SetConfig, then Create_Sys_*
public class BusinessTests : IDisposable
{
	/// <summary>
	/// A GUID name per instance, and xUnit makes one instance per test, so no two tests share a
	/// database file.
	/// </summary>
	string _strFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".db");
	Stubs.TdsServer _Server;
	DataObjectFactory _Factory = new DataObjectFactory();

	public BusinessTests()
	{
		// Port 0 lets the system pick a free port, and Port then reads the one actually bound,
		// which SetConfig gets in the "host,port" form.
		_Server = new Stubs.TdsServer(_strFile, 0);
		_Server.Start();
		_Factory.SetConfig("SQLSERVER", "127.0.0.1," + _Server.Port, "WebShop", "sa", "secret");
		LoadSchema(_Factory.Create_Sys_CSysUser(), "SQLServer.sql");
	}

	public void Dispose()
	{
		// Stopping the listener ends the accept loop, and sessions still open run on background
		// threads, so they do not keep the test host alive.
		_Server.Stop();
		File.Delete(_strFile);
	}

	static void LoadSchema(exDataObject obj, string strFile)
	{
		// OpenDatabase has to succeed before Execute, and every statement must return "", so any
		// schema error fails the constructor and with it the test.
		Assert.Equal("", obj.OpenDatabase());
		foreach(string strStatement in File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sql", strFile)).Split(';'))
		{
			if(strStatement.Trim() != "") Assert.Equal("", obj.Execute(strStatement));
		}
	}

	/// <summary>
	/// Uses a separate SqlClient connection with no transaction, so each insert commits at once and
	/// becomes visible to the data objects' own connections; the string flags travel as nvarchar
	/// parameters.
	/// </summary>
	void Grant(string strPageID, string strRoleID, string strVisit, string strEdit, string strCheck)
	{
		using(SqlConnection conn = new SqlConnection("Data Source=127.0.0.1," + _Server.Port + ";Initial Catalog=WebShop;User ID=sa;Password=secret"))
		{
			conn.Open();
			SqlCommand cmd = new SqlCommand("insert into TSysRolePers (Pageid, roleid, canvisit, canedit, cancheck) values (@page, @role, @visit, @edit, @check)", conn);
			cmd.Parameters.AddWithValue("@page", strPageID);
			cmd.Parameters.AddWithValue("@role", strRoleID);
			cmd.Parameters.AddWithValue("@visit", strVisit);
			cmd.Parameters.AddWithValue("@edit", strEdit);
			cmd.Parameters.AddWithValue("@check", strCheck);
			cmd.ExecuteNonQuery();
		}
	}

	[Theory]
	[InlineData("SQLSERVER")]
	[InlineData("ORACLE")]
	public void FactoryGivesWorkingObjectsOnItsLink(string strType)
	{
		DataObjectFactory factory = new DataObjectFactory();
		// The SQL Server case reuses the fixture's factory with its schema already loaded; the
		// Oracle case builds its own factory, whose second SetConfig argument names another SQLite
		// file, and loads Oracle.sql itself.
		if(strType == "SQLSERVER") factory = _Factory;
		else factory.SetConfig("ORACLE", _strFile + ".ora", "", "scott", "tiger");
		Assert.IsType(strType == "ORACLE" ? typeof(exOracle) : typeof(exSQLServer), factory.CreateWebShopDBLink());
		if(strType == "ORACLE") LoadSchema(factory.Create_Sys_CSysUser(), "Oracle.sql");

		CSysUser users = factory.Create_Sys_CSysUser();
		Assert.Equal("", users.OpenDatabase());
		Assert.Equal("", users.Insert("1001", "张三", "2020-01-01", "男", "1990-05-06", "010-1234", "北京", "13800000000", "z@x.cn", ""));
		// checkRecord returns the user's name on a match, and 1234 works although it was never
		// set, so new users must start with that password.
		Assert.Equal("张三", users.checkRecord("1001", "1234"));
		CSysEvent events = factory.Create_Sys_CSysEvent();
		Assert.Equal("", events.OpenDatabase());
		Assert.Equal("", events.Insert("10", "用户管理", "1001", "2026-12-13 09:00:00", "2026-12-13 09:05:00", "pc1"));
		DataView dv = new DataView();
		Assert.Equal("", events.getRecordbyPageID("10", ref dv));
		// Timeout was passed as text and must come back as a DateTime of the same instant on
		// either link.
		Assert.Equal(new DateTime(2026, 12, 13, 9, 5, 0), (DateTime)dv[0]["Timeout"]);
		// Deleted here because Dispose removes only the main file.
		File.Delete(_strFile + ".ora");

		// An unknown type gives no link, and an object from that factory answers Insert with the
		// 没有设置数据库对象 message instead of throwing.
		factory.SetConfig("DB2", "", "", "", "");
		Assert.Null(factory.CreateWebShopDBLink());
		Assert.Equal("没有设置数据库对象", factory.Create_Sys_CSysRole().Insert("1", "管理员"));
	}

	[Fact]
	public void UsersAreAddedCheckedChangedAndDeleted()
	{
		CSysUser users = _Factory.Create_Sys_CSysUser();
		Assert.Equal("", users.Insert("1001", "张三", "2020-01-01", "男", "1990-05-06", "010-1234", "北京", "13800000000", "z@x.cn", "新员工"));
		// The duplicate id still returns "" but must not add a row: getRecord finds one row and
		// the name stays 张三.
		Assert.Equal("", users.Insert("1001", "李四", "2020-01-01", "男", "1990-05-06", "", "", "", "", ""));
		DataView dv = new DataView();
		Assert.Equal("", users.getRecord("1001", ref dv));
		Assert.Equal(1, dv.Count);
		Assert.Equal("张三", users.getNamebyID("1001"));
		// A wrong password gives "", not an error message.
		Assert.Equal("", users.checkRecord("1001", "wrong"));

		// The eleventh argument becomes the new password, as the next check shows.
		Assert.Equal("", users.Update("1001", "张三丰", "2020-01-01", "男", "1990-05-06", "", "", "", "", "", "secret", "0"));
		Assert.Equal("张三丰", users.checkRecord("1001", "secret"));
		// UpdatePassword takes the row's id column, not the user code 1001; dv still holds the row
		// read before the Update.
		Assert.Equal("", users.UpdatePassword(exDataView.CellValue(ref dv, 0, "id"), "changed"));
		Assert.Equal("张三丰", users.checkRecord("1001", "changed"));
		// ResetPassword brings the password back to 1234.
		Assert.Equal("", users.ResetPassword("1001"));
		Assert.Equal("张三丰", users.checkRecord("1001", "1234"));
		Assert.Equal("", users.Delete("1001"));
		Assert.Equal("", users.getNamebyID("1001"));
	}

	[Fact]
	public void UserRightsComeFromTheRolesPagePermissions()
	{
		// Setup results are not asserted; the rights checked below depend on all of them.
		_Factory.Create_Sys_CSysUser().Insert("1001", "张三", "2020-01-01", "男", "1990-05-06", "", "", "", "", "");
		_Factory.Create_Sys_CSysRole().Insert("1", "管理员");
		_Factory.Create_Sys_CSysRoleUser().Insert("1001", "1");
		_Factory.Create_Sys_CSysResource().Insert("10", "用户管理", "user.aspx", "0", "");
		_Factory.Create_Sys_CSysResource().Insert("11", "参数管理", "parm.aspx", "0", "");
		// Role 1 gets visit 1, edit 0 and check 1 on page 10, so visible, edit and check come out
		// true, false, true; page 11 has no grant and an empty user has no role, so every flag is
		// false there.
		Grant("10", "1", "1", "0", "1");

		CSysUser users = _Factory.Create_Sys_CSysUser();
		GlobalParm.USERRIGHT right = users.getUserSourceRight("1001", "10");
		Assert.True(right.visible);
		Assert.False(right.edit);
		Assert.True(right.check);
		right = users.getUserSourceRight("1001", "11");
		Assert.False(right.visible || right.edit || right.check);
		right = users.getUserSourceRight("", "10");
		Assert.False(right.visible || right.edit || right.check);
	}

	[Fact]
	public void RolesAreAddedFoundRenamedAndDeleted()
	{
		CSysRole roles = _Factory.Create_Sys_CSysRole();
		Assert.Equal("", roles.Insert("1", "管理员"));
		Assert.Equal("1", roles.getIDByName("管理员"));
		Assert.Equal("", roles.Update("1", "系统管理员"));
		Assert.Equal("系统管理员", roles.getNamebyID("1"));
		DataView dv = new DataView();
		Assert.Equal("", roles.getRecord("1", ref dv));
		Assert.Equal(1, dv.Count);
		Assert.Equal("", roles.Delete("1"));
		Assert.Equal("", roles.getIDByName("系统管理员"));
	}

	[Fact]
	public void UsersAreAddedToRolesMovedAndRemoved()
	{
		CSysRoleUser roleUsers = _Factory.Create_Sys_CSysRoleUser();
		Assert.Equal("", roleUsers.Insert("1001", "1"));
		Assert.Equal("", roleUsers.Insert("1001", "1"));
		Assert.Equal("", roleUsers.Insert("1002", "2"));
		// getRecord takes the role and then the user, and returns the role id when the pair exists
		// or "" when it does not.
		Assert.Equal("1", roleUsers.getRecord("1", "1001"));
		// Update moves user 1001 from role 1 into role 2, so the role 1 pair is gone afterwards.
		Assert.Equal("", roleUsers.Update("1001", "2"));
		Assert.Equal("", roleUsers.getRecord("1", "1001"));
		DataView dv = new DataView();
		Assert.Equal("", roleUsers.getUserByRole("2", ref dv));
		Assert.Equal(2, dv.Count);
		// The same DataView is refilled through ref, so Count reflects only the latest query.
		Assert.Equal("", roleUsers.getUserByRole("1", ref dv));
		Assert.Equal(0, dv.Count);
		Assert.Equal("", roleUsers.Delete("1001", "2"));
		Assert.Equal("", roleUsers.getRecord("2", "1001"));
		Assert.Equal("2", roleUsers.getRecord("2", "1002"));
	}

	[Fact]
	public void PageVisitsAreLoggedListedFilteredAndDeleted()
	{
		CSysEvent events = _Factory.Create_Sys_CSysEvent();
		Assert.Equal("", events.Insert("10", "用户管理", "1001", "2026-12-13 09:00:00", "2026-12-13 09:05:00", "pc1"));
		Assert.Equal("", events.Insert("10", "用户管理", "1002", "2026-12-13 10:00:00", "2026-12-13 10:01:00", "pc2"));
		Assert.Equal("", events.Insert("11", "参数管理", "1001", "2026-12-13 11:00:00", "", "pc1"));
		DataView dv = new DataView();
		Assert.Equal("", events.getRecordbyPageName("用户管理", ref dv));
		Assert.Equal(2, dv.Count);
		// The filter methods' return values are ignored, and only the view they fill is checked.
		events.getFilterRecordByPageName("用户管理", ref dv, "ClientName='pc2'");
		Assert.Equal("1002", exDataView.CellValue(ref dv, 0, "Userid"));
		events.getFilterRecordByPageID("10", ref dv, "Userid='1001'");
		Assert.Equal(1, dv.Count);
		Assert.Equal("", events.getRecordbyPageID("11", ref dv));
		// Page 11's visit was inserted with an empty Timeout, which must read back empty.
		Assert.Equal("", exDataView.CellValue(ref dv, 0, "Timeout"));

		DataView dvEmpty = new DataView();
		// An empty page name or id is reported as an error, and the filter variants with an empty
		// key leave the view empty.
		Assert.NotEqual("", events.getRecordbyPageName("", ref dvEmpty));
		Assert.NotEqual("", events.getRecordbyPageID("", ref dvEmpty));
		events.getFilterRecordByPageName("", ref dvEmpty, "ClientName='pc2'");
		events.getFilterRecordByPageID("", ref dvEmpty, "ClientName='pc2'");
		Assert.Equal(0, dvEmpty.Count);

		// dv still holds page 11's row, so this deletes that visit by its FlowNo, and DeleteByID
		// then removes both visits to page 10.
		Assert.Equal("", events.Delete(exDataView.CellValue(ref dv, 0, "FlowNo")));
		Assert.Equal("", events.DeleteByID("10"));
		Assert.Equal("", events.getRecordbyPageName("用户管理", ref dv));
		Assert.Equal(0, dv.Count);
		Assert.Equal("", events.Insert("12", "日志", "1001", "2026-12-13 12:00:00", "", "pc1"));
		Assert.Equal("", events.DeleteByName("日志"));
		Assert.Equal("", events.getRecordbyPageID("12", ref dv));
		Assert.Equal(0, dv.Count);
	}

	[Fact]
	public void ParametersAreAddedLookedUpChangedAndDeleted()
	{
		CSysParm parms = _Factory.Create_Sys_CSysParm();
		Assert.Equal("", parms.Insert("SiteName", "示例商城", "string", "system", "1", "站点名称", ""));
		Assert.Equal("该参数已存在", parms.Insert("SiteName", "x", "", "", "", "", ""));
		// Insert takes no id, so the generated id is read back by name rather than assumed.
		string strID = parms.getIDByName("SiteName");
		Assert.Equal("SiteName", parms.getNamebyID(strID));
		Assert.Equal("示例商城", parms.getValuebyID(strID));
		DataView dv = new DataView();
		Assert.Equal("", parms.getRecordByName("SiteName", ref dv));
		Assert.Equal("站点名称", exDataView.CellValue(ref dv, 0, "ParmDescribe"));

		Assert.Equal("", parms.Update(strID, "SiteName", "新商城", "string", "system", "1", "站点名称", ""));
		Assert.Equal("新商城", parms.getValuebyName("SiteName"));
		// Updating an id that does not exist gives 记录不存在 rather than "".
		Assert.Equal("记录不存在", parms.Update("999", "X", "", "", "", "", "", ""));
		Assert.Equal("", parms.DeleteById(strID));
		// Reading a deleted id still returns "", with an empty view.
		Assert.Equal("", parms.getRecordByID(strID, ref dv));
		Assert.Equal(0, dv.Count);
		Assert.Equal("", parms.Insert("PageSize", "20", "int", "system", "0", "", ""));
		Assert.Equal("", parms.DeleteByName("PageSize"));
		Assert.Equal("", parms.getIDByName("PageSize"));
	}

	[Fact]
	public void PagesAreAddedLookedUpChangedAndDeleted()
	{
		CSysResource pages = _Factory.Create_Sys_CSysResource();
		// The fourth argument makes page 1 the parent of page 10, which getPageParent and
		// getDownResource read back later.
		Assert.Equal("", pages.Insert("1", "系统管理", "", "0", ""));
		Assert.Equal("", pages.Insert("10", "用户管理", "user.aspx", "1", ""));
		Assert.Equal("资源已存在", pages.Insert("10", "用户管理", "user.aspx", "1", ""));
		Assert.Equal("10", pages.getIDByName("用户管理"));
		Assert.Equal("", pages.Update("10", "用户维护", "user.aspx", "1", "备注"));
		// Updating a page id that does not exist gives 资源不存在, just as a duplicate id on Insert
		// gave 资源已存在.
		Assert.Equal("资源不存在", pages.Update("99", "无", "", "", ""));
		Assert.Equal("用户维护", pages.getNamebyID("10"));
		DataView dv = new DataView();
		Assert.Equal("", pages.getRecord("10", ref dv));
		Assert.Equal("备注", exDataView.CellValue(ref dv, 0, "Remark"));
		Assert.Equal("1", pages.getPageParent("10"));
		Assert.Equal("", pages.getDownResource("1", ref dv));
		Assert.Equal("10", exDataView.CellValue(ref dv, 0, "Pageid"));
		Assert.Equal("", pages.Delete("10"));
		Assert.Equal("", pages.getNamebyID("10"));
	}
}
