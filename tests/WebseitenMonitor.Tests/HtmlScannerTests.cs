/*
 * Tests three HTML pieces: a ChangeObservation check against locally served pages, the enhancer
 * that prepares a fetched page for graphical selection, and the low-level tag scanner. PageUrl and
 * CheckedObservation build an observation for a served page and fail the test unless its first
 * check returns Ok. enhance runs the enhancer with fixed page, script and form URLs. It returns
 * either the rewritten page or the failure message. The scan test must replace the index page's
 * placeholder before checking, so that its absolute link points at the running page host.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using WebseitenMonitor.DomainObjects.Behaviour;
using WebseitenMonitor.HtmlUtilities;
using WebseitenMonitor.UserSelection;
using Xunit;

namespace WebseitenMonitor.Tests
{
	public class HtmlScannerTests
	{
		internal static string PageUrl(string page)
		{
			// Trailing slashes of the host URL are trimmed before one slash is added. So
			// "scan/b.html" becomes host + "/scan/b.html" whether PagesUrl ends in a slash or not.
			return Hosts.PagesUrl.TrimEnd('/') + "/" + page;
		}

		internal static ChangeObservation CheckedObservation(string page, int depth)
		{
			// Id 0 and the given link depth; the depth decides how far links are followed.
			ChangeObservation obs = new ChangeObservation(0, "Test", new Uri(PageUrl(page)), depth);
			string msg;
			// The message is ignored; any result other than Ok fails the calling test, so the
			// returned observation always holds a finished first check.
			Assert.Equal(CheckResult.Ok, obs.Check(1, out msg));
			return obs;
		}

		[Fact]
		public void ChangeObservationCheckRecordsTitlesAndFollowsLinks()
		{
			Hosts.StartPages();
			string index = Path.Combine(Hosts.PagesDir, "scan", "index.html");
			// The page holds a PAGES_URL placeholder for its absolute link, which is replaced in
			// place with the host URL. Once replaced, no placeholder is left, so later runs
			// rewrite nothing.
			File.WriteAllText(index, File.ReadAllText(index).Replace("PAGES_URL", Hosts.PagesUrl.TrimEnd('/')));

			ChangeObservation obs = CheckedObservation("scan/index.html", 1);

			// A first check of a page never seen before reports New, and so does each child.
			Assert.Equal(ChangeStateEnum.New, obs.ChangeState);
			Assert.Equal("Start", obs.RootDocument.title);
			// quoted relative, unquoted relative and absolute links; none from the comment or the script
			var children = obs.RootDocument.childDocuments.Cast<ChangeObservation.ObservedDocument>()
				.Select(d => d.url + " " + d.title + " " + d.state).ToArray();
			// Assert.Equal on arrays compares element by element, so the children must also come
			// in exactly this order.
			Assert.Equal(new[] {
				PageUrl("scan/b.html") + " Seite b New",
				PageUrl("scan/sub/c.html") + " Seite c New",
				PageUrl("scan/d.html") + " Seite d New" }, children);
		}

		private static string enhance(string html, out UserSelectionHtmlPageEnhancer.EnhanceHtmlPageResult result)
		{
			StringBuilder sb;
			string msg;
			result = new UserSelectionHtmlPageEnhancer().EnhanceHtmlPage(new StringReader(html),
				new Uri("http://127.0.0.1/site/dir/page.html"), "http://127.0.0.1:18081/User/Select/Script/UserSelectScript.js",
				"http://127.0.0.1:18081/User/UserDefinedObservationSelectTarget.aspx", out sb, out msg);
			return sb == null ? msg : sb.ToString();
		}

		[Fact]
		public void EnhancerInjectsScriptOnloadAndForm()
		{
			UserSelectionHtmlPageEnhancer.EnhanceHtmlPageResult result;
			// Mixed-case tags and attributes, quoted and unquoted values, and a '>' inside a
			// quoted handler check that the rewrite keeps tags intact.
			string page = enhance("<!DOCTYPE html>\n<html><Head><title>T</title><base target=\"_top\"></head>\n" +
				"<BODY class=x onLoad=\"init('>')\" onunload='bye()'><a href=\"a.html\">A</a><a href=b.html>B</a></body></html>", out result);

			Assert.Equal(UserSelectionHtmlPageEnhancer.EnhanceHtmlPageResult.Ok, result);
			// The script tag goes right after the head's opening tag, and the base href with the
			// page directory goes before the existing target. Both body handlers give way to a
			// single onload, while class is kept. The form with its hidden selectionPath field
			// follows the body tag, and the rest is left unchanged.
			Assert.Equal("<!DOCTYPE html>\n<html><Head>\r\n<script src=\"http://127.0.0.1:18081/User/Select/Script/UserSelectScript.js\" type=\"text/javascript\"></script>\r\n" +
				"<title>T</title><base href=\"http://127.0.0.1/site/dir/\"  target=\"_top\"></head>\n" +
				"<BODY onload=\"wsmInitSelection()\"  class=x  >\r\n" +
				"<FORM name=\"wsmSelectionForm\" method=\"post\" action=\"http://127.0.0.1:18081/User/UserDefinedObservationSelectTarget.aspx\">\r\n" +
				"<INPUT name=\"selectionPath\" type=\"hidden\" value=\"\" />\r\n</FORM>\r\n" +
				"<a href=\"a.html\">A</a><a href=b.html>B</a></body></html>", page);
		}

		[Fact]
		public void EnhancerAddsHeadWhenMissing()
		{
			UserSelectionHtmlPageEnhancer.EnhanceHtmlPageResult result;
			// Without a head, one is created after <html>, holding a default title, the script and
			// the base tag.
			string page = enhance("<html><body>x</body></html>", out result);

			Assert.Equal(UserSelectionHtmlPageEnhancer.EnhanceHtmlPageResult.Ok, result);
			Assert.StartsWith("<html>\r\n<head>\r\n<title>WebseitenMonitor</title>\r\n<script src=\"http://127.0.0.1:18081/User/Select/Script/UserSelectScript.js\"", page);
			Assert.Contains("<base href=\"http://127.0.0.1/site/dir/\" >\r\n</head>\r\n<body onload=\"wsmInitSelection()\" >", page);
		}

		[Fact]
		public void EnhancerRefusesFrameset()
		{
			UserSelectionHtmlPageEnhancer.EnhanceHtmlPageResult result;
			// Only the result is checked here, not the returned text.
			enhance("<html><head></head><frameset cols=\"*\"><frame src=\"a.html\"></frameset></html>", out result);
			Assert.Equal(UserSelectionHtmlPageEnhancer.EnhanceHtmlPageResult.IsFramesetHtml, result);
		}

		[Fact]
		public void ScannerKindsPositionsAndMalformedHtml()
		{
			// The input has a bare '<' in text, a tag inside a comment, a '>' inside a style block
			// and inside a quoted attribute value, and a last tag that never closes.
			string html = "a < b <!-- <p> --><Br/><style>p>a{}</style></P><a href=\"x>\" b";
			HtmlTagScanner scanner = new HtmlTagScanner();
			scanner.Init(new StringBuilder(html));
			string tags = "";
			// Each token is written as kind, name and the exact source slice from beginPos to
			// endPos inclusive, so wrong positions show up as wrong slices.
			for (HtmlTagToken t = scanner.NextTag(); t.kind != HtmlTagToken.eof; t = scanner.NextTag())
				tags += t.kind + t.name + html.Substring(t.beginPos, t.endPos - t.beginPos + 1) + " ";
			// the unterminated last tag ends the document, and eof repeats
			Assert.Equal("3br<Br/> 1style<style> 2style</style> 2p</P> ", tags);
			HtmlTagToken eof = scanner.NextTag();
			Assert.Equal(HtmlTagToken.eof, eof.kind);
			// Further calls after the end give a token whose name is empty, not null.
			Assert.Equal("", eof.name);
		}
	}
}
