/*
 * Rewrites a whole HTML page in memory so the page can later report which elements the user
 * picked. EnhanceHtmlPage checks its arguments and reads the source into one StringBuilder. It
 * then scans tags up to the opening body or frameset tag and rejects pages whose structure does
 * not fit. Finally it calls the inject methods, which edit that shared StringBuilder at character
 * positions taken from the scanned tag tokens. Those positions come from the unedited text, so the
 * order of the injections decides whether they still point at the right places.
 */
using System;
using System.Collections;
using System.IO;
using log4net;
using System.Text;
using WebseitenMonitor.HtmlUtilities;
using WebseitenMonitor.UriUtilities;

namespace WebseitenMonitor.UserSelection
{
	/// <summary>
	/// Reichert eine übergebene Html-Seite so an, daß der Benutzer einzelne HtmlElemente auswählen kann.
	/// </summary>
	public class UserSelectionHtmlPageEnhancer
	{
		private static readonly ILog log =
			LogManager.GetLogger(typeof (UserSelectionHtmlPageEnhancer));

		/// <summary>
		/// EnhanceHtmlPage itself returns only Ok, InvalidParams, IsFramesetHtml and MalformedHtml.
		/// </summary>
		public enum EnhanceHtmlPageResult
		{
			Ok = 0,
			InvalidParams = 1,
			Failed = 2,
			IsFramesetHtml = 3,
			MalformedHtml = 4,
			ExceptionOccured = 5
		}
		// die Anzahl der Html-Tags, die jeweils nach dem schließenden Html-body-Tag eingefügt werden
		internal const int ElementNodeEnhanceCountAfterBodyElementNode = 2;
		/// <summary>
		/// Both fields are replaced on every EnhanceHtmlPage call and are read by the inject
		/// methods. The StringBuilder handed back as result is this same object.
		/// </summary>
		private HtmlTagScanner enhanceScanner = null;
		private StringBuilder enhanceStringBuilder = null;

		/// <summary>
		/// On every non-Ok return, result is null and errorMsg holds a German message. On Ok,
		/// errorMsg is empty.
		/// </summary>
		public EnhanceHtmlPageResult EnhanceHtmlPage(TextReader sourceReader, Uri sourceResponseUri,
		                                             string myAbsoluteScriptUriString,
		                                             string myAbsoluteScriptFormTargetUriString,
		                                             out StringBuilder result, out string errorMsg)
		{
			// übergebene Parameter prüfen
			if (sourceReader == null)
			{
				result = null;
				errorMsg = "Es wurde keine Quelle übergeben.";
				return EnhanceHtmlPageResult.InvalidParams;
			}
			if (sourceResponseUri == null)
			{
				result = null;
				errorMsg = "Es wurde keine Quell-Uri übergeben.";
				return EnhanceHtmlPageResult.InvalidParams;
			}
			if (myAbsoluteScriptUriString == null)
			{
				result = null;
				errorMsg = "Es wurde kein Script-Uri übergeben.";
				return EnhanceHtmlPageResult.InvalidParams;
			}
			// The Uri constructor throws for a relative or unparsable string, so a value such as
			// "script.js" is rejected here as not absolute.
			try
			{
				new Uri(myAbsoluteScriptUriString);
			}
			catch
			{
				result = null;
				errorMsg = "Übergebener Script-Uri ist kein gültiger absoluter Uri.";
				return EnhanceHtmlPageResult.InvalidParams;
			}
			if (myAbsoluteScriptFormTargetUriString == null)
			{
				result = null;
				errorMsg = "Es wurde kein Script-Form-Target-Uri übergeben.";
				return EnhanceHtmlPageResult.InvalidParams;
			}
			try
			{
				new Uri(myAbsoluteScriptFormTargetUriString);
			}
			catch
			{
				result = null;
				errorMsg = "Übergebener Script-Form-Target-Uri ist kein gültiger absoluter Uri.";
				return EnhanceHtmlPageResult.InvalidParams;
			}

			// ermittle Basepath des Quell-Uri
			string sourceBasePathUriString = UriConvertion.getUrisBasePathUriString(sourceResponseUri);
			// The base path becomes the href of the injected or completed base tag, so relative
			// links in the page still resolve against the original site.
			if (sourceBasePathUriString == null)
			{
				result = null;
				errorMsg = "Es konnte kein gültiger Quell-Basis-Uri ermittelt werden.";
				return EnhanceHtmlPageResult.InvalidParams;
			}

			// Quelle einlesen
			enhanceStringBuilder = new StringBuilder(sourceReader.ReadToEnd());
			// Scanner initialisieren...
			enhanceScanner = new HtmlTagScanner();
			// NextTag is expected to return a token of kind eof at the end of the text, and the
			// while loop below stops on that.
			enhanceScanner.Init(enhanceStringBuilder);
			HtmlTagToken htmlTag = enhanceScanner.NextTag();
			HtmlTagToken htmlBeginTag = null;
			HtmlTagToken headBeginTag = null;
			HtmlTagToken headEndTag = null;
			HtmlTagToken bodyBeginTag = null;
			HtmlTagToken frameSetBeginTag = null;
			HtmlTagToken baseTag = null;
			// erste Tags lesen
			while (htmlTag.kind != HtmlTagToken.eof)
			{
				// lese das Beginn-Html-Tag(ist i.A. der erste)
				if (htmlTag.name.Equals("html") && htmlTag.kind == HtmlTagToken.openingTag)
				{
					htmlBeginTag = htmlTag;
				}
				else if (htmlTag.name.Equals("head") && htmlTag.kind == HtmlTagToken.openingTag)
				{
					headBeginTag = htmlTag;
				}
				else if (htmlTag.name.Equals("head") && htmlTag.kind == HtmlTagToken.closingTag)
				{
					headEndTag = htmlTag;
				}
				else if (htmlTag.name.Equals("body") && htmlTag.kind == HtmlTagToken.openingTag)
				{
					bodyBeginTag = htmlTag;
					// Scanning stops at the body or frameset tag, so tags after it are never
					// looked at, including any base tag.
					break;
				}
				else if (htmlTag.name.Equals("frameset") && htmlTag.kind == HtmlTagToken.openingTag)
				{
					frameSetBeginTag = htmlTag;
					break;
				}
				else if (htmlTag.name.Equals("base") && htmlTag.kind != HtmlTagToken.closingTag)
				{
					baseTag = htmlTag;
				}
				htmlTag = enhanceScanner.NextTag();
			}
			// The html check runs before the frameset check, so a frameset page without an html
			// tag is reported as MalformedHtml rather than IsFramesetHtml.
			if (htmlBeginTag == null)
			{
				result = null;
				errorMsg = "Es konnte kein Html-Beginn gefunden werden.";
				return EnhanceHtmlPageResult.MalformedHtml;
			}
			// ist es eine Frame-Seite?
			if (frameSetBeginTag != null)
			{
				result = null;
				errorMsg = "Bei der übergebenen Html-Quelle handelt es sich um eine Frame-basierte.";
				return EnhanceHtmlPageResult.IsFramesetHtml;
			}
			if (bodyBeginTag == null)
			{
				result = null;
				errorMsg = "Es konnte kein Html-Body-Beginn gefunden werden.";
				return EnhanceHtmlPageResult.MalformedHtml;
			}
			// Since the scan ended at body, a head end tag only counts if it comes before body.
			// Finding exactly one of the two head tags is rejected.
			if ((headBeginTag == null) ^ (headEndTag == null))
			{
				result = null;
				errorMsg = "Der Html-Head-Bereich ist nur halb eingegrenzt.";
				return EnhanceHtmlPageResult.MalformedHtml;
			}
			// A base tag is only accepted inside a delimited head, because it is then edited in
			// place rather than moved.
			if (baseTag != null && (headBeginTag == null && headEndTag == null))
			{
				result = null;
				errorMsg =
					"Es wurde ein Html-Base-Element gefunden, jedoch ist kein zugehöriger Html-head definiert.";
				return EnhanceHtmlPageResult.MalformedHtml;
			}

			// Quelle anreichern
			injectMySelectedElementsSubmitFormAfterThis(bodyBeginTag, myAbsoluteScriptFormTargetUriString);
			// The form goes in after the body tag's end, so the body tag's own positions stay
			// valid for this edit. Head edits come later because the head lies before the body,
			// and edits in the body do not shift the head's positions.
			injectMyOnPageLoadEventHandler(bodyBeginTag);

			// ist das Dokument mit html-head?
			if (headBeginTag != null && headEndTag != null)
			{
				// falls kein Basistag vorhanden:
				if (baseTag == null)
					injectMyHtmlBaseTagAfterThis(headBeginTag, sourceBasePathUriString);
					// sonst base-tag möglicherweise anpassen
				else
					injectMyHtmlBaseHrefAttrIfNotDefined(baseTag, sourceBasePathUriString);

				// ins vorhandene html-head-Element scriptbereich injecten
				injectMyHtmlScriptTagAfterThis(headBeginTag, myAbsoluteScriptUriString);
			}
				// sonst head-bereich mit injecten :
			else
				injectMyHtmlHeadWithBaseTagAfterThis(htmlBeginTag, myAbsoluteScriptUriString, sourceBasePathUriString);

			// alles erledigt :
			result = enhanceStringBuilder;
			// The returned builder keeps the original page text with only the insertions and the
			// removed onload/onunload attributes changed.
			errorMsg = "";
			return EnhanceHtmlPageResult.Ok;
		}

		/// <summary>
		/// The form name is read from the appSettings key
		/// selectedElementsStringHiddenSubmitFormName. The hidden selectionPath input starts empty
		/// and posts to the given form target.
		/// </summary>
		private void injectMySelectedElementsSubmitFormAfterThis(HtmlTagToken bodyTag,
		                                                         string myAbsoluteScriptFormTargetString)
		{
			// <FORM name="selectedElementsStringSubmitForm" method="post" action="...">
			// <INPUT name="selectionPath" type="hidden" value=""  />
			// </FORM>
			string selectedElementsStringHiddenSubmitForm = "\r\n<FORM name=\"" +
			                                               System.Configuration.ConfigurationSettings.AppSettings[
			                                                                                                      	"selectedElementsStringHiddenSubmitFormName"] +
			                                               "\" method=\"post\" action=\"" +
			                                               myAbsoluteScriptFormTargetString +
			                                               "\">\r\n<INPUT name=\"selectionPath\" type=\"hidden\" value=\"\" />\r\n</FORM>\r\n";
			// endPos is the index of the tag's closing '>', so endPos + 1 is the first character
			// after the tag.
			enhanceStringBuilder.Insert(bodyTag.endPos + 1, selectedElementsStringHiddenSubmitForm);
		}

		/// <summary>
		/// Removes any onload and onunload attributes from the body tag and adds an onload that
		/// calls the function named in the appSettings key selectElementsScriptOnLoadFunction.
		/// </summary>
		private void injectMyOnPageLoadEventHandler(HtmlTagToken bodyTag)
		{
			HtmlTagAttributeScanner tagScanner = new HtmlTagAttributeScanner();
			// The attribute scanner sees only the tag's own text, from beginPos through endPos
			// inclusive, so its token positions are relative to that substring.
			tagScanner.Init(enhanceStringBuilder.ToString(bodyTag.beginPos, bodyTag.endPos - bodyTag.beginPos + 1));
			HtmlTagAttributeToken attributeToken = null;

			ArrayList attributesToRemove = new ArrayList();
			attributeToken = tagScanner.NextAttribute();
			while (attributeToken.kind != HtmlTagAttributeToken.eof)
			{
				if (attributeToken.name.Equals("onload") || attributeToken.name.Equals("onunload"))
					attributesToRemove.Add(attributeToken);
				attributeToken = tagScanner.NextAttribute();
			}

			// Removing from the last attribute to the first keeps the recorded positions of the
			// earlier attributes valid.
			for (int i = attributesToRemove.Count - 1; i >= 0; i--)
			{
				// Adding bodyTag.beginPos turns the relative positions into builder positions.
				// Everything from the attribute name up to valOuterEndPos is removed.
				enhanceStringBuilder.Remove(((HtmlTagAttributeToken) attributesToRemove[i]).nameBeginPos + bodyTag.beginPos,
				                            ((HtmlTagAttributeToken) attributesToRemove[i]).valOuterEndPos -
				                            ((HtmlTagAttributeToken) attributesToRemove[i]).nameBeginPos);
			}
			// <body onload="... " innerBodyStuff </body>
			enhanceStringBuilder.Insert(bodyTag.beginPos + bodyTag.name.Length + 1,
			                            " onload=\"" +
			                            System.Configuration.ConfigurationSettings.AppSettings[
			                                                                                   	"selectElementsScriptOnLoadFunction"] +
			                            "\" ");
		}

		/// <summary>
		/// An existing href is left alone. Otherwise one pointing at the source base path is
		/// inserted just after "&lt;base", the same way onload is placed in the body tag.
		/// </summary>
		private void injectMyHtmlBaseHrefAttrIfNotDefined(HtmlTagToken nonCloseBaseTag, string sourceBasePathUriString)
		{
			HtmlTagAttributeScanner tagScanner = new HtmlTagAttributeScanner();
			tagScanner.Init(enhanceStringBuilder.ToString(nonCloseBaseTag.beginPos,
			                                              nonCloseBaseTag.endPos - nonCloseBaseTag.beginPos + 1));
			HtmlTagAttributeToken attributeToken = tagScanner.ScanForAttribute("href");
			// nur falls noch kein base-href-Attribut vorhanden ist :
			if (attributeToken == null)
				// einfügen :
				// <base href="..." >
				enhanceStringBuilder.Insert(nonCloseBaseTag.beginPos + nonCloseBaseTag.name.Length + 1,
				                            " href=\"" + sourceBasePathUriString + "\" ");
		}

		/// <summary>
		/// Used only when the head has no base tag.
		/// </summary>
		private void injectMyHtmlBaseTagAfterThis(HtmlTagToken headTag, string sourceBasePathUriString)
		{
			// <head >
			// <base href="..." >
			string htmlBaseTag = "\r\n<base href=\"" + sourceBasePathUriString + "\" >\r\n";
			// The script tag is inserted later at this same position, so it ends up before this
			// base tag.
			enhanceStringBuilder.Insert(headTag.endPos + 1, htmlBaseTag);
		}

		private void injectMyHtmlScriptTagAfterThis(HtmlTagToken headTag, string myAbsoluteScriptUriString)
		{
			// <head >
			// <script src="..." type="text/javascript"></script>
			string myScriptTag = "\r\n<script src=\"" + myAbsoluteScriptUriString +
			                     "\" type=\"text/javascript\"></script>\r\n";
			// Placing the script first inside head makes it load before the rest of the page's
			// head content.
			enhanceStringBuilder.Insert(headTag.endPos + 1, myScriptTag);
		}

		/// <summary>
		/// Used when the page has no head at all. It builds a complete head with a fixed title, the
		/// script tag and a base tag.
		/// </summary>
		private void injectMyHtmlHeadWithBaseTagAfterThis(HtmlTagToken htmlTag, string myAbsoluteScriptUriString,
		                                                  string sourceBasePathUriString)
		{
			string headWithScriptInside = "\r\n<head>\r\n<title>WebseitenMonitor</title>\r\n" +
			                              "<script src=\"" + myAbsoluteScriptUriString +
			                              "\" type=\"text/javascript\"></script>\r\n" +
			                              "<base href=\"" + sourceBasePathUriString + "\" >\r\n</head>\r\n";
			// Inserted right after the opening html tag, which comes before the body, so the body
			// edits made earlier are unaffected.
			enhanceStringBuilder.Insert(htmlTag.endPos + 1, headWithScriptInside);
		}
	}
}
