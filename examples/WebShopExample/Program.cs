// WebShopBusiness 的示例: 按参数设置 DataObjectFactory, 缺表时装入表结构, 然后运行几项业务并打印结果
// mono WebShopExample.exe SQLSERVER 127.0.0.1,14330 WebShop sa secret
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using Zentenor.ExLib.Data;
using Zentenor.ExLib.Database;
using WebShop.Business.SysDataObject;
using WebShop.Business.SysPubObject;

class Program
{
	/// <summary>
	/// An empty error string is printed as success, and any other string is printed as the error.
	/// </summary>
	static void Print(string strJob, string strError)
	{
		Console.WriteLine(strJob + ": " + (strError == "" ? "成功" : strError));
	}

	/// <summary>
	/// Returns the same object so that a Create_Sys_* call can be opened and used in one
	/// expression; the result of OpenDatabase is discarded.
	/// </summary>
	static T Open<T>(T obj) where T : exDataObject
	{
		obj.OpenDatabase();
		return obj;
	}

	// TSysRolePers 没有业务类, 用参数化SQL授权(SQL Server连接)
	static string Grant(exDatabase link, string strPageID, string strRoleID)
	{
		// Any other link type, such as Oracle, skips the grant with a message instead of failing.
		exSQLServer sqlServer = link as exSQLServer;
		if(sqlServer == null) return "授权只在SQLSERVER连接上演示";

		// The insert is sent on the connection and transaction taken from getTransaction, and the
		// status from CommitTrans becomes the result.
		SqlTransaction transaction = sqlServer.getTransaction();
		SqlCommand cmd = new SqlCommand("insert into TSysRolePers (Pageid, roleid, canvisit, canedit, cancheck) values (@page, @role, '1', '0', '1')", transaction.Connection, transaction);
		cmd.Parameters.AddWithValue("@page", strPageID);
		cmd.Parameters.AddWithValue("@role", strRoleID);
		// A failed insert throws rather than returning a message.
		cmd.ExecuteNonQuery();
		return sqlServer.CommitTrans();
	}

	static void Main(string[] args)
	{
		DataObjectFactory factory = new DataObjectFactory();
		// The arguments pass straight through in command-line order, so fewer than five throw
		// IndexOutOfRangeException.
		factory.SetConfig(args[0], args[1], args[2], args[3], args[4]);

		CSysUser users = factory.Create_Sys_CSysUser();
		Print("打开数据库", users.OpenDatabase());
		DataView dv = new DataView();
		// A failing count query is taken to mean the tables are missing, so the schema script is
		// loaded: ORACLE picks Oracle.sql and any other type gets SQLServer.sql.
		if(users.Query("select count(*) from TSysUser", ref dv) != "")
		{
			string strError = "";
			// Statements are split on every semicolon, so a script must not hold one inside a
			// literal; the error messages of all statements are joined into one.
			foreach(string strStatement in File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sql", args[0] == "ORACLE" ? "Oracle.sql" : "SQLServer.sql")).Split(';'))
			{
				if(strStatement.Trim() != "") strError += users.Execute(strStatement);
			}
			Print("装入表结构", strError);
		}

		Print("新增角色 1 管理员", Open(factory.Create_Sys_CSysRole()).Insert("1", "管理员"));
		Print("新增用户 1001 张三", users.Insert("1001", "张三", DateTime.Today.ToString("yyyy-MM-dd"), "男", "1990-05-06", "", "", "", "", ""));
		Print("用户 1001 加入角色 1", Open(factory.Create_Sys_CSysRoleUser()).Insert("1001", "1"));
		Print("新增页面 10 用户管理", Open(factory.Create_Sys_CSysResource()).Insert("10", "用户管理", "user.aspx", "0", ""));
		// getDatabase hands over the users object's link, so the grant runs on that object's
		// connection.
		Print("角色 1 授权页面 10", Grant(users.getDatabase(), "10", "1"));
		Console.WriteLine("登录 1001/1234: " + users.checkRecord("1001", "1234"));

		GlobalParm.USERRIGHT right = users.getUserSourceRight("1001", "10");
		Console.WriteLine("页面 10 的权限: 查询=" + right.check + " 录入=" + right.visible + " 编辑=" + right.edit);

		CSysEvent events = Open(factory.Create_Sys_CSysEvent());
		Print("记录访问", events.Insert("10", "用户管理", "1001", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), "", "example"));
		Print("页面 10 的访问日志", events.getRecordbyPageID("10", ref dv));
		for(int i = 0; i < dv.Count; i++)
		{
			// Timein is cast rather than read through CellValue so that it can be formatted, which
			// needs a non-null date in every row.
			Console.WriteLine("  " + exDataView.CellValue(ref dv, i, "FlowNo") + " " + exDataView.CellValue(ref dv, i, "Userid") + " "
				+ ((DateTime)dv[i]["Timein"]).ToString("yyyy-MM-dd HH:mm:ss") + " " + exDataView.CellValue(ref dv, i, "ClientName"));
		}
	}
}
