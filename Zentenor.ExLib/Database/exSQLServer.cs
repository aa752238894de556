/*
 * Wraps one SQL Server connection and at most one stored transaction. Its methods return an empty
 * string on success or error text otherwise, which is also kept in _strError. Query, Execute and
 * UpdateImage open a closed connection on their own and enlist their command in the stored
 * transaction when one is present. getTransaction and setTransaction expose that field, so callers
 * can read, start or replace it outside BeginTrans. SqlException details are flattened error by
 * error into one text, and the Convert methods produce SQL Server literal text.
 */
namespace Zentenor.ExLib.Database
{
	using System;
	using System.Data;
	using System.Data.SqlClient;
	using System.Text.RegularExpressions;
	using System.Collections;

	public class exSQLServer : exDatabase
	{
		private SqlConnection _SQLConnection;
		private SqlTransaction _SQLTransaction;

		/// <summary>
		/// Every constructor ends here, so the connection is not opened yet. Square brackets become
		/// the identifier delimiters, so UpdateImage writes a column as [name].
		/// </summary>
		private void _exSQLServer(string strConnectionString)
		{
			_SQLConnection = new SqlConnection();
			_SQLConnection.ConnectionString = strConnectionString;

			_SQLTransaction = null;

			_IDLeft		= "[";
			_IDRight	= "]";
		}

		public exSQLServer(string strServer, string strDatabase, string strUserID, string strPassword) : this(strServer, strDatabase, strUserID, strPassword, "")
		{
		}

		public exSQLServer(string strServer, string strDatabase, string strUserID, string strPassword, string strAttach)
		{
			string strConnectionString = "Data Source=" + strServer 
				+ ";Initial Catalog=" + strDatabase 
				+ ";User ID=" + strUserID 
				+ ";Password=" + strPassword;

			// Extra settings follow a semicolon only when strAttach has non-blank content.
			if(strAttach != null && strAttach.Trim() != "")
			{
				strConnectionString += ";" + strAttach;
			}

			_exSQLServer(strConnectionString);
		}

		public exSQLServer(string strConnectionString)
		{
			_exSQLServer(strConnectionString);
		}

		public override string Open()
		{
			if(_SQLConnection.State == ConnectionState.Open)
			{
				return _strError = "";
			}
			if(_SQLConnection.ConnectionString == "")
			{
				return _strError = "数据库连接参数没有定义";
			}

			try
			{
				_SQLConnection.Open();
			}
			catch(SqlException ex)
			{
				_strError = "";
				// Each SqlError adds one block, so two errors give blocks headed Index #0 and
				// Index #1. The Native line holds the error's ToString text and the SQL line holds
				// its State.
				for(int i=0; i<ex.Errors.Count; i++)
				{
					_strError += "Index #" + i + "\n"
						+ "Message: " + ex.Errors[i].Message + "\n"
						+ "Native: " + ex.Errors[i].ToString() + "\n"
						+ "Source: " + ex.Errors[i].Source + "\n"
						+ "SQL: " + ex.Errors[i].State + "\n";
				}

				return _strError;
			}

			return _strError = "";
		}

		public override string Close()
		{
			if(_SQLConnection.State == ConnectionState.Closed)
			{
				return _strError = "";
			}

			try
			{
				_SQLConnection.Close();
			}
			catch(SqlException ex)
			{
				_strError = "";
				for(int i=0; i<ex.Errors.Count; i++)
				{
					_strError += "Index #" + i + "\n"
						+ "Message: " + ex.Errors[i].Message + "\n"
						+ "Native: " + ex.Errors[i].ToString() + "\n"
						+ "Source: " + ex.Errors[i].Source + "\n"
						+ "SQL: " + ex.Errors[i].State + "\n";
				}

				return _strError;
			}

			return _strError = "";
		}

		/// <summary>
		/// Returns null when the connection is closed. Otherwise it returns the stored transaction,
		/// first starting and storing one if none exists, so repeated calls share one transaction
		/// until CommitTrans or RollbackTrans clears it.
		/// </summary>
		public SqlTransaction getTransaction()
		{
			if(_SQLConnection.State == ConnectionState.Closed)
			{
				return null;
			}

			if(_SQLTransaction != null) return _SQLTransaction;
			
			return _SQLTransaction = _SQLConnection.BeginTransaction();
		}

		/// <summary>
		/// Replaces the stored transaction without checking the old one; passing null clears it,
		/// and _strError is left untouched. SqlClient requires a command's transaction to belong to
		/// that command's connection, so the transaction passed in must come from this instance's
		/// connection.
		/// </summary>
		public string setTransaction(SqlTransaction SQLTransaction)
		{
			if(_SQLConnection.State == ConnectionState.Closed)
				return "数据库连接未打开";

			_SQLTransaction = SQLTransaction;
			return "";
		}

		public override string BeginTrans()
		{
			if(_SQLConnection.State == ConnectionState.Closed)
			{
				return _strError = "数据库连接尚未打开";
			}

			// Only one transaction may be pending at a time, and that includes one obtained
			// through getTransaction or setTransaction.
			if(_SQLTransaction != null)
			{
				return _strError = "前一个事务尚未提交, 无法打开新事务";
			}

			_SQLTransaction = _SQLConnection.BeginTransaction();

			if(_SQLTransaction == null)
			{
				return _strError = "启动事务失败";
			}

			return _strError = "";
		}

		public override string CommitTrans()
		{
			// With nothing pending, commit counts as success, while RollbackTrans reports an error
			// in that case.
			if(_SQLTransaction == null)
			{
				return _strError = "";
			}

			try
			{
				_SQLTransaction.Commit();
				// The field is cleared only after Commit succeeds; on failure the transaction
				// stays stored and the full exception text is returned.
				_SQLTransaction = null;
			}
			catch(System.Exception ex)
			{
				_strError = ex.ToString();
				return _strError;
			}

			return _strError = "";
		}

		public override string RollbackTrans()
		{
			if(_SQLTransaction == null)
			{
				return _strError = "事务尚未启动";
			}

			try
			{
				_SQLTransaction.Rollback();
				_SQLTransaction = null;
			}
			catch(System.Exception ex)
			{
				_strError = ex.ToString();
				return _strError;
			}

			return _strError = "";
		}

		public override string Query(string strSQL, ref DataView dvResult)
		{
			// Open runs only when the state is Closed, because of short-circuit evaluation; if it
			// fails, the text it stored in _strError is returned. Other states pass through
			// unchanged.
			if(_SQLConnection.State == ConnectionState.Closed && Open() != "") return _strError;

			SqlCommand objSQLCommand;
			// SqlClient rejects a command on a connection with a pending local transaction unless
			// the command carries that transaction, hence the choice on _SQLTransaction.
			if(_SQLTransaction == null)
			{
				objSQLCommand = new SqlCommand(strSQL, _SQLConnection);
			}
			else
			{
				objSQLCommand = new SqlCommand(strSQL, _SQLConnection, _SQLTransaction);
			}
			SqlDataAdapter objSQLDataAdapter	= new SqlDataAdapter(objSQLCommand);
			DataSet objDataSet					= new DataSet();

			try
			{
				objSQLDataAdapter.Fill(objDataSet);
				// Only the first result table is exposed, and dvResult is left untouched on error.
				// An InvalidOperationException returns only its message, while a SqlException gets
				// the per-error text.
				dvResult = new DataView(objDataSet.Tables[0]);
			}
			catch(InvalidOperationException ex) { return _strError = ex.Message; }
			catch(SqlException ex)
			{
				_strError = "";
				for(int i=0; i<ex.Errors.Count; i++)
				{
					_strError += "Index #" + i + "\n"
						+ "Message: " + ex.Errors[i].Message + "\n"
						+ "Native: " + ex.Errors[i].ToString() + "\n"
						+ "Source: " + ex.Errors[i].Source + "\n"
						+ "SQL: " + ex.Errors[i].State + "\n";
				}

				return _strError;
			}

			return _strError = "";
		}

		public override string Execute(string strCommand)
		{
			if(_SQLConnection.State == ConnectionState.Closed && Open() != "") return _strError;

			SqlCommand objSQLCommand;
			if(_SQLTransaction == null)
			{
				objSQLCommand = new SqlCommand(strCommand, _SQLConnection);
			}
			else
			{
				objSQLCommand = new SqlCommand(strCommand, _SQLConnection, _SQLTransaction);
			}
			try
			{
				objSQLCommand.ExecuteNonQuery();
			}
			catch(SqlException ex)
			{
				_strError = "";
				for(int i=0; i<ex.Errors.Count; i++)
				{
					_strError += "Index #" + i + "\n"
						+ "Message: " + ex.Errors[i].Message + "\n"
						+ "Native: " + ex.Errors[i].ToString() + "\n"
						+ "Source: " + ex.Errors[i].Source + "\n"
						+ "SQL: " + ex.Errors[i].State + "\n";
				}

				return _strError;
			}

			return _strError = "";
		}

		public override string ConvertString(string param)
		{
			if(param == null)
			{
				param = "null";
			}
			else
			{
				// Doubling quotes keeps an embedded quote inside the literal, e.g. it's becomes
				// 'it''s'; null gives the bare keyword null.
				param = "'" + param.Replace("'", "''") + "'";
			}

			return param;
		}
		
		public override string ConvertDecimal(string param)
		{
			if(param == null || param == "")
			{
				param = "null";
			}
			else
			{
				// Forms such as -12, 3., .5 and 1.25 are returned unchanged; exponents, a plus
				// sign or spaces give null.
				if(!Regex.IsMatch(param, @"^-?(([0-9]+[.][0-9]*)|([.][0-9]+)|([0-9]+))$"))
				{
					param = "null";
				}
			}

			return param;
		}

		public override string ConvertDecimal(float param)
		{
			return param.ToString(System.Globalization.CultureInfo.InvariantCulture);
		}

		public override string ConvertInteger(string param)
		{
			if(param == null || param == "")
			{
				param = "null";
			}
			else
			{
				if(!Regex.IsMatch(param, @"^-?[0-9]+$"))
				{
					param = "null";
				}
			}

			return param;
		}

		public override string ConvertInteger(long param)
		{
			return param.ToString();
		}

		public override string ConvertDate(DateTime param)
		{
			// Only the date is kept, as a quoted yyyy-MM-dd string; the time of day is dropped.
			return "'" + param.ToString("yyyy-MM-dd") + "'";
		}

		public override string ConvertDate(string param)
		{
			try
			{
				// Parse follows the current culture; null or unparsable input yields the keyword
				// null.
				DateTime dt = DateTime.Parse(param);
				return ConvertDate(dt);
			}
			catch(Exception)
			{
				return "null";
			}
		}

		public override string ConvertDateTime(DateTime param)
		{
			return "'" + param.ToString("yyyy-MM-dd HH:mm:ss") + "'";
		}

		public override string ConvertDateTime(string param)
		{
			try
			{
				DateTime dt = DateTime.Parse(param);
				return ConvertDateTime(dt);
			}
			catch(Exception)
			{
				return "null";
			}
		}

		public override string UpdateImage(string strTable, ref Hashtable hashWhere, string strColumn, byte[] byteFile)
		{
			if(_SQLConnection.State == ConnectionState.Closed && Open() != "") return _strError;

			string strCommand = "update " + strTable
				+ " set " + IDLeft + strColumn + IDRight + " = @IMGVALUE";

			IDictionaryEnumerator enumerator;
			// Values are inserted raw and must already be SQL literals. A null or empty hashWhere
			// leaves out the where clause, so every row is updated.
			if(hashWhere != null && hashWhere.Count > 0)
			{
				string strLogicString = "";
				enumerator = hashWhere.GetEnumerator();
				while(enumerator.MoveNext())
				{
					strLogicString += " and " + IDLeft + enumerator.Key + IDRight + "=" + enumerator.Value;
				}

				// Each pair adds the five-character prefix " and ", and Substring(4) drops only
				// the first four of those characters. For the single pair ID=1, for example, the
				// clause becomes "where  [ID]=1".
				strCommand += " where " + strLogicString.Substring(4);
			}

			SqlCommand objSqlCommand;
			if(_SQLTransaction == null)
			{
				objSqlCommand = new SqlCommand(strCommand, _SQLConnection);
			}
			else
			{
				objSqlCommand = new SqlCommand(strCommand, _SQLConnection, _SQLTransaction);
			}

			// byteFile must not be null, because its Length sizes the Binary parameter outside the
			// try.
			SqlParameter objSqlParameter = objSqlCommand.Parameters.Add("@IMGVALUE", SqlDbType.Binary, byteFile.Length);
			objSqlParameter.Value = byteFile;
			try
			{
				objSqlCommand.ExecuteNonQuery();
			}
			catch(SqlException ex)
			{
				_strError = "";
				for(int i=0; i<ex.Errors.Count; i++)
				{
					_strError += "Index #" + i + "\n"
						+ "Message: " + ex.Errors[i].Message + "\n"
						+ "Native: " + ex.Errors[i].ToString() + "\n"
						+ "Source: " + ex.Errors[i].Source + "\n"
						+ "SQL: " + ex.Errors[i].State + "\n";
				}

				return _strError;
			}

			return _strError = "";
		}
	}
}
