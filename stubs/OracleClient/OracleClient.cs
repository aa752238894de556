// Stand-in for System.Data.OracleClient: Mono's own needs Oracle's native client library, which cannot be had here.
// It holds only the members that exOracle calls and hands every statement to SQLite (Mono.Data.Sqlite):
// "Data Source" in the connection string names the SQLite file; TO_DATE and "delete T where ..." run as in Oracle.
namespace System.Data.OracleClient
{
	using System.Collections.Generic;
	using System.Data.Common;
	using System.Globalization;
	using System.Text.RegularExpressions;
	using Mono.Data.Sqlite;
	using Stubs;

	public enum OracleType
	{
		Blob = 2
	}

	public sealed class OracleException : Exception
	{
		private int _iCode;

		public OracleException(int iCode, string strMessage) : base(strMessage)
		{
			_iCode = iCode;
		}

		public int Code
		{
			get {return _iCode;}
		}
	}

	public sealed class OracleConnection
	{
		private string _strConnectionString = "";
		internal SqliteConnection _Sqlite;

		public string ConnectionString
		{
			get {return _strConnectionString;}
			set {_strConnectionString = value == null ? "" : value;}
		}

		public ConnectionState State
		{
			get {return _Sqlite == null ? ConnectionState.Closed : _Sqlite.State;}
		}

		public void Open()
		{
			DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
			builder.ConnectionString = _strConnectionString;
			try
			{
				// Only the Data Source key is read, as a SQLite file path; user, password and
				// server are ignored, unlike the real client, which logs in to an Oracle server.
				_Sqlite = SqliteEngine.Open(builder["Data Source"].ToString());
			}
			catch(SqliteException ex)
			{
				_Sqlite = null;
				throw new OracleException((int)ex.ErrorCode, ex.Message);
			}
		}

		public void Close()
		{
			_Sqlite.Close();
			_Sqlite = null;
		}

		public OracleTransaction BeginTransaction()
		{
			return new OracleTransaction(_Sqlite.BeginTransaction());
		}
	}

	public sealed class OracleTransaction
	{
		internal SqliteTransaction _Sqlite;

		internal OracleTransaction(SqliteTransaction transaction)
		{
			_Sqlite = transaction;
		}

		public void Commit()
		{
			_Sqlite.Commit();
		}

		public void Rollback()
		{
			_Sqlite.Rollback();
		}
	}

	public sealed class OracleParameter
	{
		internal string _strName;

		public object Value;

		internal OracleParameter(string strName)
		{
			_strName = strName;
		}
	}

	public sealed class OracleParameterCollection
	{
		internal List<OracleParameter> _List = new List<OracleParameter>();

		/// <summary>
		/// The type and size are ignored, unlike the real collection, which uses them to bind the
		/// parameter.
		/// </summary>
		public OracleParameter Add(string strName, OracleType type, int iSize)
		{
			OracleParameter param = new OracleParameter(strName);
			_List.Add(param);
			return param;
		}
	}

	public sealed class OracleCommand
	{
		private string _strText;
		private OracleConnection _Connection;
		private OracleTransaction _Transaction;
		private OracleParameterCollection _Parameters = new OracleParameterCollection();

		public OracleCommand(string strText, OracleConnection conn) : this(strText, conn, null)
		{
		}

		public OracleCommand(string strText, OracleConnection conn, OracleTransaction transaction)
		{
			_strText = strText;
			_Connection = conn;
			_Transaction = transaction;
		}

		public OracleParameterCollection Parameters
		{
			get {return _Parameters;}
		}

		// TO_DATE('2024-01-02 13:45:00', 'YYYY-MM-DD HH24:MI:SS') becomes the date as SQLite keeps it
		private static string ToDate(Match match)
		{
			string strFormat = match.Groups[2].Value.ToUpperInvariant().Replace("HH24", "HH").Replace("MI", "mm")
				.Replace("YYYY", "yyyy").Replace("DD", "dd").Replace("SS", "ss");
			DateTime dt;
			if(!DateTime.TryParseExact(match.Groups[1].Value.Trim(), strFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out dt))
			{
				throw new OracleException(1861, "ORA-01861: literal does not match format string");
			}
			return "'" + dt.ToString("yyyy-MM-dd HH:mm:ss") + "'";
		}

		internal T Run<T>(Func<SqliteCommand, T> run)
		{
			string strSQL = Regex.Replace(_strText, @"TO_DATE\(\s*'([^']*)'\s*,\s*'([^']*)'\s*\)", ToDate, RegexOptions.IgnoreCase);
			using(SqliteCommand cmd = new SqliteCommand(SqliteEngine.Translate(strSQL), _Connection._Sqlite))
			{
				if(_Transaction != null) cmd.Transaction = _Transaction._Sqlite;
				foreach(OracleParameter param in _Parameters._List)
				{
					cmd.Parameters.Add(new SqliteParameter(":" + param._strName, param.Value));
				}
				try
				{
					return run(cmd);
				}
				catch(SqliteException ex)
				{
					throw new OracleException((int)ex.ErrorCode, ex.Message);
				}
			}
		}

		public int ExecuteNonQuery()
		{
			return Run(cmd => cmd.ExecuteNonQuery());
		}
	}

	public sealed class OracleDataAdapter
	{
		private OracleCommand _Command;

		public OracleDataAdapter(OracleCommand cmd)
		{
			_Command = cmd;
		}

		/// <summary>
		/// Column types come from each column's first non-null value, not from Oracle's column
		/// metadata as in the real adapter.
		/// </summary>
		public int Fill(DataSet ds)
		{
			DataTable table = _Command.Run(cmd => {using(SqliteDataReader reader = cmd.ExecuteReader()) return SqliteEngine.Load(reader);});
			ds.Tables.Add(table);
			return table.Rows.Count;
		}
	}
}
