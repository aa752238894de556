/*
 * Wraps an exDatabase so derived classes can open and close it, run transactions, query into a
 * DataView and execute SQL, and builds insert, update, delete and select statements from
 * Hashtables that map column names to ready-made SQL value text. Each wrapper first checks that a
 * database object is set, and otherwise returns a fixed error text. The string it returns is
 * stored in _strError, and an empty string means success. The statement builders all end in
 * Execute or Query, so they share that error handling. The Convert helpers produce the value
 * literals for those Hashtables, and the overloads without a table argument use _strTableName.
 */
using System;
using System.Data;
using System.Web;
using System.Collections;
using Zentenor.ExLib.Data;

namespace Zentenor.ExLib.Database
{
	/// <summary>
	/// 此抽象类提供数据库操作的基本功能:
	/// 打开/关闭数据库，数据库事务功能，数据库查询，结果为DataView; 及SQL语句的快速生成
	/// </summary>
	public class exDataObject
	{
		// 所有数据库操作函数的调用结果
		protected string _strError;

		// 数据库操作对象
		protected exDatabase _Database;

		// 可以在派生类中单独指定待操作的Table对象
		protected string _strTableName;

		/// <summary>
		/// Holds the string returned by the most recent wrapper call, including those made inside
		/// the builders and exGetMax; the Convert methods never change it.
		/// </summary>
		public string Error 
		{
			get 
			{
				return _strError;
			}
		}

		/// <summary>
		/// 构造函数（初始化数据库对象）
		/// </summary>
		/// <param name="uoDatabase"></param>
		public exDataObject(exDatabase uoDatabase)
		{
			_Database = uoDatabase;
		}

		/// <summary>
		/// 为了方便用户起见，初始化时只将表对象传入，而不连接数据库，
		/// 当需要此连接时，必须手工设置数据库连接对象
		/// </summary>
		public void DisposeDatabase()
		{
			// From now on every wrapper and builder returns the no-database error text, and each
			// Convert method returns the SQL keyword null, until _Database is set again.
			_Database = null;
		}

		/// <summary>
		/// 数据库操作对象
		/// </summary>
		/// <returns></returns>
		public exDatabase getDatabase()
		{
			return _Database;
		}

		/// <summary>
		/// 打开数据库，如果成功，返回""，否则，返回错误信息
		/// </summary>
		/// <returns></returns>
		public string OpenDatabase()
		{
			if (_Database == null)
				return _strError = "没有设置数据库对象";
			else
				return _strError = _Database.Open();
		}

		/// <summary>
		/// 关闭数据库
		/// </summary>
		/// <returns></returns>
		public string CloseDatabase()
		{
			if (_Database == null)
				return _strError = "没有设置数据库对象";
			else
				return _strError = _Database.Close();
		}		

		/// <summary>
		/// 开始数据库事务处理
		/// </summary>
		/// <returns></returns>
		public string BeginTrans()
		{
			if (_Database == null)
				return _strError = "没有设置数据库对象";
			else
				return _strError = _Database.BeginTrans();
		}

		/// <summary>
		/// 提交数据库事务处理
		/// </summary>
		/// <returns></returns>
		public string CommitTrans()
		{
			if (_Database == null)
				return _strError = "没有设置数据库对象";
			else
				return _strError = _Database.CommitTrans();
		}

		/// <summary>
		/// 回滚数据库事务处理
		/// </summary>
		/// <returns></returns>
		public string RollbackTrans()
		{
			if (_Database == null)
				return _strError = "没有设置数据库对象";
			else
				return _strError = _Database.RollbackTrans();
		}

		/// <summary>
		/// 查询数据库记录集，如果成功，则dvResult中存放查询结果，返回""，否则，返回错误信息
		/// </summary>
		/// <param name="strSQL"></param>
		/// <param name="dvResult"></param>
		/// <returns></returns>
		public string Query(string strSQL, ref DataView dvResult)
		{
			if (_Database == null)
				return _strError = "没有设置数据库对象";
			else
				return _strError = _Database.Query(strSQL, ref dvResult);
		}

		/// <summary>
		/// 执行数据库SQL命令（insert/delete/update/create等命令）
		/// </summary>
		/// <param name="strSQL"></param>
		/// <returns></returns>
		public string Execute(string strSQL)
		{
			if (_Database == null)
				return _strError = "没有设置数据库对象";
			else
				return _strError = _Database.Execute(strSQL);
		}

		/// <summary>
		/// 插入数据行，各列由hashColumns指定
		/// </summary>
		/// <param name="strTable"></param>
		/// <param name="hashColumns"></param>
		/// <returns></returns>
		protected string exInsert(string strTable, ref Hashtable hashColumns)
		{
			if (_Database == null) return _strError = "没有设置数据库对象";
			string strColumns = "";
			string strValues = "";

			// Each column and its value come from the same entry, so they stay paired even though
			// Hashtable order is not defined. Values are used as given, so they must already be
			// SQL literals, such as those from ConvertString.
			IDictionaryEnumerator enu = hashColumns.GetEnumerator();
			while (enu.MoveNext())
			{
				strColumns = strColumns + ", " + _Database.IDLeft + enu.Key + _Database.IDRight;
				strValues += ", " + enu.Value;
			}

			// hashColumns needs at least one entry, because Substring(2) throws on an empty
			// string. Example: {name: 'Ann', age: 3} gives insert into T ( LnameR, LageR ) values
			// ( 'Ann', 3 ), where L and R are IDLeft and IDRight, in whatever order the Hashtable
			// yields.
			strColumns = "insert into " + strTable + " ( " + strColumns.Substring(2) + " ) values ( " + strValues.Substring(2) + " )";
			return Execute(strColumns);
		}

		protected string exInsert(ref Hashtable hashColumns)
		{
			// Uses the table name that a derived class stored in _strTableName.
			return exInsert(_strTableName, ref hashColumns);
		}


		/// <summary>
		/// 更新数据行，各列由hashUpdate指定
		/// </summary>
		/// <param name="strTable"></param>
		/// <param name="hashUpdate"></param>
		/// <returns></returns>
		protected string exUpdate(string strTable, ref Hashtable hashUpdate, ref Hashtable hashWhere)
		{
			if (_Database == null) return _strError = "没有设置数据库对象";
			string strSQL = "update " + strTable + " set ";
			string strSet = "";

			IDictionaryEnumerator enu = hashUpdate.GetEnumerator();
			while (enu.MoveNext())
				strSet += ", " + _Database.IDLeft + enu.Key + _Database.IDRight + "=" + enu.Value;

			// hashUpdate must be non-empty for Substring(2) to succeed; cutting the first two
			// characters drops the leading ", " before the first column.
			strSQL += strSet.Substring(2);

			// A null or empty hashWhere adds no where clause, so the update applies to every row.
			if (hashWhere != null && hashWhere.Count > 0)
			{
				strSet = "";
				enu = hashWhere.GetEnumerator();
				while (enu.MoveNext())
					strSet += " and " + _Database.IDLeft + enu.Key + _Database.IDRight + "=" + enu.Value;

				// Substring(4) removes the leading space and "and" but keeps one space: {id: 5}
				// gives " and LidR=5", which becomes " where  LidR=5". Conditions can only be
				// equalities joined by and.
				strSQL += " where " + strSet.Substring(4);
			}

			return Execute(strSQL);
		}

		protected string exUpdate(ref Hashtable hashUpdate, ref Hashtable hashWhere)
		{
			return exUpdate(_strTableName, ref hashUpdate, ref hashWhere);
		}


		/// <summary>
		/// 删除数据行
		/// </summary>
		/// <param name="strTable"></param>
		/// <param name="hashWhere"></param>
		/// <returns></returns>
		protected string exDelete(string strTable, ref Hashtable hashWhere)
		{
			if (_Database == null) return _strError = "没有设置数据库对象";
			string strSQL;

			// Without conditions the statement carries no filter, so it addresses every row of the
			// table.
			if (hashWhere != null && hashWhere.Count > 0)
			{
				strSQL = "";
				IDictionaryEnumerator enu = hashWhere.GetEnumerator();
				while (enu.MoveNext())
					strSQL += " and " + _Database.IDLeft + enu.Key + _Database.IDRight + "=" + enu.Value;

				strSQL = "delete " + strTable + " where " + strSQL.Substring(4);
			}
			else
				strSQL = "delete " + strTable;

			return Execute(strSQL);
		}

		protected string exDelete(ref Hashtable hashWhere)
		{
			return exDelete(_strTableName, ref hashWhere);
		}


		/// <summary>
		/// 查询数据库记录集
		/// </summary>
		/// <param name="strTable"></param>
		/// <param name="dvList"></param>
		/// <param name="hashSelect"></param>
		/// <param name="hashWhere"></param>
		/// <returns></returns>
		protected string exSelect(string strTable, ref DataView dvList, ref Hashtable hashSelect, ref Hashtable hashWhere)
		{
			if (_Database == null) return _strError = "没有设置数据库对象";
			string strSQL;
			string strSet = "";

			// Only the keys of hashSelect become column names, and its values are ignored; a null
			// or empty table selects every column.
			if (hashSelect == null || hashSelect.Count == 0)
				strSQL = "select * from " + strTable;
			else
			{
				IDictionaryEnumerator enu = hashSelect.GetEnumerator();
				while (enu.MoveNext())
					strSet += ", " + _Database.IDLeft + enu.Key + _Database.IDRight;

				strSQL = "select " + strSet.Substring(2) + " from " + strTable;
			}

			if (hashWhere != null && hashWhere.Count > 0)
			{
				strSet = "";
				IDictionaryEnumerator enu = hashWhere.GetEnumerator();
				while (enu.MoveNext())
					strSet += " and " + _Database.IDLeft + enu.Key + _Database.IDRight + "=" + enu.Value;

				strSQL += " where " + strSet.Substring(4);
			}

			// dvList is filled only through Query; the return value is Query's error text.
			return Query(strSQL, ref dvList);
		}

		protected string exSelect(string strTable, ref DataView dvList, ref Hashtable hashWhere)
		{
			Hashtable temp = null;

			// temp exists because a ref argument must be a variable, and its null value makes the
			// builder select every column.
			return exSelect(strTable, ref dvList, ref temp, ref hashWhere);
		}

		protected string exSelect(ref DataView dvList, ref Hashtable hashSelect, ref Hashtable hashWhere)
		{
			return exSelect(_strTableName, ref dvList, ref hashSelect, ref hashWhere);
		}

		protected string exSelect(ref DataView dvList, ref Hashtable hashWhere)
		{
			Hashtable temp = null;

			return exSelect(_strTableName, ref dvList, ref temp, ref hashWhere);
		}

		/// <summary>
		/// 数据项转换为SQL中的表达式
		/// </summary>
		/// <param name="param"></param>
		/// <returns></returns>
		public string ConvertString(string param)
		{
			// Without a database the SQL keyword null is returned, so a statement built from the
			// result still has a value in that place.
			if (_Database == null)
				return "null";
			else
				return _Database.ConvertString(param);
		}

		public string ConvertDecimal(string param)
		{
			if (_Database == null)
				return "null";
			else
				return _Database.ConvertDecimal(param);
		}

		public string ConvertDecimal(float param)
		{
			if (_Database == null)
				return "null";
			else
				return _Database.ConvertDecimal(param);
		}

		public string ConvertInteger(string param)
		{
			if (_Database == null)
				return "null";
			else
				return _Database.ConvertInteger(param);
		}

		public string ConvertInteger(long param)
		{
			if (_Database == null)
				return "null";
			else
				return _Database.ConvertInteger(param);
		}

		public string ConvertDate(DateTime param)
		{
			if (_Database == null)
				return "null";
			else
				return _Database.ConvertDate(param);
		}

		public string ConvertDate(string param)
		{
			if (_Database == null)
				return "null";
			else
				return _Database.ConvertDate(param);
		}

		public string ConvertDateTime(DateTime param)
		{
			if (_Database == null)
				return "null";
			else
				return _Database.ConvertDateTime(param);
		}

		public string ConvertDateTime(string param)
		{
			if (_Database == null)
				return "null";
			else
				return _Database.ConvertDateTime(param);
		}

		/// <summary>
		/// 取得指定列的最大值，失败或无记录时返回""
		/// </summary>
		/// <param name="strTable"></param>
		/// <param name="strColumn"></param>
		/// <returns></returns>
		public string exGetMax(string strTable, string strColumn)
		{
			// The column name goes into max() as given, without the IDLeft/IDRight wrapping that
			// the builders use.
			string strSQL = "select max(" + strColumn + ") from " + strTable;
			DataView dvResult = new DataView();

			string strResult = Query(strSQL, ref dvResult);
			// A failed query and an empty result both return "", so only Error tells them apart.
			if (strResult != "")
				return "";

			if (dvResult.Count == 0)
				return "";

			// Reads row 0, column 0, where the single aggregate value sits.
			return exDataView.CellValue(ref dvResult, 0, 0);
		}

		public string exGetMax(string strColumn)
		{
			return exGetMax(_strTableName, strColumn);
		}
	}
}
