// A stand-in for SQL Server: the TDS side of one client connection (packets, login, requests, reply tokens).
using System.Net.Sockets;
using System.Text;

/// <summary>
/// Serves one client connection. Run reads each 8-byte packet header, joins continuation packets
/// until the end-of-message bit and dispatches on the packet type to prelogin, login, SQL batch,
/// RPC, transaction or attention handling. Reply tokens go into the buffer w, and Send cuts them
/// into 4096-byte packets. Exceptions other than I/O and socket failures become an ERROR token and
/// an error DONE, and the loop goes on. Kind picks the wire type used for result columns and
/// values.
/// </summary>
enum Kind { Int, Bit, Date, Num, Str, Bin }

partial class Session
{
	static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
	static readonly DateTime Base1900 = new DateTime(1900, 1, 1);
	static long tranCounter;
	readonly TcpClient client;
	readonly NetworkStream net;
	BinaryWriter w;
	int lastDone;
	long tranId;

	public Session(TcpClient c) { client = c; client.NoDelay = true; net = c.GetStream(); }

	// the client has closed the connection, though this session's thread may not have ended yet
	internal bool Gone => client.Client.Poll(0, SelectMode.SelectRead) && client.Available == 0;

	public void Run()
	{
		lock (Databases.Sessions) Databases.Sessions.Add(this);
		try {
			while (true) {
				byte[] h = ReadExact(8);
				byte type = h[0], status = h[1];
				MemoryStream msg = new MemoryStream();
				while (true) {
					msg.Write(ReadExact((h[2] << 8 | h[3]) - 8));
					if ((h[1] & 1) != 0) break;
					h = ReadExact(8);
				}
				byte[] d = msg.ToArray();
				w = new BinaryWriter(new MemoryStream());
				lastDone = -1;
				try {
					if ((status & 0x08) != 0) Reset();	// a pooled connection handed out again
					if (type == 0x12) Prelogin();
					else if (type == 0x10) { if (!Login(d)) { Send(); return; } }
					else if (type == 0x01) Batch(Encoding.Unicode.GetString(d, Headers(d), d.Length - Headers(d)), null, false);
					else if (type == 0x03) Rpc(d);
					else if (type == 0x0E) Transaction(d);
					else if (type == 0x06) Done(0x20, 0, 0);
				} catch (Exception e) when (!(e is IOException || e is SocketException)) {
					SqlError err = Map(e, "");
					Error(err.Number, err.Class, err.Message);
					Done(0x02, 0, 0);
				}
				Send();
			}
		} catch (Exception) {	// the client has gone
		} finally {
			lock (Databases.Sessions) Databases.Sessions.Remove(this);
			db?.Dispose();
			client.Close();
		}
	}

	byte[] ReadExact(int n)
	{
		byte[] b = new byte[n];
		for (int o = 0; o < n; ) {
			int k = net.Read(b, o, n - o);
			if (k <= 0) throw new IOException("closed");
			o += k;
		}
		return b;
	}

	void Send()
	{
		MemoryStream ms = (MemoryStream) w.BaseStream;
		byte[] data = ms.ToArray();
		if (lastDone >= 0) data[lastDone] &= 0xFE;	// no 'more' bit on the last DONE
		MemoryStream packets = new MemoryStream();
		byte id = 1;
		for (int off = 0; off < data.Length; off += 4096 - 8) {
			int n = Math.Min(4096 - 8, data.Length - off);
			packets.Write(new byte[] { 4, (byte) (off + n == data.Length ? 1 : 0), (byte) ((n + 8) >> 8), (byte) (n + 8), 0, 0, id++, 0 });
			packets.Write(data, off, n);
		}
		net.Write(packets.ToArray());
	}

	static int Headers(byte[] d) => BitConverter.ToInt32(d, 0);
	static int U16(byte[] d, int p) => d[p] | d[p + 1] << 8;

	void Prelogin()
	{
		// VERSION and ENCRYPTION = not supported: the client then talks plain TDS.
		w.Write(new byte[] { 0, 0, 11, 0, 6, 1, 0, 17, 0, 1, 0xFF, 15, 0, 0x07, 0xD0, 0, 0, 2 });
	}

	bool Login(byte[] d)
	{
		string Field(int at) => Encoding.Unicode.GetString(d, U16(d, at), U16(d, at + 2) * 2);
		byte[] pw = new byte[U16(d, 46) * 2];
		for (int i = 0; i < pw.Length; i++) {
			int b = d[U16(d, 44) + i] ^ 0xA5;
			pw[i] = (byte) (b << 4 | b >> 4);
		}
		login = Field(40);
		string database = Field(68), password = Encoding.Unicode.GetString(pw), defaultDb = "master";
		bool ok = Same(login, "sa") ? password == Program.SaPassword : Databases.Login(login, out string stored, out defaultDb) && password == stored;
		if (!ok) {
			Error(18456, 14, "Login failed for user '" + login + "'.");
			Done(0x02, 0, 0);
			return false;
		}
		if (database == "") database = defaultDb;
		lock (Databases.Sessions) {
			string real = Databases.Find(database);
			if (real != null) db = OpenChecked(real);
			if (db == null) {
				Error(4060, 11, "Cannot open database \"" + database + "\" requested by the login. The login failed.");
				Error(18456, 14, "Login failed for user '" + login + "'.");
				Done(0x02, 0, 0);
				return false;
			}
			dbName = loginDb = real;
		}
		Env(1, BVarChar(dbName), BVarChar("master"));
		Env(7, BVarByte(Collation), BVarByte(new byte[0]));
		byte[] prog = BVarChar("Microsoft SQL Server");
		w.Write((byte) 0xAD);
		w.Write((ushort) (1 + 4 + prog.Length + 4));
		w.Write(new byte[] { 1, 0x74, 0, 0, 4 });
		w.Write(prog);
		w.Write(new byte[] { 15, 0, 0x07, 0xD0 });
		Done(0, 0, 0);
		return true;
	}

	void Rpc(byte[] d)
	{
		int p = Headers(d);
		p += U16(d, p) == 0xFFFF ? 4 : 2 + U16(d, p) * 2;	// procedure: only sp_executesql is sent
		p += 2;
		List<KeyValuePair<string, object>> values = new List<KeyValuePair<string, object>>();
		string missing = null;
		while (p < d.Length) {
			string name = Encoding.Unicode.GetString(d, p + 1, d[p] * 2);
			p += 1 + d[p] * 2 + 1;
			if ((d[p - 1] & 0x02) != 0) missing ??= name;	// sent as DEFAULT: a parameter whose Value is null
			values.Add(new KeyValuePair<string, object>(name, ReadValue(d, ref p)));
		}
		if (missing != null)
			throw new SqlError(8178, "The parameterized query '(" + values[1].Value + ")" + values[0].Value + "' expects the parameter '" + missing + "', which was not supplied.");
		Batch((string) values[0].Value, values.Skip(2).ToList(), true);
	}

	static object ReadValue(byte[] d, ref int p)
	{
		byte type = d[p++];
		if (type == 0x26 || type == 0x68 || type == 0x6F) {	// INTN, BITN, DATETIMEN
			int n = d[p + 1], at = p + 2;
			p = at + n;
			if (n == 0) return DBNull.Value;
			if (type == 0x26) return n == 8 ? BitConverter.ToInt64(d, at) : BitConverter.ToInt32(d, at);
			if (type == 0x68) return d[at] != 0;
			return Base1900.AddDays(BitConverter.ToInt32(d, at)).AddTicks((long) Math.Round(BitConverter.ToUInt32(d, at + 4) * 10000000.0 / 300));
		}
		// Only INTN, BITN, DATETIMEN, NVARCHAR and VARBINARY parameters are read. Any other
		// parameter type gives error 8016, whereas SQL Server accepts the other TDS parameter
		// types as well.
		if (type != 0xE7 && type != 0xA5) throw new SqlError(8016, "Parameter type 0x" + type.ToString("X2") + " is not supported by this stand-in.");
		int max = U16(d, p);
		p += type == 0xE7 ? 7 : 2;
		byte[] bytes = null;
		if (max == 0xFFFF) {
			if (BitConverter.ToUInt64(d, p) != ulong.MaxValue) {
				MemoryStream ms = new MemoryStream();
				for (p += 8; BitConverter.ToInt32(d, p) > 0; p += 4 + BitConverter.ToInt32(d, p)) ms.Write(d, p + 4, BitConverter.ToInt32(d, p));
				bytes = ms.ToArray();
			}
			p += 4;
		} else {
			if (U16(d, p) != 0xFFFF) bytes = d.AsSpan(p + 2, U16(d, p)).ToArray();
			p += 2 + (bytes == null ? 0 : bytes.Length);
		}
		if (bytes == null) return DBNull.Value;
		return type == 0xE7 ? Encoding.Unicode.GetString(bytes) : bytes;
	}

	void Transaction(byte[] d)
	{
		int request = U16(d, Headers(d));	// 5 begin, 7 commit, 8 rollback
		if (request == 5) {
			Exec(db, "BEGIN IMMEDIATE");
			tranId = Interlocked.Increment(ref tranCounter);
			Env(8, BVarByte(BitConverter.GetBytes(tranId)), BVarByte(new byte[0]));
		} else {
			Exec(db, request == 7 ? "COMMIT" : "ROLLBACK");
			Env((byte) (request == 7 ? 9 : 10), BVarByte(new byte[0]), BVarByte(BitConverter.GetBytes(tranId)));
			tranId = 0;
		}
		Done(0, 0, 0);
	}

	// Reply tokens

	static byte[] BVarChar(string s) => new[] { (byte) s.Length }.Concat(Encoding.Unicode.GetBytes(s)).ToArray();
	static byte[] BVarByte(byte[] b) => new[] { (byte) b.Length }.Concat(b).ToArray();

	void Env(byte type, byte[] newValue, byte[] oldValue)
	{
		w.Write((byte) 0xE3);
		w.Write((ushort) (1 + newValue.Length + oldValue.Length));
		w.Write(type);
		w.Write(newValue);
		w.Write(oldValue);
	}

	void Error(int number, byte cls, string message)
	{
		byte[] server = BVarChar("SqlServerStandIn");
		w.Write((byte) 0xAA);
		w.Write((ushort) (4 + 1 + 1 + 2 + message.Length * 2 + server.Length + 1 + 4));
		w.Write(number);
		w.Write((byte) 1);
		w.Write(cls);
		w.Write((ushort) message.Length);
		w.Write(Encoding.Unicode.GetBytes(message));
		w.Write(server);
		w.Write((byte) 0);
		w.Write(1);
	}

	// status 0x01 more, 0x02 error, 0x10 count, 0x20 attention; token DONE 0xFD, DONEPROC 0xFE, DONEINPROC 0xFF
	void Done(int status, int command, long count, byte token = 0xFD)
	{
		w.Write(token);
		lastDone = (int) w.BaseStream.Position;
		w.Write((ushort) (status | 1));
		w.Write((ushort) command);
		w.Write(count);
	}

	void ColumnMetadata(string[] names, Kind[] kinds)
	{
		w.Write((byte) 0x81);
		w.Write((ushort) names.Length);
		for (int i = 0; i < names.Length; i++) {
			w.Write(0);				// user type
			w.Write((ushort) 1);	// nullable
			// Each column is announced as nullable, and text and binary columns always as
			// max-length types, unlike SQL Server, which reports each column's declared type,
			// length and nullability.
			switch (kinds[i]) {
				case Kind.Int: w.Write(new byte[] { 0x26, 4 }); break;
				case Kind.Bit: w.Write(new byte[] { 0x68, 1 }); break;
				case Kind.Date: w.Write(new byte[] { 0x6F, 8 }); break;
				case Kind.Num: w.Write(new byte[] { 0x6C, 17, 38, 0 }); break;
				case Kind.Str: w.Write(new byte[] { 0xE7, 0xFF, 0xFF }); w.Write(Collation); break;
				case Kind.Bin: w.Write(new byte[] { 0xA5, 0xFF, 0xFF }); break;
			}
			w.Write(BVarChar(names[i]));
		}
	}

	void Value(Kind kind, object v)
	{
		if (kind == Kind.Str || kind == Kind.Bin) {
			byte[] b = v == null ? null : v as byte[] ?? Encoding.Unicode.GetBytes((string) v);
			w.Write(b == null ? ulong.MaxValue : (ulong) b.Length);	// PLP: total, one chunk, terminator
			if (b == null) return;
			if (b.Length > 0) { w.Write(b.Length); w.Write(b); }
			w.Write(0);
		} else if (v == null) {
			w.Write((byte) 0);
		} else if (kind == Kind.Int) {
			w.Write((byte) 4); w.Write((int) v);
		} else if (kind == Kind.Bit) {
			w.Write((byte) 1); w.Write((bool) v);
		} else if (kind == Kind.Date) {
			DateTime t = (DateTime) v;
			int days = (t.Date - Base1900).Days;
			long ticks = (long) Math.Round(t.TimeOfDay.Ticks * 300.0 / 10000000);
			if (ticks == 300L * 86400) { days++; ticks = 0; }
			w.Write((byte) 8); w.Write(days); w.Write((uint) ticks);
		} else {
			// The fraction is dropped: the value is truncated and the metadata says scale 0,
			// whereas SQL Server sends a decimal column's own precision and scale with its
			// fractional digits.
			int[] bits = decimal.GetBits(decimal.Truncate((decimal) v));
			w.Write((byte) 17); w.Write((byte) ((decimal) v < 0 ? 0 : 1));
			w.Write(bits[0]); w.Write(bits[1]); w.Write(bits[2]); w.Write(0);
		}
	}
}
