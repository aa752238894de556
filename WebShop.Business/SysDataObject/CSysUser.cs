/*
 * Manages rows of the TSysUser table: name lookup, record reads, a check of user ID and password
 * together, insert, update, password changes and delete. getUserSourceRight joins a user through
 * role membership, role permissions and resources to work out what that user may do on one page,
 * and returns a USERRIGHT struct. Lookups and the check return the username of the first matching
 * row or an empty string, which merges a failed select with no match. Insert and Update call
 * getNamebyID first, so an existing user ID blocks an insert and an unknown one blocks an update.
 */
using System;
using System.Data;
using System.Collections;
using Zentenor.ExLib.Database;
using Zentenor.ExLib.Data;
namespace WebShop.Business.SysDataObject
{	
	/// <summary>
	/// SysUser 用户管理
	/// </summary>
	public class CSysUser:exDataObject
	{
        public CSysUser(exDatabase uoDatabase): base(uoDatabase)
        {
            _strTableName = "TSysUser";
        }

        /// <summary>
        /// 根据用户ID获取用户名
        /// </summary>
        /// <param name="userID">用户ID</param>
        public string getNamebyID(string userID)
        { 
            System.Collections.Hashtable htbUserIDInfo = new System.Collections.Hashtable();
            // When several rows match the ID, only the first row's username is returned.
            htbUserIDInfo["userid"] = ConvertString(userID);
            DataView dvUserInfo = new DataView();
            
            if(exSelect(ref dvUserInfo, ref htbUserIDInfo)!="")
            { return ""; }
            if(dvUserInfo.Count == 0)
            { return ""; }            
            return exDataView.CellValue(ref dvUserInfo,0,"username");
        }

        /// <summary>
        /// 得到指定用户ID的记录
        /// </summary>
        /// <param name="dvList">数据源</param>
        /// <param name="userID">用户ID标识</param>
        public string getRecord(string userID, ref DataView dvList)
        {
            System.Collections.Hashtable htbUserIDInfo = new System.Collections.Hashtable();

            // This read converts the ID with ConvertInteger, while getNamebyID uses ConvertString
            // for the same column.
            htbUserIDInfo["userid"] = this.ConvertInteger(userID);
            
            return exSelect(ref dvList, ref htbUserIDInfo);
        }
        /// <summary>
        /// 检测用户是否存在，返回用户名称
        /// </summary>
        /// <param name="userID">用户ID</param>
        /// <param name="password">口令字</param>
        public string checkRecord(string userID, string password)
        {
            System.Collections.Hashtable htbUserIDInfo = new System.Collections.Hashtable();

            // User ID and password are matched in one select. A non-empty username means the pair
            // was found; an empty one means a wrong pair, an unknown user or a select error.
            htbUserIDInfo["userid"] = ConvertString(userID);
            htbUserIDInfo["password"] = ConvertString(password);

            DataView dvUserInfo = new DataView();
            
            if(exSelect(ref dvUserInfo, ref htbUserIDInfo)!="")
            { return ""; }
            if(dvUserInfo.Count == 0)
            { return ""; }            
            return exDataView.CellValue(ref dvUserInfo,0,"username");
        }
        /// <summary>
        /// 根据用户ID，与资源ID获取用户权限
        /// </summary>
        /// <param name="strUserID">用户ID</param>
        /// <param name="strPageID">资源ID</param>
        public WebShop.Business.SysPubObject.GlobalParm.USERRIGHT getUserSourceRight(string strUserID, string strPageID)
        { 
            // Taking the struct from a fresh GlobalParm copies its structUserRight value, because
            // USERRIGHT is a struct; the three flags are then set to false so that any early
            // return grants nothing.
            WebShop.Business.SysPubObject.GlobalParm.USERRIGHT structRight = new WebShop.Business.SysPubObject.GlobalParm().structUserRight;
            structRight.check = false;
            structRight.edit = false;
            structRight.visible = false;

            string strSql = string.Empty;

            if(strUserID!="")
            {
                // The join runs from user to role membership, then to role and role permissions,
                // then to resource, keeping only rows for this user and this page. Each single
                // quote in either ID is doubled so it stays inside its SQL literal.
                strSql = strSql + "select tsysrolepers.canvisit as canvisit,tsysrolepers.canedit as canedit,tsysrolepers.cancheck as cancheck ";
                strSql = strSql + "   from tsysresource,tsysrole,tsysrolepers,tsysroleuser,tsysuser  ";
                strSql = strSql + "   where tsysresource.Pageid=tsysrolepers.Pageid and ";
                strSql = strSql + "   tsysrolepers.roleid=tsysrole.roleid  and tsysrole.roleid=tsysroleuser.roleid  ";
                strSql = strSql + "   and tsysroleuser.userid=tsysuser.userid and tsysuser.userid='" + (strUserID ?? "").Replace("'", "''") +"'  and ";
                strSql = strSql + "     tsysresource.PageId='" + (strPageID ?? "").Replace("'", "''") + "'";
            }
            DataView dvUserInfo = new DataView();
            
            Query(strSql,ref dvUserInfo);
            // With no permission row, all three flags stay false.
            if(dvUserInfo.Count == 0)
            { return structRight; }            
            
            // Only the first joined row is read, so if a user holds several roles with permissions
            // on the page, the other rows are not merged. Each flag is true only when the cell
            // text is exactly 1: for canvisit 1, canedit 0 and cancheck 1, visible and check come
            // out true and edit false.
            structRight.visible = exDataView.CellValue(ref dvUserInfo,0,"canvisit")=="1"?true:false;
           
            structRight.check = exDataView.CellValue(ref dvUserInfo,0,"cancheck")=="1"?true:false;            
            structRight.edit = exDataView.CellValue(ref dvUserInfo,0,"canedit")=="1"?true:false;
            return structRight;
        }

        /// <summary>
        /// 新增用户
        /// </summary>
        /// <returns>返回空值表示正确，返回其它内容表示错误</returns>
        public string Insert(string strUserid, string strName,string strEnterdate,
            string strsex,string strbirthday,string strphone,string straddress,
            string strmobil,string stremail,string strremark)
        {
            // An existing name for this ID stops the insert before any values are gathered.
            string strUserNameCheck = this.getNamebyID(strUserid);
            if(strUserNameCheck != "")
            { return _strError = ""; }

            System.Collections.Hashtable htbList = new System.Collections.Hashtable();

            htbList["userid"]= ConvertString(strUserid);
            htbList["username"] = ConvertString(strName);
            // New users start with a fixed default password and HasOff set to 0. Enterdate and
            // birthday go through ConvertDate and the rest through ConvertString.
            htbList["password"]= ConvertString("1234");
            htbList["Enterdate"] = ConvertDate(strEnterdate);
            htbList["HasOff"]= ConvertString("0");

            htbList["sex"] = ConvertString(strsex);
            htbList["birthday"]= ConvertDate(strbirthday);
            htbList["address"] = ConvertString(straddress);
            
            htbList["phone"]= ConvertString(strphone);
            htbList["mobil"] = ConvertString(strmobil);
            htbList["email"]= ConvertString(stremail);
            htbList["remark"] = ConvertString(strremark);

            return exInsert(ref htbList);
        }
        /// <summary>
        /// 修改用户信息
        /// </summary>
        /// <param name="strUserid">用户ID</param>
        /// <param name="strName">姓名</param>
        /// <param name="strEnterdate">入职日期</param>
        /// <param name="strsex">性别</param>
        /// <param name="strbirthday">生日</param>
        /// <param name="strphone">家庭电话</param>
        /// <param name="straddress">家庭地址</param>
        /// <param name="strmobil">手机号码</param>
        /// <param name="stremail">电子邮箱</param>
        /// <param name="strremark">备注</param>
        /// <param name="strHasOff">是否离职</param>
        /// <param name="strpassword">口令字</param>
        public string Update(string strUserid, string strName, string strEnterdate,
            string strsex,string strbirthday,string strphone,string straddress,
            string strmobil,string stremail,string strremark,string strpassword,
            string strHasOff)
        {
            string strUserNameCheck = this.getNamebyID(strUserid);
            if(strUserNameCheck=="" || strUserNameCheck==null)
            { return _strError = ""; }

            System.Collections.Hashtable htbWhere = new System.Collections.Hashtable();
            System.Collections.Hashtable htbList = new System.Collections.Hashtable();
            
            // The user ID is the only condition and every other column, password and HasOff
            // included, is overwritten, so callers must pass the current values of any fields they
            // mean to keep.
            htbWhere["userid"] = ConvertString(strUserid);

            htbList["username"]= ConvertString(strName);
            htbList["password"] = ConvertString(strpassword);
            htbList["Enterdate"]= ConvertDate(strEnterdate);
            htbList["HasOff"] = ConvertString(strHasOff);
            
            htbList["sex"]= ConvertString(strsex);
            htbList["birthday"] = ConvertDate(strbirthday);
            htbList["address"]= ConvertString(straddress);
            
            htbList["phone"] = ConvertString(strphone);
            htbList["mobil"]= ConvertString(strmobil);
            htbList["email"] = ConvertString(stremail);
            htbList["remark"]= ConvertString(strremark);

            return exUpdate(ref htbList, ref htbWhere);
        }
        /// <summary>
        /// 修改指定用户口令字
        /// </summary>
        /// <param name="userID">用户ID标识</param>
        /// <param name="strPassword">口令字符串</param>
        public string UpdatePassword(string userID, string strPassword)
        {
            System.Collections.Hashtable htbWhere = new System.Collections.Hashtable();
            htbWhere["id"] = ConvertInteger(userID);
            
            System.Collections.Hashtable htbList = new System.Collections.Hashtable();
            
            htbList["password"] = ConvertString(strPassword);

            return exUpdate(ref htbList, ref htbWhere);
        }
        /// <summary>
        /// 将用户口令字修改为1234
        /// </summary>
        /// <param name="userID">用户ID标识</param>
        public string ResetPassword(string userID)
        {
            System.Collections.Hashtable htbWhere = new System.Collections.Hashtable();
            htbWhere["userid"] = ConvertInteger(userID);
            
            System.Collections.Hashtable htbList = new System.Collections.Hashtable();
            
            // Sets the password column back to the same fixed default that Insert gives new users,
            // for rows matching the user ID.
            htbList["password"] = ConvertString("1234");

            return exUpdate(ref htbList, ref htbWhere);
        }
        /// <summary>
        /// 根据用户ID删除用户
        /// </summary>
        public string Delete(string userID)
        {
            System.Collections.Hashtable htbWhere = new System.Collections.Hashtable();
            htbWhere["userid"] = ConvertInteger(userID);            
            return exDelete(ref htbWhere);
        }
   	}
}
