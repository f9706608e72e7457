// Stand-in for Microsoft SQL Server: listens on 127.0.0.1 (port from the first argument, 1433 by
// default) and speaks enough TDS 7.4 for Mono's System.Data.SqlClient: PRELOGIN (no encryption),
// LOGIN7 with a SQL login checked against master's syslogins, SQL batches and RPC sp_executesql with
// parameters. Each statement runs on SQLite after Transact-SQL.Rewrite; one SQLite database per
// database, built at start from the .sql scripts of the data folder (second argument, else "data"
// beside the program). Result columns carry SQL Server types taken from the declared column types.
using System.Collections.Concurrent;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Microsoft.Data.Sqlite;

namespace ZenleZa.GT.Stubs.SqlServer;

public static class Program
{
	internal static readonly ConcurrentDictionary<string, string> Databases = new(StringComparer.OrdinalIgnoreCase);

	public static int Main(string[] args)
	{
		int port = args.Length > 0 ? int.Parse(args[0]) : 1433;
		string data = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "data");
		string dir = Path.Combine(Path.GetTempPath(), "zenleza-sqlserver-" + port);
		Directory.CreateDirectory(dir);
		// Every start deletes and rebuilds each database from its own .sql script, named after the
		// file, so nothing written survives a restart, unlike SQL Server, which keeps its
		// databases.
		foreach (string script in Directory.GetFiles(data, "*.sql").OrderBy(f => f))
		{
			string name = Path.GetFileNameWithoutExtension(script);
			string file = Path.Combine(dir, name + ".db");
			File.Delete(file);
			using (var cn = new SqliteConnection("Data Source=" + file + ";Pooling=False"))
			{
				cn.Open();
				using var cmd = new SqliteCommand(File.ReadAllText(script), cn);
				cmd.ExecuteNonQuery();
			}
			Databases[name] = file;
		}
		using (var cn = new SqliteConnection("Data Source=" + Databases["master"] + ";Pooling=False"))
		{
			cn.Open();
			// sysdatabases here has only a name column, while SQL Server's has many more.
			new SqliteCommand("create table sysdatabases (name nvarchar(128))", cn).ExecuteNonQuery();
			foreach (string name in Databases.Keys)
			{
				var cmd = new SqliteCommand("insert into sysdatabases (name) values (@name)", cn);
				cmd.Parameters.AddWithValue("@name", name);
				cmd.ExecuteNonQuery();
			}
		}
		var listeners = new List<TcpListener> { new TcpListener(IPAddress.Loopback, port) };
		if (Socket.OSSupportsIPv6)
			listeners.Add(new TcpListener(IPAddress.IPv6Loopback, port));
		foreach (var l in listeners)
		{
			try { l.Start(); }
			catch (SocketException) when (l.LocalEndpoint.AddressFamily == AddressFamily.InterNetworkV6) { continue; }
			_ = Task.Run(async () => { while (true) { var c = await l.AcceptTcpClientAsync(); _ = Task.Run(() => new Session(c).Run()); } });
		}
		Console.WriteLine($"SQL Server stand-in on 127.0.0.1:{port}, databases: {string.Join(", ", Databases.Keys.Order())}");
		Thread.Sleep(Timeout.Infinite);
		return 0;
	}
}

/// <summary>One client connection: TDS messages in, token streams out.</summary>
class Session
{
	const byte ColMetadata = 0x81, Row = 0xD1, Done = 0xFD, DoneProc = 0xFE, DoneInProc = 0xFF,
		Error = 0xAA, LoginAck = 0xAD, EnvChange = 0xE3, ReturnStatus = 0x79;
	static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

	readonly TcpClient client;
	readonly NetworkStream stream;
	int packetSize = 4096;
	SqliteConnection db;
	string dbName;

	public Session(TcpClient c) { client = c; stream = c.GetStream(); }

	public void Run()
	{
		try
		{
			while (ReadMessage(out byte type, out byte[] msg))
			{
				switch (type)
				{
					case 0x12: Send(PreloginAnswer()); break;
					case 0x10: if (!Login(msg)) return; break;
					case 0x01: Send(Batch(Encoding.Unicode.GetString(msg, HeadersLength(msg), msg.Length - HeadersLength(msg)), null, false)); break;
					case 0x03: Send(Rpc(msg)); break;
					case 0x06: Send(DoneToken(Done, 0x20, 0)); break;
					// Any other message type, such as a transaction manager request, ends the
					// session without an answer, whereas SQL Server serves it.
					default: return;
				}
			}
		}
		catch (IOException) {}
		catch (Exception e) { Console.Error.WriteLine(e); }
		finally { db?.Dispose(); client.Close(); }
	}

	bool ReadMessage(out byte type, out byte[] msg)
	{
		var body = new MemoryStream();
		byte[] head = new byte[8];
		type = 0;
		msg = null;
		do
		{
			if (!ReadExactly(head, 8))
				return false;
			type = head[0];
			byte[] part = new byte[(head[2] << 8 | head[3]) - 8];
			if (!ReadExactly(part, part.Length))
				return false;
			body.Write(part);
		} while ((head[1] & 0x01) == 0);
		msg = body.ToArray();
		return true;
	}

	bool ReadExactly(byte[] buf, int n)
	{
		for (int got = 0, r; got < n; got += r)
			if ((r = stream.Read(buf, got, n - got)) == 0)
				return false;
		return true;
	}

	void Send(byte[] data)
	{
		int max = packetSize - 8, id = 1;
		for (int off = 0; off == 0 || off < data.Length; off += max)
		{
			int len = Math.Min(max, data.Length - off);
			bool last = off + len >= data.Length;
			byte[] p = new byte[len + 8];
			p[0] = 0x04;
			p[1] = (byte)(last ? 0x01 : 0x00);
			p[2] = (byte)((len + 8) >> 8);
			p[3] = (byte)(len + 8);
			p[6] = (byte)id++;
			Array.Copy(data, off, p, 8, len);
			stream.Write(p);
			if (last)
				break;
		}
	}

	static int HeadersLength(byte[] msg) { return BitConverter.ToInt32(msg, 0); }

	static byte[] PreloginAnswer()
	{
		// VERSION, ENCRYPTION (not supported), INSTOPT, THREADID, MARS, terminator; then their data.
		byte[][] values = { new byte[] { 11, 0, 0, 0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, Array.Empty<byte>(), new byte[] { 0 } };
		var w = new MemoryStream();
		int offset = values.Length * 5 + 1;
		for (int i = 0; i < values.Length; i++)
		{
			w.Write(new byte[] { (byte)i, (byte)(offset >> 8), (byte)offset, 0, (byte)values[i].Length });
			offset += values[i].Length;
		}
		w.WriteByte(0xFF);
		foreach (byte[] v in values)
			w.Write(v);
		return w.ToArray();
	}

	static string LoginString(byte[] m, int at)
	{
		int off = BitConverter.ToUInt16(m, at), len = BitConverter.ToUInt16(m, at + 2);
		return Encoding.Unicode.GetString(m, off, len * 2);
	}

	bool Login(byte[] m)
	{
		packetSize = Math.Clamp(BitConverter.ToInt32(m, 8), 512, 32767);
		string user = LoginString(m, 40), database = LoginString(m, 68);
		int pOff = BitConverter.ToUInt16(m, 44), pLen = BitConverter.ToUInt16(m, 46) * 2;
		byte[] pw = new byte[pLen];
		for (int i = 0; i < pLen; i++)
		{
			int b = m[pOff + i] ^ 0xA5;
			pw[i] = (byte)((b << 4 | b >> 4) & 0xFF);
		}
		string password = Encoding.Unicode.GetString(pw);
		if (database.Length == 0)
			database = "master";

		var w = new MemoryStream();
		bool known;
		using (var master = new SqliteConnection("Data Source=" + Program.Databases["master"]))
		{
			master.Open();
			var cmd = new SqliteCommand("select count(*) from syslogins where name = @name and password = @password", master);
			cmd.Parameters.AddWithValue("@name", user);
			cmd.Parameters.AddWithValue("@password", password);
			known = Convert.ToInt32(cmd.ExecuteScalar()) > 0;
		}
		if (!known || !Program.Databases.ContainsKey(database))
		{
			if (known)
				w.Write(ErrorToken(4060, 11, $"Cannot open database \"{database}\" requested by the login. The login failed."));
			w.Write(ErrorToken(18456, 14, $"Login failed for user '{user}'."));
			w.Write(DoneToken(Done, 0x02, 0));
			Send(w.ToArray());
			return false;
		}
		Use(database);
		w.Write(EnvChangeToken(1, Encoding.Unicode.GetBytes(dbName), true));
		w.Write(EnvChangeToken(7, Collation, false));
		w.Write(EnvChangeToken(4, Encoding.Unicode.GetBytes(packetSize.ToString()), true));
		var ack = new MemoryStream();
		ack.Write(new byte[] { 1, 0x74, 0x00, 0x00, 0x04 });
		WriteBVarChar(ack, "Microsoft SQL Server");
		// The reported version is fixed, where SQL Server reports its own.
		ack.Write(new byte[] { 11, 0, 0, 0 });
		w.Write(Token(LoginAck, ack));
		w.Write(DoneToken(Done, 0, 0));
		Send(w.ToArray());
		return true;
	}

	void Use(string database)
	{
		dbName = Program.Databases.Keys.First(k => k.Equals(database, StringComparison.OrdinalIgnoreCase));
		db = new SqliteConnection("Data Source=" + Program.Databases[dbName] + ";Pooling=False");
		db.Open();
		foreach (var d in Program.Databases.Where(d => d.Key != dbName))
		{
			var cmd = new SqliteCommand("attach database @file as \"" + d.Key.Replace("\"", "\"\"") + "\"", db);
			cmd.Parameters.AddWithValue("@file", d.Value);
			cmd.ExecuteNonQuery();
		}
	}

	/// <summary>RPC: sp_executesql (procedure id 10 or its name) with its statement and parameters.</summary>
	byte[] Rpc(byte[] m)
	{
		int p = HeadersLength(m);
		int nameLen = BitConverter.ToUInt16(m, p);
		p += 2;
		string proc = "sp_executesql";
		if (nameLen == 0xFFFF)
		{
			if (BitConverter.ToUInt16(m, p) != 10)
				proc = "#" + BitConverter.ToUInt16(m, p);
			p += 2;
		}
		else
		{
			proc = Encoding.Unicode.GetString(m, p, nameLen * 2);
			p += nameLen * 2;
		}
		p += 2; // option flags
		var values = new List<(string Name, object Value)>();
		while (p < m.Length)
		{
			int n = m[p++];
			string name = Encoding.Unicode.GetString(m, p, n * 2);
			p += n * 2 + 1; // status flags
			values.Add((name, ReadParam(m, ref p)));
		}
		// Only sp_executesql runs; any other procedure gets error 2812, where SQL Server would run
		// it if it exists.
		if (!proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase) || values.Count == 0)
		{
			var e = new MemoryStream();
			e.Write(ErrorToken(2812, 16, $"Could not find stored procedure '{proc}'."));
			e.Write(DoneToken(DoneProc, 0x02, 0));
			return e.ToArray();
		}
		// The first parameter is the statement; the second, the parameter definitions, is skipped,
		// and the rest are bound by name with no type taken from those definitions.
		return Batch(Convert.ToString(values[0].Value), values.Skip(2).ToList(), true);
	}

	/// <summary>The project's parameters are strings: nvarchar (max when long).</summary>
	static object ReadParam(byte[] m, ref int p)
	{
		byte type = m[p++];
		// Only nvarchar parameters are read; any other type throws, which ends the session, while
		// SQL Server accepts every TDS parameter type.
		if (type != 0xE7)
			throw new NotSupportedException("TDS parameter type 0x" + type.ToString("X2"));
		int max = BitConverter.ToUInt16(m, p);
		p += 2 + 5;
		byte[] raw = max == 0xFFFF ? ReadPlp(m, ref p) : ReadShortLen(m, ref p);
		return raw == null ? DBNull.Value : Encoding.Unicode.GetString(raw);
	}

	static byte[] ReadShortLen(byte[] m, ref int p)
	{
		int len = BitConverter.ToUInt16(m, p);
		p += 2;
		if (len == 0xFFFF)
			return null;
		byte[] r = m.AsSpan(p, len).ToArray();
		p += len;
		return r;
	}

	static byte[] ReadPlp(byte[] m, ref int p)
	{
		ulong total = BitConverter.ToUInt64(m, p);
		p += 8;
		if (total == ulong.MaxValue)
			return null;
		var r = new MemoryStream();
		for (int len; (len = BitConverter.ToInt32(m, p)) != 0; p += len)
		{
			p += 4;
			r.Write(m, p, len);
		}
		p += 4;
		return r.ToArray();
	}

	/// <summary>Runs one statement and answers with its rows, or with an ERROR token.</summary>
	byte[] Batch(string sql, List<(string Name, object Value)> parameters, bool rpc)
	{
		var w = new MemoryStream();
		try
		{
			using var cmd = new SqliteCommand(TransactSql.Rewrite(sql, dbName), db);
			foreach (var (name, value) in parameters ?? new())
				cmd.Parameters.AddWithValue(name, value);
			using var reader = cmd.ExecuteReader();
			long count = reader.RecordsAffected;
			if (reader.FieldCount > 0)
				count = WriteRows(w, reader);
			w.Write(DoneToken(rpc ? DoneInProc : Done, 0x10, count));
		}
		catch (SqliteException e)
		{
			// SQLite errors all come back as error 50000 with SQLite's message, not with SQL
			// Server's own error numbers.
			w.Write(ErrorToken(50000, 16, e.Message));
			w.Write(DoneToken(rpc ? DoneInProc : Done, 0x02, 0));
		}
		if (rpc)
		{
			w.WriteByte(ReturnStatus);
			w.Write(BitConverter.GetBytes(0));
			w.Write(DoneToken(DoneProc, 0, 0));
		}
		return w.ToArray();
	}

	enum SqlType { Int, Bit, Money, DateTime, NVarChar, VarBinary }

	static SqlType TypeOf(string declared, List<object[]> rows, int col)
	{
		string t = (declared ?? "").ToUpperInvariant();
		if (t == "INTEGER" || t == "REAL" || t == "TEXT" || t == "BLOB" || t == "")
		{
			object v = rows.Select(r => r[col]).FirstOrDefault(x => x is not DBNull);
			return v switch { long => SqlType.Int, double => SqlType.Money, byte[] => SqlType.VarBinary, _ => SqlType.NVarChar };
		}
		if (t.Contains("BIT")) return SqlType.Bit;
		if (t.Contains("INT")) return SqlType.Int;
		if (t.Contains("MONEY") || t.Contains("DEC") || t.Contains("NUMERIC") || t.Contains("FLOAT") || t.Contains("REAL")) return SqlType.Money;
		if (t.Contains("DATE")) return SqlType.DateTime;
		if (t.Contains("BINARY") || t.Contains("IMAGE") || t.Contains("BLOB")) return SqlType.VarBinary;
		return SqlType.NVarChar;
	}

	static long WriteRows(MemoryStream w, SqliteDataReader reader)
	{
		int n = reader.FieldCount;
		string[] declared = Enumerable.Range(0, n).Select(reader.GetDataTypeName).ToArray();
		var rows = new List<object[]>();
		while (reader.Read())
		{
			object[] r = new object[n];
			reader.GetValues(r);
			rows.Add(r);
		}
		SqlType[] types = Enumerable.Range(0, n).Select(i => TypeOf(declared[i], rows, i)).ToArray();
		bool[] plp = Enumerable.Range(0, n).Select(i => types[i] == SqlType.VarBinary ||
			rows.Any(r => types[i] == SqlType.NVarChar && Convert.ToString(r[i], CultureInfo.InvariantCulture).Length > 4000)).ToArray();

		w.WriteByte(ColMetadata);
		w.Write(BitConverter.GetBytes((ushort)n));
		for (int i = 0; i < n; i++)
		{
			w.Write(BitConverter.GetBytes(0));               // user type
			w.Write(BitConverter.GetBytes((ushort)0x0009));  // nullable, updatable
			switch (types[i])
			{
				case SqlType.Int: w.Write(new byte[] { 0x26, 4 }); break;
				case SqlType.Bit: w.Write(new byte[] { 0x68, 1 }); break;
				case SqlType.Money: w.Write(new byte[] { 0x6E, 8 }); break;
				case SqlType.DateTime: w.Write(new byte[] { 0x6F, 8 }); break;
				case SqlType.VarBinary: w.Write(new byte[] { 0xA5, 0xFF, 0xFF }); break;
				default:
					w.WriteByte(0xE7);
					w.Write(BitConverter.GetBytes((ushort)(plp[i] ? 0xFFFF : 8000)));
					w.Write(Collation);
					break;
			}
			WriteBVarChar(w, reader.GetName(i));
		}
		foreach (object[] r in rows)
		{
			w.WriteByte(Row);
			for (int i = 0; i < n; i++)
				WriteValue(w, types[i], plp[i], r[i]);
		}
		return rows.Count;
	}

	static void WriteValue(MemoryStream w, SqlType type, bool plp, object v)
	{
		bool isNull = v is DBNull;
		switch (type)
		{
			case SqlType.Int:
				w.WriteByte((byte)(isNull ? 0 : 4));
				if (!isNull) w.Write(BitConverter.GetBytes(Convert.ToInt32(v, CultureInfo.InvariantCulture)));
				break;
			case SqlType.Bit:
				w.WriteByte((byte)(isNull ? 0 : 1));
				if (!isNull) w.WriteByte((byte)(Convert.ToInt64(v, CultureInfo.InvariantCulture) != 0 ? 1 : 0));
				break;
			case SqlType.Money:
				w.WriteByte((byte)(isNull ? 0 : 8));
				if (!isNull)
				{
					// Decimal, numeric, float and real values all go out as money, rounded to four
					// decimal places, where SQL Server sends each in its own type and precision.
					long money = (long)Math.Round(Convert.ToDecimal(v, CultureInfo.InvariantCulture) * 10000m);
					w.Write(BitConverter.GetBytes((int)(money >> 32)));
					w.Write(BitConverter.GetBytes((uint)money));
				}
				break;
			case SqlType.DateTime:
				w.WriteByte((byte)(isNull ? 0 : 8));
				if (!isNull)
				{
					DateTime d = DateTime.Parse(Convert.ToString(v, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
					w.Write(BitConverter.GetBytes((d.Date - new DateTime(1900, 1, 1)).Days));
					w.Write(BitConverter.GetBytes((uint)(d.TimeOfDay.TotalMilliseconds * 0.3)));
				}
				break;
			default:
				byte[] data = isNull ? null : v as byte[] ?? (type == SqlType.VarBinary ? Encoding.UTF8 : Encoding.Unicode)
					.GetBytes(Convert.ToString(v, CultureInfo.InvariantCulture));
				if (!plp)
				{
					w.Write(BitConverter.GetBytes((ushort)(data == null ? 0xFFFF : data.Length)));
					if (data != null) w.Write(data);
					break;
				}
				w.Write(BitConverter.GetBytes(data == null ? ulong.MaxValue : (ulong)data.Length));
				if (data == null)
					break;
				if (data.Length > 0)
				{
					w.Write(BitConverter.GetBytes(data.Length));
					w.Write(data);
				}
				w.Write(BitConverter.GetBytes(0));
				break;
		}
	}

	static void WriteBVarChar(MemoryStream w, string s)
	{
		w.WriteByte((byte)s.Length);
		w.Write(Encoding.Unicode.GetBytes(s));
	}

	static byte[] EnvChangeToken(byte type, byte[] value, bool chars)
	{
		var b = new MemoryStream();
		b.WriteByte(type);
		b.WriteByte((byte)(chars ? value.Length / 2 : value.Length));
		b.Write(value);
		b.WriteByte(0);
		return Token(EnvChange, b);
	}

	static byte[] ErrorToken(int number, byte severity, string message)
	{
		var b = new MemoryStream();
		b.Write(BitConverter.GetBytes(number));
		b.WriteByte(1);
		b.WriteByte(severity);
		b.Write(BitConverter.GetBytes((ushort)message.Length));
		b.Write(Encoding.Unicode.GetBytes(message));
		WriteBVarChar(b, Environment.MachineName);
		WriteBVarChar(b, "");
		b.Write(BitConverter.GetBytes(1));
		return Token(Error, b);
	}

	/// <summary>A token with a length: its type, the body's length, the body.</summary>
	static byte[] Token(byte type, MemoryStream body)
	{
		var w = new MemoryStream();
		w.WriteByte(type);
		w.Write(BitConverter.GetBytes((ushort)body.Length));
		w.Write(body.ToArray());
		return w.ToArray();
	}

	static byte[] DoneToken(byte token, ushort status, long count)
	{
		var w = new MemoryStream();
		w.WriteByte(token);
		w.Write(BitConverter.GetBytes(status));
		w.Write(BitConverter.GetBytes((ushort)0xC1));
		w.Write(BitConverter.GetBytes(count));
		return w.ToArray();
	}
}
