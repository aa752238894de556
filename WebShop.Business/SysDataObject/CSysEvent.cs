/*
 * Reads, adds and deletes rows of the TSysEvent log table through the exDataObject base, which the
 * constructor points at that table. Each method packs column-value pairs into a Hashtable and
 * hands it to the base's exSelect, exInsert or exDelete, then passes back the string those return.
 * Elsewhere in this layer an empty string means success and any other text is an error. The two
 * filtered readers first load rows for a page and then narrow the returned view in memory with a
 * DataView row filter, so the load has to succeed before the filter is set.
 */
using System.Data;
using Zentenor.ExLib.Database;
using Zentenor.ExLib.Data;

namespace WebShop.Business.SysDataObject
{	
	/// <summary>
	/// SysEvent 日志管理
	/// </summary>
	public class CSysEvent:exDataObject
	{
        public CSysEvent(exDatabase uoDatabase): base(uoDatabase)
        {
            _strTableName = "TSysEvent";
        }
        /// <summary>
        /// A non-empty page name becomes a one-column equality condition on pagename for exSelect.
        /// </summary>
        public string getRecordbyPageName(string strPageName, ref DataView dvList)
        {
            string strSql = string.Empty;
            if(strPageName!="")
            {
                System.Collections.Hashtable htbWhere = new System.Collections.Hashtable();
                htbWhere["pagename"] = ConvertString(strPageName);
                return exSelect(ref dvList, ref htbWhere);
            }
            return Query(strSql,ref dvList);
        }
        public string getRecordbyPageID(string strPageID, ref DataView dvList)
        {
            string strSql = string.Empty;
            if(strPageID !="")
            {
                System.Collections.Hashtable htbWhere = new System.Collections.Hashtable();
                htbWhere["PageID"] = ConvertString(strPageID);
                return exSelect(ref dvList, ref htbWhere);
            }
            return Query(strSql,ref dvList);
        }
        public void getFilterRecordByPageName(string strPageName, ref DataView dvList, string strFilter)
        {
            // A non-empty return from the load is an error text, so the filter is applied only
            // after a successful load, and on error the view is left as the load returned it.
            if(this.getRecordbyPageName(strPageName, ref dvList) != "") return;
            dvList.RowFilter = strFilter;
        }
        public void getFilterRecordByPageID(string strPageID, ref DataView dvList, string strFilter)
        {
            if(this.getRecordbyPageID(strPageID, ref dvList) != "") return;
            dvList.RowFilter = strFilter;
        }
        /// <summary>
        /// 新增日志
        /// </summary>
        public string Insert(string strPageID, string strPageName, string strUserid,
            string strTimein, string strTimeout,string strClientName)
        {
            System.Collections.Hashtable htbList = new System.Collections.Hashtable();
            
            htbList["PageID"] = ConvertString(strPageID);
            htbList["PageName"] = ConvertString(strPageName);
            htbList["Userid"] = ConvertString(strUserid);
            // Timein and Timeout are converted with ConvertDateTime rather than ConvertString, so
            // these two arguments are handled as date-time values while the other four columns go
            // in as strings.
            htbList["Timein"] = ConvertDateTime(strTimein);
            htbList["Timeout"] = ConvertDateTime(strTimeout);
            htbList["ClientName"] = ConvertString(strClientName);

            return exInsert(ref htbList);
        }        
        /// <summary>
        /// 根据页面ID删除日志
        /// </summary>
        public string DeleteByID(string strPageID)
        {
            System.Collections.Hashtable htbWhere = new System.Collections.Hashtable();
            // Removes every log row for the page ID, which can be many, since Insert adds a new
            // row on each call without checking for an existing one.
            htbWhere["PageID"] = ConvertString(strPageID);            
            return exDelete(ref htbWhere);
        }
        /// <summary>
        /// 根据页面名称删除日志
        /// </summary>
        public string DeleteByName(string strPageName)
        {
            System.Collections.Hashtable htbWhere = new System.Collections.Hashtable();
            htbWhere["PageName"] = ConvertString(strPageName);            
            return exDelete(ref htbWhere);
        }
        /// <summary>
        /// 根据流水号删除日志
        /// </summary>
        public string Delete(string strFlowNo)
        {
            System.Collections.Hashtable htbWhere = new System.Collections.Hashtable();
            htbWhere["FlowNo"] = ConvertString(strFlowNo);            
            return exDelete(ref htbWhere);
        }
	}
}
