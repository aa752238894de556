namespace WebShop.Business.SysPubObject
{
	/// <summary>
	/// 全局管理的数据，以结构式定义，方便调用。
	/// </summary>
	public class GlobalParm
    {
        /// <summary>
        /// Times are held as strings, so their format is whatever the code that fills them writes.
        /// </summary>
        public struct LOGDATA
        {
            public string PageID;
            public string PageName;
            public string UserID;
            public string Timein;
            public string Timeout;
            public string ClientName;
        };
        /// <summary>
		/// 日志数据
		/// </summary>
		public LOGDATA structlogData;
        public struct PAGEINFO
        {
            public string pageid;
            public string pagename;
            public string bslink;
            public string parent;
            public string remark;
        }
        /// <summary>
		/// 用户的特征数据，包括USERID,USERNAME等
		/// </summary>
		public struct USER
		{
			/// <summary>
			/// 用户代码
			/// </summary>
			public string userid;
			/// <summary>
			/// 用户姓名
			/// </summary>
			public string username;
		}
		/// <summary>
		/// 全局用户数据
		/// </summary>
		public USER structUser;

		/// <summary>
		/// 用户权限
		/// </summary>
		public struct USERRIGHT
		{
			/// <summary>
			/// 查询
			/// </summary>
			public bool check;

			/// <summary>
			/// 录入
			/// </summary>
			public bool visible;

			/// <summary>
			/// 编辑
			/// </summary>
			public bool edit;
		}
        /// <summary>
		/// 用户权限审核
		/// </summary>
		public USERRIGHT structUserRight;

		/// <summary>
		/// The constructor sets nothing, so string fields start as null and the rights flags as
		/// false until they are assigned.
		/// </summary>
		public GlobalParm()
		{
		}
	}
}
