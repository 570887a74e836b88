/*
 * Exercises the message-observation pages end to end over HTTP with a WebFormsClient, plus one run
 * in a headless browser when its binary exists. login makes a fresh user, logs in, creates a
 * category and selects it. It leaves user and category in static fields that later helpers and
 * tests read. wizard and create then step through the creation wizard from that category. label
 * and frame pull a label's text or a sandboxed frame's decoded content out of the returned HTML by
 * id. Browser starts the browser with remote debugging and connects to its page over a web socket.
 * It sends numbered commands and reads until the reply with the same id arrives.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using WebseitenMonitor.DataAccess;
using Xunit;

namespace WebseitenMonitor.Tests
{
	/// <summary>The message-observation pages, the graphical selection and the developer pages (issue 8) through HTTP against the started site.</summary>
	public class MessageObservationPagesTests
	{
		/// <summary>
		/// The counter makes user names unique across tests. user and category hold the latest
		/// login's values, so a test that logs in twice must copy category first.
		/// </summary>
		static int users;
		static string user, category;

		static string page(string name) { return Hosts.PagesUrl + "/msg/" + name; }

		/// <summary>A new user (as the admin page makes one) with a category, logged in, the category selected.</summary>
		static WebFormsClient login()
		{
			Hosts.StartSite();
			Hosts.StartPages();
			string msg;
			// Names run msguser1, msguser2 and so on, so each login gets a new user in the shared
			// database.
			user = "msguser" + (++users);
			Assert.Equal(UsersMediator.WriteResult.Ok, UsersMediator.CreateNewUser(user, "pw4test", "users", out msg));
			WebFormsClient c = new WebFormsClient();
			c.Login(user, "pw4test");
			c.Get("User/CategoryNavigation.aspx");
			c.Get("User/CategoryContent.aspx?show=-1");
			// The first submit opens the new-category form and the second confirms it with the
			// name.
			c.Submit("CreateNewCategoryButton");
			c.Submit("NewCategoryOkButton", "NewCategoryNameTextBox", "Meldungen");
			// The first show=N link on the navigation page is taken as the new category's id; the
			// new user has only this one category.
			category = Regex.Match(c.Get("User/CategoryNavigation.aspx"), "show=(\\d+)").Groups[1].Value;
			c.Get("User/CategoryContent.aspx?show=" + category);
			return c;
		}

		/// <summary>The wizard's first two pages; gui chooses the graphical mode, else expert mode.</summary>
		static string wizard(WebFormsClient c, string name, string url, bool gui)
		{
			c.Submit("CreateNewObservationButton");
			// The first wizard page takes name, URL and the message kind; the second chooses the
			// creation mode.
			c.Submit("ForwardButton", "NameTextBox", name, "UrlTextBox", url, "KindGroup", "MsgObsChoosenRadioButton");
			return c.Submit("ForwardButton", "MsgObsCreateMode", gui ? "MsgGuiDrivenChoosenRadioButton" : "MsgExpertChoosenRadioButton");
		}

		/// <summary>An expert-mode observation of the price on the page; returns the detail page.</summary>
		static string create(WebFormsClient c, string name, string url)
		{
			wizard(c, name, url, false);
			// The pattern captures the number before EUR, and the template puts it after "Neu: ".
			// For example, "Preis 42 EUR" gives "Neu: 42", as the check test expects.
			return c.Submit("CreateButton", "SearchPatternTextBox", "(\\d+) EUR", "MessageTemplateTextBox", "Neu: $1",
				"SelectedElementsPositionDescriptorTextBox", "0;1;p,b,0,1;>");
		}

		/// <summary>
		/// Takes the text after the opening tag with that id, up to the next '&lt;'. A missing id
		/// gives an empty string, because a failed match has an empty group.
		/// </summary>
		static string label(string html, string id) { return Regex.Match(html, "id=\"" + id + "\"[^>]*>([^<]*)").Groups[1].Value; }

		/// <summary>The HTML that the element with this id shows in its sandboxed frame, or null where it holds no such frame.</summary>
		static string frame(string html, string id)
		{
			// Matches only this exact markup: an iframe with an empty sandbox attribute and a
			// srcdoc directly inside the element. srcdoc is HTML-encoded in the attribute, hence
			// the decode.
			Match m = Regex.Match(html, "id=\"" + id + "\"[^>]*><iframe sandbox=\"\" srcdoc=\"([^\"]*)\"></iframe>");
			return m.Success ? WebUtility.HtmlDecode(m.Groups[1].Value) : null;
		}

		[Fact]
		public void ExpertModeCreatesObservationAndValidatorsRejectBrokenInput()
		{
			WebFormsClient c = login();
			wizard(c, "Preis", page("price.html"), false);
			Assert.Contains("ObservationCreateWizard_MsgObsExpert.aspx", c.Url);
			// All three fields are broken: an unclosed group, an unclosed substitution and a
			// descriptor with only its first part. The page must stay on the expert step with
			// every validator showing text.
			c.Submit("CreateButton", "SearchPatternTextBox", "(\\d+ EUR", "MessageTemplateTextBox", "Neu: ${x",
				"SelectedElementsPositionDescriptorTextBox", "0;1;p");
			Assert.Contains("ObservationCreateWizard_MsgObsExpert.aspx", c.Url);
			foreach (string v in new string[] { "SearchPatternCustomValidator", "MessageTemplateCustomValidator", "SelectedElementsPositionDescriptorCustomValidator" })
				Assert.NotEqual("", label(c.Html, v).Trim());
			c.Submit("CreateButton", "SearchPatternTextBox", "(\\d+) EUR", "MessageTemplateTextBox", "Neu: $1",
				"SelectedElementsPositionDescriptorTextBox", "0;1;p,b,0,1;>");
			Assert.Contains("UserDefinedMessageObservationDetail.aspx", c.Url);
			Assert.Equal("Preis", label(c.Html, "NameLabel"));
			// A new observation shows its initial state before any check.
			Assert.Equal("Initialisiert", label(c.Html, "ChangeStateLabel"));
			Assert.Contains(">Preis</a>", c.Get("User/CategoryContent.aspx?show=" + category));
		}

		[Fact]
		public void PatternTurnedOffStaysOffAfterBackAndSelectionIsTheResult()
		{
			WebFormsClient c = login();
			wizard(c, "OhneMuster", page("price.html"), false);
			// The postback for the checkbox is sent with a null value, which turns the pattern
			// off.
			c.PostBack("SearchPatternEnabledCheckBox", "", "SearchPatternEnabledCheckBox", null);
			// Going back and forward again must not enable the pattern box again.
			c.Submit("BackButton");
			c.Submit("ForwardButton");
			Assert.Contains("disabled=\"disabled\" id=\"SearchPatternTextBox\"", c.Html);
			c.Submit("CreateButton", "SelectedElementsPositionDescriptorTextBox", "0;1;p,b,0,1;>");
			c.Submit("CheckButton");
			// Without a pattern, the result is the selected element's HTML itself.
			Assert.Equal("<p>Preis 42 EUR</p>", frame(c.Html, "ResultTextLabel"));
		}

		[Fact]
		public void CheckShowsResultTextAndFollowsThePage()
		{
			WebFormsClient c = login();
			string file = Path.Combine(Hosts.PagesDir, "msg", "check.html");
			File.WriteAllText(file, "<html><body><h1>Angebot</h1><p>Preis 42 EUR</p><p>Ende</p></body></html>");
			// The page is written by the test, so its content can change between checks.
			create(c, "Geprueft", page("check.html"));
			c.Submit("CheckButton");
			// A first check gives Neu, a second on the same content Unverändert, and a changed
			// price Verändert with the new number. The labels are HTML-encoded, hence &auml;.
			Assert.Equal("Neu", label(c.Html, "ChangeStateLabel"));
			Assert.Equal("Neu: 42", frame(c.Html, "ResultTextLabel"));
			c.Submit("CheckButton");
			Assert.Equal("Unver&auml;ndert", label(c.Html, "ChangeStateLabel"));
			File.WriteAllText(file, "<html><body><h1>Angebot</h1><p>Preis 43 EUR</p><p>Ende</p></body></html>");
			c.Submit("CheckButton");
			Assert.Equal("Ver&auml;ndert", label(c.Html, "ChangeStateLabel"));
			Assert.Equal("Neu: 43", frame(c.Html, "ResultTextLabel"));
		}

		[Fact]
		public void EditShowsPreviewInBothModesAndSaves()
		{
			WebFormsClient c = login();
			create(c, "Bearbeitet", page("price.html"));
			c.Submit("SettingsButton");
			Assert.Contains("UserDefinedMessageObservationEditProperties.aspx", c.Url);
			c.Submit("PreviewButton");
			Assert.Equal("Neu: 42", frame(c.Html, "PreviewHtmlLabel"));
			// Only one preview control is rendered at a time, the one for the current mode.
			Assert.DoesNotContain("id=\"PreviewTextTextBox\"", c.Html);
			c.PostBack("TextPreviewRadioButton", "", "PreviewMode", "TextPreviewRadioButton");
			Assert.Equal("Neu: 42", label(c.Html, "PreviewTextTextBox").Trim());
			Assert.DoesNotContain("id=\"PreviewHtmlLabel\"", c.Html);
			// without the search pattern the preview is the selection's HTML, shown as text
			c.PostBack("SearchPatternEnabledCheckBox", "", "SearchPatternEnabledCheckBox", null);
			Assert.Contains("disabled=\"disabled\" id=\"SearchPatternTextBox\"", c.Html);
			c.Submit("PreviewButton");
			// In text mode the selection's HTML appears encoded in the text box.
			Assert.Equal("&lt;p&gt;Preis 42 EUR&lt;/p&gt;", label(c.Html, "PreviewTextTextBox").Trim());
			c.PostBack("HtmlPreviewRadioButton", "", "PreviewMode", "HtmlPreviewRadioButton");
			Assert.Equal("<p>Preis 42 EUR</p>", frame(c.Html, "PreviewHtmlLabel"));
			c.Submit("OkButton", "NameTextBox", "Umbenannt");
			Assert.Contains("UserDefinedMessageObservationDetail.aspx", c.Url);
			Assert.Equal("Umbenannt", label(c.Html, "NameLabel"));
			c.Submit("CheckButton");
			// The saved settings keep the pattern off, so the check result is the selected HTML.
			Assert.Equal("<p>Preis 42 EUR</p>", frame(c.Html, "ResultTextLabel"));
		}

		[Fact]
		public void ObservationsOfAnotherUserAreNotShown()
		{
			WebFormsClient owner = login();
			string ownCategory = category;
			create(owner, "Eigen", page("price.html"));
			// The message observation's id comes from the owner's category page. A change
			// observation is written straight through the mediator into the same category for the
			// second case.
			string messageId = Regex.Match(owner.Get("User/CategoryContent.aspx?show=" + ownCategory), "UserDefinedMessageObservationDetail.aspx\\?show=(\\d+)").Groups[1].Value;
			int changeId;
			string msg;
			Assert.Equal(ChangeObservationsMediator.WriteResult.Ok, ChangeObservationsMediator.WriteNewChangeObservation("Eigen2", new Uri(page("price.html")), int.Parse(ownCategory), 0, out changeId, out msg));

			// login replaces the static user and category, which is why ownCategory was kept.
			WebFormsClient other = login();
			foreach (string detail in new string[] { "UserDefinedMessageObservationDetail.aspx?show=" + messageId, "ChangeObservationDetail.aspx?show=" + changeId }) {
				other.Get("User/" + detail);
				// For another user, each detail page must lead to the error page and show nothing
				// of it, while the owner still sees it.
				Assert.EndsWith("/User/ErrorPage.aspx", other.Url);
				Assert.Contains("Es konnte kein Beobachtungskanal identifiziert werden.", other.Html);
				Assert.DoesNotContain("Eigen", other.Html);
				Assert.Contains(">Eigen", owner.Get("User/" + detail));
			}
		}

		[Fact]
		public void DeleteRemovesObservation()
		{
			WebFormsClient c = login();
			create(c, "Geloescht", page("price.html"));
			c.Submit("DeleteButton");
			// Deleting returns to the category page, which must no longer list the observation.
			Assert.Contains("CategoryContent.aspx", c.Url);
			Assert.DoesNotContain("Geloescht", c.Html);
		}

		[Fact]
		public void GraphicalPathShowsPageInSelectionModeAndPostedSelectionCreatesObservation()
		{
			WebFormsClient c = login();
			wizard(c, "Grafisch", page("price.html"), true);
			Assert.Contains("Select/EnhanceSelectedPage.aspx", c.Url);
			// The enhanced page must load the selection script from the site; its URL is kept so
			// the script can be fetched at the end.
			Match script = Regex.Match(c.Html, "<script src=\"([^\"]*/User/Select/Script/UserSelectScript.js)\"");
			Assert.True(script.Success);
			Assert.Contains("<body onload=\"wsmInitSelection()\"", c.Html);
			Assert.DoesNotContain("geladen", c.Html);
			Assert.Contains("<FORM name=\"wsmSelectionForm\" method=\"post\" action=\"" + Hosts.SiteUrl, c.Html);
			// Only the selectionPath field is posted, with no button. The result frame then holds
			// the HTML of both selected elements.
			c.Submit(null, "selectionPath", "0;1;h1,b,0,0;>1;1;p,b,0,1;>");
			Assert.Contains("UserDefinedMessageObservationDetail.aspx", c.Url);
			Assert.Equal("<h1>Angebot der Woche</h1><p>Preis 42 EUR</p>", frame(c.Html, "ResultTextLabel"));
			c.Submit("CheckButton");
			Assert.Equal("Unver&auml;ndert", label(c.Html, "ChangeStateLabel"));
			Assert.Contains("function wsmInitSelection", c.Get(script.Groups[1].Value));
		}

		[Fact]
		public void TestPageShowsMessageAndSelection()
		{
			WebFormsClient c = login();
			c.Get("User/Test.aspx");
			c.Submit("retrieveButton", "urlTextBox", page("price.html"), "regexTextBox", "<p>Preis (?<n>\\d+)", "messageTemplateTextBox", "Neu: ${n}");
			Assert.Equal("Neu: 42", frame(c.Html, "resultLabel"));
			c.Submit("selectButton", "urlUserSelectTextBox", page("price.html"), "selectionPathTextBox", "0;1;h1,b,0,0;>");
			Assert.Equal("<h1>Angebot der Woche</h1>", frame(c.Html, "selectionResultLabel"));
		}

		[Fact]
		public void TestByLogLogsTheDocumentTree()
		{
			WebFormsClient c = login();
			c.Get("User/Change/TestByLog.aspx");
			c.Submit("logButton", "urlTextBox", page("price.html"), "depthTextBox", "1");
			Assert.Equal("Der Dokumentenbaum wurde ins Log geschrieben.", label(c.Html, "responseLabel"));
		}

		[Fact]
		public void SelectPageAndSelectionResultPageShowTheSelection()
		{
			WebFormsClient c = login();
			// a graphical wizard left on its selection page does not turn this selection into an observation
			wizard(c, "Abgebrochen", page("price.html"), true);
			c.Get("User/Select/SelectPage.aspx");
			c.Submit("showButton", "urlTextBox", page("price.html"));
			Assert.Contains("<FORM name=\"wsmSelectionForm\"", c.Html);
			c.Submit(null, "selectionPath", "0;1;p,b,0,1;>");
			Assert.Contains("Select/SelectionResultPage.aspx", c.Url);
			// The posted string is shown HTML-encoded.
			Assert.Equal("0;1;p,b,0,1;&gt;", label(c.Html, "selectionStringLabel"));
			c.Submit("selectButton");
			Assert.Equal("0;1;p,b,0,1;&gt;", label(c.Html, "selectionStringLabel"));
			// After selectButton, the server's own form of the selection appears beside the posted
			// one and differs from it, along with the selected HTML.
			Assert.Equal("0;1;p,l,0,1;>", label(c.Html, "serverSelectionStringLabel"));
			Assert.Equal("<p>Preis 42 EUR</p>", frame(c.Html, "selectionResultLabel"));
		}

		[Fact]
		public void WebRequestScannerShowsTheRequestHeaders()
		{
			WebFormsClient c = login();
			// The page echoes the request headers, including the Host the client sent.
			Assert.Contains("Host: 127.0.0.1", c.Get("User/WebRequestScanner.aspx"));
		}

		[Fact]
		public void ClickAndReturnInChromiumCreatesObservation()
		{
			// When no browser binary exists at that path, the test returns and counts as passed.
			if (!File.Exists("/usr/bin/chromium"))
				return;
			// Only the user and category are needed from login; the browser logs in by itself.
			login();
			using (Browser b = new Browser()) {
				b.Go(Hosts.SiteUrl + "/Login.aspx");
				// Fills the login fields by script, clicks the button, then waits for the frameset
				// page that follows a login.
				b.Eval("document.getElementsByName('UsernameBox')[0].value = '" + user + "'; document.getElementsByName('PasswordBox')[0].value = 'pw4test';"
					+ "document.getElementsByName('LoginButton')[0].click()");
				b.WaitFor("location.href.indexOf('MainFrameset') >= 0");
				// The same category pages as in login are visited, so the category is selected
				// before the wizard opens.
				b.Go(Hosts.SiteUrl + "/User/CategoryNavigation.aspx");
				b.Go(Hosts.SiteUrl + "/User/CategoryContent.aspx?show=" + category);
				b.Go(Hosts.SiteUrl + "/User/ObservationCreateWizard_General.aspx");
				b.Eval("document.getElementsByName('NameTextBox')[0].value = 'Geklickt'; document.getElementsByName('UrlTextBox')[0].value = '" + page("price.html") + "';"
					+ "document.getElementById('MsgObsChoosenRadioButton').checked = true; document.getElementsByName('ForwardButton')[0].click()");
				b.WaitFor("location.href.indexOf('MsgObsGeneral') >= 0");
				b.Eval("document.getElementsByName('ForwardButton')[0].click()");
				// Waits until the enhanced page has loaded the selection script.
				b.WaitFor("typeof wsmInitSelection == 'function'");
				// Real mouse events on the heading, the first link twice and the paragraph. The
				// assert that follows checks that the link clicks did not leave the page.
				b.Click("document.getElementsByTagName('h1')[0]");
				b.Click("document.getElementsByTagName('a')[0]");
				b.Click("document.getElementsByTagName('a')[0]");
				b.Click("document.getElementsByTagName('p')[0]");
				Assert.Contains("EnhanceSelectedPage", b.Eval("location.href"));
				// Enter sends the selection and leads to the detail page, whose frame must hold
				// the heading and the paragraph.
				b.Send("Input.dispatchKeyEvent", "{\"type\":\"keyDown\",\"key\":\"Enter\",\"code\":\"Enter\",\"windowsVirtualKeyCode\":13,\"text\":\"\\r\"}");
				b.WaitFor("location.href.indexOf('UserDefinedMessageObservationDetail') >= 0");
				Assert.Equal("<h1>Angebot der Woche</h1><p>Preis 42 EUR</p>", b.Eval("document.querySelector('#ResultTextLabel > iframe[sandbox=\"\"]').srcdoc"));
			}
		}

		/// <summary>Headless Chromium driven through the DevTools protocol.</summary>
		sealed class Browser : IDisposable
		{
			readonly Process proc;
			readonly ClientWebSocket ws = new ClientWebSocket();
			/// <summary>
			/// The last command id used; Send matches replies by it.
			/// </summary>
			int id;

			public Browser()
			{
				// A fresh profile directory per instance. With port 0 the browser picks a free
				// port and writes it as the first line of DevToolsActivePort in that directory.
				string dir = Path.Combine(Hosts.Work, "chromium" + Guid.NewGuid().ToString("N"));
				ProcessStartInfo psi = new ProcessStartInfo("/usr/bin/chromium", "--headless --no-sandbox --disable-gpu --disable-background-networking"
					+ " --disable-component-update --disable-sync --no-first-run --remote-debugging-port=0 --remote-allow-origins=* --user-data-dir=" + dir + " about:blank");
				psi.UseShellExecute = false;
				psi.RedirectStandardOutput = psi.RedirectStandardError = true;
				proc = Process.Start(psi);
				// Output is read and dropped, so the redirected pipes cannot fill up and stall the
				// browser.
				proc.OutputDataReceived += delegate {};
				proc.ErrorDataReceived += delegate {};
				proc.BeginOutputReadLine();
				proc.BeginErrorReadLine();
				string portFile = Path.Combine(dir, "DevToolsActivePort");
				// Polls up to 300 times every 100 ms, about 30 s, until the file has two lines.
				// After that it reads the file anyway, and the read fails if the file is still
				// missing.
				for (int i = 0; i < 300 && (!File.Exists(portFile) || File.ReadAllLines(portFile).Length < 2); i++)
					Thread.Sleep(100);
				string list = new WebClient().DownloadString("http://127.0.0.1:" + File.ReadAllLines(portFile)[0] + "/json/list");
				// The first page target's websocket URL is taken by regex, which depends on the
				// exact spacing of that JSON.
				string url = Regex.Match(list, "\"type\": \"page\",[\\s\\S]*?\"webSocketDebuggerUrl\": \"([^\"]*)\"").Groups[1].Value;
				ws.ConnectAsync(new Uri(url), CancellationToken.None).Wait();
			}

			public string Send(string method, string parameters)
			{
				// Each command gets the next id; parameters must already be JSON text.
				byte[] b = Encoding.UTF8.GetBytes("{\"id\":" + (++id) + ",\"method\":\"" + method + "\",\"params\":" + parameters + "}");
				ws.SendAsync(new ArraySegment<byte>(b), WebSocketMessageType.Text, true, CancellationToken.None).Wait();
				// Events arrive on the same socket. Each message is read whole across frames and
				// dropped unless it starts with this command's id, and the matching one is
				// returned raw.
				while (true) {
					MemoryStream m = new MemoryStream();
					byte[] buf = new byte[65536];
					WebSocketReceiveResult r;
					do {
						r = ws.ReceiveAsync(new ArraySegment<byte>(buf), CancellationToken.None).Result;
						m.Write(buf, 0, r.Count);
					} while (!r.EndOfMessage);
					string msg = Encoding.UTF8.GetString(m.ToArray());
					if (msg.StartsWith("{\"id\":" + id + ","))
						return msg;
				}
			}

			/// <summary>
			/// Makes a JSON string literal, escaping only backslashes and double quotes.
			/// </summary>
			static string quote(string s) { return "\"" + s.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\""; }

			/// <summary>The value of a JavaScript expression as a string (null while the page is loading).</summary>
			public string Eval(string js)
			{
				// With returnByValue, the reply carries "value" either as a JSON string, escapes
				// included, or as a bare token such as true up to the next comma or brace. Quotes
				// are trimmed and escapes undone; a reply without a value gives null.
				Match m = Regex.Match(Send("Runtime.evaluate", "{\"expression\":" + quote(js) + ",\"returnByValue\":true}"), "\"value\":(\"(?:[^\"\\\\]|\\\\.)*\"|[^,}]*)");
				return m.Success ? Regex.Unescape(m.Groups[1].Value.Trim('"')) : null;
			}

			public void WaitFor(string condition)
			{
				for (int i = 0; i < 300; i++) {
					// readyState must also be complete. Eval returns the text "true" for a true
					// result; polling is 300 times at 100 ms.
					if (Eval("document.readyState == 'complete' && (" + condition + ")") == "true")
						return;
					Thread.Sleep(100);
				}
				// The message includes the current location to show where the page got stuck.
				throw new Exception("timed out waiting for " + condition + " at " + Eval("location.href"));
			}

			public void Go(string url)
			{
				Send("Page.navigate", "{\"url\":" + quote(url) + "}");
				// Returns only once location.href equals the given URL exactly.
				WaitFor("location.href == " + quote(url));
			}

			/// <summary>Moves the mouse onto the element (hover) and clicks it.</summary>
			public void Click(string element)
			{
				// The element's centre comes from its bounding box in viewport coordinates, e.g.
				// left 10 and width 100 give x 60. The mouse moves there first so hover handlers
				// run, then presses and releases.
				string[] xy = Eval("(function(r) { return (r.left + r.width / 2) + ',' + (r.top + r.height / 2); })((" + element + ").getBoundingClientRect())").Split(',');
				foreach (string type in new string[] { "mouseMoved", "mousePressed", "mouseReleased" })
					Send("Input.dispatchMouseEvent", "{\"type\":\"" + type + "\",\"x\":" + xy[0] + ",\"y\":" + xy[1] + ",\"button\":\"left\",\"clickCount\":1}");
			}

			public void Dispose()
			{
				// Any exception from killing or waiting is ignored, for example when the process
				// has already exited.
				try { proc.Kill(); proc.WaitForExit(5000); } catch (Exception) {}
			}
		}
	}
}
