// SQL Server stand-in: no SQL Server can be had here. A small server on 127.0.0.1 that speaks enough TDS 7.4 for
// System.Data.SqlClient (PRELOGIN without encryption, LOGIN7, SQL batches, RPC sp_executesql with parameters,
// transaction-manager requests) and runs every statement on a SQLite file through Mono.Data.Sqlite.
// Start: mono SqlServerStub.exe FILE.db PORT
namespace Stubs
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.IO;
	using System.Net;
	using System.Net.Sockets;
	using System.Text;
	using System.Threading;
	using Mono.Data.Sqlite;

	public class TdsServer
	{
		private TcpListener _Listener;
		private string _strFile;

		public TdsServer(string strFile, int iPort)
		{
			_strFile = strFile;
			_Listener = new TcpListener(IPAddress.Loopback, iPort);
		}

		public int Port
		{
			get {return ((IPEndPoint)_Listener.LocalEndpoint).Port;}
		}

		public void Start()
		{
			_Listener.Start();
			new Thread(() => {
				try
				{
					while(true)
					{
						TcpClient client = _Listener.AcceptTcpClient();
						new Thread(() => new Session(client, _strFile).Serve()) {IsBackground = true}.Start();
					}
				}
				catch(SocketException) {}
			}) {IsBackground = true}.Start();
		}

		public void Stop()
		{
			_Listener.Stop();
		}

		public static void Main(string[] args)
		{
			TdsServer server = new TdsServer(args[0], int.Parse(args[1]));
			server.Start();
			Console.WriteLine("SQL Server stand-in on 127.0.0.1," + server.Port + " over " + args[0]);
			Thread.Sleep(Timeout.Infinite);
		}

		private class Session
		{
			// SQL_Latin1_General_CP1_CI_AS
			private static readonly byte[] Collation = {0x09, 0x04, 0xD0, 0x00, 0x34};

			private TcpClient _Client;
			private string _strFile;
			private Stream _Stream;
			private SqliteConnection _Db;
			private SqliteTransaction _Transaction;
			private long _lTransactionID;
			private int _iPacketSize = 4096;
			private int _iNewPacketSize = 4096;

			public Session(TcpClient client, string strFile)
			{
				_Client = client;
				_strFile = strFile;
			}

			public void Serve()
			{
				try
				{
					_Stream = _Client.GetStream();
					_Db = SqliteEngine.Open(_strFile);
					byte status;
					byte[] payload;
					byte type;
					while((type = Read(out status, out payload)) != 0)
					{
						// Both reset bits roll back an open transaction, unlike SQL Server, which
						// keeps the transaction when only the skip-transaction reset bit (0x10) is
						// set.
						if((status & 0x18) != 0 && _Transaction != null) End(false);

						MemoryStream ms = new MemoryStream();
						BinaryWriter w = new BinaryWriter(ms);
						switch(type)
						{
							case 0x12: PreLogin(w); break;
							case 0x10: Login(w, payload); break;
							case 0x01: Batch(w, payload); break;
							case 0x03: Rpc(w, payload); break;
							case 0x0E: TransactionRequest(w, payload); break;
							case 0x06: Done(w, 0xFD, 0x20, 0, 0); break;
						}
						Send(ms.ToArray());
						_iPacketSize = _iNewPacketSize;
					}
				}
				catch(Exception ex)
				{
					Console.Error.WriteLine("connection closed: " + ex.Message);
				}
				finally
				{
					if(_Db != null) _Db.Close();
					_Client.Close();
				}
			}

			private byte Read(out byte status, out byte[] payload)
			{
				MemoryStream ms = new MemoryStream();
				byte[] header = new byte[8];
				status = 0;
				payload = null;
				do
				{
					if(!ReadFull(header, 8)) return 0;
					if(ms.Length == 0) status = header[1];
					byte[] body = new byte[(header[2] << 8 | header[3]) - 8];
					if(!ReadFull(body, body.Length)) return 0;
					ms.Write(body, 0, body.Length);
				}
				while((header[1] & 0x01) == 0);
				payload = ms.ToArray();
				return header[0];
			}

			private bool ReadFull(byte[] buffer, int iCount)
			{
				for(int i = 0, n; i < iCount; i += n)
				{
					if((n = _Stream.Read(buffer, i, iCount - i)) == 0) return false;
				}
				return true;
			}

			private void Send(byte[] data)
			{
				int iChunk = _iPacketSize - 8;
				byte id = 1;
				for(int i = 0; i == 0 || i < data.Length; i += iChunk)
				{
					int n = Math.Min(iChunk, data.Length - i);
					byte[] packet = new byte[n + 8];
					packet[0] = 0x04;
					packet[1] = (byte)(i + n >= data.Length ? 0x01 : 0x00);
					packet[2] = (byte)((n + 8) >> 8);
					packet[3] = (byte)(n + 8);
					packet[6] = id++;
					Buffer.BlockCopy(data, i, packet, 8, n);
					_Stream.Write(packet, 0, packet.Length);
				}
			}

			private static void BVarChar(BinaryWriter w, string str)
			{
				w.Write((byte)str.Length);
				w.Write(Encoding.Unicode.GetBytes(str));
			}

			// a token whose body follows its length as a USHORT
			private static void Token(BinaryWriter w, byte token, Action<BinaryWriter> body)
			{
				MemoryStream ms = new MemoryStream();
				body(new BinaryWriter(ms));
				w.Write(token);
				w.Write((ushort)ms.Length);
				w.Write(ms.ToArray());
			}

			private static void Done(BinaryWriter w, byte token, int iStatus, int iCommand, long lCount)
			{
				w.Write(token);
				w.Write((ushort)iStatus);
				w.Write((ushort)iCommand);
				w.Write(lCount);
			}

			/// <summary>
			/// The client's PRELOGIN options are never read, and the same reply goes out every
			/// time.
			/// </summary>
			private void PreLogin(BinaryWriter w)
			{
				// VERSION, ENCRYPTION (not supported), INSTOPT, MARS (off), terminator
				byte[] options = {0x00, 0, 21, 0, 6, 0x01, 0, 27, 0, 1, 0x02, 0, 28, 0, 1, 0x04, 0, 29, 0, 1, 0xFF,
					0x0F, 0x00, 0x07, 0xD0, 0, 0, 0x02, 0x00, 0x00};
				w.Write(options);
			}

			/// <summary>
			/// Any user name and password are accepted, because only the packet size and the
			/// database name are read, unlike SQL Server, which checks credentials.
			/// </summary>
			private void Login(BinaryWriter w, byte[] payload)
			{
				int iPacketSize = BitConverter.ToInt32(payload, 8);
				string strDatabase = Encoding.Unicode.GetString(payload, BitConverter.ToUInt16(payload, 68), BitConverter.ToUInt16(payload, 70) * 2);
				Token(w, 0xE3, b => {b.Write((byte)1); BVarChar(b, strDatabase == "" ? "master" : strDatabase); BVarChar(b, "master");});
				Token(w, 0xE3, b => {b.Write((byte)7); b.Write((byte)5); b.Write(Collation); b.Write((byte)0);});
				Token(w, 0xAD, b => {b.Write((byte)1); b.Write(new byte[] {0x74, 0x00, 0x00, 0x04}); BVarChar(b, "SqlServerStub"); b.Write(new byte[] {15, 0, 0x07, 0xD0});});
				Token(w, 0xE3, b => {b.Write((byte)4); BVarChar(b, iPacketSize.ToString()); BVarChar(b, _iPacketSize.ToString());});
				Done(w, 0xFD, 0, 0, 0);
				_iNewPacketSize = iPacketSize;
			}

			private void Batch(BinaryWriter w, byte[] payload)
			{
				int iHeaders = BitConverter.ToInt32(payload, 0);
				Run(w, Encoding.Unicode.GetString(payload, iHeaders, payload.Length - iHeaders), new List<SqliteParameter>(), 0xFD);
			}

			// sp_executesql: the statement, its declarations, then the values by name
			private void Rpc(BinaryWriter w, byte[] payload)
			{
				int pos = BitConverter.ToInt32(payload, 0);
				int iName = BitConverter.ToUInt16(payload, pos);
				pos += 2 + (iName == 0xFFFF ? 2 : iName * 2) + 2;
				List<SqliteParameter> parameters = new List<SqliteParameter>();
				try
				{
					while(pos < payload.Length)
					{
						string strName = Encoding.Unicode.GetString(payload, pos + 1, payload[pos] * 2);
						pos += 1 + payload[pos] * 2 + 1;
						parameters.Add(new SqliteParameter(strName, Value(payload, ref pos)));
					}
				}
				catch(NotSupportedException ex)
				{
					Error(w, ex.Message);
					Done(w, 0xFE, 0x02, 0, 0);
					return;
				}
				string strSQL = (string)parameters[0].Value;
				parameters.RemoveRange(0, Math.Min(2, parameters.Count));
				Run(w, strSQL, parameters, 0xFE);
			}

			private static object Value(byte[] payload, ref int pos)
			{
				byte type = payload[pos++];
				switch(type)
				{
					case 0xE7:
					case 0xEF:
						int iMax = BitConverter.ToUInt16(payload, pos);
						pos += 2 + 5;
						byte[] text = Bytes(payload, ref pos, iMax);
						return text == null ? (object)DBNull.Value : Encoding.Unicode.GetString(text);
					case 0xA5:
					case 0xAD:
						iMax = BitConverter.ToUInt16(payload, pos);
						pos += 2;
						return (object)Bytes(payload, ref pos, iMax) ?? DBNull.Value;
				}
				// Any parameter type other than these four is refused with an error, where SQL
				// Server would accept it.
				throw new NotSupportedException("parameter type 0x" + type.ToString("X2") + " is not supported");
			}

			// a USHORT length, or in chunks (PLP) for the (max) types
			private static byte[] Bytes(byte[] payload, ref int pos, int iMax)
			{
				MemoryStream ms = new MemoryStream();
				if(iMax != 0xFFFF)
				{
					int iLength = BitConverter.ToUInt16(payload, pos);
					pos += 2;
					if(iLength == 0xFFFF) return null;
					ms.Write(payload, pos, iLength);
					pos += iLength;
					return ms.ToArray();
				}
				ulong total = BitConverter.ToUInt64(payload, pos);
				pos += 8;
				if(total == ulong.MaxValue) return null;
				for(int iChunk; (iChunk = BitConverter.ToInt32(payload, pos)) != 0; pos += iChunk)
				{
					pos += 4;
					ms.Write(payload, pos, iChunk);
				}
				pos += 4;
				return ms.ToArray();
			}

			private void Run(BinaryWriter w, string strSQL, List<SqliteParameter> parameters, byte doneToken)
			{
				try
				{
					using(SqliteCommand cmd = new SqliteCommand(SqliteEngine.Translate(strSQL), _Db, _Transaction))
					{
						foreach(SqliteParameter param in parameters) cmd.Parameters.Add(param);
						using(SqliteDataReader reader = cmd.ExecuteReader())
						{
							if(reader.FieldCount > 0)
							{
								DataTable table = SqliteEngine.Load(reader);
								Table(w, table);
								Done(w, doneToken, 0x10, 0xC1, table.Rows.Count);
							}
							else
							{
								Done(w, doneToken, 0x10, 0, reader.RecordsAffected);
							}
						}
					}
				}
				catch(Exception ex)
				{
					w.BaseStream.SetLength(0);
					Error(w, ex.Message);
					Done(w, doneToken, 0x02, 0, 0);
				}
			}

			/// <summary>
			/// Every error goes out with number 50000 and severity 16, whatever SQLite reported,
			/// unlike SQL Server's own error numbers.
			/// </summary>
			private static void Error(BinaryWriter w, string strMessage)
			{
				Token(w, 0xAA, b => {
					b.Write(50000);
					b.Write((byte)1);
					b.Write((byte)16);
					b.Write((ushort)strMessage.Length);
					b.Write(Encoding.Unicode.GetBytes(strMessage));
					BVarChar(b, "SqlServerStub");
					BVarChar(b, "");
					b.Write(1);
				});
			}

			// COLMETADATA and ROWs: integers as bigint, reals as float, dates as datetime, bytes as varbinary(max), the rest as nvarchar(max)
			private static void Table(BinaryWriter w, DataTable table)
			{
				w.Write((byte)0x81);
				w.Write((ushort)table.Columns.Count);
				foreach(DataColumn column in table.Columns)
				{
					w.Write(0);
					w.Write((ushort)0x0001);
					switch(Kind(column.DataType))
					{
						case 'i': w.Write(new byte[] {0x26, 8}); break;
						case 'f': w.Write(new byte[] {0x6D, 8}); break;
						case 'd': w.Write(new byte[] {0x6F, 8}); break;
						case 'b': w.Write(new byte[] {0xA5, 0xFF, 0xFF}); break;
						default: w.Write(new byte[] {0xE7, 0xFF, 0xFF}); w.Write(Collation); break;
					}
					BVarChar(w, column.ColumnName);
				}
				foreach(DataRow row in table.Rows)
				{
					w.Write((byte)0xD1);
					foreach(DataColumn column in table.Columns)
					{
						object value = row[column];
						char kind = Kind(column.DataType);
						if(value == DBNull.Value && (kind == 'i' || kind == 'f' || kind == 'd')) {w.Write((byte)0); continue;}
						if(value == DBNull.Value) {w.Write(ulong.MaxValue); continue;}
						switch(kind)
						{
							case 'i': w.Write((byte)8); w.Write(Convert.ToInt64(value)); break;
							case 'f': w.Write((byte)8); w.Write(Convert.ToDouble(value)); break;
							case 'd':
								DateTime dt = (DateTime)value;
								w.Write((byte)8);
								w.Write((dt.Date - new DateTime(1900, 1, 1)).Days);
								w.Write((uint)Math.Round(dt.TimeOfDay.TotalMilliseconds * 0.3));
								break;
							default:
								byte[] data = kind == 'b' ? (byte[])value : Encoding.Unicode.GetBytes(value.ToString());
								w.Write((ulong)data.Length);
								if(data.Length > 0) {w.Write(data.Length); w.Write(data);}
								w.Write(0);
								break;
						}
					}
				}
			}

			private static char Kind(Type type)
			{
				switch(Type.GetTypeCode(type))
				{
					case TypeCode.Boolean: case TypeCode.Byte: case TypeCode.Int16: case TypeCode.Int32: case TypeCode.Int64: return 'i';
					case TypeCode.Single: case TypeCode.Double: case TypeCode.Decimal: return 'f';
					case TypeCode.DateTime: return 'd';
				}
				return type == typeof(byte[]) ? 'b' : 's';
			}

			// begin (5), commit (7) and rollback (8), each answered with the ENVCHANGE that the client waits for
			private void TransactionRequest(BinaryWriter w, byte[] payload)
			{
				int iRequest = BitConverter.ToUInt16(payload, BitConverter.ToInt32(payload, 0));
				try
				{
					if(iRequest == 5)
					{
						_Transaction = _Db.BeginTransaction();
						_lTransactionID++;
						Token(w, 0xE3, b => {b.Write((byte)8); b.Write((byte)8); b.Write(_lTransactionID); b.Write((byte)0);});
					}
					else if(_Transaction != null)
					{
						End(iRequest == 7);
						Token(w, 0xE3, b => {b.Write((byte)(iRequest == 7 ? 9 : 10)); b.Write((byte)0); b.Write((byte)8); b.Write(_lTransactionID);});
					}
					Done(w, 0xFD, 0, 0, 0);
				}
				catch(SqliteException ex)
				{
					Error(w, ex.Message);
					Done(w, 0xFD, 0x02, 0, 0);
				}
			}

			private void End(bool bCommit)
			{
				SqliteTransaction transaction = _Transaction;
				_Transaction = null;
				if(bCommit) transaction.Commit(); else transaction.Rollback();
			}
		}
	}
}
