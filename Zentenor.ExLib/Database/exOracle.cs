/*
 * Wraps one Oracle connection and at most one pending local transaction. Its methods return an
 * empty string on success or error text otherwise, and store the same value in _strError. Callers
 * Open, may call BeginTrans, then run Query or Execute, whose commands join the pending
 * transaction when one exists. They finish with CommitTrans or RollbackTrans and then Close. The
 * Convert methods turn values into Oracle literal text for statements built by concatenation, and
 * UpdateImage writes bytes to a BLOB column through a bound parameter.
 */
namespace Zentenor.ExLib.Database
{
	using System;
	using System.Data;
	using System.Data.OracleClient;
	using System.Text.RegularExpressions;
	using System.Collections;

	public class exOracle : exDatabase
	{
		private OracleConnection _OracleConnection;
		private OracleTransaction _OracleTransaction;

		/// <summary>
		/// Every constructor ends here, so the connection is created but not yet opened. The
		/// identifier delimiters are emptied, so UpdateImage writes column names unquoted.
		/// </summary>
		private void _exOracle(string strConnectionString)
		{
			_OracleConnection = new OracleConnection();
			_OracleConnection.ConnectionString = strConnectionString;

			_OracleTransaction = null;

			_IDLeft		= "";
			_IDRight	= "";
		}

		public exOracle(string strServer, string strUserID, string strPassword) : this(strServer, strUserID, strPassword, "")
		{
		}

		public exOracle(string strServer, string strUserID, string strPassword, string strAttach)
		{
			string strConnectionString = "Data Source=" + strServer + ";User ID=" + strUserID + ";Password=" + strPassword;

			// Extra settings are appended only when strAttach has non-blank content; the
			// three-argument constructor passes an empty string and so adds nothing.
			if(strAttach != null && strAttach.Trim() != "")
			{
				strConnectionString += ";" + strAttach;
			}

			_exOracle(strConnectionString);
		}

		public exOracle(string strConnectionString)
		{
			_exOracle(strConnectionString);
		}

		/// <summary>
		/// 连接数据库
		/// </summary>
		public override string Open()
		{
			// A connection that is already open counts as success and is not reopened.
			if(_OracleConnection.State == ConnectionState.Open)
			{
				return _strError = "";
			}
			if(_OracleConnection.ConnectionString == "")
			{
				return _strError = "数据库连接参数没有定义";
			}

			try
			{
				_OracleConnection.Open();
			}
			catch(OracleException ex)
			{
                // Only OracleException is caught; its code, message and source are joined on
                // separate lines.
                _strError = "Code: " + ex.Code
					+ "\nMessage: " + ex.Message
					+ "\nSource: " + ex.Source;

				return _strError;
			}

			return _strError = "";
		}

		public override string Close()
		{
			if(_OracleConnection.State == ConnectionState.Closed)
			{
				return _strError = "";
			}

			try
			{
				_OracleConnection.Close();
			}
			catch(OracleException ex)
			{
				_strError = "Code: " + ex.Code
					+"\nMessage: " + ex.Message
					+"\nSource: "+ ex.Source;

				return _strError;
			}

			return _strError = "";
		}

		public override string BeginTrans()
		{
			// BeginTrans never opens the connection itself, so Open must be called first.
			if(_OracleConnection.State == ConnectionState.Closed)
			{
				return _strError = "数据库连接尚未打开";
			}

			// Only one transaction may be pending at a time; when a second start is refused, the
			// pending one is kept.
			if(_OracleTransaction != null)
			{
				return _strError = "前一个事务尚未提交, 无法打开新事务";
			}

			_OracleTransaction = _OracleConnection.BeginTransaction();

			if(_OracleTransaction == null)
			{
				return _strError = "启动事务失败";
			}

			return _strError = "";
		}

		public override string CommitTrans()
		{
			// With nothing pending, commit reports success, while RollbackTrans reports an error
			// in the same case.
			if(_OracleTransaction == null)
			{
				return _strError = "";
			}

			try
			{
				_OracleTransaction.Commit();
				// The field is cleared only after Commit succeeds; if Commit throws, the
				// transaction stays stored and the full exception text is returned.
				_OracleTransaction = null;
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
			if(_OracleTransaction == null)
			{
				return _strError = "事务尚未启动";
			}

			try
			{
				_OracleTransaction.Rollback();
				_OracleTransaction = null;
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
			// Unlike the SQL Server class, Query does not open a closed connection; a closed
			// connection is reported as an error.
			if(_OracleConnection.State == ConnectionState.Closed)
			{
				return _strError = "数据库连接尚未打开";
			}

			OracleCommand objOracleCommand;
			// A command on a connection with a pending transaction is bound to that transaction,
			// so the choice here follows _OracleTransaction.
			if(_OracleTransaction == null)
			{
				objOracleCommand = new OracleCommand(strSQL, _OracleConnection);
			}
			else
			{
				objOracleCommand = new OracleCommand(strSQL, _OracleConnection, _OracleTransaction);
			}
			OracleDataAdapter objOracleDataAdapter	= new OracleDataAdapter(objOracleCommand);
			DataSet objDataSet						= new DataSet();

			try
			{
				objOracleDataAdapter.Fill(objDataSet);
				// Only the first result table is exposed. On error dvResult is not assigned, so
				// the caller's view stays as it was.
				dvResult = new DataView(objDataSet.Tables[0]);
			}
			catch(OracleException ex)
			{
				_strError = "Code: " + ex.Code
					+ "\nMessage: " + ex.Message
					+ "\nSource: " + ex.Source;

				return _strError;
			}

			return _strError = "";
		}

		public override string Execute(string strCommand)
		{
			if(_OracleConnection.State == ConnectionState.Closed)
			{
				return _strError = "数据库连接尚未打开";
			}

			OracleCommand objOracleCommand;
			if(_OracleTransaction == null)
			{
                objOracleCommand = new OracleCommand(strCommand, _OracleConnection);
			}
			else
			{
                objOracleCommand = new OracleCommand(strCommand, _OracleConnection, _OracleTransaction);
			}

			try
			{
				objOracleCommand.ExecuteNonQuery();
			}
			catch(OracleException ex)
			{
                _strError = "Code: " + ex.Code
					+ "\nMessage: " + ex.Message
					+ "\nSource: " + ex.Source;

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
				// Quotes are doubled and the text wrapped, e.g. it's becomes 'it''s'; null becomes
				// the bare keyword null.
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
				// Accepts an optional minus and digits with an optional point, such as -12, 3., .5
				// or 1.25, which are returned unchanged. Text such as 1e5, +3 or padded text
				// becomes null.
				if(!Regex.IsMatch(param, @"^-?(([0-9]+[.][0-9]*)|([.][0-9]+)|([0-9]+))$"))
				{
					param = "null";
				}
			}

			return param;
		}

		public override string ConvertDecimal(float param)
		{
			// Invariant culture keeps a point as the decimal separator, so 1.5f gives 1.5 under
			// any thread culture.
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
                // Only an optional minus and digits are accepted: -42 passes and 4.0 becomes null.
                // There is no range check.
                if (!Regex.IsMatch(param, @"^-?[0-9]+$"))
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
			// The time of day is dropped; the explicit format mask lets Oracle parse the text
			// regardless of session date settings.
			return "TO_DATE( '" + param.ToString("yyyy-MM-dd") + "', 'YYYY-MM-DD' )";
		}

		public override string ConvertDate(string param)
		{
			try
			{
				// Parse follows the current culture; null or unparsable text throws and yields the
				// keyword null.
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
            return "TO_DATE( '" + param.ToString("yyyy-MM-dd HH:mm:ss") + "', 'YYYY-MM-DD HH24:MI:SS' )";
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
			if(_OracleConnection.State == ConnectionState.Closed)
			{
				return _strError = "数据库连接尚未打开";
			}

			string strCommand = "update " + strTable
				+ " set " + IDLeft + strColumn + IDRight + " = :IMGVALUE";

			IDictionaryEnumerator enumerator;
			// Values are inserted raw, so they must already be SQL literals such as ConvertString
			// output. With a null or empty hashWhere no where clause is added and every row of
			// strTable is updated.
			if(hashWhere != null && hashWhere.Count > 0)
			{
				string strLogicString = "";
				enumerator = hashWhere.GetEnumerator();
				while(enumerator.MoveNext())
				{
					strLogicString += "and " + IDLeft + enumerator.Key + IDRight + "=" + enumerator.Value;
				}

				strCommand += " where " + strLogicString.Substring(4);
			}

			OracleCommand objOracleCommand;
			if(_OracleTransaction == null)
			{
				objOracleCommand = new OracleCommand(strCommand, _OracleConnection);
			}
			else
			{
				objOracleCommand = new OracleCommand(strCommand, _OracleConnection, _OracleTransaction);
			}

			// byteFile must not be null, because its Length is read outside the try to size the
			// Blob parameter.
			OracleParameter objOracleParameter = objOracleCommand.Parameters.Add("IMGVALUE", OracleType.Blob, byteFile.Length);
			objOracleParameter.Value = byteFile;

			try
			{
				objOracleCommand.ExecuteNonQuery();
			}
			catch(Exception ex)
			{
				_strError = ex.Message;
				return _strError;
			}

			return _strError = "";
		}
	}
}
