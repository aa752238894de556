// Shared by the two database stand-ins in stubs/ (SQL Server and Oracle): SQLite, through Debian's Mono.Data.Sqlite,
// is the engine behind both. It turns the few statements that SQLite writes otherwise and reads a result into a table.
namespace Stubs
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Text.RegularExpressions;
	using Mono.Data.Sqlite;

	public static class SqliteEngine
	{
		public static SqliteConnection Open(string strFile)
		{
			SqliteConnection conn = new SqliteConnection("Data Source=" + strFile);
			conn.Open();
			using(SqliteCommand cmd = new SqliteCommand("PRAGMA busy_timeout = 5000", conn)) cmd.ExecuteNonQuery();
			return conn;
		}

		// "delete T where ..." without FROM, and identity columns, as SQL Server and Oracle write them
		public static string Translate(string strSQL)
		{
			strSQL = Regex.Replace(strSQL, @"^\s*delete\s+(?!from\b)", "delete from ", RegexOptions.IgnoreCase);
			return Regex.Replace(strSQL, @"\w+\s+(identity\s*\(\s*\d+\s*,\s*\d+\s*\)|generated\s+(always|by\s+default)\s+as\s+identity)(\s+primary\s+key)?",
				"integer primary key autoincrement", RegexOptions.IgnoreCase);
		}

		// a column takes the type of its first value that is not null, text where all are null
		public static DataTable Load(IDataReader reader)
		{
			List<object[]> rows = new List<object[]>();
			while(reader.Read())
			{
				object[] values = new object[reader.FieldCount];
				reader.GetValues(values);
				rows.Add(values);
			}

			DataTable table = new DataTable();
			for(int i = 0; i < reader.FieldCount; i++)
			{
				Type type = typeof(string);
				foreach(object[] values in rows)
				{
					if(values[i] != DBNull.Value) { type = values[i].GetType(); break; }
				}
				table.Columns.Add(reader.GetName(i), type);
			}
			foreach(object[] values in rows) table.Rows.Add(values);
			return table;
		}
	}
}
