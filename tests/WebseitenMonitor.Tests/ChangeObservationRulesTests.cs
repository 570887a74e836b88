/*
 * Checks change observations against pages that nginx serves from a temporary copy of data/pages.
 * The tests cover detecting a change two links deep and filtering the document tree, the state
 * icon after a category check in the site, following links (including from an address whose query
 * holds a slash), loops between pages, and servers that refuse HEAD. The last test renames a
 * category in the navigation forest and checks the HTML escaping. Some tests write pages into
 * Hosts.PagesDir at run time, so they depend on that copy being writable.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using WebseitenMonitor.DataAccess;
using WebseitenMonitor.DomainObjects.Behaviour;
using WebseitenMonitor.Ui;
using Xunit;

namespace WebseitenMonitor.Tests
{
	public class ChangeObservationRulesTests
	{
		[Fact]
		public void DeepChangeIsShownWithUnchangedFilteredOut()
		{
			Hosts.StartPages();
			ChangeObservation obs = HtmlScannerTests.CheckedObservation("rules/tree.html", 2);
			// A fresh Guid makes the content differ from the first check on every run, two links
			// below tree.html.
			File.WriteAllText(Path.Combine(Hosts.PagesDir, "rules", "level2.html"), "<html><body>" + Guid.NewGuid() + "</body></html>");
			string msg;
			// The second check, to depth 2 as before, sees the changed page.
			Assert.Equal(CheckResult.Ok, obs.Check(2, out msg));
			Assert.Equal(ChangeStateEnum.Changed, obs.ChangeState);

			// as the detail page does with "Unverändert" unticked
			ObservedDocumentsTree tree = new ObservedDocumentsTree(obs);
			tree.SetFilterPattern((ObservedDocumentsTree.DescendentOrSelfChangeStateAggregation) 0x3e);
			// Opens the tree from document 0 downwards, so the nested entries appear in the HTML.
			tree.OpenDocumentDescendentsOrSelf(0);
			string html = tree.GenerateHtmlRepresentation();
			Assert.Contains("rules/tree.html", html);
			Assert.Contains("rules/level1.html", html);
			Assert.Contains("rules/level2.html", html);
			// img.html did not change, so the filter leaves it out while its changed ancestors
			// stay.
			Assert.DoesNotContain("rules/img.html", html);
		}

		[Fact]
		public void CategoryCheckShowsTheNewStateAtOnce()
		{
			Hosts.StartSite();
			// The observation's address points at the pages server, so both servers must run.
			Hosts.StartPages();
			string msg;
			Assert.Equal(UsersMediator.WriteResult.Ok, UsersMediator.CreateNewUser("rulesuser", "pw4test", "users", out msg));
			WebFormsClient c = new WebFormsClient();
			c.Login("rulesuser", "pw4test");
			c.Get("User/CategoryNavigation.aspx");
			c.Get("User/CategoryContent.aspx?show=-1");
			c.Submit("CreateNewCategoryButton");
			c.Submit("NewCategoryOkButton", "NewCategoryNameTextBox", "Regeln");
			// Finds the id of the new category from the navigation link whose text is "Regeln".
			string cat = Regex.Match(c.Get("User/CategoryNavigation.aspx"), "show=(\\d+)\"[^>]*><span><img[^>]*/><span[^>]*>&nbsp;Regeln&").Groups[1].Value;
			c.Get("User/CategoryContent.aspx?show=" + cat);
			c.Submit("CreateNewObservationButton");
			c.Submit("ForwardButton", "NameTextBox", "Regel", "UrlTextBox", HtmlScannerTests.PageUrl("rules/img.html"), "KindGroup", "ChangeObsChoosenRadioButton");
			// Depth 0 observes only the page itself.
			c.Submit("CreateButton", "DepthTextBox", "0");

			// Before any check the observation shows the Init icon.
			Assert.Contains("ObsStateIconInit.bmp", c.Get("User/CategoryContent.aspx?show=" + cat));
			c.Submit("CheckCategoryButton");
			// The response to the check button must already show the New icon, without loading the
			// page again.
			Assert.Contains("ObsStateIconNew.bmp", c.Html);
			Assert.DoesNotContain("ObsStateIconInit.bmp", c.Html);
		}

		[Fact]
		public void LinkWithTagsInItsTextIsFollowed()
		{
			Hosts.StartPages();
			// the second time from an address whose query holds a slash
			foreach (string page in new[] { "rules/index.html", "rules/index.html?from=a/b" }) {
				ChangeObservation obs = HtmlScannerTests.CheckedObservation(page, 1);
				// The children are expected in the order the links appear on the page.
				Assert.Equal(new[] { HtmlScannerTests.PageUrl("rules/img.html"), HtmlScannerTests.PageUrl("rules/level1.html") },
					obs.RootDocument.childDocuments.Cast<ChangeObservation.ObservedDocument>().Select(d => d.url.ToString()).ToArray());
			}
		}

		[Fact]
		public void LinkToAnAlreadyFetchedPageIsUnchangedAtTheNextCheck()
		{
			Hosts.StartPages();
			File.WriteAllText(Path.Combine(Hosts.PagesDir, "rules", "loopA.html"), "<html><head><title>A</title></head><body><a href=\"loopB.html\">B</a></body></html>");
			File.WriteAllText(Path.Combine(Hosts.PagesDir, "rules", "loopB.html"), "<html><head><title>B</title></head><body><a href=\"loopA.html\">A</a></body></html>");
			// A links to B and B links back to A, so the check at depth 2 reaches A a second time.
			ChangeObservation obs = HtmlScannerTests.CheckedObservation("rules/loopA.html", 2);
			// A's only child is B, and B's only child is the link back to A.
			Func<ChangeObservation.ObservedDocument> backLink = () => (ChangeObservation.ObservedDocument)
				((ChangeObservation.ObservedDocument) obs.RootDocument.childDocuments[0]).childDocuments[0];
			// A was already fetched, so the link back to it is stored as a delegate and not
			// fetched again.
			Assert.Equal(ChangeObservation.ObservedDocumentKind.Delegate, backLink().kind);
			Assert.Equal(ChangeObservation.ObservedDocumentState.New, backLink().state);
			string msg;
			Assert.Equal(CheckResult.Ok, obs.Check(2, out msg));
			// Neither page changed, so at the next check the delegate is Unchanged rather than New
			// again.
			Assert.Equal(ChangeObservation.ObservedDocumentState.Unchanged, backLink().state);
		}

		[Fact]
		public void PageWhoseServerRefusesHeadIsFetched()
		{
			Hosts.StartPages();
			Directory.CreateDirectory(Path.Combine(Hosts.PagesDir, "nohead"));
			File.WriteAllText(Path.Combine(Hosts.PagesDir, "nohead", "index.html"), "<html><head><title>Ohne HEAD</title></head><body>x</body></html>");
			// Under /nohead/ the pages server answers HEAD with 405 (see Hosts.StartPages).
			ChangeObservation obs = HtmlScannerTests.CheckedObservation("nohead/index.html", 0);
			// The title was read, so the page was fetched even though HEAD failed.
			Assert.Equal("Ohne HEAD", obs.RootDocument.title);
		}

		[Fact]
		public void ForestRenamesTheGivenCategoryAndShowsNamesAsText()
		{
			Hosts.StartDb();
			string msg;
			Hashtable users;
			Assert.Equal(UsersMediator.WriteResult.Ok, UsersMediator.CreateNewUser("forestuser", "pw4test", "users", out msg));
			Assert.Equal(UsersMediator.ReadResult.Ok, UsersMediator.LoadUsers(new string[] { "users" }, out users, out msg));
			// LoadUsers gives a table from user id to login name, and this picks the single id
			// whose name is forestuser.
			CategoryNavigationForest forest = new CategoryNavigationForest(users.Keys.Cast<int>().Single(k => (string) users[k] == "forestuser"));
			Assert.True(forest.LoadWholeForest());
			// A parent of -1 puts both categories among the root nodes, where the next line finds
			// them in insertion order.
			forest.InsertCategory(-1, "Erste", out msg);
			forest.InsertCategory(-1, "Zweite", out msg);
			int first = ((CategoryNavigationForest.CategoryNode) forest.RootNodes[0]).Id, second = ((CategoryNavigationForest.CategoryNode) forest.RootNodes[1]).Id;
			forest.SelectedCategoryId = first;
			// Renames the category that is not selected, and the selection must stay on the first
			// one.
			Assert.Equal(CategoryNavigationForest.ChangeCategoryResult.Ok, forest.ChangeCategoryName(second, "Tom & Jerry", out msg));
			Assert.Equal("Erste", forest.SelectedCategory.CategoryName);
			string html = forest.GenerateHtmlRepresentation("s.bmp", "u.bmp", "p.bmp", "m.bmp", "n.bmp", "nav.aspx", "content.aspx");
			// The ampersand in the name must come out HTML-escaped.
			Assert.Contains("&nbsp;Tom &amp; Jerry&nbsp;", html);
		}
	}
}
