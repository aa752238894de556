using Zentenor.ExLib.Database;
using WebShop.Business.SysDataObject;

namespace WebShop.Business.SysPubObject
{
	/// <summary>
	/// 数据库访问对象默认配置
	/// </summary>
	public class DataObjectFactory
	{
		private string strDBType;
		private string strDBServer;
		private string strDBDatabase;
		private string strDBUserID;
		private string strDBPassword;
		
		/// <summary>
		/// 创建数据库连接
		/// </summary>
		/// <returns>OTHER:ERROR</returns>
		protected exDatabase CreateDBLink(string strType,string strServer,string strDatabase,string strUserID,string strPassword)
		{
            // The type has to be exactly ORACLE or SQLSERVER, case included. Any other value, or a
            // null one before SetConfig has run, falls to default and returns null, which the
            // Create_Sys_ methods pass straight into the data object constructors. The Oracle
            // branch does not use the database name.
            switch(strType)
			{
				case "ORACLE":
                    return new exOracle(strServer, strUserID, strPassword);
				case "SQLSERVER":
					return new exSQLServer(strServer, strDatabase, strUserID, strPassword);
				default:
					return null;
			}
		}
        
		/// <summary>
		/// 设置数据库连接基本参数
		/// </summary>
		public void SetConfig(string strType,string strServer,string strDatabase,string strUserID,string strPassword)
		{
			// Call this before any Create_Sys_ method; the values are kept until the next call and
			// reused for every link created.
			this.strDBType		= strType;
			this.strDBServer	= strServer;
			this.strDBDatabase	= strDatabase;
			this.strDBUserID	= strUserID;
			this.strDBPassword	= strPassword;
		}
       
		/// <summary>
        /// 创建数据库连接
		/// </summary>
		public exDatabase CreateWebShopDBLink()
		{
			return CreateDBLink(this.strDBType,this.strDBServer,this.strDBDatabase,this.strDBUserID,this.strDBPassword);
		}
            
        public CSysUser Create_Sys_CSysUser()
        {
            return new CSysUser(this.CreateWebShopDBLink());
        }
        public CSysRole Create_Sys_CSysRole()
        {
            return new CSysRole(this.CreateWebShopDBLink());
        }
        public CSysRoleUser Create_Sys_CSysRoleUser()
        {
            return new CSysRoleUser(this.CreateWebShopDBLink());
        }        
        public CSysEvent Create_Sys_CSysEvent()
        {
            return new CSysEvent(this.CreateWebShopDBLink());
        }
        public CSysParm Create_Sys_CSysParm()
        {
            return new CSysParm(this.CreateWebShopDBLink());
        }        
        public CSysResource Create_Sys_CSysResource()
        {
            return new CSysResource(this.CreateWebShopDBLink());
        }
	}

    //公司名称类
    public static class CopyRight
    {
        public static string GetCompanyName()
        {
            return "示例软件有限公司";
        }
        public static string GetCompanyAddr()
        {
            return "示例市示例路1号";
        }
        public static string GetDesigner()
        {
            return "程序开发:开发人员,界面设计:设计人员";
        }
        public static string GetCopyRight()
        {
            return "所有权保留2000-2006 版本号V1.0";
        }
    }
}
