/*
 * Runs one shared set of tests against two database links, exOracle and exSQLServer. Each test
 * goes through TableObject, a subclass of exDataObject that exposes its protected statement
 * builders. LinkTests holds the common parts: a temporary file path per test instance, the TItem
 * table that Opened creates, and deletion of the file in Dispose. Each derived class supplies its
 * link and the binary column type its dialect accepts, and adds tests for connection failures and
 * literal formats. The exSQLServer tests connect to a Stubs.TdsServer that the constructor starts
 * and Dispose stops.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;
using Zentenor.ExLib.Data;
using Zentenor.ExLib.Database;

// a table object over TItem, as WebShopBusiness's data objects are built on exDataObject
public class TableObject : exDataObject
{
	/// <summary>
	/// Setting the inherited table name makes the ex builders below write their statements against
	/// TItem.
	/// </summary>
	public TableObject(exDatabase link) : base(link) { _strTableName = "TItem"; }
	/// <summary>
	/// The wrappers copy their arguments into locals so they can be passed by ref; each builder
	/// returns an empty string on success and a message otherwise.
	/// </summary>
	public string Insert(Hashtable columns) { return exInsert(ref columns); }
	public string Update(Hashtable columns, Hashtable where) { return exUpdate(ref columns, ref where); }
	public string Delete(Hashtable where) { return exDelete(ref where); }
	public string Select(ref DataView dv, Hashtable select, Hashtable where) { return exSelect(ref dv, ref select, ref where); }
}

// what both links do alike; each link's own class below runs them
public abstract class LinkTests : IDisposable
{
	/// <summary>
	/// xUnit creates a new instance for each test, so each test gets its own file under the temp
	/// directory.
	/// </summary>
	protected string _strFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".db");
	protected abstract exDatabase Link();
	protected abstract string BlobType { get; }
	public virtual void Dispose() { File.Delete(_strFile); }

	/// <summary>
	/// Opens the link and creates TItem with integer, text and date columns, so each test that
	/// calls this starts from an empty table.
	/// </summary>
	protected TableObject Opened()
	{
		TableObject obj = new TableObject(Link());
		Assert.Equal("", obj.OpenDatabase());
		Assert.Equal("", obj.Execute("create table TItem (id int, name varchar(40), born date)"));
		return obj;
	}

	/// <summary>
	/// Null select and where tables make exSelect return every column of every row.
	/// </summary>
	protected static DataView All(TableObject obj)
	{
		DataView dv = new DataView();
		Assert.Equal("", obj.Select(ref dv, null, null));
		return dv;
	}

	[Fact]
	public void TransactionsKeepOrDropRows()
	{
		TableObject obj = Opened();
		Assert.Equal("", obj.BeginTrans());
		// While a transaction is open, BeginTrans refuses to nest and returns a message.
		Assert.Equal("前一个事务尚未提交, 无法打开新事务", obj.BeginTrans());
		Assert.Equal("", obj.Insert(new Hashtable {{"id", "1"}}));
		Assert.Equal("", obj.CommitTrans());
		Assert.Equal("", obj.BeginTrans());
		Assert.Equal("", obj.Insert(new Hashtable {{"id", "2"}}));
		Assert.Equal("", obj.RollbackTrans());
		// Row 1 was committed and row 2 rolled back, so one row remains; a second RollbackTrans
		// with no open transaction returns a message.
		Assert.Equal("事务尚未启动", obj.RollbackTrans());
		Assert.Equal(1, All(obj).Count);
	}

	[Fact]
	public void ConvertedValuesReadBack()
	{
		TableObject obj = Opened();
		// ConvertString quotes the text and doubles any embedded single quote; null becomes the
		// SQL literal null.
		Assert.Equal("'O''Brien'", obj.ConvertString("O'Brien"));
		Assert.Equal("null", obj.ConvertString(null));
		Assert.Equal(".5", obj.ConvertDecimal(".5"));
		Assert.Equal("-2.5", obj.ConvertDecimal("-2.5"));
		// A leading dot and a minus sign pass, but a comma turns the value into null, as does an
		// unparseable date.
		Assert.Equal("null", obj.ConvertDecimal("1,5"));
		Assert.Equal("-1", obj.ConvertInteger("-1"));
		Assert.Equal("null", obj.ConvertDate("not a date"));
		// The converted literals go into Insert as they are, and reading the row back shows they
		// round-trip.
		Assert.Equal("", obj.Insert(new Hashtable {{"id", obj.ConvertInteger(7)}, {"name", obj.ConvertString("O'Brien")}, {"born", obj.ConvertDate("2024-02-29")}}));

		DataView dv = All(obj);
		Assert.Equal("7", exDataView.CellValue(ref dv, 0, "id"));
		Assert.Equal("O'Brien", exDataView.CellValue(ref dv, 0, "name"));
		Assert.Equal(new DateTime(2024, 2, 29), (DateTime)dv[0]["born"]);
	}

	[Fact]
	public void UpdateImageWritesBytesIntoTheNamedRow()
	{
		TableObject obj = Opened();
		Assert.Equal("", obj.Execute("create table TPic (id int, pic " + BlobType + ")"));
		Assert.Equal("", obj.Execute("insert into TPic (id) values (1)"));
		Assert.Equal("", obj.Execute("insert into TPic (id) values (2)"));
		byte[] image = new byte[10000];
		new Random(1).NextBytes(image);
		Hashtable where = null;
		// A null where writes the two bytes into every row. The where on id 2 then overwrites only
		// that row, so row 1 keeps the two bytes and row 2 gets the 10000 random ones.
		Assert.Equal("", obj.getDatabase().UpdateImage("TPic", ref where, "pic", new byte[] {1, 2}));
		where = new Hashtable {{"id", "2"}};
		Assert.Equal("", obj.getDatabase().UpdateImage("TPic", ref where, "pic", image));

		DataView dv = new DataView();
		Assert.Equal("", obj.Query("select id, pic from TPic order by id", ref dv));
		Assert.Equal(new byte[] {1, 2}, (byte[])dv[0]["pic"]);
		Assert.Equal(image, (byte[])dv[1]["pic"]);
	}

	[Fact]
	public void TableObjectBuildsItsStatements()
	{
		TableObject obj = Opened();
		// Insert values are raw SQL text, so string values carry their own quotes.
		Assert.Equal("", obj.Insert(new Hashtable {{"id", "1"}, {"name", "'苹果'"}}));
		Assert.Equal("", obj.Insert(new Hashtable {{"id", "2"}, {"name", "'梨'"}}));
		Assert.Equal("", obj.Update(new Hashtable {{"name", "'香梨'"}}, new Hashtable {{"id", "2"}}));

		DataView dv = new DataView();
		// The key of the select table names the column to read, and the result holds only that
		// column.
		Assert.Equal("", obj.Select(ref dv, new Hashtable {{"name", null}}, new Hashtable {{"id", "2"}}));
		Assert.Equal(1, dv.Table.Columns.Count);
		Assert.Equal("香梨", exDataView.CellValue(ref dv, 0, 0));
		// exGetMax gives the largest id as text, 2 after rows 1 and 2, and an empty string once
		// the table is empty.
		Assert.Equal("2", obj.exGetMax("TItem", "id"));

		Assert.Equal("", obj.Delete(new Hashtable {{"id", "1"}}));
		Assert.Equal(1, All(obj).Count);
		// A null where deletes every row.
		Assert.Equal("", obj.Delete(null));
		Assert.Equal(0, All(obj).Count);
		Assert.Equal("", obj.exGetMax("TItem", "id"));
	}
}

public class OracleLinkTests : LinkTests
{
	protected override exDatabase Link() { return new exOracle(_strFile, "scott", "tiger"); }
	protected override string BlobType { get { return "blob"; } }

	[Fact]
	public void ConnectsByPartsOrByStringAndReportsFailures()
	{
		// A fourth argument is taken as extra connection options.
		Assert.Equal("", new TableObject(new exOracle(_strFile, "scott", "tiger", "Pooling=false")).OpenDatabase());
		TableObject obj = new TableObject(new exOracle("Data Source=" + _strFile + ";User ID=scott;Password=tiger"));
		// A link built from a whole connection string is not opened yet, so Execute, Query and
		// UpdateImage each return the not-open message.
		Assert.Equal("数据库连接尚未打开", obj.Execute("create table T (id int)"));
		DataView dv = new DataView();
		Assert.Equal("数据库连接尚未打开", obj.Query("select 1", ref dv));
		Hashtable where = null;
		Assert.Equal("数据库连接尚未打开", obj.getDatabase().UpdateImage("T", ref where, "pic", new byte[1]));
		Assert.Equal("", obj.OpenDatabase());
		Assert.Equal("", obj.CloseDatabase());
		Assert.Equal("数据库连接参数没有定义", new exOracle("").Open());
		// An empty connection string is rejected before any attempt, and a path in a missing
		// directory yields a provider message starting with Code:.
		Assert.StartsWith("Code: ", new exOracle("/no/such/dir/x.db", "scott", "tiger").Open());
	}

	[Fact]
	public void WritesOracleLiterals()
	{
		TableObject obj = Opened();
		// Zero seconds are filled in and the text is wrapped in TO_DATE with a 24-hour mask; the
		// insert below stores it and the time reads back intact.
		Assert.Equal("TO_DATE( '2024-02-29 13:45:00', 'YYYY-MM-DD HH24:MI:SS' )", obj.ConvertDateTime("2024-02-29 13:45"));
		Assert.Equal("", obj.Execute("create table TLog (t date)"));
		Assert.Equal("", obj.Execute("insert into TLog (t) values (" + obj.ConvertDateTime("2024-02-29 13:45") + ")"));
		DataView dv = new DataView();
		Assert.Equal("", obj.Query("select t from TLog", ref dv));
		Assert.Equal(new DateTime(2024, 2, 29, 13, 45, 0), (DateTime)dv[0][0]);
		// A failed query returns the provider's message text rather than throwing.
		Assert.Contains("no such table: TNone", obj.Query("select * from TNone", ref dv));
	}
}

public class SqlServerLinkTests : LinkTests
{
	Stubs.TdsServer _Server;

	public SqlServerLinkTests()
	{
		// Built with port 0 and started before any test runs; Link reads its Port afterwards.
		_Server = new Stubs.TdsServer(_strFile, 0);
		_Server.Start();
	}

	/// <summary>
	/// The server is stopped before the base class deletes the file.
	/// </summary>
	public override void Dispose() { _Server.Stop(); base.Dispose(); }
	protected override exDatabase Link() { return new exSQLServer("127.0.0.1," + _Server.Port, "WebShop", "sa", "secret"); }
	protected override string BlobType { get { return "image"; } }

	[Fact]
	public void ConnectsByPartsOrByStringAndReportsFailures()
	{
		exSQLServer link = new exSQLServer("Data Source=127.0.0.1," + _Server.Port + ";Initial Catalog=WebShop;User ID=sa;Password=secret");
		Assert.Equal("", link.Open());
		Assert.Equal("", link.Close());
		// Binding a listener to port 0 and then stopping it yields a port that nothing listens on.
		// Connecting there with a 2-second timeout fails, and the failure comes back as an indexed
		// error list starting at Index #0.
		TcpListener free = new TcpListener(IPAddress.Loopback, 0);
		free.Start();
		int iPort = ((IPEndPoint)free.LocalEndpoint).Port;
		free.Stop();
		exSQLServer down = new exSQLServer("127.0.0.1," + iPort, "WebShop", "sa", "secret", "Connect Timeout=2");
		Assert.StartsWith("Index #0\nMessage: ", down.Open());
		// Execute on the unopened link reports its failure in the same format.
		Assert.StartsWith("Index #0\nMessage: ", down.Execute("create table T (id int)"));
	}

	[Fact]
	public void QueryOpensTheLinkAndTransactionsCanBeShared()
	{
		exSQLServer link = (exSQLServer)Link();
		// No transaction exists before the link opens, and setTransaction on a closed link returns
		// a message.
		Assert.Null(link.getTransaction());
		Assert.Equal("数据库连接未打开", link.setTransaction(null));
		DataView dv = new DataView();
		// Query opens the closed link by itself, while the exOracle link reports it as not open.
		Assert.Equal("", link.Query("select 'x' as name", ref dv));
		Assert.Equal("x", exDataView.CellValue(ref dv, 0, "name"));

		Assert.Equal("", link.Execute("create table TItem (id int)"));
		// After Execute the link holds a transaction, and getTransaction returns that same object
		// each time.
		System.Data.SqlClient.SqlTransaction transaction = link.getTransaction();
		Assert.Same(transaction, link.getTransaction());
		Assert.Equal("", link.Execute("insert into TItem (id) values (1)"));
		// Passing null detaches the transaction from the link, and rolling it back by hand removes
		// the inserted row, so the select finds none.
		Assert.Equal("", link.setTransaction(null));
		transaction.Rollback();
		Assert.Equal("", link.Query("select * from TItem", ref dv));
		Assert.Equal(0, dv.Count);
		// This link writes the date and time as a plain quoted string, with seconds added.
		Assert.Equal("'2024-02-29 13:45:00'", link.ConvertDateTime("2024-02-29 13:45"));
		Assert.Contains("no such table: TNone", link.Execute("delete TNone where [id]=1"));
	}
}
