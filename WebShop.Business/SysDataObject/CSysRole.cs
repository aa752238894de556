/*
 * Manages rows of the TSysRole table, mapping role IDs to role names. The two lookups select by
 * one column and return a cell of the first matching row. They return an empty string when the
 * select reports an error or finds nothing. Insert and Update call getNamebyID first to decide
 * whether the role ID is already taken or present, and Delete removes rows by role ID.
 */
using System.Data;
using System.Collections;
using Zentenor.ExLib.Database;
using Zentenor.ExLib.Data;

namespace WebShop.Business.SysDataObject
{	
	/// <summary>
	/// SysRole 角色管理
	/// </summary>
	public class CSysRole:exDataObject
	{
        public CSysRole(exDatabase uoDatabase): base(uoDatabase)
        {
            _strTableName = "TSysRole";
        }
        /// <summary>
        /// 根据角色名获取角色ID
        /// </summary>
        /// <param name="strRoleName">角色名</param>
        public string getIDByName(string strRoleName)
        { 
            System.Collections.Hashtable htbUserIDInfo = new System.Collections.Hashtable();
            htbUserIDInfo["RoleName"] = ConvertString(strRoleName);
            DataView dvUserInfo = new DataView();
            
            // A non-empty exSelect result is an error text; it is discarded here, so callers see
            // the same empty string as they would for an unknown role name.
            if(exSelect(ref dvUserInfo, ref htbUserIDInfo)!="")
            { return ""; }
            if(dvUserInfo.Count == 0)
            { return ""; }            
            return exDataView.CellValue(ref dvUserInfo,0,"roleid");
        }
        /// <summary>
        /// 根据角色ID获取角色名
        /// </summary>
        /// <param name="strRoleID">角色ID</param>
        public string getNamebyID(string strRoleID)
        { 
            System.Collections.Hashtable htbUserIDInfo = new System.Collections.Hashtable();
            htbUserIDInfo["roleid"] = ConvertString(strRoleID);
            DataView dvUserInfo = new DataView();
            
            if(exSelect(ref dvUserInfo, ref htbUserIDInfo)!="")
            { return ""; }
            if(dvUserInfo.Count == 0)
            { return ""; }            
            return exDataView.CellValue(ref dvUserInfo,0,"rolename");
        }

        /// <summary>
        /// 得到指定角色ID的记录
        /// </summary>
        /// <param name="dvList">数据源</param>
        /// <param name="strRoleID">角色ID</param>
        public string getRecord(string strRoleID, ref DataView dvList)
        {
            System.Collections.Hashtable htbUserIDInfo = new System.Collections.Hashtable();

            // The role ID goes through ConvertString, the same way the lookups and Delete build
            // their conditions.
            htbUserIDInfo["roleid"] = ConvertString(strRoleID);
            
            return exSelect(ref dvList, ref htbUserIDInfo);
        }
        /// <summary>
        /// 新增系统角色
        /// </summary>
        /// <param name="strRoleid">角色ID</param>
        /// <param name="strRoleName">角色名标识</param>
        public string Insert(string strRoleid, string strRoleName)
        {
            // An ID that already has a name stops the insert before exInsert runs.
            string strRoleNameCheck = this.getNamebyID(strRoleid);
            if(strRoleNameCheck!="")
            { return _strError = "";}

            System.Collections.Hashtable htbList = new System.Collections.Hashtable();
            
            htbList["roleid"] = ConvertString(strRoleid);
            htbList["rolename"] = ConvertString(strRoleName);

            return exInsert(ref htbList);
        }
        /// <summary>
        /// 更新角色名
        /// </summary>
        /// <param name="strRoleid">角色ID</param>
        /// <param name="strRoleName">角色名称</param>
        public string Update(string strRoleid, string strRoleName)
        {
            // The update goes ahead only when getNamebyID finds a non-empty name for the ID; only
            // rolename is then rewritten, and the ID itself stays unchanged.
            string strRoleNameCheck = this.getNamebyID(strRoleid);
            if(strRoleNameCheck=="" || strRoleNameCheck==null)
            { return _strError = ""; }
            
            System.Collections.Hashtable htbWhere = new System.Collections.Hashtable();
            System.Collections.Hashtable htbList = new System.Collections.Hashtable();

            htbWhere["roleid"] = ConvertString(strRoleid);
            htbList["rolename"] = ConvertString(strRoleName);

            return exUpdate(ref htbList, ref htbWhere);
        }
        /// <summary>
        /// 根据角色ID删除角色
        /// </summary>
        public string Delete(string strRoleID)
        {
            System.Collections.Hashtable htbWhere = new System.Collections.Hashtable();
            // Removes the rows whose roleid matches the condition and returns exDelete's text
            // unchanged.
            htbWhere["roleid"] = ConvertString(strRoleID);            
            return exDelete(ref htbWhere);
        }
	}
}
