/*
 * Manages rows of the TSysParm parameter table: lookups that turn a parameter name or ID into one
 * column value, record reads by ID or name, and insert, update and delete. Each lookup runs
 * exSelect with a one-column condition and returns the named cell of the first matching row. Both
 * a select error and an empty result come back as an empty string. Insert and Update call those
 * lookups first, so an existing parameter name blocks an insert and an ID with no row blocks an
 * update. In both cases the message is stored in _strError as well as returned.
 */
using System;
using System.Data;
using System.Collections;
using Zentenor.ExLib.Database;
using Zentenor.ExLib.Data;

namespace WebShop.Business.SysDataObject
{	
	/// <summary>
	/// SysParm 参数管理
	/// </summary>
	public class CSysParm:exDataObject
	{
        public CSysParm(exDatabase uoDatabase): base(uoDatabase)
        {
            _strTableName = "TSysParm";
        }
        /// <summary>
        /// 根据参数名获取参数ID
        /// </summary>
        /// <param name="strParmName">参数名标识</param>
        public string getIDByName(string strParmName)
        { 
            System.Collections.Hashtable htbUserIDInfo = new System.Collections.Hashtable();
            htbUserIDInfo["parmname"] = ConvertString(strParmName);
            DataView dvUserInfo = new DataView();
            
            // An empty string means exSelect succeeded and any other text is its error, which this
            // lookup discards, so callers cannot tell a failure from a missing parameter.
            if(exSelect(ref dvUserInfo, ref htbUserIDInfo)!="")
            { return ""; }
            // When several rows match, only row 0 is read, so the result is the ID of whichever
            // row the view lists first.
            if(dvUserInfo.Count == 0)
            { return ""; }            
            return exDataView.CellValue(ref dvUserInfo,0,"parmid");
        }
        
        /// <summary>
        /// 根据参数ID获取参数名
        /// </summary>
        /// <param name="strParmID">参数ID</param>
        public string getNamebyID(string strParmID)
        { 
            System.Collections.Hashtable htbUserIDInfo = new System.Collections.Hashtable();
            htbUserIDInfo["ParmID"] = ConvertString(strParmID);
            DataView dvUserInfo = new DataView();
            
            if(exSelect(ref dvUserInfo, ref htbUserIDInfo)!="")
            { return ""; }
            if(dvUserInfo.Count == 0)
            { return ""; }            
            return exDataView.CellValue(ref dvUserInfo,0,"parmname");
        }

        /// <summary>
        /// Uses the same select-then-first-cell pattern as getNamebyID but reads the parmvalue
        /// column, so an empty return covers an error, no matching row and a stored empty value
        /// alike.
        /// </summary>
        public string getValuebyID(string strParmID)
        { 
            System.Collections.Hashtable htbUserIDInfo = new System.Collections.Hashtable();
            htbUserIDInfo["ParmID"] = ConvertString(strParmID);
            DataView dvUserInfo = new DataView();
            
            if(exSelect(ref dvUserInfo, ref htbUserIDInfo)!="")
            { return ""; }
            if(dvUserInfo.Count == 0)
            { return ""; }            
            return exDataView.CellValue(ref dvUserInfo,0,"parmvalue");
        }
        public string getValuebyName(string strParmName)
        { 
            System.Collections.Hashtable htbUserIDInfo = new System.Collections.Hashtable();
            htbUserIDInfo["ParmName"] = ConvertString(strParmName);
            DataView dvUserInfo = new DataView();
            
            if(exSelect(ref dvUserInfo, ref htbUserIDInfo)!="")
            { return ""; }
            if(dvUserInfo.Count == 0)
            { return ""; }            
            return exDataView.CellValue(ref dvUserInfo,0,"parmvalue");
        }
        /// <summary>
        /// 根据参数ID获取记录
        /// </summary>
        /// <param name="strParmID">参数ID</param>
        public string getRecordByID(string strParmID, ref DataView dvList)
        {
            System.Collections.Hashtable htbUserIDInfo = new System.Collections.Hashtable();
            htbUserIDInfo["ParmID"] = ConvertString(strParmID);            
            return exSelect(ref dvList, ref htbUserIDInfo);
        }
        public string getRecordByName(string strParmName, ref DataView dvList)
        {
            string strParmIDCheck = string.Empty;
            // Resolves the name to an ID first and then selects by that ID, which takes two
            // queries; if the name is unknown the ID is empty and the second select runs with an
            // empty ParmID condition.
            strParmIDCheck = this.getIDByName(strParmName);
            System.Collections.Hashtable htbUserIDInfo = new System.Collections.Hashtable();
            htbUserIDInfo["ParmID"] = ConvertString(strParmIDCheck);            
            return exSelect(ref dvList, ref htbUserIDInfo);
        }
        /// <summary>
        /// 新增参数
        /// </summary>
        /// <returns>返回空值表示正确，返回其它内容表示错误</returns>
        public string Insert(string strParmName, string strParmValue, 
            string strValueType, string strParmType, string strIsSystem, 
            string strParmDescribe, string strValueList)
        {
            // Uniqueness is checked by name only: a non-empty ID means a row with this name was
            // found, so inserting a name that exists returns the exists message and writes
            // nothing.
            string strParmIDCheck = this.getIDByName(strParmName);
            if(strParmIDCheck != "")
            { return _strError = "该参数已存在"; }

            System.Collections.Hashtable htbList = new System.Collections.Hashtable();
            
            htbList["ParmName"]= ConvertString(strParmName);
            htbList["ParmValue"] = ConvertString(strParmValue);
            htbList["ValueType"]= ConvertString(strValueType);
            htbList["ParmType"] = ConvertString(strParmType);
            htbList["IsSystem"]= ConvertString(strIsSystem);
            htbList["ParmDescribe"] = ConvertString(strParmDescribe);
            htbList["ValueList"]= ConvertString(strValueList);
            
            return exInsert(ref htbList);
        }
        /// <summary>
        /// 修改参数
        /// </summary>
        /// <param name="strParmid">参数ID</param>
        /// <param name="strParmName">参数名称</param>
        /// <param name="strParmValue">参数值</param>
        /// <param name="strValueType">值类型</param>
        /// <param name="strParmType">参数类型</param>
        /// <param name="strIsSystem">是否系统参数</param>
        /// <param name="strParmDescribe">参数说明</param>
        /// <param name="strValueList">值列表</param>
        public string Update(string strParmid,string strParmName, string strParmValue, 
            string strValueType, string strParmType, string strIsSystem, 
            string strParmDescribe, string strValueList)
        {
            // The existence check reuses getNamebyID, so a row whose stored name is empty, or a
            // failed select, is treated as a missing record and the update is refused.
            string strParmNameCheck = this.getNamebyID(strParmid);
            if(strParmNameCheck=="" || strParmNameCheck==null)
            { return _strError = "记录不存在"; }
           
            System.Collections.Hashtable htbWhere = new System.Collections.Hashtable();
            System.Collections.Hashtable htbList = new System.Collections.Hashtable();
            
            // Only the ID is in the condition while all seven data columns are rewritten, so each
            // call overwrites every field, the name included.
            htbWhere["parmid"] = ConvertString(strParmid);

            htbList["ParmName"]= ConvertString(strParmName);
            htbList["ParmValue"] = ConvertString(strParmValue);
            htbList["ValueType"]= ConvertString(strValueType);
            htbList["ParmType"] = ConvertString(strParmType);
            htbList["IsSystem"]= ConvertString(strIsSystem);
            htbList["ParmDescribe"] = ConvertString(strParmDescribe);
            htbList["ValueList"]= ConvertString(strValueList);

            return exUpdate(ref htbList, ref htbWhere);
        }
        /// <summary>
        /// 根据参数ID删除参数
        /// </summary>
        public string DeleteById(string strParmID)
        {
            System.Collections.Hashtable htbWhere = new System.Collections.Hashtable();
            // Deletes whatever rows match the ID condition and returns exDelete's result
            // unchanged.
            htbWhere["parmid"] = ConvertString(strParmID);            
            return exDelete(ref htbWhere);
        }
        /// <summary>
        /// 根据参数名删除参数
        /// </summary>
        public string DeleteByName(string strParmName)
        {
            System.Collections.Hashtable htbWhere = new System.Collections.Hashtable();
            htbWhere["ParmName"] = ConvertString(strParmName);            
            return exDelete(ref htbWhere);
        }
	}
}
