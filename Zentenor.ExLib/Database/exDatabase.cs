/*
 * An abstract base that fixes one set of database operations for concrete database classes to
 * implement: open, close, transactions, a query into a DataView, execute, value conversions to
 * strings and an image update. It also holds the identifier delimiters in protected fields.
 */
namespace Zentenor.ExLib.Database
{
	using System;
	using System.Data;
	using System.Collections;

	/// <summary>
	/// 数据库连接的抽象基类: exSQLServer, exOracle 由此派生, exDataObject 通过它访问数据库
	/// 各操作函数返回""表示成功, 否则返回错误信息
	/// </summary>
	public abstract class exDatabase
	{
		// 最近一次数据库操作的结果
		protected string _strError;

		// SQL语句中标识符的左右界定符
		protected string _IDLeft;
		protected string _IDRight;

		/// <summary>
		/// The delimiters are read-only from outside, so only a derived class can set them, through
		/// the protected fields.
		/// </summary>
		public string IDLeft
		{
			get {return _IDLeft;}
		}

		public string IDRight
		{
			get {return _IDRight;}
		}

		public abstract string Open();

		public abstract string Close();

		public abstract string BeginTrans();

		public abstract string CommitTrans();

		public abstract string RollbackTrans();

		/// <summary>
		/// Rows come back through the ref DataView, while the return value carries only the status.
		/// </summary>
		public abstract string Query(string strSQL, ref DataView dvResult);

		public abstract string Execute(string strCommand);

		public abstract string ConvertString(string param);

		public abstract string ConvertDecimal(string param);

		public abstract string ConvertDecimal(float param);

		public abstract string ConvertInteger(string param);

		public abstract string ConvertInteger(long param);

		public abstract string ConvertDate(DateTime param);

		public abstract string ConvertDate(string param);

		public abstract string ConvertDateTime(DateTime param);

		public abstract string ConvertDateTime(string param);

		public abstract string UpdateImage(string strTable, ref Hashtable hashWhere, string strColumn, byte[] byteFile);
	}
}
