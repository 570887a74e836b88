/*
 * Watches a web page and the pages it links to for changes by building a tree of fetched
 * documents, each identified by URL and an MD5 hash of its raw HTML. Check gathers the original
 * nodes of the previous tree into a table keyed by URL. BuildObservedDocumentTree then fetches the
 * start page, follows anchor links breadth-first for up to depth levels, and marks each node New,
 * Changed or Unchanged against that table. A URL met again in the same tree becomes a delegate
 * node pointing at its first occurrence, so it is not fetched twice. The new tree, state, date and
 * counter are stored only when the build succeeds, so a failed check leaves the previous result in
 * place.
 */
using System;
using System.Collections;
using System.Text;
using System.Web;
using System.Security.Cryptography;
using WebseitenMonitor.HttpUtilities;
using WebseitenMonitor.HtmlUtilities;
using WebseitenMonitor.UriUtilities;
using log4net;

namespace WebseitenMonitor.DomainObjects.Behaviour {
	/// <summary>
	/// ChangeObservation
	/// </summary>
	public class ChangeObservation : Observation {
		private static readonly ILog log = LogManager.GetLogger(typeof(ChangeObservation));

		/// <summary>
		/// One node of the observed tree. Delegate nodes carry only a URL, a state and delegateFor,
		/// while original nodes also hold a title, a hash and children.
		/// </summary>
		internal class ObservedDocument {
			internal ObservedDocumentKind kind;
			internal ObservedDocumentState state;
			internal string title;
			internal Uri url;
			internal byte[] hashValue;
			/// <summary>
			/// During a build this first holds ParsedLinkDescription items from link parsing, which
			/// are then replaced by the ObservedDocument children built from them. Nodes on the
			/// last level, delegates and pages whose fetch or hash failed keep null.
			/// </summary>
			internal ArrayList childDocuments;
			/// <summary>
			/// Set on delegate nodes to the node that first carried the same URL in this tree.
			/// </summary>
			internal ObservedDocument delegateFor;
			internal int id = -1;

			internal ObservedDocument() {
				kind = ObservedDocumentKind.Original;
			}
		}

		/// <summary>
		/// A link found in a page: the raw HTML between the opening and closing a tag, and the href
		/// resolved against the page URL.
		/// </summary>
		internal class ParsedLinkDescription {
			internal string linkName;
			internal Uri absoluteLinkUri;

			internal ParsedLinkDescription(string linkName, Uri absoluteLinkUri) {
				this.linkName = linkName;
				this.absoluteLinkUri = absoluteLinkUri;
			}
		}

		internal enum ChangePropertiesEnum {
			Change,
			NoChange,
			Inconsistence
		};

		internal enum ObservedDocumentKind {
			Original,
			Delegate
		};

		internal enum ObservedDocumentState {
			Unchanged,
			Changed,
			New,
			InvalidMimeType,
			Unretrievable,
			NotHashable
		}
		
		internal enum BuildObservedDocumentTreeResult {
			Ok,
			Error,
			InvalidParams
		};

		/// <summary>
		/// Tree from the last successful check; null until the first check and after a URL or depth
		/// change.
		/// </summary>
		private ObservedDocument rootDocument;
		/// <summary>
		/// Number of link levels followed below the start page; zero checks only the start page
		/// itself.
		/// </summary>
		private int depth;

		/// <summary>
		/// Creates an observation that has never been checked: Init state, the init date, counter
		/// -1 and no tree.
		/// </summary>
		internal ChangeObservation(int id, string name, Uri url, int depth) : 
			base(id, name, url, Observation.InitDateTime, -1, ChangeStateEnum.Init) {
			if (id < 0 || name == null || url == null || depth < 0)
				throw new Exception("Invalid Arguments passed to ChangeObservation constructor.");
			this.depth = depth;
			this.rootDocument = null;
		}

		internal ChangeObservation(int id, string name, Uri url, DateTime date, int checkCounterTimeStamp, ChangeStateEnum changeState,
			int depth, ObservedDocument rootDocument) : 
			base(id, name, url, date, checkCounterTimeStamp, changeState) {
			if (id < 0 || name == null || url == null || depth < 0)
				throw new Exception("Invalid Arguments passed to ChangeObservation constructor.");

			// Each state must agree with the data passed in. Init needs the init date, counter -1
			// and no tree. The checked states need a real date, a counter of zero or more and a
			// tree. Error accepts any combination.
			switch (changeState) {
				case ChangeStateEnum.Init : {
					if (date != InitDateTime || checkCounterTimeStamp != -1 || rootDocument != null)
						throw new Exception("Inconsistent Arguments passed to ChangeObservation constructor.");
					break;
				}
				case ChangeStateEnum.Error : {
					break;
				}
				case ChangeStateEnum.Unchanged : {
					if (date == InitDateTime || checkCounterTimeStamp < 0 || rootDocument == null)
						throw new Exception("Inconsistent Arguments passed to ChangeObservation constructor."); 
					break;
				}
				case ChangeStateEnum.Changed : {
					if (date == InitDateTime || checkCounterTimeStamp < 0 || rootDocument == null)
						throw new Exception("Inconsistent Arguments passed to ChangeObservation constructor."); 
					break;
				}
				case ChangeStateEnum.New : {
					if (date == InitDateTime || checkCounterTimeStamp < 0 || rootDocument == null)
						throw new Exception("Inconsistent Arguments passed to ChangeObservation constructor."); 
					break;
				}
			}

			this.depth = depth;
			this.rootDocument = rootDocument;
		}

		internal ObservedDocument RootDocument { get { return rootDocument; } }
		internal int Depth { get { return depth; } }

		/// <summary>
		/// Returns Inconsistence for invalid arguments without touching anything. A new URL or
		/// depth makes the old tree useless for comparison, so the observation is reset to its
		/// unchecked Init state. A change of name alone keeps the tree and state.
		/// </summary>
		internal ChangePropertiesEnum ChangeProperties(string name, Uri url, int depth) {
			if (name == null || url == null || depth < 0)
				return ChangePropertiesEnum.Inconsistence;
			
			if (!this.url.Equals(url) || (this.depth != depth)) {
				this.name = name;
				this.url = url;
				this.date = InitDateTime;
				this.checkCounterTimeStamp = -1;
				this.changeState = ChangeStateEnum.Init;
				this.depth = depth;
				this.rootDocument = null;
				return ChangePropertiesEnum.Change;
			} else if (!this.name.Equals(name)) {
				this.name = name;
				return ChangePropertiesEnum.Change;
			}
			return ChangePropertiesEnum.NoChange;
		}

		internal override CheckResult Check(int newCheckCounterTimeStamp, out string errorMsg) {
			// Old original nodes indexed by URL. This is empty on the first check, which makes the
			// build report New.
			Hashtable oldOriginals = new Hashtable();
			if (rootDocument != null)
				recursiveDetermineOldOriginals(rootDocument, oldOriginals);

			string myMsg;
			ObservedDocument newRootDocument;
			ChangeStateEnum myChangeState;
			BuildObservedDocumentTreeResult result = BuildObservedDocumentTree(oldOriginals,
				out newRootDocument, out myChangeState, out myMsg);
			// Only a successful build replaces the stored tree and stamps the date and counter. On
			// failure the caller gets the message and the previous result remains.
			if (result == BuildObservedDocumentTreeResult.Ok) {
				this.rootDocument = newRootDocument;
				this.changeState = myChangeState;
				this.date = DateTime.Now;
				this.checkCounterTimeStamp = newCheckCounterTimeStamp;
				errorMsg = null;
				return CheckResult.Ok;
			} else if (result == BuildObservedDocumentTreeResult.InvalidParams) {
				errorMsg = myMsg;
				return CheckResult.InvalidParams;
			} else {
				errorMsg = myMsg;
				return CheckResult.Error;
			}
		}

		/// <summary>
		/// Walks only through original nodes, since delegates have no children of their own. If a
		/// URL occurs twice, the first node reached in depth-first order is kept.
		/// </summary>
		private void recursiveDetermineOldOriginals(ObservedDocument doc, Hashtable oldOriginals) {
			if (doc == null)
				return;

			if (doc.kind == ObservedDocumentKind.Original) {
				if (oldOriginals[doc.url] == null)
					oldOriginals.Add(doc.url, doc);

				if (doc.childDocuments != null) { 
					foreach (ObservedDocument childDoc in doc.childDocuments)
						recursiveDetermineOldOriginals(childDoc, oldOriginals);
				}
			}
		}

		/// <summary>
		/// Compares the freshly computed hash with the old node of the same URL. No old node gives
		/// New. An old node without a hash (its fetch or hash failed last time) or with a different
		/// length gives Changed, and so does any differing byte; otherwise the state is Unchanged.
		/// Called only after createDocumentHash has filled the node's hash.
		/// </summary>
		private void setStateForObservedOriginalDocument(ref ObservedDocument documentToChangeSetState,
			Hashtable oldOriginals) {

			if (oldOriginals == null)
				oldOriginals = new Hashtable();

			ObservedDocument oldOriginalDocument =
				(ObservedDocument)oldOriginals[documentToChangeSetState.url];

			if (oldOriginalDocument == null)
				documentToChangeSetState.state = ObservedDocumentState.New;
			else if (oldOriginalDocument.hashValue == null)
				documentToChangeSetState.state = ObservedDocumentState.Changed;
			else if (oldOriginalDocument.hashValue.Length != documentToChangeSetState.hashValue.Length)
				documentToChangeSetState.state = ObservedDocumentState.Changed;
			else {
				for (int i = 0; i < documentToChangeSetState.hashValue.Length; i++) {
					if (documentToChangeSetState.hashValue[i] != oldOriginalDocument.hashValue[i]) {
						documentToChangeSetState.state = ObservedDocumentState.Changed;
						return;
					}
				} 
				documentToChangeSetState.state = ObservedDocumentState.Unchanged;
			}
		}
		
		/// <summary>
		/// Returns InvalidParams without network access when the URL or depth is unusable. Returns
		/// Error when the start page can't be fetched, hashed or parsed for links. Failures on
		/// linked pages are recorded in their nodes and do not fail the build.
		/// </summary>
		internal BuildObservedDocumentTreeResult BuildObservedDocumentTree(Hashtable oldOriginals, 
			out ObservedDocument root, out ChangeStateEnum changeState, out string errorMsg) {

			if (this.Url == null) {
				root = null;
				changeState = ChangeStateEnum.Error;
				errorMsg = "Es ist keine Html-Quellurl gesetzt.";
				return BuildObservedDocumentTreeResult.InvalidParams;
			} else if (depth < 0) {
				root = null;
				changeState = ChangeStateEnum.Error;
				errorMsg = "Es ist eine negative Überprüfungstiefe gesetzt.";
				return BuildObservedDocumentTreeResult.InvalidParams;
			}
			
			HttpHtmlRetriever htmlRetriever = new HttpHtmlRetriever();
			string html;
			string myMsg;
			HttpHtmlRetriever.RetrieveResult retrieveResult =
				htmlRetriever.Retrieve(this.Url.ToString(), out html, out myMsg);
			if (retrieveResult != HttpHtmlRetriever.RetrieveResult.Ok) {
				root = null;
				changeState = ChangeStateEnum.Error;
				errorMsg = myMsg;
				return BuildObservedDocumentTreeResult.Error;
			}
			if (html == null) {
				root = null;
				changeState = ChangeStateEnum.Error;
				errorMsg = "Es konnte kein Html-Quelltext bezogen werden.";
				return BuildObservedDocumentTreeResult.Error;
			}

			// Must be read before the null table is replaced below. With no previous originals,
			// the whole result is reported as New whatever the nodes' own states.
			bool noChangeCheckedYet =
				(oldOriginals == null || oldOriginals.Count == 0);
			ChangeStateEnum myChangeState = ChangeStateEnum.Unchanged;

			if (oldOriginals == null)
				oldOriginals = new Hashtable();
			// Every URL placed in the tree during this build, so each page is fetched at most once
			// and repeats become delegates.
			Hashtable markedDocs = new Hashtable();
			ObservedDocument rootDoc = new ObservedDocument();
			ArrayList docsToParse = new ArrayList();
			ArrayList nextDocsToParse = new ArrayList();
			rootDoc.url = this.Url;
			string title = parseDocumentForTitle(html);
			rootDoc.title = (title == null ? "Untitled" : title);
			if (!createDocumentHash(html, out rootDoc.hashValue, out myMsg)) {
				root = null;
				changeState = ChangeStateEnum.Error;
				errorMsg = "Aus dem übergebenen Quelltext konnte kein Hashwert berechnet werden.";
				return BuildObservedDocumentTreeResult.Error;
			}
			// Links of the start page are parsed only if at least one level will be followed.
			if (depth > 0)
				if (!parseDocumentForLinks(html, this.Url, out rootDoc.childDocuments)) {
					root = null;
					changeState = ChangeStateEnum.Error;
					errorMsg = "Suche nach links im Quelldokument verursachte einen Fehler.";
					return BuildObservedDocumentTreeResult.Error;
				}
			setStateForObservedOriginalDocument(ref rootDoc, oldOriginals);
			if (rootDoc.state != ObservedDocumentState.Unchanged)
				myChangeState = ChangeStateEnum.Changed;

			root = rootDoc;
			docsToParse.Add(rootDoc);
			markedDocs.Add(rootDoc.url, rootDoc);

			// Breadth-first: each iteration turns the link lists of the current level into nodes
			// of the next level. With depth 2, iteration 0 fetches the start page's links and
			// parses their links, and iteration 1 fetches those pages without parsing further.
			for (int iteration = 0; iteration < depth; iteration++) {
				nextDocsToParse = new ArrayList();

				foreach (ObservedDocument d in docsToParse) {
					// Delegates and failed pages have no link list to follow.
					if (d.kind == ObservedDocumentKind.Delegate) {
						continue;
					}
					if (d.state == ObservedDocumentState.InvalidMimeType
						|| d.state == ObservedDocumentState.Unretrievable
						|| d.state == ObservedDocumentState.NotHashable) {
						continue;
					}

					ArrayList children = new ArrayList();
					ObservedDocument oldOriginalDocument;

					foreach (ParsedLinkDescription link in d.childDocuments) {
						ObservedDocument child = new ObservedDocument();
						child.url = link.absoluteLinkUri;
						child.delegateFor = (ObservedDocument)markedDocs[link.absoluteLinkUri];
						// The URL is already in the tree. The delegate counts as Unchanged only
						// when the parent's previous node had a child with the same URL; otherwise
						// it is New. A delegate's state does not affect the overall change state.
						if (child.delegateFor != null) {
							child.kind = ObservedDocumentKind.Delegate;
							oldOriginalDocument = (ObservedDocument)oldOriginals[d.url];
							if (oldOriginalDocument != null) {
								if (oldOriginalDocument.childDocuments == null)
									child.state = ObservedDocumentState.New;
								else {
									child.state = ObservedDocumentState.New;
									foreach (ObservedDocument oldDelegate in oldOriginalDocument.childDocuments) {
										if (child.url.Equals(oldDelegate.url)) {
											child.state = ObservedDocumentState.Unchanged;
										}
									}
								}
							}
							else {
								child.state = ObservedDocumentState.New;
							}
							children.Add(child);
						} else {
							// The lookup above found no node for this URL, so the markedDocs.Add
							// calls in the branches below never meet a duplicate key.
							htmlRetriever = new HttpHtmlRetriever();
							retrieveResult = htmlRetriever.Retrieve(
								link.absoluteLinkUri.ToString(), out html, out myMsg);
							// For a failed page, the overall state becomes Changed only when a
							// previous node with this URL existed and was in a different state. A
							// URL that has no earlier node leaves the overall state as it is.
							if (retrieveResult == HttpHtmlRetriever.RetrieveResult.InvalidResponseMimeType) {
								child.state = ObservedDocumentState.InvalidMimeType;
								children.Add(child);
								markedDocs.Add(child.url, child);
								if (oldOriginals != null) {
									ObservedDocument oldDocument =
										(ObservedDocument)oldOriginals[child.url];
									if (oldDocument != null
										&& oldDocument.state!=ObservedDocumentState.InvalidMimeType)
										myChangeState = ChangeStateEnum.Changed;
								}
							} else if (retrieveResult != HttpHtmlRetriever.RetrieveResult.Ok) {
								child.state = ObservedDocumentState.Unretrievable;
								children.Add(child);
								markedDocs.Add(child.url, child);
								if (oldOriginals != null) {
									ObservedDocument oldDocument =
										(ObservedDocument)oldOriginals[child.url];
									if (oldDocument != null
										&& oldDocument.state!=ObservedDocumentState.Unretrievable)
										myChangeState = ChangeStateEnum.Changed;
								}
							} else {
								title = parseDocumentForTitle(html);
								child.title = (title == null ? "Untitled" : title);
								if (!createDocumentHash(html, out child.hashValue, out myMsg)) {
									child.state = ObservedDocumentState.NotHashable;
									children.Add(child);
									markedDocs.Add(child.url, child);
									if (oldOriginals != null) {
										ObservedDocument oldDocument =
											(ObservedDocument)oldOriginals[child.url];
										if (oldDocument != null
											&& oldDocument.state!=ObservedDocumentState.NotHashable)
											myChangeState = ChangeStateEnum.Changed;
									}
								} else {
									// Links are parsed only if another iteration follows. A parse
									// failure is replaced by an empty list, so the next iteration
									// can still loop over it.
									if (iteration < depth - 1) {
										if (!parseDocumentForLinks(html, link.absoluteLinkUri, out child.childDocuments)) {
											// Absturz verhindern
											child.childDocuments = new ArrayList();
										}
									}
									setStateForObservedOriginalDocument(ref child, oldOriginals);
									children.Add(child);
									markedDocs.Add(child.url, child);
									if (child.state != ObservedDocumentState.Unchanged)
										myChangeState = ChangeStateEnum.Changed;
								}
							}
						}
					}
					// Replaces the parsed link descriptions with the built nodes, in link order.
					d.childDocuments = children;
					nextDocsToParse.AddRange(children);
				}
				docsToParse = nextDocsToParse;
			}
			
			if (noChangeCheckedYet)
				changeState = ChangeStateEnum.New;
			else
				changeState = myChangeState;
			errorMsg = "";
			return BuildObservedDocumentTreeResult.Ok;
		}

		/// <summary>
		/// Returns the raw text between an opening title tag and a closing title tag that directly
		/// follows it, or null if there is none. For "&lt;title&gt;Hi&lt;/title&gt;", the opening
		/// tag ends at index 6 and the closing one begins at 9, so Substring(7, 2) gives "Hi".
		/// </summary>
		private string parseDocumentForTitle(string text) {
			if (text == null)
				return null;

			HtmlTagScanner scanner = new HtmlTagScanner();
			scanner.Init(text);

			HtmlTagToken t = scanner.NextTag();
			while (t.kind != HtmlTagToken.eof) {
				if (t.kind == HtmlTagToken.openingTag && t.name.Equals("title")) {
					int beginPos = t.endPos + 1;
					// If the next tag is not the closing title, the loop re-examines that tag
					// without advancing.
					t = scanner.NextTag();
					if (t.kind == HtmlTagToken.closingTag && t.name.Equals("title")) {
						int endPos = t.beginPos;
						string title = text.Substring(beginPos, endPos - beginPos);
						return title;
					}
				} else {
					t = scanner.NextTag();
				}
			}
			
			return null;
		}

		/// <summary>
		/// Collects each distinct absolute link target once, with the text of its first anchor. The
		/// page's own URI is preloaded so self-links are skipped, and hrefs that can't be resolved
		/// are dropped. Returns false only for null text.
		/// </summary>
		private bool parseDocumentForLinks(string text, Uri documentUri, out ArrayList links) {
			if (text == null) {
				links = null;
				return false;
			}

			Hashtable markedUris = new Hashtable();
			markedUris.Add(documentUri, true);
			ArrayList arrayToReturn = new ArrayList();
			HtmlTagScanner scanner = new HtmlTagScanner();
			scanner.Init(text);

			HtmlTagToken t = scanner.NextTag();
			while (t.kind != HtmlTagToken.eof) {
				if (t.kind == HtmlTagToken.openingTag && t.name.Equals("a")) {
					HtmlTagAttributeScanner attrScanner = new HtmlTagAttributeScanner();
					// The attribute scanner gets just the tag's own text; endPos is inclusive,
					// hence the +1.
					attrScanner.Init(text.Substring(t.beginPos, t.endPos-t.beginPos+1));
					HtmlTagAttributeToken attrT = attrScanner.NextAttribute();
					bool foundHref = false;
					while (attrT.kind != HtmlTagAttributeToken.eof) {
						if (attrT.name.Equals("href")) {
							foundHref = true;
							// Breaking here keeps attrT on the href attribute, so its value is
							// read below.
							break;
						}
						attrT = attrScanner.NextAttribute();
					}
					if (foundHref) {
						Uri absLinkUri = UriConvertion.GetAbsoluteUriCorrToContext(documentUri, attrT.val);
						if (absLinkUri == null || markedUris.ContainsKey(absLinkUri)) { 
							t = scanner.NextTag();
							continue;
						}
						int beginLinkPos = t.endPos + 1;
						t = scanner.NextTag();
						// The link text runs up to the next a tag, other tags included. The link is
						// kept when that is the closing a tag. Otherwise the loop continues without
						// advancing, so that tag is examined as a new candidate.
						while (t.kind != HtmlTagToken.eof && !t.name.Equals("a"))
							t = scanner.NextTag();
						if (t.name.Equals("a") && t.kind == HtmlTagToken.closingTag) {
							int endLinkPos = t.beginPos;
							ParsedLinkDescription linkDescr = new ParsedLinkDescription(
								text.Substring(beginLinkPos, endLinkPos - beginLinkPos), absLinkUri);
							arrayToReturn.Add(linkDescr);
							markedUris.Add(absLinkUri, true);
						} else {
							continue;
						}
					}
				}

				t = scanner.NextTag();
			}
			
			links = arrayToReturn;
			return true;
		}

		/// <summary>
		/// Hashes the UTF-8 bytes of the whole raw HTML with MD5, giving 16 bytes, so any change in
		/// markup counts as a change, not only a change in visible text.
		/// </summary>
		private bool createDocumentHash(string text, out byte[] hashValue, out string errorMsg) {
			UTF8Encoding utf8 = new System.Text.UTF8Encoding();
			byte[] encodedBytes = utf8.GetBytes(text);
			
			MD5 md5 = new MD5CryptoServiceProvider();
			byte[] hashBytes = md5.ComputeHash(encodedBytes);

			if (hashBytes == null) {
				hashValue = null;
				errorMsg = "Es konnte kein Hash-Wert berechnet werden.";
				return false;
			}
			hashValue = hashBytes;
			errorMsg = "";
			return true;
		}

		/// <summary>
		/// Writes the whole tree as one debug log entry. A null root produces a note followed by a
		/// null marker.
		/// </summary>
		internal void logObservedDocumentTree(ObservedDocument root) {
			StringBuilder sb = new StringBuilder();
			sb.Append("\n");
			if (root == null)
				sb.Append("Root node is null");
			recursiveLogObservedDocumentTree(root, ref sb, 0);
			log.Debug(sb.ToString());
		}

		private void recursiveLogObservedDocumentTree(ObservedDocument node,
			ref StringBuilder sb, int depth) {
			string indent = "";
			// Ten spaces of indent per tree level.
			for (int i = 0; i < depth; i++)
				indent += "          ";
			if (node == null) {
				sb.Append("\n"+indent+"null\n");
				return;
			}
			sb.Append("\n" + indent + "kind: " + node.kind + "\n");
			sb.Append(indent + "state: " + node.state + "\n");
			sb.Append(indent + "title: " + node.title + "\n");
			sb.Append(indent + "url: " + node.url + "\n");
			sb.Append(indent + "hash: " + byteArrayToString(node.hashValue) + "\n");
			sb.Append(indent + "delegateFor: " + (node.delegateFor == null ? "null" :
				node.delegateFor.url.ToString()) + "\n\n");
			if (node.childDocuments != null) {
				foreach (ObservedDocument d in node.childDocuments)
					recursiveLogObservedDocumentTree(d, ref sb, depth+1);
			}
		}

		/// <summary>
		/// Concatenates the byte values in decimal without separators, so {1, 23} and {12, 3} both
		/// print as "123". It is used only for log output here.
		/// </summary>
		private string byteArrayToString(byte[] bytes) {
			if (bytes == null)
				return "null";
			StringBuilder sb = new StringBuilder();
			foreach (byte b in bytes)
				sb.Append(b);
			return sb.ToString();
		}
	}
}
