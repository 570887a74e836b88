/*
 * Tests observations that apply a regex pattern and a message template to page elements picked by
 * a position descriptor. Static helpers start the page host and database, create one test
 * category, and store observations through the mediator. One helper repeats the detail page's
 * load, check, save sequence and reloads from the database. Tests rewrite or delete page files
 * between checks to drive the change and result states. The last test runs the selection script in
 * headless Chromium and feeds the descriptor it posts back into observation creation.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using WebseitenMonitor.DataAccess;
using WebseitenMonitor.DomainObjects.Behaviour;
using WebseitenMonitor.Ui;
using WebseitenMonitor.UserSelection;
using Xunit;
using Udmo = WebseitenMonitor.DomainObjects.Behaviour.UserDefinedMessageObservation;

namespace WebseitenMonitor.Tests
{
	public class UserDefinedMessageObservationTests
	{
		/// <summary>
		/// Shared descriptor for price.html; the template test shows it selects the paragraph
		/// "&lt;p&gt;Preis 42 EUR&lt;/p&gt;".
		/// </summary>
		const string PriceDescriptor = "0;1;p,r,0,1;>";
		/// <summary>
		/// Cached id of the test category; -1 means it has not been created yet, so testCategory
		/// inserts it only once and later tests reuse it.
		/// </summary>
		static int category = -1;

		/// <summary>
		/// url and file name the same page over HTTP and on disk, so a test can edit the file and
		/// the next check fetches the edited content.
		/// </summary>
		static string url(string page) { return Hosts.PagesUrl + "/udmo/" + page; }
		static string file(string page) { return Path.Combine(Hosts.PagesDir, "udmo", page); }

		/// <summary>A copy of price.html of its own, for a test that rewrites or removes it.</summary>
		static string pricePage(string name)
		{
			Hosts.StartPages();
			// Overwrite is allowed so a rerun that finds an earlier copy still succeeds.
			File.Copy(file("price.html"), file(name), true);
			return name;
		}

		/// <summary>A root category of the seeded Administrator (user 1), as the wizards' forest selects it.</summary>
		static int testCategory()
		{
			Hosts.StartDb();
			if (category < 0) {
				CategoryNavigationForest forest = new CategoryNavigationForest(1);
				forest.LoadWholeForest();
				string msg;
				Assert.Equal(CategoryNavigationForest.InsertCategoryResult.Ok, forest.InsertCategory(-1, "udmo", out msg));
				// The new category is taken as the last root node, which assumes InsertCategory
				// appends it at the end of RootNodes.
				category = ((CategoryNavigationForest.CategoryNode) forest.RootNodes[forest.RootNodes.Count - 1]).Id;
			}
			return category;
		}

		static Udmo load(int id)
		{
			Udmo obs;
			string msg;
			// Asserting Ok here makes any read failure fail the calling test at the load rather
			// than later on a null object.
			Assert.Equal(UserDefinedMessageObservationMediator.ReadResult.Ok, UserDefinedMessageObservationMediator.LoadUserDefinedMessageObservation(id, out obs, out msg));
			return obs;
		}

		/// <summary>As the detail page's check button: load, check, save.</summary>
		static Udmo checkStored(int id, int counter)
		{
			Udmo obs = load(id);
			string msg;
			Assert.Equal(CheckResult.Ok, obs.Check(counter, out msg));
			Assert.Equal(UserDefinedMessageObservationMediator.UpdateResult.Ok, UserDefinedMessageObservationMediator.UpdateCheckedUserDefinedMessageObservation(obs, out msg));
			// Reloading returns what the database kept after the update, not the in-memory object
			// that was checked.
			return load(id);
		}

		static int writeExpert(string page, string pattern, string template, string descriptor)
		{
			int id;
			string msg;
			// The boolean argument is true exactly when a pattern is given, so passing null stores
			// an observation without pattern matching.
			Assert.Equal(UserDefinedMessageObservationMediator.WriteResult.Ok, UserDefinedMessageObservationMediator.WriteInitUserDefinedMessageObservation(
				"Preis", new Uri(url(page)), testCategory(), pattern != null, pattern, template, descriptor, out id, out msg));
			return id;
		}

		static Udmo fresh(string page, string pattern, string template, string descriptor)
		{
			// An unsaved observation with id 0 and Init states, for checks that need no database.
			return new Udmo(0, "t", new Uri(url(page)), Observation.InitDateTime, -1, ChangeStateEnum.Init,
				pattern != null, pattern, template, descriptor, null, Udmo.ResultStateEnum.Init);
		}

		static Udmo create(string descriptor, out Udmo.CreateUserDefinedMessageObservationResult result)
		{
			Hosts.StartPages();
			Udmo obs;
			string msg;
			// Creates from the file text read from disk rather than a download, searching to the
			// Left; category 7 is passed as given.
			result = Udmo.CreateUserDefinedMessageObservation("Tabelle", new Uri(url("table.html")), 7, null, null, descriptor,
				File.ReadAllText(file("table.html")), Udmo.ServerSearchDirection.Left, out obs, out msg);
			return obs;
		}

		[Fact]
		public void ExpertObservationIsCheckedAndFollowsThePage()
		{
			string page = pricePage("expert.html");
			int id = writeExpert(page, @"(\d+) EUR", "Neu: $1", PriceDescriptor);
			// A written but never checked observation reports Undefined, not Init.
			Assert.Equal(Udmo.ResultStateEnum.Undefined, load(id).ResultState);

			Udmo obs = checkStored(id, 1);
			Assert.Equal(ChangeStateEnum.New, obs.ChangeState);
			Assert.Equal(Udmo.ResultStateEnum.Ok, obs.ResultState);
			Assert.Equal("Neu: 42", obs.ResultText);
			// A second check on the same page content reports Unchanged.
			Assert.Equal(ChangeStateEnum.Unchanged, checkStored(id, 2).ChangeState);

			// Changing 42 to 43 on disk makes check 3 report Changed with the new template output
			// "Neu: 43".
			File.WriteAllText(file(page), File.ReadAllText(file(page)).Replace("42", "43"));
			obs = checkStored(id, 3);
			Assert.Equal(ChangeStateEnum.Changed, obs.ChangeState);
			Assert.Equal("Neu: 43", obs.ResultText);
		}

		[Fact]
		public void SelectionBecomesObservationSearchingFromTheEnd()
		{
			// as UserDefinedObservationSelectTarget: the posted selection on the source kept from the selection page
			Udmo.CreateUserDefinedMessageObservationResult result;
			Udmo obs = create("0;3;table,b,0,0;tbody,b,0,0;tr,b,1,0;>", out result);
			Assert.Equal(Udmo.CreateUserDefinedMessageObservationResult.Ok, result);
			// With the Left search direction, every b in the posted descriptor is stored as l; the
			// element indexes stay as posted.
			Assert.Equal("0;3;table,l,0,0;tbody,l,0,0;tr,l,1,0;>", obs.SelectedElementsPositionDescriptor);
			Assert.Equal("<tr><td>3</td><td>4</td></tr>", obs.ResultText);
			Assert.Equal(ChangeStateEnum.New, obs.ChangeState);

			string msg;
			Assert.Equal(UserDefinedMessageObservationMediator.WriteResult.Ok, UserDefinedMessageObservationMediator.WriteNewUserDefinedMessageObservation(testCategory(), ref obs, out msg));
			// Creation already produced a result, so the first stored check compares against it
			// and reports Unchanged.
			obs = checkStored(obs.Id, 8);
			Assert.Equal(ChangeStateEnum.Unchanged, obs.ChangeState);
			Assert.Equal("<tr><td>3</td><td>4</td></tr>", obs.ResultText);
		}

		[Fact]
		public void EditingWhatIsObservedStartsAgainAndPreviewIgnoresDisabledPattern()
		{
			string page = pricePage("edit.html");
			int id = writeExpert(page, @"(\d+) EUR", "Neu: $1", PriceDescriptor);
			Udmo obs = checkStored(id, 1);
			Uri u = new Uri(url(page));
			// Identical values give NoChange; a changed name alone is applied and leaves the state
			// New.
			Assert.Equal(Udmo.ChangePropertiesEnum.NoChange, obs.ChangeProperties("Preis", u, true, @"(\d+) EUR", "Neu: $1", PriceDescriptor));
			Assert.Equal(Udmo.ChangePropertiesEnum.OkApplied, obs.ChangeProperties("Preis2", u, true, @"(\d+) EUR", "Neu: $1", PriceDescriptor));
			Assert.Equal(ChangeStateEnum.New, obs.ChangeState);
			// Turning the pattern off and changing the descriptor resets the result state to Init,
			// and the saved change state is Init as well.
			Assert.Equal(Udmo.ChangePropertiesEnum.OkApplied, obs.ChangeProperties("Preis2", u, false, null, null, "0;1;p,l,0,0;>"));
			Assert.Equal(Udmo.ResultStateEnum.Init, obs.ResultState);

			string msg;
			Assert.Equal(UserDefinedMessageObservationMediator.UpdateResult.Ok, UserDefinedMessageObservationMediator.UpdateChangedPropertiesUserDefinedMessageObservation(obs, out msg));
			obs = load(id);
			Assert.Equal(ChangeStateEnum.Init, obs.ChangeState);
			Assert.Equal("Preis2", obs.Name);

			string htmlPart, scanPart;
			// With the pattern disabled, the invalid pattern "(" and template "${" are not used,
			// so the preview is just the selected element.
			Assert.Equal(Udmo.PreviewResult.Ok, Udmo.GetPreview(url(page), false, "(", "${", obs.SelectedElementsPositionDescriptor, out htmlPart, out scanPart));
			Assert.Equal("<p>Versand 5 EUR</p>", htmlPart);
			// After the reset, the next check starts over and reports New.
			Assert.Equal(ChangeStateEnum.New, checkStored(id, 2).ChangeState);
		}

		[Fact]
		public void TemplateTakesWholeMatchNumberedAndNamedGroups()
		{
			Hosts.StartPages();
			string htmlPart, scanPart;
			// $0 is the whole match, ${betrag} the named group, $1 the unnamed "(EUR)" group
			// because .NET numbers unnamed groups before named ones, and $$ a literal dollar:
			// "Preis 42 EUR: 42 EUR $".
			Assert.Equal(Udmo.PreviewResult.Ok, Udmo.GetPreview(url("price.html"), true, @"Preis (?<betrag>\d+) (EUR)",
				"$0: ${betrag} $1 $$", PriceDescriptor, out htmlPart, out scanPart));
			Assert.Equal("Preis 42 EUR: 42 EUR $", htmlPart);
			Assert.Equal("<p>Preis 42 EUR</p>", scanPart);
		}

		/// <summary>
		/// Each row fails at a different step: no pattern match, a template referring to a missing
		/// group $2, and a descriptor asking for an element index that finds nothing.
		/// </summary>
		[Theory]
		[InlineData(@"(\d+) USD", "$1", PriceDescriptor, (int) Udmo.ResultStateEnum.NoSearchPatternMatch)]
		[InlineData(@"(\d+) EUR", "$1 $2", PriceDescriptor, (int) Udmo.ResultStateEnum.MessageTemplateParamNotFound)]
		[InlineData(@"(\d+) EUR", "$1", "0;1;p,r,2,0;>", (int) Udmo.ResultStateEnum.NoSelectionMatch)]
		public void FailedCheckIsACompletedCheckWithItsState(string pattern, string template, string descriptor, int state)
		{
			Hosts.StartPages();
			Udmo obs = fresh("price.html", pattern, template, descriptor);
			string msg;
			// A failed match still counts as a completed check: Check returns Ok and the failure
			// shows only in ResultState.
			Assert.Equal(CheckResult.Ok, obs.Check(1, out msg));
			Assert.Equal((Udmo.ResultStateEnum) state, obs.ResultState);
			Assert.Null(obs.ResultText);
		}

		[Fact]
		public void UnreachablePageIsAnErrorThatKeepsTheLastResult()
		{
			string page = pricePage("gone.html");
			Udmo obs = fresh(page, @"(\d+) EUR", "$1", PriceDescriptor);
			string msg;
			// The first check stores "42" as the last result.
			obs.Check(1, out msg);
			string saved = File.ReadAllText(file(page));
			File.Delete(file(page));
			// A deleted page still yields CheckResult.Ok; both states become Error.
			Assert.Equal(CheckResult.Ok, obs.Check(2, out msg));
			Assert.Equal(ChangeStateEnum.Error, obs.ChangeState);
			Assert.Equal(Udmo.ResultStateEnum.Error, obs.ResultState);

			File.WriteAllText(file(page), saved);
			// Once the page is restored, the result is compared with "42" from check 1, which the
			// error check kept, so the state is Unchanged rather than New.
			obs.Check(3, out msg);
			Assert.Equal(ChangeStateEnum.Unchanged, obs.ChangeState);
			Assert.Equal("42", obs.ResultText);
		}

		/// <summary>
		/// "-" selects the whole body (expected null), an empty expected string stands for NoMatch,
		/// and other rows give the exact selected source.
		/// </summary>
		[Theory]
		[InlineData("-", null)]
		[InlineData("0;1;div,r,1,0;>", "<div>B <a href=\"b.html\">b</a></div>")]
		[InlineData("0;1;div,l,0,0;>", "<div>C</div>")]
		[InlineData("0;1;div,b,1,0;>", "")]
		[InlineData("0;2;ul,b,0,0;li,l,0,0;>", "<li>drei")]
		[InlineData("0;3;table,b,0,0;tbody,b,0,0;tr,r,1,0;>1;1;DIV,l,0,2;>", "<tr><td>3</td><td>4</td></tr><div>A</div>")]
		public void DescriptorFindsElementsInTheSource(string descriptor, string expected)
		{
			Udmo.CreateUserDefinedMessageObservationResult result;
			Udmo obs = create(descriptor, out result);
			if (expected == "") {
				Assert.Equal(Udmo.CreateUserDefinedMessageObservationResult.NoMatch, result);
			} else if (expected == null) {
				Assert.StartsWith("<body onload=", obs.ResultText);
				Assert.EndsWith("</ul>\n</body>", obs.ResultText);
			} else
				Assert.Equal(expected, obs.ResultText);
		}

		[Fact]
		public void ValidatorsRejectBrokenInput()
		{
			string msg;
			Assert.True(Udmo.CheckSearchPattern(@"(\d+) EUR", out msg));
			// The unclosed group makes the pattern fail.
			Assert.False(Udmo.CheckSearchPattern(@"(\d+ EUR", out msg));
			// "$x" is accepted, while an unclosed "${" is rejected.
			Assert.True(Udmo.CheckMessageTemplate("Neu: $1 ${betrag} $$ $x", out msg));
			Assert.False(Udmo.CheckMessageTemplate("Neu: ${betrag", out msg));
			Assert.True(Udmo.CheckSelectedElementsPositionDescriptor("0;1;p,r,0,1;>2;2;table,b,0,0;tbody,l,0,0;>", out msg));
			// Rejected descriptors differ from the accepted one by a second field not matching the
			// entries that follow, a repeated first field, an unknown letter x, or being empty.
			Assert.False(Udmo.CheckSelectedElementsPositionDescriptor("0;2;p,r,0,1;>", out msg));
			Assert.False(Udmo.CheckSelectedElementsPositionDescriptor("1;1;p,r,0,1;>1;1;p,r,0,1;>", out msg));
			Assert.False(Udmo.CheckSelectedElementsPositionDescriptor("0;1;p,x,0,1;>", out msg));
			Assert.False(Udmo.CheckSelectedElementsPositionDescriptor("", out msg));
		}

		/// <summary>
		/// The selection script in headless Chromium on the page as EnhanceSelectedPage makes it: the
		/// descriptor it posts resolves on the original source (tbody added by the browser, the
		/// injected form before the page's own form, a link clicked twice is unmarked and not followed).
		/// </summary>
		[Fact]
		public void ScriptSelectionResolvesOnTheOriginalSource()
		{
			Hosts.StartPages();
			string script = Path.Combine(Hosts.Repo, "001_WebseitenMonitor/src/User/Select/Script/UserSelectScript.js");
			StringBuilder enhanced;
			string msg;
			// The enhancer injects the script and a form posting to the selection target page into
			// the table page source.
			Assert.Equal(UserSelectionHtmlPageEnhancer.EnhanceHtmlPageResult.Ok, new UserSelectionHtmlPageEnhancer().EnhanceHtmlPage(
				new StringReader(File.ReadAllText(file("table.html"))), new Uri(url("table.html")), new Uri(script).AbsoluteUri,
				Hosts.SiteUrl + "/User/UserDefinedObservationSelectTarget.aspx", out enhanced, out msg));
			// submit is replaced so the posted selectionPath lands in a data-path attribute that
			// --dump-dom can show; the script clicks a cell, the input q, the first link twice,
			// the second list item, then sends Enter.
			string clicks = "<script>HTMLFormElement.prototype.submit = function () { document.body.setAttribute('data-path', this.elements['selectionPath'].value); };\n"
				+ "window.addEventListener('load', function () {\n"
				+ " function click(el) { el.dispatchEvent(new MouseEvent('click', { bubbles: true, cancelable: true })); }\n"
				+ " click(document.getElementsByTagName('td')[2]); click(document.getElementsByName('q')[0]);\n"
				+ " click(document.links[0]); click(document.links[0]); click(document.getElementsByTagName('li')[1]);\n"
				+ " document.body.dispatchEvent(new KeyboardEvent('keydown', { keyCode: 13, bubbles: true })); });</script>";
			string page = Path.Combine(Hosts.PagesDir, "udmo", "enhanced.html");
			File.WriteAllText(page, enhanced.ToString().Replace("</body>", clicks + "</body>"));

			ProcessStartInfo psi = new ProcessStartInfo("chromium", "--headless --no-sandbox --disable-gpu --dump-dom " + new Uri(page).AbsoluteUri);
			psi.UseShellExecute = false;
			psi.RedirectStandardOutput = true;
			psi.RedirectStandardError = true;
			string dom;
			using (Process p = Process.Start(psi)) {
				// stderr is read asynchronously and discarded so Chromium cannot block on a full
				// error pipe while stdout is read to the end.
				p.ErrorDataReceived += delegate {};
				p.BeginErrorReadLine();
				dom = p.StandardOutput.ReadToEnd();
				p.WaitForExit();
			}
			// The attribute value comes HTML-escaped in the dumped DOM, so it is decoded before
			// comparison.
			string path = WebUtility.HtmlDecode(Regex.Match(dom, "data-path=\"([^\"]*)\"").Groups[1].Value);
			// The tbody entry is present because Chromium inserts tbody into the table, and the
			// twice-clicked link leaves no entry.
			Assert.Equal("0;4;table,b,0,0;tbody,b,0,0;tr,b,1,0;td,b,0,1;>1;2;form,b,0,0;input,b,0,0;>2;2;ul,b,0,0;li,b,1,1;>", path);

			Udmo.CreateUserDefinedMessageObservationResult result;
			Udmo obs = create(path, out result);
			// The same descriptor resolves on the original source to the clicked cell, input and
			// list item.
			Assert.Equal("<td>3</td><input name=\"q\"><li>zwei", obs.ResultText);
		}
	}
}
