// A stand-in for SQL Server: the SQL side. The T-SQL this project sends is run on SQLite, one file DIR/<database>.db each.
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;
using SQLitePCL;

class SqlError : Exception
{
	public readonly int Number;
	public readonly byte Class;
	public SqlError(int number, string message, byte cls = 16) : base(message) { Number = number; Class = cls; }
}

static class Databases
{
	internal static readonly List<Session> Sessions = new List<Session>();	// also the lock for creating, dropping and opening

	internal static void Init()
	{
		Directory.CreateDirectory(Program.DataDir);
		using SqliteConnection master = Open("master", true);
		// logins added by sp_addlogin; sa is given at start
		Session.Exec(master, "CREATE TABLE IF NOT EXISTS syslogins (name nvarchar(128) COLLATE NOCASE PRIMARY KEY, password nvarchar(128), dbname nvarchar(128))");
	}

	internal static string Find(string name) => Directory.GetFiles(Program.DataDir, "*.db").Select(Path.GetFileNameWithoutExtension)
		.FirstOrDefault(n => Session.Same(n, name));

	internal static SqliteConnection Open(string name, bool create = false)
	{
		SqliteConnection c = new SqliteConnection(new SqliteConnectionStringBuilder {
			DataSource = Path.Combine(Program.DataDir, name + ".db"), ForeignKeys = true, Pooling = false,
			Mode = create ? SqliteOpenMode.ReadWriteCreate : SqliteOpenMode.ReadWrite }.ToString());
		c.Open();
		return c;
	}

	internal static bool Login(string name, out string password, out string defaultDb)
	{
		using SqliteConnection master = Open("master");
		using SqliteDataReader r = Session.Command(master, "SELECT password, dbname FROM syslogins WHERE name = $a", name).ExecuteReader();
		bool found = r.Read();
		password = found ? r.GetString(0) : null;
		defaultDb = found ? r.GetString(1) : null;
		return found;
	}
}

partial class Session
{
	const RegexOptions IC = RegexOptions.IgnoreCase | RegexOptions.Singleline;
	SqliteConnection db;
	internal string dbName, login, loginDb;

	internal static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

	internal static SqliteCommand Command(SqliteConnection c, string sql, params object[] args)
	{
		SqliteCommand cmd = c.CreateCommand();
		cmd.CommandText = sql;
		for (int i = 0; i < args.Length; i++) cmd.Parameters.AddWithValue("$" + (char) ('a' + i), args[i] ?? DBNull.Value);
		return cmd;
	}

	internal static long Exec(SqliteConnection c, string sql, params object[] args)
	{
		using SqliteCommand cmd = Command(c, sql, args);
		return Convert.ToInt64(cmd.ExecuteScalar() ?? 0L);
	}

	// The database opened for this login, or null where the login has no user in it (sa is dbo everywhere).
	SqliteConnection OpenChecked(string name)
	{
		SqliteConnection c = Databases.Open(name);
		if (Same(login, "sa") || Same(name, "master") || HasUser(c, login)) return c;
		c.Dispose();
		return null;
	}

	static bool HasUser(SqliteConnection c, string user) =>
		Exec(c, "SELECT count(*) FROM sqlite_master WHERE name = 'sysusers'") > 0 && Exec(c, "SELECT count(*) FROM sysusers WHERE name = $a", user) > 0;

	void Switch(string name, SqliteConnection c)
	{
		string old = dbName;
		// Switching here closes the old connection, which rolls back an open transaction; on SQL
		// Server, USE leaves an open transaction running.
		db.Dispose();	// closing rolls back what is open
		db = c;
		dbName = name;
		tranId = 0;
		Env(1, BVarChar(name), BVarChar(old));
	}

	// roll back what is open, back to the login's database
	void Reset()
	{
		if (raw.sqlite3_get_autocommit(db.Handle) == 0) Exec(db, "ROLLBACK");
		tranId = 0;
		if (!Same(dbName, loginDb)) Switch(loginDb, Databases.Open(loginDb));
	}

	void Batch(string sql, List<KeyValuePair<string, object>> values, bool rpc)
	{
		bool failed = false;
		// Statements are split only at semicolons outside quotes and brackets. SQL Server needs no
		// separator between statements, so two statements without one reach SQLite here as a
		// single statement.
		foreach (string s in Split(sql, ';')) {
			try {
				Statement(s.Trim(), values, rpc ? (byte) 0xFF : (byte) 0xFD);
			} catch (Exception e) {
				SqlError err = Map(e, s.Trim());
				Error(err.Number, err.Class, err.Message);
				Done(0x02, 0, 0, rpc ? (byte) 0xFF : (byte) 0xFD);
				failed = true;
				// The first failing statement ends the batch here. SQL Server goes on with the
				// next statement after statement-level errors such as a key violation, unless
				// XACT_ABORT is on.
				break;
			}
		}
		if (rpc) {
			w.Write((byte) 0x79);	// return status
			w.Write(failed ? 1 : 0);
			Done(failed ? 0x02 : 0, 0xE0, 0, 0xFE);
		} else if (lastDone < 0) Done(0, 0, 0);
	}

	static List<string> Split(string sql, char separator)
	{
		List<string> parts = new List<string>();
		int start = 0;
		char quote = '\0';
		for (int i = 0; i < sql.Length; i++) {
			char c = sql[i];
			if (quote != '\0') { if (c == quote) quote = '\0'; }
			else if (c == '\'' || c == '"') quote = c;
			else if (c == '[') quote = ']';
			else if (c == separator) { parts.Add(sql.Substring(start, i - start)); start = i + 1; }
		}
		parts.Add(sql.Substring(start));
		return parts.Where(p => p.Trim().Length > 0).ToList();
	}

	static string Name(string n)
	{
		n = n.Trim();
		return n.StartsWith("[") && n.EndsWith("]") ? n.Substring(1, n.Length - 2).Replace("]]", "]") : n;
	}

	void Statement(string s, List<KeyValuePair<string, object>> values, byte token)
	{
		Match m;
		if ((m = Regex.Match(s, @"^USE\s+(.+)$", IC)).Success) {
			string name = Name(m.Groups[1].Value);
			lock (Databases.Sessions) {
				string real = Databases.Find(name) ?? throw new SqlError(911, "Database '" + name + "' does not exist. Make sure that the name is entered correctly.");
				Switch(real, OpenChecked(real) ?? throw new SqlError(916, "The server principal \"" + login + "\" is not able to access the database \"" + real + "\" under the current security context.", 14));
			}
		} else if ((m = Regex.Match(s, @"^CREATE\s+DATABASE\s+(.+)$", IC)).Success) {
			string name = Name(m.Groups[1].Value);
			lock (Databases.Sessions) {
				if (Databases.Find(name) != null) throw new SqlError(1801, "Database '" + name + "' already exists. Choose a different database name.");
				Databases.Open(name, true).Dispose();
			}
		} else if ((m = Regex.Match(s, @"^DROP\s+DATABASE\s+(.+)$", IC)).Success) {
			string name = Name(m.Groups[1].Value);
			lock (Databases.Sessions) {
				string real = Databases.Find(name) ?? throw new SqlError(3701, "Cannot drop the database '" + name + "', because it does not exist or you do not have permission.");
				if (Databases.Sessions.Any(x => Same(x.dbName, real) && !x.Gone)) throw new SqlError(3702, "Cannot drop database \"" + real + "\" because it is currently in use.");
				File.Delete(Path.Combine(Program.DataDir, real + ".db"));
			}
		} else if ((m = Regex.Match(s, @"^EXEC(UTE)?\s+(\w+)\s*(.*)$", IC)).Success) {
			Procedure(m.Groups[2].Value, Split(m.Groups[3].Value, ',').Select(a => Argument(a.Trim(), values)).ToList());
		} else {
			Sqlite(s, values, token);
			return;
		}
		Done(0, 0, 0, token);
	}

	static string Argument(string a, List<KeyValuePair<string, object>> values)
	{
		if (a.StartsWith("@")) {
			if (values == null || !values.Any(v => Same(v.Key, a))) throw new SqlError(137, "Must declare the scalar variable \"" + a + "\".");
			return values.First(v => Same(v.Key, a)).Value as string;
		}
		Match m = Regex.Match(a, @"^N?'(.*)'$", IC);
		return m.Success ? m.Groups[1].Value.Replace("''", "'") : a;
	}

	void Procedure(string name, List<string> args)
	{
		string arg(int i) => i < args.Count ? args[i] : null;
		// Only sp_addlogin, sp_adduser and sp_changeobjectowner are known here. Any other
		// procedure, including SQL Server's other system procedures, gives error 2812.
		if (Same(name, "sp_addlogin")) {
			lock (Databases.Sessions) {
				if (Same(arg(0), "sa") || Databases.Login(arg(0), out _, out _)) throw new SqlError(15025, "The server principal '" + arg(0) + "' already exists.");
				using SqliteConnection master = Databases.Open("master");
				Exec(master, "INSERT INTO syslogins VALUES ($a, $b, $c)", arg(0), arg(1) ?? "", arg(2) ?? "master");
			}
		} else if (Same(name, "sp_adduser")) {
			if (!Databases.Login(arg(0), out _, out _)) throw new SqlError(15007, "'" + arg(0) + "' is not a valid login or you do not have permission.");
			Exec(db, "CREATE TABLE IF NOT EXISTS sysusers (name nvarchar(128) COLLATE NOCASE PRIMARY KEY)");
			if (HasUser(db, arg(1) ?? arg(0))) throw new SqlError(15023, "User, group, or role '" + (arg(1) ?? arg(0)) + "' already exists in the current database.");
			Exec(db, "INSERT INTO sysusers VALUES ($a)", arg(1) ?? arg(0));
		} else if (Same(name, "sp_changeobjectowner")) {
			// Owners are not kept: the project's table names are found whatever their owner.
			if (Exec(db, "SELECT count(*) FROM sqlite_master WHERE type = 'table' AND name = $a COLLATE NOCASE", arg(0)) == 0)
				throw new SqlError(15001, "Object '" + arg(0) + "' does not exist or is not a valid object for this operation.");
			if (!HasUser(db, arg(1))) throw new SqlError(15410, "User or role '" + arg(1) + "' does not exist in this database.");
		} else throw new SqlError(2812, "Could not find stored procedure '" + name + "'.");
	}

	static string Translate(string s)
	{
		s = Regex.Replace(s, @"\bint\s+IDENTITY\s*\(\s*\d+\s*,\s*\d+\s*\)\s+PRIMARY\s+KEY", "INTEGER PRIMARY KEY AUTOINCREMENT", IC);
		s = Regex.Replace(s, @"\bFOREIGN\s+KEY\s+REFERENCES\b", "REFERENCES", IC);
		s = Regex.Replace(s, @"(?<![\w'])N'", "'");
		s = Regex.Replace(s, @"\bSCOPE_IDENTITY\s*\(\s*\)", "last_insert_rowid()", IC);
		s = Regex.Replace(s, @"\bCONVERT\s*\(\s*VARBINARY\s*\(\s*(\d+)\s*\)\s*,\s*(@\w+)\s*\)", "substr($2, 1, $1)", IC);
		s = Regex.Replace(s, @"\b(FROM|INTO|UPDATE|TABLE)\s+(\w+|\[[^\]]*\])\.(?=[\w\[])", "$1 ", IC);	// owner prefix
		s = Regex.Replace(s, @"@\w+", p => p.Value.ToLowerInvariant());
		if (Regex.IsMatch(s, @"^CREATE\s+TABLE", IC)) {
			// text compares without case as on SQL Server; lengths are enforced (error 8152)
			s = Regex.Replace(s, @"\b(\w+)\s+(n?varchar|varbinary)\s*\(\s*(\d+)\s*\)", "$1 $2($3) CHECK(length($1) <= $3)", IC);
			s = Regex.Replace(s, @"\b(n?varchar\s*\(\s*\d+\s*\)|ntext)", "$1 COLLATE NOCASE", IC);
		}
		return s;
	}

	void Sqlite(string s, List<KeyValuePair<string, object>> values, byte token)
	{
		using SqliteCommand cmd = Command(db, Translate(s));
		foreach (KeyValuePair<string, object> v in values ?? new List<KeyValuePair<string, object>>())
			cmd.Parameters.AddWithValue(v.Key.ToLowerInvariant(), v.Value);
		string verb = Regex.Match(s, @"^\w+").Value.ToUpperInvariant();
		bool identity = Regex.IsMatch(s, @"^SELECT\s+SCOPE_IDENTITY\s*\(\s*\)", IC);	// numeric(38,0) on SQL Server
		using SqliteDataReader r = cmd.ExecuteReader();
		if (r.FieldCount == 0) {
			int command = verb == "INSERT" ? 0xC3 : verb == "DELETE" ? 0xC4 : verb == "UPDATE" ? 0xC5 : 0;
			Done(command == 0 ? 0 : 0x10, command, command == 0 ? 0 : r.RecordsAffected, token);
			return;
		}
		// The first row is already fetched, so computed columns report its type.
		Kind[] kinds = Enumerable.Range(0, r.FieldCount).Select(i => identity ? Kind.Num : KindOf(r.GetDataTypeName(i).ToLowerInvariant())).ToArray();
		ColumnMetadata(Enumerable.Range(0, r.FieldCount).Select(r.GetName).ToArray(), kinds);
		long rows = 0;
		for (; r.Read(); rows++) {
			w.Write((byte) 0xD1);
			for (int i = 0; i < kinds.Length; i++) Value(kinds[i], r.IsDBNull(i) ? null : kinds[i] switch {
				Kind.Int => (int) r.GetInt64(i),
				Kind.Bit => r.GetInt64(i) != 0,
				Kind.Date => r.GetDateTime(i),
				Kind.Num => r.GetDecimal(i),
				Kind.Bin => r.GetFieldValue<byte[]>(i),
				_ => r.GetString(i) });
		}
		Done(0x10, 0xC1, rows, token);
	}

	static Kind KindOf(string t) =>
		t == "bit" ? Kind.Bit : t.Contains("date") ? Kind.Date : t.Contains("binary") || t == "blob" ? Kind.Bin : t.Contains("int") ? Kind.Int : Kind.Str;

	// SQLite's complaints as SQL Server's errors
	static SqlError Map(Exception e, string statement)
	{
		if (e is SqlError err) return err;
		string verb = Regex.Match(statement, @"^\w+").Value.ToUpperInvariant();
		string msg = e is SqliteException ? Regex.Match(e.Message, @"'(.*)'", IC).Groups[1].Value : e.Message;
		Match x;
		if ((x = Regex.Match(msg, @"^no such table: (?:\w+\.)?(\S+)")).Success)
			return verb == "DROP" ? new SqlError(3701, "Cannot drop the table '" + x.Groups[1].Value + "', because it does not exist or you do not have permission.")
				: new SqlError(208, "Invalid object name '" + x.Groups[1].Value + "'.");
		if ((x = Regex.Match(msg, @"^no such column: (\S+)")).Success) return new SqlError(207, "Invalid column name '" + x.Groups[1].Value + "'.");
		if ((x = Regex.Match(msg, @"^table (\S+) already exists")).Success) return new SqlError(2714, "There is already an object named '" + x.Groups[1].Value + "' in the database.");
		// Every UNIQUE failure is reported as a PRIMARY KEY violation named PK_ plus the table.
		// SQL Server names the constraint that was actually violated, and says UNIQUE KEY for a
		// unique constraint.
		if ((x = Regex.Match(msg, @"^UNIQUE constraint failed: (\w+)")).Success)
			return new SqlError(2627, "Violation of PRIMARY KEY constraint 'PK_" + x.Groups[1].Value + "'. Cannot insert duplicate key in object 'dbo." + x.Groups[1].Value + "'.");
		if (msg.StartsWith("FOREIGN KEY constraint failed"))
			return new SqlError(547, "The " + verb + " statement conflicted with the " + (verb == "DELETE" || verb == "DROP" ? "REFERENCE" : "FOREIGN KEY") + " constraint.");
		if ((x = Regex.Match(msg, @"^NOT NULL constraint failed: (\w+)\.(\w+)")).Success)
			return new SqlError(515, "Cannot insert the value NULL into column '" + x.Groups[2].Value + "', table '" + x.Groups[1].Value + "'; column does not allow nulls. " + verb + " fails.");
		// Every failed CHECK becomes error 8152, as fits the length checks Translate adds. On SQL
		// Server, a CHECK constraint written in a table's own SQL fails with error 547 instead.
		if (msg.StartsWith("CHECK constraint failed")) return new SqlError(8152, "String or binary data would be truncated.");
		if ((x = Regex.Match(msg, @"near ""(.*)"": syntax error")).Success) return new SqlError(102, "Incorrect syntax near '" + x.Groups[1].Value + "'.");
		if ((x = Regex.Match(msg, @"^Must add values for the following parameters: (@\w+)")).Success) return new SqlError(137, "Must declare the scalar variable \"" + x.Groups[1].Value + "\".");
		return new SqlError(50000, msg);
	}
}
