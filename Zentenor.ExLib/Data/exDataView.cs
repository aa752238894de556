/*
 * Turns one DataView cell, picked by row and column position or by column name, into a string,
 * with a database null giving an empty string.
 */
namespace Zentenor.ExLib.Data
{
	using System;
	using System.Data;

	/// <summary>
	/// DataView的辅助函数
	/// </summary>
	public class exDataView
	{
		/// <summary>
		/// 取得指定行、列(按列序号)的值, 数据库空值返回""
		/// </summary>
		public static string CellValue(ref DataView dvData, int iRow, int iColumn)
		{
			// Rows are counted in the view's sorted, filtered order.
			object objValue = dvData[iRow][iColumn];

			return objValue == DBNull.Value ? "" : objValue.ToString();
		}

		/// <summary>
		/// 取得指定行、列(按列名)的值, 数据库空值返回""
		/// </summary>
		public static string CellValue(ref DataView dvData, int iRow, string strColumn)
		{
			object objValue = dvData[iRow][strColumn];

			return objValue == DBNull.Value ? "" : objValue.ToString();
		}
	}
}
