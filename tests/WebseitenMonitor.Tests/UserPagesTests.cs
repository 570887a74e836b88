/*
 * Drives the user pages over HTTP with a WebFormsClient against the started site, each test as a
 * newly created user logged in through Login.aspx. Helpers create categories and change
 * observations by submitting the same buttons and fields a browser would, and copy the page folder
 * per test so files can be rewritten. Assertions read the returned HTML, such as the change state
 * label, navigation labels and icon names. Tests cover the frameset and logout, category
 * management, wizard validation and navigation, the check tree with its filter, settings edits and
 * deletion, and category checks.
 */
using System;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using WebseitenMonitor.DataAccess;
using Xunit;

namespace WebseitenMonitor.Tests
{
	/// <summary>The user pages (issue 7) through HTTP against the started site, each test as a user of its own.</summary>
	public class UserPagesTests
	{
		/// <summary>
		/// Counters that make each user name and page folder unique;
		/// FramesetHeaderErrorPageAndLogout reads users right after login to know its own name.
		/// </summary>
		static int users, sites;

		/// <summary>A new user, created as the admin page does, logged in through Login.aspx.</summary>
		static WebFormsClient login()
		{
			Hosts.StartSite();
			string name = "pageuser" + (++users), msg;
			Assert.Equal(UsersMediator.WriteResult.Ok, UsersMediator.CreateNewUser(name, "pw4test", "users", out msg));
			WebFormsClient c = new WebFormsClient();
			c.Login(name, "pw4test");
			c.Get("User/CategoryNavigation.aspx");
			return c;
		}

		/// <summary>A copy of data/pages/change of its own (a test may rewrite its pages); returns its folder.</summary>
		static string pages()
		{
			Hosts.StartPages();
			// Each call copies the change folder to change1, change2 and so on, so one test's
			// edits do not reach another's pages.
			string dir = Path.Combine(Hosts.PagesDir, "change" + (++sites));
			Directory.CreateDirectory(dir);
			foreach (string f in Directory.GetFiles(Path.Combine(Hosts.PagesDir, "change")))
				File.Copy(f, Path.Combine(dir, Path.GetFileName(f)));
			return dir;
		}

		static string url(string dir, string page) { return Hosts.PagesUrl + "/" + Path.GetFileName(dir) + "/" + page; }

		/// <summary>Creates a category below parent (-1: the root) with the content page's button; returns its id.</summary>
		static string category(WebFormsClient c, string parent, string name)
		{
			c.Get("User/CategoryContent.aspx?show=" + parent);
			c.Submit("CreateNewCategoryButton");
			c.Submit("NewCategoryOkButton", "NewCategoryNameTextBox", name);
			// The navigation reload script in the response shows that the category was created.
			Assert.Contains("parent.frames['navigation'].location.href", c.Html);
			// The id is scraped from the navigation link whose label matches the name, so names
			// must be unique within one user's tree.
			return Regex.Match(c.Get("User/CategoryNavigation.aspx"), "show=(\\d+)\"[^>]*><span><img[^>]*/><span[^>]*>&nbsp;" + name + "&").Groups[1].Value;
		}

		/// <summary>Runs the wizard for a change observation in the category; returns the detail page's URL.</summary>
		static string observation(WebFormsClient c, string cat, string name, string url, string depth)
		{
			c.Get("User/CategoryContent.aspx?show=" + cat);
			c.Submit("CreateNewObservationButton");
			c.Submit("ForwardButton", "NameTextBox", name, "UrlTextBox", url, "KindGroup", "ChangeObsChoosenRadioButton");
			c.Submit("CreateButton", "DepthTextBox", depth);
			Assert.Contains("ChangeObservationDetail.aspx?show=", c.Url);
			return c.Url;
		}

		/// <summary>
		/// The label text comes HTML-encoded, so states appear as "Unver&amp;auml;ndert" and
		/// "Ver&amp;auml;ndert".
		/// </summary>
		static string state(string html) { return Regex.Match(html, "ChangeStateLabel\">([^<]*)").Groups[1].Value; }

		[Fact]
		public void FramesetHeaderErrorPageAndLogout()
		{
			WebFormsClient c = login();
			Assert.Contains("Es ist ein Fehler aufgetreten.", c.Get("User/ErrorPage.aspx"));
			c.Get("User/MainFrameset.aspx");
			Assert.Contains("<frame name=\"content\" src=\"WelcomeContent.aspx\">", c.Html);
			Assert.Contains("src=\"Header.aspx\"", c.Html);
			Assert.Contains("src=\"CategoryNavigation.aspx\"", c.Html);
			Assert.Contains(">pageuser" + users + "</span>", c.Get("User/Header.aspx"));
			Assert.Contains("top.location.href = '../Login.aspx'", c.Submit("LogoutButton"));
			c.Get("User/WelcomeContent.aspx");
			// After logout a protected page redirects to Login.aspx.
			Assert.Contains("Login.aspx", c.Url);
		}

		[Fact]
		public void CategoriesAreCreatedOpenedClosedRenamedAndDeleted()
		{
			WebFormsClient c = login();
			string alpha = category(c, "-1", "Alpha");
			category(c, alpha, "Beta");
			c.Get("User/CategoryContent.aspx?show=" + alpha);
			c.Submit("CreateNewCategoryButton");
			// A name with a space is rejected with the letters-only message.
			Assert.Contains("nur aus Buchstaben", c.Submit("NewCategoryOkButton", "NewCategoryNameTextBox", "a b"));
			Assert.Contains("Beta", c.Get("User/CategoryNavigation.aspx"));
			// close hides the children of a category and open shows them again.
			Assert.DoesNotContain("Beta", c.Get("User/CategoryNavigation.aspx?close=" + alpha));
			Assert.Contains("Beta", c.Get("User/CategoryNavigation.aspx?open=" + alpha));

			c.Get("User/CategoryContent.aspx?show=" + alpha);
			c.Submit("ChangeCategoryNameButton");
			c.Submit("NewCategoryNameOkButton", "NewCategoryNameTextBox", "Gamma");
			Assert.Contains("&nbsp;Gamma&nbsp;", c.Get("User/CategoryNavigation.aspx"));

			c.Get("User/CategoryContent.aspx?show=" + alpha);
			c.Submit("DeleteCategoryButton");
			// Deleting leads to the root (show=-1), and the child Beta disappears with its parent.
			Assert.EndsWith("show=-1", c.Url);
			Assert.DoesNotContain("Gamma", c.Get("User/CategoryNavigation.aspx"));
			Assert.DoesNotContain("Beta", c.Html);
		}

		[Fact]
		public void WizardCreatesChangeObservation()
		{
			WebFormsClient c = login();
			string cat = category(c, "-1", "Wizard"), index = url(pages(), "index.html");
			c.Get("User/CategoryContent.aspx?show=" + cat);
			c.Submit("CreateNewObservationButton");
			// An image button posts its click coordinates; the help fold opens without running
			// name validation.
			c.Submit(null, "NameHelpFold.x", "1", "NameHelpFold.y", "1");
			Assert.Contains("HollowLeft.gif", c.Html);
			Assert.DoesNotContain("Es muss ein Name", c.Html);
			Assert.Contains("syntaktisch ung&uuml;ltig", c.Submit("ForwardButton", "NameTextBox", "Kanal", "UrlTextBox", "kein url", "KindGroup", "ChangeObsChoosenRadioButton"));
			c.Submit("ForwardButton", "UrlTextBox", index);
			// Depth 7 is outside 0 to 3 and is rejected.
			Assert.Contains("Bereich 0 bis 3", c.Submit("CreateButton", "DepthTextBox", "7"));
			// Back keeps the name, URL and kind already entered; Cancel makes the next wizard
			// start empty.
			c.Submit("BackButton", "DepthTextBox", "2");
			Assert.Contains("value=\"Kanal\"", c.Html);
			Assert.Contains("value=\"ChangeObsChoosenRadioButton\" checked", c.Html);
			Assert.Contains("value=\"2\"", c.Submit("ForwardButton"));
			c.Submit("CancelButton");
			c.Submit("CreateNewObservationButton");
			Assert.DoesNotContain("value=\"Kanal\"", c.Html);

			string detail = observation(c, cat, "Kanal", index, "1");
			Assert.Equal("Initialisiert", state(c.Html));
			c.Get("User/CategoryContent.aspx?show=" + cat);
			Assert.Contains("<a href=\"./" + detail.Substring(detail.LastIndexOf('/') + 1) + "\">Kanal</a>", c.Html);
			Assert.Contains("ObsKindIconChange.bmp", c.Html);
		}

		[Fact]
		public void CheckTreeFiltersAndFollowLink()
		{
			WebFormsClient c = login();
			string dir = pages();
			observation(c, category(c, "-1", "Check"), "Baum", url(dir, "index.html"), "2");
			// The first check reports New, the second Unchanged.
			Assert.Equal("Neu", state(c.Submit("CheckButton")));
			Assert.Equal("Unver&auml;ndert", state(c.Submit("CheckButton")));
			Assert.DoesNotContain("Seite A", c.Html);
			// open=0 expands one level, openrec=0 every level; the missing page is shown in a red
			// row.
			Assert.Contains("Seite A", c.Get("User/ChangeObservationDetail.aspx?open=0"));
			Assert.DoesNotContain("Seite B", c.Html);
			Assert.Contains("Seite B", c.Get("User/ChangeObservationDetail.aspx?openrec=0"));
			Assert.Matches("#ff0000; COLOR: #ffffff\">&nbsp;Titel:&nbsp;&nbsp;&nbsp;Url:&nbsp;[^&]*missing.html", c.Html);

			// Posting the checkbox without a value unchecks the filter, hiding unchanged entries.
			c.PostBack("UnchangedFilter", "", "UnchangedFilter", null);
			Assert.DoesNotContain("Seite A", c.Html);
			Assert.Contains("missing.html", c.Html);
			c.Submit("CheckButton");
			// The filter setting survives a new check.
			Assert.DoesNotContain("Seite A", c.Get("User/ChangeObservationDetail.aspx?openrec=0"));
			c.PostBack("UnchangedFilter", "", "UnchangedFilter", "on");
			Assert.Contains("Seite A", c.Html);
			Assert.DoesNotContain("Seite A", c.Get("User/ChangeObservationDetail.aspx?closerec=0"));

			// Rewriting b.html makes the next check Changed.
			File.WriteAllText(Path.Combine(dir, "b.html"), "<html><head><title>Seite B</title></head><body>v2</body></html>");
			Assert.Equal("Ver&auml;ndert", state(c.Submit("CheckButton")));
			// The follow link in the tree leads to the observed start page.
			string follow = Regex.Match(c.Html, "<a href=\"([^\"]*)\" target=\"_blank\">").Groups[1].Value;
			Assert.Contains("<title>Start</title>", new WebClient().DownloadString(follow));
		}

		[Fact]
		public void PropertiesAreEditedAndObservationDeleted()
		{
			WebFormsClient c = login();
			string dir = pages(), cat = category(c, "-1", "Edit");
			observation(c, cat, "Kanal", url(dir, "index.html"), "0");
			c.Submit("CheckButton");
			c.Submit("SettingsButton");
			// A non-numeric depth is rejected.
			Assert.Contains("eine Zahl sein", c.Submit("OkButton", "DepthTextBox", "x"));
			// Renaming with the same depth keeps the result, so the state stays New.
			c.Submit("OkButton", "NameTextBox", "Kanal2", "DepthTextBox", "0");
			Assert.Equal("Neu", state(c.Html));
			Assert.Contains(">Kanal2<", c.Html);
			c.Submit("SettingsButton");
			// Changing the depth, and later the URL, resets the observation to Initialised.
			Assert.Equal("Initialisiert", state(c.Submit("OkButton", "DepthTextBox", "1")));
			c.Submit("CheckButton");
			c.Submit("SettingsButton");
			Assert.Equal("Initialisiert", state(c.Submit("OkButton", "UrlTextBox", url(dir, "a.html"))));

			c.Submit("DeleteButton");
			Assert.EndsWith("CategoryContent.aspx", c.Url);
			Assert.DoesNotContain("Kanal2", c.Get("User/CategoryContent.aspx?show=" + cat));
		}

		[Fact]
		public void CategoryIsCheckedAndCheckedRecursively()
		{
			WebFormsClient c = login();
			string dir = pages(), parent = category(c, "-1", "Oben"), child = category(c, parent, "Unten");
			observation(c, parent, "Oben1", url(dir, "index.html"), "0");
			observation(c, child, "Unten1", url(dir, "a.html"), "0");

			c.Get("User/CategoryContent.aspx?show=" + parent);
			// The plain category check covers only the parent's observation; the child's stays
			// Init.
			c.Submit("CheckCategoryButton");
			Assert.Contains("ObsStateIconNew.bmp", c.Get("User/CategoryContent.aspx?show=" + parent));
			Assert.Contains("ObsStateIconInit.bmp", c.Get("User/CategoryContent.aspx?show=" + child));

			c.Get("User/CategoryContent.aspx?show=" + parent);
			// The recursive check checks the parent again (Unchanged) and the child for the first
			// time (New).
			c.Submit("CheckCategoryRecursiveButton");
			Assert.Contains("ObsStateIconUnchanged.bmp", c.Get("User/CategoryContent.aspx?show=" + parent));
			Assert.Contains("ObsStateIconNew.bmp", c.Get("User/CategoryContent.aspx?show=" + child));
		}
	}
}
