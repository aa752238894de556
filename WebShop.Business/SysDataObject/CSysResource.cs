/*
 * Manages rows of the TSysresource table, where each page row holds a name, a link and a parent
 * page ID. Lookups map a page ID to its name or parent and a page name to its ID. Each returns the
 * first matching row's cell, or an empty string on error or no match. Insert refuses an ID that
 * already has a name and Update refuses an ID that has none. getDownResource reads the direct
 * children of a page by matching its ID against the parent column.
 */
using System;
using System.Data;
using System.Collections;
using Zentenor.ExLib.Database;
using Zentenor.ExLib.Data;

namespace WebShop.Business.SysDataObject
{	
	/// <summary>
	/// SysResource 资源管理
	/// </summary>
	public class CSysResource:exDataObject
	{
        public CSysResource(exDatabase uoDatabase): base(uoDatabase)
        {
            _strTableName = "TSysresource";
        }
        
        /// <summary>
        /// 根据资源名获取资源ID
        /// </summary>
        /// <param name="strPageName">资源名标识</param>
        public string getIDByName(string strPageName)
        { 
            System.Collections.Hashtable htbPageIDInfo = new System.Collections.Hashtable();
            htbPageIDInfo["pagename"] = ConvertString(strPageName);
            DataView dvUserInfo = new DataView();
            
            if(exSelect(ref dvUserInfo, ref htbPageIDInfo)!="")
            { return ""; }
            if(dvUserInfo.Count == 0)
            { return ""; }            
            // With duplicate page names, the ID of the first row in the view is returned.
            return exDataView.CellValue(ref dvUserInfo,0,"pageid");
        }
        
        /// <summary>
        /// 根据资源ID获取资源名
        /// </summary>
        /// <param name="strPageID">资源ID</param>
        public string getNamebyID(string strPageID)
        { 
            System.Collections.Hashtable htbPageIDInfo = new System.Collections.Hashtable();
            htbPageIDInfo["pageid"] = ConvertString(strPageID);
            DataView dvUserInfo = new DataView();
            
            if(exSelect(ref dvUserInfo, ref htbPageIDInfo)!="")
            { return ""; }
            if(dvUserInfo.Count == 0)
            { return ""; }            
            return exDataView.CellValue(ref dvUserInfo,0,"pagename");
        }

        /// <summary>
        /// 根据资源ID获取记录
        /// </summary>
        /// <param name="strPageID">资源ID</param>
        public string getRecord(string strPageID, ref DataView dvList)
        {
            System.Collections.Hashtable htbUserIDInfo = new System.Collections.Hashtable();
            // Unlike the lookups, this read and Delete convert the page ID with ConvertInteger
            // rather than ConvertString.
            htbUserIDInfo["pageid"] = ConvertInteger(strPageID);            
            return exSelect(ref dvList, ref htbUserIDInfo);
        }

        /// <summary>
        /// 新增资源
        /// </summary>
        /// <returns>返回空值表示正确，返回其它内容表示错误</returns>
        public string Insert(string strPageid, string strPageName,string strBSLink,
            string strParent,string strRemark)
        {
            // Existence is tested through getNamebyID, so an ID whose row has an empty page name,
            // or a failed select, lets the insert go ahead.
            string strParmIDCheck = this.getNamebyID(strPageid);
            if(strParmIDCheck != "")
            { return _strError = "资源已存在"; }

            System.Collections.Hashtable htbList = new System.Collections.Hashtable();
            
            htbList["Pageid"]= ConvertString(strPageid);
            htbList["Pagename"] = ConvertString(strPageName);
            htbList["bslink"]= ConvertString(strBSLink);
            htbList["Parent"] = ConvertString(strParent);
            htbList["Remark"]= ConvertString(strRemark);
            
            return exInsert(ref htbList);
        }
        /// <summary>
        /// 修改资源
        /// </summary>
        /// <param name="strPageid">资源ID</param>
        /// <param name="strPageName">资源名称</param>
        /// <param name="strBSLink">链接</param>
        /// <param name="strParent">父资源ID</param>
        /// <param name="strRemark">备注</param>
        public string Update(string strPageid, string strPageName, string strBSLink,
            string strParent, string strRemark)
        {
            // The update is refused with the not-found message whenever getNamebyID returns empty,
            // which also happens when the select itself fails.
            string strParmNameCheck = this.getNamebyID(strPageid);
            if(strParmNameCheck=="" || strParmNameCheck==null)
            { return _strError = "资源不存在"; }
           
            System.Collections.Hashtable htbWhere = new System.Collections.Hashtable();
            System.Collections.Hashtable htbList = new System.Collections.Hashtable();
            
            // Only the ID is the condition and all four other columns are replaced, so passing an
            // empty parent overwrites the stored one.
            htbWhere["Pageid"] = ConvertString(strPageid);

            htbList["Pagename"]= ConvertString(strPageName);
            htbList["bslink"] = ConvertString(strBSLink);
            htbList["Parent"]= ConvertString(strParent);
            htbList["Remark"] = ConvertString(strRemark);

            return exUpdate(ref htbList, ref htbWhere);
        }
        /// <summary>
        /// 根据资源ID删除资源
        /// </summary>
        public string Delete(string strPageID)
        {
            System.Collections.Hashtable htbWhere = new System.Collections.Hashtable();
            htbWhere["Pageid"] = ConvertInteger(strPageID);                        
            return exDelete(ref htbWhere);
        }
        
        /// <summary>
        /// 根据资源ID获取父资源ID
        /// </summary>
        /// <param name="strPageID">资源ID</param>
        public string getPageParent(string strPageID)
        { 
            System.Collections.Hashtable htbPageIDInfo = new System.Collections.Hashtable();
            htbPageIDInfo["Pageid"] = ConvertString(strPageID);
            DataView dvUserInfo = new DataView();
            
            if(exSelect(ref dvUserInfo, ref htbPageIDInfo)!="")
            { return ""; }
            if(dvUserInfo.Count == 0)
            { return ""; }            
            // Trim strips surrounding spaces from the stored parent ID, for example '01  ' comes
            // back as '01', so the value can be passed straight back into the ID lookups.
            return exDataView.CellValue(ref dvUserInfo,0,"Parent").Trim();
        }
        
        /// <summary>
        /// 根据资源ID获取下级资源
        /// </summary>
        /// <param name="strPageID">资源ID</param>
        public string getDownResource(string strPageID, ref DataView dvList)
        { 
            System.Collections.Hashtable htbPageIDInfo = new System.Collections.Hashtable();
            // Matches rows whose parent column equals the given ID, which gives direct children
            // only; deeper levels need another call per child.
            htbPageIDInfo["parent"] = ConvertString(strPageID);                        
            return exSelect(ref dvList, ref htbPageIDInfo);
        }
	}
}
