<%@ Page Language="C#" %>
<%@ Import Namespace="System.Data" %>
<%@ Register TagPrefix="zx" Namespace="Zentenor.ExLib.WebControl" Assembly="ZentenorExLib" %>
<script runat="server">
	void BindProducts()
	{
		DataTable table = new DataTable();
		table.Columns.Add("编号");
		table.Columns.Add("商品");
		string[] names = {"苹果", "香梨", "葡萄", "西瓜", "橙子", "香蕉", "桃子"};
		for(int i = 0; i < names.Length; i++) table.Rows.Add(i + 1, names[i]);

		DataView dv = new DataView(table);
		gridProducts.exDataBind(ref dv);
		lblCount.Text = gridProducts.exCountDescript();
	}

	void Page_Load(object sender, EventArgs e)
	{
		if(!IsPostBack) BindProducts();
	}

	void gridProducts_PageIndexChanged(object sender, DataGridPageChangedEventArgs e)
	{
		gridProducts.CurrentPageIndex = e.NewPageIndex;
		BindProducts();
	}
</script>
<html>
<head>
	<title>ZentenorExLib</title>
	<script type="text/javascript" src="DatePicker.js"></script>
</head>
<body>
	<form runat="server">
		<p>日期: <asp:TextBox id="txtDate" runat="server" /> <zx:exDatePicker id="pickDate" runat="server" ControlName="txtDate" /></p>
		<p>性别: <zx:exRadioButton id="rbMale" runat="server" GroupName="sex" Text="男" Checked="true" /> <zx:exRadioButton id="rbFemale" runat="server" GroupName="sex" Text="女" /></p>
		<zx:exDataGrid id="gridProducts" runat="server" AllowPaging="true" PageSize="3" OnPageIndexChanged="gridProducts_PageIndexChanged" />
		<p><asp:Label id="lblCount" runat="server" /></p>
	</form>
</body>
</html>
