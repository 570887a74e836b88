using System;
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
			File.WriteAllText(Path.Combine(Hosts.PagesDir, "rules", "level2.html"), "<html><body>" + Guid.NewGuid() + "</body></html>");
			string msg;
			Assert.Equal(CheckResult.Ok, obs.Check(2, out msg));
			Assert.Equal(ChangeStateEnum.Changed, obs.ChangeState);

			// as the detail page does with "Unverändert" unticked
			ObservedDocumentsTree tree = new ObservedDocumentsTree(obs);
			tree.SetFilterPattern((ObservedDocumentsTree.DescendentOrSelfChangeStateAggregation) 0x3e);
			tree.OpenDocumentDescendentsOrSelf(0);
			string html = tree.GenerateHtmlRepresentation();
			Assert.Contains("rules/tree.html", html);
			Assert.Contains("rules/level1.html", html);
			Assert.Contains("rules/level2.html", html);
			Assert.DoesNotContain("rules/img.html", html);
		}

		[Fact]
		public void CategoryCheckShowsTheNewStateAtOnce()
		{
			Hosts.StartSite();
			Hosts.StartPages();
			string msg;
			Assert.Equal(UsersMediator.WriteResult.Ok, UsersMediator.CreateNewUser("rulesuser", "pw4test", "users", out msg));
			WebFormsClient c = new WebFormsClient();
			c.Login("rulesuser", "pw4test");
			c.Get("User/CategoryNavigation.aspx");
			c.Get("User/CategoryContent.aspx?show=-1");
			c.Submit("CreateNewCategoryButton");
			c.Submit("NewCategoryOkButton", "NewCategoryNameTextBox", "Regeln");
			string cat = Regex.Match(c.Get("User/CategoryNavigation.aspx"), "show=(\\d+)\"[^>]*><span><img[^>]*/><span[^>]*>&nbsp;Regeln&").Groups[1].Value;
			c.Get("User/CategoryContent.aspx?show=" + cat);
			c.Submit("CreateNewObservationButton");
			c.Submit("ForwardButton", "NameTextBox", "Regel", "UrlTextBox", HtmlScannerTests.PageUrl("rules/img.html"), "KindGroup", "ChangeObsChoosenRadioButton");
			c.Submit("CreateButton", "DepthTextBox", "0");

			Assert.Contains("ObsStateIconInit.bmp", c.Get("User/CategoryContent.aspx?show=" + cat));
			c.Submit("CheckCategoryButton");
			Assert.Contains("ObsStateIconNew.bmp", c.Html);
			Assert.DoesNotContain("ObsStateIconInit.bmp", c.Html);
		}

		[Fact]
		public void LinkWithTagsInItsTextIsFollowed()
		{
			Hosts.StartPages();
			ChangeObservation obs = HtmlScannerTests.CheckedObservation("rules/index.html", 1);
			Assert.Equal(new[] { HtmlScannerTests.PageUrl("rules/img.html"), HtmlScannerTests.PageUrl("rules/level1.html") },
				obs.RootDocument.childDocuments.Cast<ChangeObservation.ObservedDocument>().Select(d => d.url.ToString()).ToArray());
		}
	}
}
