/*
 * Calls the installer form's methods through Hosts, in the order its install button uses them.
 * validateUserInput comes first, then setUpDatabase with the string from createInstConnString, or
 * adaptConfigFiles for Web.config. These methods report failures in message boxes, so call closes
 * open forms after two seconds to keep a test from blocking. query and sa reach the database as sa
 * to check what the installer left behind. Every install run must leave exactly one admin user,
 * including a second run on the same database.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Xunit;

namespace WebseitenMonitor.Tests
{
	/// <summary>The installer's own methods on a MainForm (never shown), as its Installieren button calls them.</summary>
	public class InstallerTests
	{
		static object query(string connString, string sql)
		{
			// A fresh connection per query, closed on return; the result is the first column of
			// the first row.
			using (SqlConnection conn = new SqlConnection(connString)) {
				conn.Open();
				SqlCommand cmd = conn.CreateCommand();
				cmd.CommandText = sql;
				return cmd.ExecuteScalar();
			}
		}

		static string sa(string db)
		{
			// With a null db no Initial Catalog is set, so the login's default database is used,
			// as before the test database exists.
			return "Data Source=" + Hosts.SqlDataSource + ";User ID=sa;Password=" + Hosts.SaPassword + ";" + (db == null ? "" : "Initial Catalog=" + db + ";");
		}

		/// <summary>Calls a method that reports a failure in a message box; the box is closed after 2 s (the timer ticks only in its modal loop), so the test goes on instead of hanging.</summary>
		static bool call(object form, string method, params object[] args)
		{
			Timer t = new Timer { Interval = 2000 };
			// The tick closes every open form. The array copy keeps OpenForms from changing while
			// it is being iterated.
			t.Tick += delegate { foreach (Form f in Application.OpenForms.Cast<Form>().ToArray()) f.Close(); };
			t.Start();
			// The timer is disposed whether the call returns or throws, so it cannot close forms
			// in a later test. The cast expects the method to return bool.
			try { return (bool) Hosts.Call(form, method, args); } finally { t.Dispose(); }
		}

		/// <summary>setUpDatabase succeeds and leaves exactly the seeded admin (a second run finds the first one's tables cleared).</summary>
		static void install(object form, string db)
		{
			// Pooled connections from earlier tests are dropped, so none stays open to the
			// database while it is set up.
			SqlConnection.ClearAllPools();
			Assert.True(call(form, "setUpDatabase", Hosts.Call(form, "createInstConnString")));
			// COUNT(*) comes back as an int, which is what this compares against 1.
			Assert.Equal(1, query(sa(db), "SELECT COUNT(*) FROM Users WHERE LoginName = 'Administrator' AND Role = 'admins'"));
		}

		[Fact]
		public void FirstInstallIntoNewDatabaseWithClearingThenAgain()
		{
			Hosts.StartSql();
			object form = Hosts.InstallerForm("InstNew", false, true);
			Assert.True(call(form, "validateUserInput"));
			install(form, "InstNew");
			install(form, "InstNew");
		}

		[Fact]
		public void ExistingDatabaseWithClearingAndTheAppsOwnLoginThenAgain()
		{
			Hosts.StartSql();
			query(sa(null), "CREATE DATABASE [InstExisting]");
			object form = Hosts.InstallerForm("InstExisting", true, true);
			// With the shared credentials turned off, the app login comes from these three boxes,
			// and the repeated password must match.
			Hosts.Set(form, "UseInstCredentialsForApp", false);
			Hosts.Set(form, "AppUserIdTextBox", "wsmapp");
			Hosts.Set(form, "AppPasswdTextBox", "App_pw1");
			Hosts.Set(form, "AppPasswdRepTextBox", "App_pw1");
			Assert.True(call(form, "validateUserInput"));
			install(form, "InstExisting");
			install(form, "InstExisting");
			// The app's own connection string must name the new login and be able to read the
			// seeded user.
			string app = (string) Hosts.Call(form, "createAppConnString");
			Assert.Contains("User ID=\"wsmapp\";", app);
			Assert.Equal("Administrator", query(app, "SELECT LoginName FROM Users"));
		}

		[Fact]
		public void MismatchedPasswordRepetitionAndInvalidLogFileNameAreRejected()
		{
			object form = Hosts.InstallerForm("InstRejected", false, true);
			Hosts.Set(form, "InstPasswdRepTextBox", "other");
			Assert.False(call(form, "validateUserInput"));
			// A fresh form for each case, so the second rejection can only come from the empty log
			// file name.
			form = Hosts.InstallerForm("InstRejected", false, true);
			Hosts.Set(form, "LogFileNameTextBox", "");
			Assert.False(call(form, "validateUserInput"));
		}

		[Fact]
		public void WebConfigReceivesConnectionStringsLogAndUrl()
		{
			Hosts.StartDb();
			string dir = Path.Combine(Hosts.Work, "installer-config");
			Directory.CreateDirectory(Path.Combine(dir, "WebseitenMonitor"));
			File.Copy(Path.Combine(Hosts.Repo, "001_WebseitenMonitor/src/Web.config"), Path.Combine(dir, "WebseitenMonitor/Web.config"), true);
			object form = Hosts.InstallerForm(Hosts.DbName, true, false);
			// The copied Web.config sits in a WebseitenMonitor folder under dir. The method runs
			// with dir as current directory, which is restored even when the call throws.
			string cwd = Environment.CurrentDirectory;
			Environment.CurrentDirectory = dir;
			try {
				Assert.True(call(form, "adaptConfigFiles", "/tmp/wsm-inst.log", "WARN", Hosts.Call(form, "createAppConnString"), "http://127.0.0.1:18081"));
			} finally { Environment.CurrentDirectory = cwd; }
			XmlDocument doc = new XmlDocument();
			doc.Load(Path.Combine(dir, "WebseitenMonitor/Web.config"));
			// Reads the value attribute of the selected node; a missing node throws and fails the
			// test.
			Func<string, string> value = xpath => doc.SelectSingleNode(xpath).Attributes["value"].Value;
			Assert.Equal("/tmp/wsm-inst.log", value("/configuration/log4net/appender/param[@name='File']"));
			Assert.Equal("WARN", value("/configuration/log4net/root/level"));
			Assert.Equal("http://127.0.0.1:18081", value("/configuration/appSettings/add[@key='myAppUriAbsolutePathPrefix']"));
			string db = value("/configuration/appSettings/add[@key='DbConnectionString']");
			// Both connection keys must get the same string, and it must work against the
			// installed database.
			Assert.Equal(db, value("/configuration/appSettings/add[@key='AuthenticationDbConnectionString']"));
			Assert.Contains("User ID=\"sa\";", db);
			Assert.Equal("Administrator", query(db, "SELECT LoginName FROM Users"));
		}
	}
}
