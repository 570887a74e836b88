/*
 * Brings up the processes the tests need, at most once each per test process and only where a test
 * asks for them. StartSite calls StartDb, which calls StartSql, while StartPages stands alone. A
 * static flag is set only after a start succeeds, so a failed start is tried again by the next
 * test. The flags are not locked, and the assembly turns off parallel test runs. Started processes
 * are kept in a list and killed when the app domain unloads or the process exits. All files live
 * under a temp folder named after the process id. WebFormsClient plays the browser against the
 * site, and keeps the Url and Html of the last response, which Submit needs to build the next
 * post.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace WebseitenMonitor.Tests
{
	/// <summary>
	/// Starts, once per test run, the SQL Server stand-in, a database made by the installer's own code,
	/// nginx serving a temp copy of data/pages, and the site (fastcgi-mono-server4 behind nginx).
	/// Ports and credentials match App.config.
	/// </summary>
	public static class Hosts
	{
		/// <summary>
		/// Host and port in the "host,port" form of a SQL client data source, which must agree with
		/// SqlPort.
		/// </summary>
		public const string SqlDataSource = "127.0.0.1,14331";
		public const int SqlPort = 14331, SitePort = 18081, FcgiPort = 19001, PagesPort = 18082;
		public const string SaPassword = "TestSa_2026", DbName = "WsmTest";
		public static readonly string Repo = findRepo();
		public static readonly string Work = Path.Combine(Path.GetTempPath(), "wsmtests-" + Process.GetCurrentProcess().Id);
		public static string SiteUrl = "http://127.0.0.1:" + SitePort;
		public static string PagesUrl = "http://127.0.0.1:" + PagesPort;
		public static string PagesDir = Path.Combine(Work, "pages");
		public static string LogFile = Path.Combine(Work, "WebseitenMonitor.log");
		static readonly List<Process> started = new List<Process>();
		static bool sql, db, pages, site;

		static string findRepo()
		{
			// Walks up from the test binaries' folder to the first folder holding build.sh.
			// TrimEnd keeps a trailing slash from giving the same folder back. With no such
			// folder, the walk reaches the root, GetDirectoryName gives null and Path.Combine
			// throws.
			string d = AppDomain.CurrentDomain.BaseDirectory;
			while (!File.Exists(Path.Combine(d, "build.sh")))
				d = Path.GetDirectoryName(d.TrimEnd('/'));
			return d;
		}

		static Hosts()
		{
			// Mono's System.Web, first used outside a web host, puts its own configuration system in
			// place and App.config's appSettings vanish: keep the client one.
			FieldInfo cs = typeof(System.Configuration.ConfigurationManager).GetField("configSystem", BindingFlags.Static | BindingFlags.NonPublic);
			// Reading AppSettings first loads the client configuration, which is saved before the
			// HtmlEncode call brings in System.Web and put back after it.
			if (System.Configuration.ConfigurationManager.AppSettings != null && cs != null) {
				object client = cs.GetValue(null);
				System.Web.HttpUtility.HtmlEncode("");
				cs.SetValue(null, client);
			}
			Directory.CreateDirectory(Work);
			// Both events are hooked so the child processes are killed whichever way the run ends.
			AppDomain.CurrentDomain.DomainUnload += delegate { stopAll(); };
			AppDomain.CurrentDomain.ProcessExit += delegate { stopAll(); };
		}

		static void stopAll()
		{
			foreach (Process p in started)
				try { if (!p.HasExited) p.Kill(); } catch (Exception) {}
			started.Clear();
		}

		static void start(string file, string args, int port)
		{
			ProcessStartInfo psi = new ProcessStartInfo(file, args);
			psi.UseShellExecute = false;
			psi.RedirectStandardOutput = true;
			psi.RedirectStandardError = true;
			psi.EnvironmentVariables["MONO_IOMAP"] = "all";
			psi.EnvironmentVariables["MONO_URI_DOTNETRELATIVEORABSOLUTE"] = "true";
			Process p = Process.Start(psi);
			// The output of each child is redirected and read into empty handlers, so a full pipe
			// cannot stall the child.
			p.OutputDataReceived += delegate {};
			p.ErrorDataReceived += delegate {};
			p.BeginOutputReadLine();
			p.BeginErrorReadLine();
			started.Add(p);
			// Tries to connect up to 300 times, 100 ms apart, which is about 30 seconds. A child
			// that exits before it listens fails at once.
			for (int i = 0; i < 300; i++) {
				try { using (TcpClient c = new TcpClient("127.0.0.1", port)) return; }
				catch (SocketException) { Thread.Sleep(100); }
				if (p.HasExited) throw new Exception(file + " " + args + " exited");
			}
			throw new Exception(file + " does not listen on " + port);
		}

		public static void StartSql()
		{
			if (sql) return;
			string data = Path.Combine(Work, "sqldata");
			Directory.CreateDirectory(data);
			// Runs the built stub with its port, a data folder under Work and the sa password that
			// the installer form then uses.
			start("dotnet", "\"" + Path.Combine(Repo, "stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll") + "\" --port " + SqlPort
				+ " --data \"" + data + "\" --sa-password " + SaPassword, SqlPort);
			sql = true;
		}

		/// <summary>A MainForm of the installer with its fields set as a person fills them in.</summary>
		public static object InstallerForm(string dbName, bool useExistingDb, bool clearExisting)
		{
			// Creates the installer's form by reflection, so the installer assembly must be
			// loadable by that name.
			object form = Activator.CreateInstance(Type.GetType("WebseitenMonitorInstaller.MainForm, WebseitenMonitorInstaller"));
			Set(form, "DataSourceTextBox", SqlDataSource);
			Set(form, "InstSqlServerAuth", true);
			Set(form, "InstUserIdTextBox", "sa");
			Set(form, "InstPasswdTextBox", SaPassword);
			Set(form, "InstPasswdRepTextBox", SaPassword);
			Set(form, "DbNameTextBox", dbName);
			Set(form, "UseExistingDb", useExistingDb);
			Set(form, "ClearExisting", clearExisting);
			Set(form, "UseInstCredentialsForApp", true);
			Set(form, "LogFileNameTextBox", LogFile);
			return form;
		}

		/// <summary>Sets a control of a form: Text for text boxes, Checked for check and radio boxes.</summary>
		public static void Set(object form, string control, object value)
		{
			object c = form.GetType().GetField(control, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
			// A bool sets Checked and any other value sets Text, so a text box is never given a
			// bool.
			c.GetType().GetProperty(value is bool ? "Checked" : "Text").SetValue(c, value, null);
		}

		public static object Call(object form, string method, params object[] args)
		{
			return form.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, args);
		}

		/// <summary>The test database WsmTest, made once by the installer's setUpDatabase.</summary>
		public static void StartDb()
		{
			if (db) return;
			StartSql();
			object form = InstallerForm(DbName, false, false);
			// The installer's own connection string for the instance is passed to its own database
			// setup.
			if (!(bool) Call(form, "setUpDatabase", Call(form, "createInstConnString")))
				throw new Exception("setUpDatabase failed");
			db = true;
		}

		public static void StartPages()
		{
			if (pages) return;
			copyDir(Path.Combine(Repo, "tests/WebseitenMonitor.Tests/data/pages"), PagesDir);
			string run = Path.Combine(Work, "pages-run");
			Directory.CreateDirectory(run);
			string conf = Path.Combine(run, "nginx.conf");
			// With daemon off and master_process off, nginx stays a single foreground process, so
			// the handle in started is the server itself and Kill stops it. The /nohead/ rule
			// answers HEAD with 405 for the test of servers that refuse HEAD.
			File.WriteAllText(conf, "daemon off; master_process off; pid " + run + "/nginx.pid; error_log " + run + "/error.log;\n"
				+ "events { worker_connections 64; }\nhttp { access_log off; client_body_temp_path " + run + "/body; include /etc/nginx/mime.types;\n"
				+ "server { listen 127.0.0.1:" + PagesPort + "; root " + PagesDir + ";\n"
				+ "location /nohead/ { if ($request_method = HEAD) { return 405; } } } }\n");
			start("nginx", "-c " + conf, PagesPort);
			pages = true;
		}

		/// <summary>The built site (out/WebseitenMonitor) copied, its Web.config set by the installer's adaptConfigFiles.</summary>
		public static void StartSite()
		{
			if (site) return;
			StartDb();
			string siteDir = Path.Combine(Work, "WebseitenMonitor");
			copyDir(Path.Combine(Repo, "out/WebseitenMonitor"), siteDir);
			// useExistingDb is true, so the configuration points at the database that StartDb
			// made.
			object form = InstallerForm(DbName, true, false);
			string cwd = Environment.CurrentDirectory;
			// adaptConfigFiles runs with Work as the working directory, where the site copy sits
			// under WebseitenMonitor. The finally block puts the old directory back even when it
			// fails.
			Environment.CurrentDirectory = Work;
			try {
				if (!(bool) Call(form, "adaptConfigFiles", LogFile, "DEBUG", Call(form, "createAppConnString"), SiteUrl))
					throw new Exception("adaptConfigFiles failed");
			} finally { Environment.CurrentDirectory = cwd; }
			string run = Path.Combine(Work, "site-run");
			Directory.CreateDirectory(run);
			// FCGI_PORT must be replaced before PORT; otherwise the PORT inside it would become
			// the site port first and leave "FCGI_18081".
			string conf = File.ReadAllText(Path.Combine(Repo, "001_WebseitenMonitor/nginx.conf"))
				.Replace("SITE_DIR", siteDir).Replace("RUN_DIR", run).Replace("FCGI_PORT", FcgiPort.ToString()).Replace("PORT", SitePort.ToString()).Replace("daemon off;", "daemon off;\nmaster_process off;");
			File.WriteAllText(Path.Combine(run, "nginx.conf"), conf);
			// The FastCGI server starts first, so nginx has something to forward to once it
			// accepts connections.
			start("fastcgi-mono-server4", "/applications=/:" + siteDir + " /socket=tcp:127.0.0.1:" + FcgiPort, FcgiPort);
			start("nginx", "-c " + Path.Combine(run, "nginx.conf"), SitePort);
			site = true;
		}

		static void copyDir(string from, string to)
		{
			Directory.CreateDirectory(to);
			foreach (string f in Directory.GetFiles(from, "*", SearchOption.AllDirectories)) {
				string t = Path.Combine(to, f.Substring(from.Length + 1));
				Directory.CreateDirectory(Path.GetDirectoryName(t));
				File.Copy(f, t, true);
			}
		}
	}

	/// <summary>
	/// A browser for WebForms pages: keeps cookies, follows redirects, and posts the last page's form
	/// with its hidden fields and current values, as a browser does.
	/// </summary>
	public class WebFormsClient
	{
		readonly CookieContainer cookies = new CookieContainer();
		public string Url, Html;

		public string Get(string url)
		{
			return send(new Uri(new Uri(Hosts.SiteUrl + "/"), url), null);
		}

		public string Login(string user, string password)
		{
			Get("Login.aspx");
			return Submit("LoginButton", "UsernameBox", user, "PasswordBox", password);
		}

		/// <summary>Posts the page's form as a click on the button with this name (null: a postback by __EVENTTARGET).</summary>
		public string Submit(string button, params string[] fields)
		{
			Dictionary<string, string> values = FormValues();
			// Only the clicked button is posted, under its name, as a browser posts a submit
			// button.
			if (button != null)
				values[button] = "x";
			for (int i = 0; i < fields.Length; i += 2)
				if (fields[i + 1] == null) values.Remove(fields[i]); else values[fields[i]] = fields[i + 1];
			StringBuilder body = new StringBuilder();
			foreach (KeyValuePair<string, string> kv in values)
				body.Append(body.Length == 0 ? "" : "&").Append(Uri.EscapeDataString(kv.Key)).Append('=').Append(Uri.EscapeDataString(kv.Value));
			Match action = Regex.Match(Html, "<form[^>]*action=\"([^\"]*)\"", RegexOptions.IgnoreCase);
			// Posts to the form's action, HTML-decoded and resolved against the current page's
			// address.
			return send(new Uri(new Uri(Url), WebUtility.HtmlDecode(action.Groups[1].Value)), body.ToString());
		}

		/// <summary>A postback as __doPostBack(target, argument) sends it.</summary>
		public string PostBack(string target, string argument, params string[] fields)
		{
			string[] all = new string[fields.Length + 4];
			all[0] = "__EVENTTARGET"; all[1] = target; all[2] = "__EVENTARGUMENT"; all[3] = argument;
			fields.CopyTo(all, 4);
			// Submit with a null button posts no button name, so the page handles the post by
			// __EVENTTARGET alone.
			return Submit(null, all);
		}

		/// <summary>The values a browser would post for the page's form.</summary>
		public Dictionary<string, string> FormValues()
		{
			Dictionary<string, string> values = new Dictionary<string, string>();
			foreach (Match m in Regex.Matches(Html, "<input[^>]*>", RegexOptions.IgnoreCase)) {
				string type = attr(m.Value, "type") ?? "text", name = attr(m.Value, "name");
				// Buttons are left out here, because Submit adds only the one that was clicked.
				if (name == null || type == "submit" || type == "button" || type == "image") continue;
				if ((type == "checkbox" || type == "radio") && !Regex.IsMatch(m.Value, "\\schecked", RegexOptions.IgnoreCase)) continue;
				// A ticked box or radio button without a value posts "on", and a text input
				// without one posts an empty string.
				values[name] = attr(m.Value, "value") ?? (type == "checkbox" || type == "radio" ? "on" : "");
			}
			foreach (Match m in Regex.Matches(Html, "<textarea[^>]*>(.*?)</textarea>", RegexOptions.IgnoreCase | RegexOptions.Singleline))
				values[attr(m.Value, "name")] = WebUtility.HtmlDecode(Regex.Replace(m.Groups[1].Value, "^\r?\n", ""));
			foreach (Match m in Regex.Matches(Html, "<select[^>]*>(.*?)</select>", RegexOptions.IgnoreCase | RegexOptions.Singleline)) {
				Match sel = Regex.Match(m.Groups[1].Value, "<option[^>]*selected[^>]*>", RegexOptions.IgnoreCase);
				// With no option marked selected, the first option is posted. A select with no
				// options is left out.
				if (!sel.Success) sel = Regex.Match(m.Groups[1].Value, "<option[^>]*>", RegexOptions.IgnoreCase);
				if (sel.Success) values[attr(m.Value, "name")] = attr(sel.Value, "value");
			}
			return values;
		}

		static string attr(string tag, string name)
		{
			// Only double-quoted attributes are found. The leading whitespace keeps name from
			// matching inside a longer attribute name that ends in it.
			Match m = Regex.Match(tag, "\\s" + name + "=\"([^\"]*)\"", RegexOptions.IgnoreCase);
			return m.Success ? WebUtility.HtmlDecode(m.Groups[1].Value) : null;
		}

		string send(Uri uri, string body)
		{
			HttpWebRequest req = (HttpWebRequest) WebRequest.Create(uri);
			req.CookieContainer = cookies;
			req.AllowAutoRedirect = true;
			req.Timeout = 120000;
			if (body != null) {
				req.Method = "POST";
				req.ContentType = "application/x-www-form-urlencoded";
				byte[] b = Encoding.UTF8.GetBytes(body);
				using (Stream s = req.GetRequestStream()) s.Write(b, 0, b.Length);
			}
			HttpWebResponse resp;
			// Error statuses still give a response whose page is read, so tests can look at error
			// pages. Only a failure with no response at all is thrown again.
			try { resp = (HttpWebResponse) req.GetResponse(); }
			catch (WebException e) { resp = (HttpWebResponse) e.Response; if (resp == null) throw; }
			using (resp)
			using (StreamReader r = new StreamReader(resp.GetResponseStream(), Encoding.UTF8)) {
				// The address after any redirects, which Submit uses to resolve the next form
				// action.
				Url = resp.ResponseUri.ToString();
				Html = r.ReadToEnd();
			}
			return Html;
		}
	}
}
