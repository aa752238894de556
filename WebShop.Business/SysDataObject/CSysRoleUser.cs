/*
 * Manages the TSysRoleUser link table, whose rows pair a user ID with a role ID. getUserByRole
 * builds its SQL text directly from _strTableName, while the other methods pass Hashtable
 * conditions to the base helpers. getRecord serves as an existence test for one user-role pair.
 * Insert calls it so that a pair already present is not added again.
 */
using System.Data;
using System.Collections;
using Zentenor.ExLib.Database;
using Zentenor.ExLib.Data;

namespace WebShop.Business.SysDataObject
{	
	/// <summary>
	/// SysRoleUser 权限管理
	/// </summary>
	public class CSysRoleUser:exDataObject
	{
        public CSysRoleUser(exDatabase uoDatabase): base(uoDatabase)
        {
            _strTableName = "TSysRoleUser";
        }
        
        public string getUserByRole(string strRoleID, ref DataView dvList)
        {
            string strSql = string.Empty;
            // Only the userid column is selected, so the view holds one column listing the users
            // linked to that role.
            strSql = strSql + "select userid from " + _strTableName + " where roleid=" + ConvertString(strRoleID);
            return Query(strSql,ref dvList);
        }

        public string getRecord(string strRoleid,string strUserid)
        { 
            System.Collections.Hashtable htbUserIDInfo = new System.Collections.Hashtable();
            htbUserIDInfo["roleid"] = ConvertString(strRoleid);
            htbUserIDInfo["userid"] = ConvertString(strUserid);
            DataView dvUserInfo = new DataView();
            
            if(exSelect(ref dvUserInfo, ref htbUserIDInfo)!="")
            { return ""; }
            // Both columns have to match. The returned roleid only marks that the pair exists, and
            // an empty string means there is no pair or the select failed.
            if(dvUserInfo.Count == 0)
            { return ""; }            
            return exDataView.CellValue(ref dvUserInfo,0,"roleid");
        }
        /// <summary>
        /// 新增用户角色
        /// </summary>
        /// <param name="strUserid">用户ID</param>
        /// <param name="strRoleid">角色ID</param>
        public string Insert(string strUserid, string strRoleid)
        {
            string strRoleNameCheck = this.getRecord(strRoleid,strUserid);
            // An existing pair stops the insert, so this method does not link the same user and
            // role twice.
            if(strRoleNameCheck!="")
            { return _strError = "";}

            System.Collections.Hashtable htbList = new System.Collections.Hashtable();
            
            htbList["userid"] = ConvertString(strUserid);
            htbList["roleid"] = ConvertString(strRoleid);
            
            return exInsert(ref htbList);
        }
        /// <summary>
        /// 更新用户角色
        /// </summary>
        /// <param name="strUserid">用户ID</param>
        /// <param name="strRoleid">角色ID</param>
        public string Update(string strUserid, string strRoleid)
        {
            string strRoleNameCheck = this.getRecord(strRoleid,strUserid);
            if(strRoleNameCheck!="")
            { return _strError = ""; }
            
            System.Collections.Hashtable htbWhere = new System.Collections.Hashtable();
            System.Collections.Hashtable htbList = new System.Collections.Hashtable();

            // The condition is the user ID alone, so every row for this user gets the new role ID.
            htbWhere["userid"] = ConvertString(strUserid);
            htbList["roleid"] = ConvertString(strRoleid);

            return exUpdate(ref htbList, ref htbWhere);
        }
        /// <summary>
        /// 删除用户角色
        /// </summary>
        public string Delete(string strUserid,string strRoleid)
        {
            System.Collections.Hashtable htbWhere = new System.Collections.Hashtable();
            htbWhere["userid"] = ConvertInteger(strUserid);            
            htbWhere["roleid"] = ConvertInteger(strRoleid);            
            return exDelete(ref htbWhere);
        }
	}
}
