using System;
using System.Collections;
using System.Text;
using System.Text.RegularExpressions;
using WebseitenMonitor.HttpUtilities;
using WebseitenMonitor.HtmlUtilities;
using log4net;

namespace WebseitenMonitor.DomainObjects.Behaviour {
	/// <summary>
	/// UserDefinedMessageObservation: the selected elements of a page, optionally reduced by a
	/// regular expression to a message built from a template.
	/// </summary>
	public class UserDefinedMessageObservation : Observation {
		private static readonly ILog log = LogManager.GetLogger(typeof(UserDefinedMessageObservation));

		/// <summary>
		/// Stored as int. Init is the not-yet-checked state, and Undefined is the same value. Init
		/// must not be 0: the mediator passes (int)Init as a constant, and a constant 0 would pick
		/// the SqlParameter constructor that takes an SqlDbType, which stores NULL.
		/// </summary>
		internal enum ResultStateEnum {
			Ok = 0,
			NoSelectionMatch = 1,
			NoSearchPatternMatch = 2,
			MessageTemplateParamNotFound = 3,
			Error = 4,
			Init = 5,
			Undefined = Init
		};

		internal enum ChangePropertiesEnum {
			NoChange,
			Inconsistence,
			OkApplied
		};

		internal enum PreviewResult {
			Ok,
			InvalidParams,
			RetrieveError,
			NoSelectionMatch,
			NoRegExMatch,
			RegExParamNotFound
		};

		internal enum CreateUserDefinedMessageObservationResult {
			Ok,
			NoMatch
		};

		/// <summary>
		/// The direction written into the descriptor that later checks search with.
		/// </summary>
		internal enum ServerSearchDirection {
			Left
		};

		/// <summary>
		/// One element of the page source. endPos is just past its end: past its closing tag, or at
		/// the tag that ended it implicitly.
		/// </summary>
		private class Element {
			internal string name;
			internal int beginPos;
			internal int endPos;
			internal ArrayList children = new ArrayList();

			internal Element(string name, int beginPos, int endPos) {
				this.name = name;
				this.beginPos = beginPos;
				this.endPos = endPos;
			}
		}

		// one element descriptor: id;depth; then depth layers name,dir,prev,next; then >
		private static readonly Regex elementDescriptorRegex =
			new Regex(@"\G(\d{1,9});(\d{1,9});((?:[^,;>\s]+,[rlb],\d{1,9},\d{1,9};)*)>");
		// template placeholders: $$ (a dollar), $n and ${name}
		private static readonly Regex templateParamRegex = new Regex(@"\$(?:\$|(\d+)|\{(\w+)\})");
		private const string voidElements = " area base br col embed hr img input link meta param source track wbr ";
		// for an opening tag, the open elements it ends as browsers do
		private static readonly Hashtable impliedEnds = new Hashtable();

		static UserDefinedMessageObservation() {
			impliedEnds["li"] = " li p ";
			impliedEnds["dt"] = impliedEnds["dd"] = " dt dd p ";
			impliedEnds["td"] = impliedEnds["th"] = " td th p ";
			impliedEnds["tr"] = " td th tr p ";
			impliedEnds["thead"] = impliedEnds["tbody"] = impliedEnds["tfoot"] = " td th tr thead tbody tfoot p ";
			impliedEnds["option"] = " option ";
			foreach (string block in new string[] { "p", "div", "ul", "ol", "dl", "table", "h1", "h2", "h3", "h4", "h5",
				"h6", "pre", "form", "blockquote", "hr", "address", "fieldset", "center", "section", "article", "nav",
				"header", "footer", "aside", "main", "figure", "menu" })
				impliedEnds[block] = " p ";
		}

		private bool searchPatternEnabled;
		private string searchPattern;
		private string messageTemplate;
		private string selectedElementsPositionDescriptor;
		private string resultText;
		private ResultStateEnum resultState;

		/// <summary>
		/// Id -1 marks an observation not stored yet. Restored state must agree with its data: Init
		/// carries no check and no result, the checked states a date, a non-negative timestamp and
		/// a result state; Error accepts any combination.
		/// </summary>
		internal UserDefinedMessageObservation(int id, string name, Uri url, DateTime date, int checkCounterTimeStamp,
			ChangeStateEnum changeState, bool searchPatternEnabled, string searchPattern, string messageTemplate,
			string selectedElementsPositionDescriptor, string resultText, ResultStateEnum resultState) :
			base(id, name, url, date, checkCounterTimeStamp, changeState) {
			if (id < -1 || name == null || url == null)
				throw new Exception("Invalid Arguments passed to UserDefinedMessageObservation constructor.");
			if ((searchPatternEnabled && (searchPattern == null || messageTemplate == null))
				|| (resultState == ResultStateEnum.Ok && resultText == null))
				throw new Exception("Inconsistent Arguments passed to UserDefinedMessageObservation constructor.");

			switch (changeState) {
				case ChangeStateEnum.Init : {
					if (date != InitDateTime || checkCounterTimeStamp != -1 || resultState != ResultStateEnum.Init
						|| resultText != null)
						throw new Exception("Inconsistent Arguments passed to UserDefinedMessageObservation constructor.");
					break;
				}
				case ChangeStateEnum.Error : {
					break;
				}
				default : {
					if (date == InitDateTime || checkCounterTimeStamp < 0 || resultState == ResultStateEnum.Init)
						throw new Exception("Inconsistent Arguments passed to UserDefinedMessageObservation constructor.");
					break;
				}
			}

			this.searchPatternEnabled = searchPatternEnabled;
			this.searchPattern = searchPattern;
			this.messageTemplate = messageTemplate;
			this.selectedElementsPositionDescriptor = selectedElementsPositionDescriptor;
			this.resultText = resultText;
			this.resultState = resultState;
		}

		internal bool SearchPatternEnabled { get { return searchPatternEnabled; } }
		internal string SearchPattern { get { return searchPattern; } }
		internal string MessageTemplate { get { return messageTemplate; } }
		internal string SelectedElementsPositionDescriptor { get { return selectedElementsPositionDescriptor; } }
		internal string ResultText { get { return resultText; } }
		internal ResultStateEnum ResultState { get { return resultState; } }

		internal void SetId(int id) {
			this.id = id;
		}

		/// <summary>
		/// Invalid arguments return Inconsistence and change nothing. A change of what is observed
		/// (URL, pattern switch, descriptor, and pattern and template while enabled) goes back to
		/// Init; a change of name alone keeps the result.
		/// </summary>
		internal ChangePropertiesEnum ChangeProperties(string name, Uri url, bool searchPatternEnabled,
			string searchPattern, string messageTemplate, string selectedElementsPositionDescriptor) {
			if (name == null || url == null || (searchPatternEnabled && (searchPattern == null || messageTemplate == null)))
				return ChangePropertiesEnum.Inconsistence;

			if (!this.url.Equals(url) || this.searchPatternEnabled != searchPatternEnabled
				|| !String.Equals(this.selectedElementsPositionDescriptor, selectedElementsPositionDescriptor)
				|| (searchPatternEnabled && (!String.Equals(this.searchPattern, searchPattern)
				|| !String.Equals(this.messageTemplate, messageTemplate)))) {
				this.name = name;
				this.url = url;
				this.searchPatternEnabled = searchPatternEnabled;
				this.searchPattern = searchPattern;
				this.messageTemplate = messageTemplate;
				this.selectedElementsPositionDescriptor = selectedElementsPositionDescriptor;
				this.date = InitDateTime;
				this.checkCounterTimeStamp = -1;
				this.changeState = ChangeStateEnum.Init;
				this.resultText = null;
				this.resultState = ResultStateEnum.Init;
				return ChangePropertiesEnum.OkApplied;
			} else if (!this.name.Equals(name)) {
				this.name = name;
				return ChangePropertiesEnum.OkApplied;
			}
			return ChangePropertiesEnum.NoChange;
		}

		/// <summary>
		/// Every completed check returns Ok, so that its result state is saved. A page that can't be
		/// had gives Error and keeps the last result text, which the next check compares against.
		/// Only a stored pattern or descriptor that can't be used returns InvalidParams.
		/// </summary>
		internal override CheckResult Check(int newCheckCounterTimeStamp, out string errorMsg) {
			HttpHtmlRetriever htmlRetriever = new HttpHtmlRetriever();
			string html;
			string myMsg;
			if (htmlRetriever.Retrieve(this.Url.ToString(), out html, out myMsg) != HttpHtmlRetriever.RetrieveResult.Ok
				|| html == null) {
				log.Info("Page of UserDefinedMessageObservation not retrievable [Id: " + id + "]: " + myMsg);
				this.resultState = ResultStateEnum.Error;
				this.changeState = ChangeStateEnum.Error;
				this.date = DateTime.Now;
				this.checkCounterTimeStamp = newCheckCounterTimeStamp;
				errorMsg = myMsg;
				return CheckResult.Ok;
			}

			string newResultText;
			string selection;
			PreviewResult result = evaluate(html, searchPatternEnabled, searchPattern, messageTemplate,
				selectedElementsPositionDescriptor, out newResultText, out selection);
			if (result == PreviewResult.InvalidParams) {
				errorMsg = "Suchmuster oder Selektionsbeschreibung sind ungültig.";
				return CheckResult.InvalidParams;
			}
			setResult(result, newResultText, newCheckCounterTimeStamp);
			errorMsg = null;
			return CheckResult.Ok;
		}

		/// <summary>
		/// The first result is New; later ones are Changed or Unchanged by their text.
		/// </summary>
		private void setResult(PreviewResult result, string newResultText, int newCheckCounterTimeStamp) {
			if (changeState == ChangeStateEnum.Init)
				changeState = ChangeStateEnum.New;
			else if (String.Equals(resultText, newResultText))
				changeState = ChangeStateEnum.Unchanged;
			else
				changeState = ChangeStateEnum.Changed;
			resultText = newResultText;
			if (result == PreviewResult.Ok)
				resultState = ResultStateEnum.Ok;
			else if (result == PreviewResult.NoSelectionMatch)
				resultState = ResultStateEnum.NoSelectionMatch;
			else if (result == PreviewResult.NoRegExMatch)
				resultState = ResultStateEnum.NoSearchPatternMatch;
			else
				resultState = ResultStateEnum.MessageTemplateParamNotFound;
			date = DateTime.Now;
			checkCounterTimeStamp = newCheckCounterTimeStamp;
		}

		/// <summary>
		/// The check's pipeline without saving. htmlPart is the result text, scanPart the HTML of
		/// the selection the pattern ran on.
		/// </summary>
		internal static PreviewResult GetPreview(string url, bool searchPatternEnabled, string searchPattern,
			string messageTemplate, string selectedElementsPositionDescriptor, out string htmlPart, out string scanPart) {
			htmlPart = null;
			scanPart = null;
			if (url == null)
				return PreviewResult.InvalidParams;
			HttpHtmlRetriever htmlRetriever = new HttpHtmlRetriever();
			string html;
			string myMsg;
			if (htmlRetriever.Retrieve(url, out html, out myMsg) != HttpHtmlRetriever.RetrieveResult.Ok || html == null)
				return PreviewResult.RetrieveError;
			return evaluate(html, searchPatternEnabled, searchPattern, messageTemplate,
				selectedElementsPositionDescriptor, out htmlPart, out scanPart);
		}

		/// <summary>
		/// Matches the selection posted by the selection script against the page source it was
		/// made on. The stored descriptor searches in the server's direction; the observation comes
		/// with id -1, its first result and state New. Without a search pattern the pattern is off.
		/// </summary>
		internal static CreateUserDefinedMessageObservationResult CreateUserDefinedMessageObservation(string name,
			Uri url, int checkCounter, string searchPattern, string messageTemplate, string selectionPath,
			string htmlText, ServerSearchDirection direction, out UserDefinedMessageObservation observation,
			out string errorMsg) {
			observation = null;
			ArrayList elements;
			string resultText;
			string selection;
			if (htmlText == null || !parseDescriptor(selectionPath, out elements)) {
				errorMsg = "Die Selektionsbeschreibung ist ungültig.";
				return CreateUserDefinedMessageObservationResult.NoMatch;
			}
			PreviewResult result = evaluate(htmlText, searchPattern != null, searchPattern, messageTemplate,
				selectionPath, out resultText, out selection);
			if (result == PreviewResult.NoSelectionMatch || result == PreviewResult.InvalidParams) {
				errorMsg = "Die Selektion konnte in der Seite nicht gefunden werden.";
				return CreateUserDefinedMessageObservationResult.NoMatch;
			}

			char dir = (direction == ServerSearchDirection.Left ? 'l' : 'b');
			StringBuilder descriptor = new StringBuilder();
			for (int i = 0; i < elements.Count; i++) {
				string[] layers = (string[])elements[i];
				descriptor.Append(i + ";" + layers.Length + ";");
				foreach (string layer in layers) {
					string[] p = layer.Split(',');
					descriptor.Append(p[0] + "," + dir + "," + p[2] + "," + p[3] + ";");
				}
				descriptor.Append(">");
			}
			if (elements.Count == 0)
				descriptor.Append("-");

			observation = new UserDefinedMessageObservation(-1, name, url, InitDateTime, -1, ChangeStateEnum.Init,
				searchPattern != null, searchPattern, messageTemplate, descriptor.ToString(), null, ResultStateEnum.Init);
			observation.setResult(result, resultText, checkCounter);
			errorMsg = null;
			return CreateUserDefinedMessageObservationResult.Ok;
		}

		internal static bool CheckSearchPattern(string searchPattern, out string errorMsg) {
			if (searchPattern == null) {
				errorMsg = "Es muss ein Suchmuster angegeben werden!";
				return false;
			}
			try {
				new Regex(searchPattern);
			} catch (ArgumentException) {
				errorMsg = "Das Suchmuster ist kein g&uuml;ltiger Regul&auml;rer Ausdruck!";
				return false;
			}
			errorMsg = "";
			return true;
		}

		/// <summary>
		/// A template may hold any text; each ${ must open a ${name} placeholder ($$ is a dollar).
		/// </summary>
		internal static bool CheckMessageTemplate(string messageTemplate, out string errorMsg) {
			if (messageTemplate == null) {
				errorMsg = "Es muss eine Meldungsvorlage angegeben werden!";
				return false;
			}
			if (Regex.IsMatch(messageTemplate.Replace("$$", ""), @"\$\{(?!\w+\})")) {
				errorMsg = "Die Meldungsvorlage enth&auml;lt einen unvollst&auml;ndigen Parameter der Form ${name}!";
				return false;
			}
			errorMsg = "";
			return true;
		}

		internal static bool CheckSelectedElementsPositionDescriptor(string descriptor, out string errorMsg) {
			ArrayList elements;
			if (!parseDescriptor(descriptor, out elements)) {
				errorMsg = "Die Selektionsbeschreibung entspricht nicht der geforderten Syntax!";
				return false;
			}
			errorMsg = "";
			return true;
		}

		/// <summary>
		/// Gives per element the array of its layers ("name,dir,prev,next"); "-" gives no element,
		/// which stands for the whole body. Ids must rise, and each depth must equal its layer count.
		/// </summary>
		private static bool parseDescriptor(string descriptor, out ArrayList elements) {
			elements = new ArrayList();
			if (descriptor == null)
				return false;
			if (descriptor.Equals("-"))
				return true;
			int pos = 0;
			int lastId = -1;
			while (pos < descriptor.Length) {
				Match m = elementDescriptorRegex.Match(descriptor, pos);
				if (!m.Success)
					return false;
				string[] layers = m.Groups[3].Value.TrimEnd(';').Split(';');
				if (m.Groups[3].Length == 0)
					layers = new string[0];
				int id = Int32.Parse(m.Groups[1].Value);
				if (id <= lastId || Int32.Parse(m.Groups[2].Value) != layers.Length)
					return false;
				lastId = id;
				elements.Add(layers);
				pos += m.Length;
			}
			return elements.Count > 0;
		}

		/// <summary>
		/// Selection, then pattern and template. Without a pattern the selection's HTML is the
		/// result; with one, the template filled from the pattern's first match.
		/// </summary>
		private static PreviewResult evaluate(string html, bool searchPatternEnabled, string searchPattern,
			string messageTemplate, string descriptor, out string resultText, out string selection) {
			resultText = null;
			selection = null;
			ArrayList elements;
			if (!parseDescriptor(descriptor, out elements)
				|| (searchPatternEnabled && (searchPattern == null || messageTemplate == null)))
				return PreviewResult.InvalidParams;
			selection = select(html, elements);
			if (selection == null)
				return PreviewResult.NoSelectionMatch;
			if (!searchPatternEnabled) {
				resultText = selection;
				return PreviewResult.Ok;
			}

			Regex regex;
			try {
				regex = new Regex(searchPattern);
			} catch (ArgumentException) {
				return PreviewResult.InvalidParams;
			}
			Match match = regex.Match(selection);
			if (!match.Success)
				return PreviewResult.NoRegExMatch;
			// .NET leaves a placeholder of a missing group in the text, so each is looked up first.
			foreach (Match param in templateParamRegex.Matches(messageTemplate)) {
				string group = (param.Groups[1].Success ? param.Groups[1].Value : param.Groups[2].Value);
				int number;
				if (group.Length > 0 && (Int32.TryParse(group, out number) ? Array.IndexOf(regex.GetGroupNumbers(), number) < 0
					: regex.GroupNumberFromName(group) < 0))
					return PreviewResult.RegExParamNotFound;
			}
			resultText = match.Result(messageTemplate);
			return PreviewResult.Ok;
		}

		/// <summary>
		/// The HTML of the described elements one after another, or null when one is not found.
		/// No element gives the whole body.
		/// </summary>
		private static string select(string html, ArrayList elements) {
			Element body = buildBodyTree(html);
			if (elements.Count == 0)
				return html.Substring(body.beginPos, body.endPos - body.beginPos);
			StringBuilder sb = new StringBuilder();
			foreach (string[] layers in elements) {
				Element e = body;
				foreach (string layer in layers) {
					string[] p = layer.Split(',');
					e = findChild(e, p[0].ToLowerInvariant(), p[1][0], Int32.Parse(p[2]), Int32.Parse(p[3]));
					if (e == null)
						return null;
				}
				sb.Append(html, e.beginPos, e.endPos - e.beginPos);
			}
			return sb.ToString();
		}

		/// <summary>
		/// r counts the same-named siblings from the start, l from the end, b needs both counts.
		/// </summary>
		private static Element findChild(Element parent, string name, char dir, int numSamePrevSib, int numSameNextSib) {
			ArrayList same = new ArrayList();
			foreach (Element c in parent.children)
				if (c.name.Equals(name))
					same.Add(c);
			// Browsers put a tbody into a table whose source has none; then the table stands for it.
			if (same.Count == 0 && name.Equals("tbody") && parent.name.Equals("table"))
				return parent;
			int i = (dir == 'l' ? same.Count - 1 - numSameNextSib : numSamePrevSib);
			if (i < 0 || i >= same.Count || (dir == 'b' && same.Count - 1 - i != numSameNextSib))
				return null;
			return (Element)same[i];
		}

		/// <summary>
		/// Builds the element tree of the source as far as the descriptor needs it: void elements
		/// and tags closed by "/>" hold nothing, a closing tag ends the open elements down to its
		/// own, and an opening tag ends the open elements that may not contain it. Gives the body,
		/// or the whole document when there is no body tag.
		/// </summary>
		private static Element buildBodyTree(string html) {
			Element document = new Element("", 0, html.Length);
			Element body = null;
			ArrayList open = new ArrayList();
			open.Add(document);
			HtmlTagScanner scanner = new HtmlTagScanner();
			scanner.Init(html);
			HtmlTagToken t = scanner.NextTag();
			while (t.kind != HtmlTagToken.eof) {
				Element top = (Element)open[open.Count - 1];
				if (t.kind == HtmlTagToken.closingTag) {
					int i = open.Count - 1;
					while (i > 0 && !((Element)open[i]).name.Equals(t.name))
						i--;
					// a closing tag without an open element of its name is left out
					if (i > 0) {
						for (int j = i + 1; j < open.Count; j++)
							((Element)open[j]).endPos = t.beginPos;
						((Element)open[i]).endPos = t.endPos + 1;
						open.RemoveRange(i, open.Count - i);
					}
				} else {
					string ends = (string)impliedEnds[t.name];
					while (ends != null && open.Count > 1 && ends.IndexOf(" " + top.name + " ") >= 0) {
						top.endPos = t.beginPos;
						open.RemoveAt(open.Count - 1);
						top = (Element)open[open.Count - 1];
					}
					Element e = new Element(t.name, t.beginPos, t.endPos + 1);
					top.children.Add(e);
					if (body == null && t.name.Equals("body"))
						body = e;
					if (t.kind == HtmlTagToken.openingTag && voidElements.IndexOf(" " + t.name + " ") < 0) {
						e.endPos = html.Length;
						open.Add(e);
					}
				}
				t = scanner.NextTag();
			}
			return (body == null ? document : body);
		}
	}
}
