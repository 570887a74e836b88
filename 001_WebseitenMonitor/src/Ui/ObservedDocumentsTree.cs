/*
 * Builds a display tree from a ChangeObservation and renders it as indented HTML with open/close
 * links. Construction copies the observation's header fields, then copies its documents down to
 * obs.Depth levels. Each Delegate child is replaced by its target, nodes are numbered in creation
 * order, and each subtree's states are ORed into a bitmask. Nodes whose child list was built are
 * indexed by id, so the open/close methods can set their view state. Rendering walks only opened
 * nodes and skips any subtree whose bitmask shares no bit with the filter pattern. Open, close and
 * filter calls change this instance, so they show on the next GenerateHtmlRepresentation.
 */
using System;
using System.Collections;
using System.Text;
using System.Web;
using WebseitenMonitor.DomainObjects.Behaviour;

namespace WebseitenMonitor.Ui {
	internal class ObservedDocumentsTree {
		private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(ObservedDocumentsTree));

		#region Color / Grafik definition

		/// <summary>
		/// Each state has a text and background colour pair, chosen by the node's own state when
		/// its title span is rendered.
		/// </summary>
		internal static readonly string unchangedColor = "#000000";
		internal static readonly string unchangedBackColor = "#00ff00";

		internal static readonly string changedColor = "#ffff00";
		internal static readonly string changedBackColor = "#0000ff";

		internal static readonly string newColor = "#ff0000";
		internal static readonly string newBackColor = "#00ffff";

		internal static readonly string invalidMimeTypeColor = "#000000";
		internal static readonly string invalidMimeTypeBackColor = "#909090";

		internal static readonly string unretrievableColor = "#ffffff";
		internal static readonly string unretrievableBackColor = "#ff0000";

		internal static readonly string notHashableColor = "#ffffff";
		internal static readonly string notHashableBackColor = "#ff8000";

		/// <summary>
		/// Every open/close link targets this page, with the node id in the query string.
		/// </summary>
		private static readonly string baseUrl = "./ChangeObservationDetail.aspx";

		private static readonly string plusImg = "../img/PlusSmall.bmp";
		private static readonly string minusImg = "../img/MinusSmall.bmp";

		private static readonly string plusRecursiveImg = "../img/PlusRecursive.bmp";
		private static readonly string minusRecursiveImg = "../img/MinusRecursive.bmp";

		private static readonly string followLinkImg = "../img/FollowLinkImage.bmp";

		#endregion COlor / Grafik definition


		/// <summary>
		/// Decides whether a node's children are rendered; every node starts Closed.
		/// </summary>
		internal enum ViewEnum {Closed, Opened};


		/// <summary>
		/// A display node copied from a ChangeObservation.ObservedDocument, with added id, view
		/// state and subtree bitmask.
		/// </summary>
		private class ObservedDocument {
			internal int id;
			internal string title;
			internal Uri url;
			internal ChangeObservation.ObservedDocumentState changeState;
			/// <summary>
			/// Stays null when the node was built at depth zero or its source had no child list.
			/// </summary>
			internal ArrayList childDocuments;
			internal ViewEnum viewState;
			/// <summary>
			/// The OR of this node's own state bit and every kept descendant's bit.
			/// </summary>
			internal DescendentOrSelfChangeStateAggregation changeStateAggregation;
			/// <summary>
			/// Cleared only when at least one child was added, so a node with an empty child list
			/// is still a leaf.
			/// </summary>
			internal bool isLeaf;

			internal ObservedDocument(int id, string title, Uri url, ChangeObservation.ObservedDocumentState changeState) {
				this.id = id;
				this.title = title;
				this.url = url;
				this.changeState = changeState;
				viewState = ViewEnum.Closed;
				// Starts empty so that the aggregation holds this node's own state plus, later,
				// the aggregations of its children, i.e. the states of all its descendants.
				changeStateAggregation = 0;
				// Sets only this node's own bit, for example Changed gives 0x02.
				ObservedDocumentsTree.aggregateChangeStateAggregation(changeState, ref changeStateAggregation);
				isLeaf = true;
			}

		}


		/// <summary>
		/// One bit per document state, so a subtree's states combine with OR. Example: a Changed
		/// node with a New child and an Unchanged grandchild holds 0x02 | 0x04 | 0x01 = 0x07.
		/// </summary>
		internal enum DescendentOrSelfChangeStateAggregation {
			Unchanged = 0x01,
			Changed = 0x02,
			New = 0x04,
			InvalidMimeType = 0x08,
			Unretrievable = 0x10,
			NotHashable = 0x20
		}


		internal int Id;
		internal string Name;
		/// <summary>
		/// Returns the literal text "null" when no tree was built.
		/// </summary>
		internal string RootDocumentTitle {get {return (rootDocument == null)?"null":rootDocument.title;}}
		internal Uri Url;
		internal ChangeStateEnum ChangeState;
		internal DateTime Date;
		internal int Depth;

		private ObservedDocument rootDocument;
		/// <summary>
		/// Maps id to node for every node whose child list was created, even if it stayed empty.
		/// Ids not in this table are ignored by the open/close methods.
		/// </summary>
		private Hashtable NonLeafDocumentHashtable;

		/// <summary>
		/// Recreated on each GenerateHtmlRepresentation call and filled by the recursive helpers.
		/// </summary>
		private StringBuilder sb;

		private DescendentOrSelfChangeStateAggregation filterPattern;

		/// <summary>
		/// 0x3f sets all six state bits (0x01 through 0x20), so the default filter shows every
		/// node.
		/// </summary>
		private static readonly DescendentOrSelfChangeStateAggregation WholeFilterPattern =
			(DescendentOrSelfChangeStateAggregation) 0x3f;


		internal ObservedDocumentsTree(ChangeObservation obs) {
			filterPattern = WholeFilterPattern;

			this.Id = obs.Id; this.Name = obs.Name; this.Url = obs.Url; this.ChangeState = obs.ChangeState;
			this.Date = obs.Date; this.Depth = obs.Depth;

			// Without a root document no tree is built and rootDocument stays null, which
			// GenerateHtmlRepresentation checks.
			if (obs.RootDocument == null) { return; }

			log.Debug("Init FilterPattern: " + (int)filterPattern);

			buildObservedDocumentTree(obs.Depth, obs.RootDocument);
		}


		internal void SetFilterPattern(DescendentOrSelfChangeStateAggregation filterPattern) {
			this.filterPattern = filterPattern;
		}

		/// <summary>
		/// True if any bit of filterToRead is in the filter. Example: with filter 0x05, querying
		/// New (0x04) gives true and Changed (0x02) gives false.
		/// </summary>
		internal bool ReadFilterPattern(DescendentOrSelfChangeStateAggregation filterToRead) {
			if ((filterPattern & filterToRead) != 0) {
				return true;
			} else {
				return false;
			}
		}

		/// <summary>
		/// Starts at 0, so the root gets id 0 and the rest follow in depth-first pre-order, unique
		/// within this instance.
		/// </summary>
		private int idCounter;

		private int nextId() {
			return idCounter++;
		}

		/// <summary>
		/// Depth counts levels below the root. With depth 2, the root's children are built with
		/// depth 1 and the grandchildren with depth 0, which makes them leaves.
		/// </summary>
		private void buildObservedDocumentTree(int depth, ChangeObservation.ObservedDocument rootDoc) {
			rootDocument = new ObservedDocument(
				nextId(), rootDoc.title, rootDoc.url, rootDoc.state
				);
			NonLeafDocumentHashtable = new Hashtable();

			// At depth zero or below only the root exists, and it is not put in the table.
			if (depth <= 0) { return; }

			if (rootDoc.childDocuments != null) {
				rootDocument.childDocuments = new ArrayList();
				ObservedDocument childDoc;
				foreach (ChangeObservation.ObservedDocument child in rootDoc.childDocuments) {
					// A Delegate entry is replaced by the document it points to, so the node shows
					// that document's title, url and state.
					if (child.kind == ChangeObservation.ObservedDocumentKind.Delegate) { 
						childDoc = recursiveBuildObservedDocumentTree(depth - 1, child.delegateFor); 
					} else { 
						childDoc = recursiveBuildObservedDocumentTree(depth - 1, child); 
					}
					if (childDoc != null) {
						rootDocument.childDocuments.Add(childDoc);
						// ORing the child's bitmask into the parent lets the filter keep the
						// parent visible when only a descendant matches.
						rootDocument.changeStateAggregation |= childDoc.changeStateAggregation;
					}
				}
				// Indexed even when no child was kept, so being in the table does not make a node
				// a non-leaf.
				NonLeafDocumentHashtable.Add(rootDocument.id, rootDocument);	
				if (rootDocument.childDocuments.Count > 0) { rootDocument.isLeaf = false; }
			}
		}

		/// <summary>
		/// Returns null only for a negative depth; the callers pass depth - 1 only after checking
		/// depth &gt; 0.
		/// </summary>
		private ObservedDocument recursiveBuildObservedDocumentTree(int depth,	ChangeObservation.ObservedDocument doc) {
			if (depth < 0) { return null; }

			ObservedDocument obsDoc = new ObservedDocument(
				nextId(), doc.title, doc.url, doc.state
				);
			// At depth zero the node is returned with no child list, stays a leaf and is not
			// indexed, even if its source has children.
			if (depth == 0) { return obsDoc; }

  			if (doc.childDocuments != null) {
				  obsDoc.childDocuments = new ArrayList();
				  ObservedDocument childDoc;
				  foreach (ChangeObservation.ObservedDocument child in doc.childDocuments) {
					  if (child.kind == ChangeObservation.ObservedDocumentKind.Delegate) { 
						  childDoc = recursiveBuildObservedDocumentTree(depth - 1, child.delegateFor); 
					  } else { 
						  childDoc = recursiveBuildObservedDocumentTree(depth - 1, child); 
					  }
					  if (childDoc != null) {
						  obsDoc.childDocuments.Add(childDoc);
						  obsDoc.changeStateAggregation |= childDoc.changeStateAggregation;
					  }
				  }
				NonLeafDocumentHashtable.Add(obsDoc.id, obsDoc);
				if (obsDoc.childDocuments.Count > 0) { obsDoc.isLeaf = false; }

				return obsDoc;
			} else {
				return obsDoc;
			}
		}

		/// <summary>
		/// Maps a document state to its bit and ORs it into toUpdate. A state with no matching case
		/// leaves toUpdate unchanged.
		/// </summary>
		internal static void aggregateChangeStateAggregation(
			ChangeObservation.ObservedDocumentState toAdd, ref DescendentOrSelfChangeStateAggregation toUpdate
			)
		{
			switch(toAdd) {
				case ChangeObservation.ObservedDocumentState.Unchanged: {
					toUpdate |= DescendentOrSelfChangeStateAggregation.Unchanged;
					break;
 				}
				case ChangeObservation.ObservedDocumentState.Changed: {
					toUpdate |= DescendentOrSelfChangeStateAggregation.Changed;	
					break;
				}
				case ChangeObservation.ObservedDocumentState.New: {
					toUpdate |= DescendentOrSelfChangeStateAggregation.New;
					break;
				}
				case ChangeObservation.ObservedDocumentState.InvalidMimeType: {
					toUpdate |= DescendentOrSelfChangeStateAggregation.InvalidMimeType;
					break;
				}
				case ChangeObservation.ObservedDocumentState.Unretrievable: {				   
					toUpdate |= DescendentOrSelfChangeStateAggregation.Unretrievable;
					break;
				}
				case ChangeObservation.ObservedDocumentState.NotHashable: {
					toUpdate |= DescendentOrSelfChangeStateAggregation.NotHashable;
					break;
				}
				default: { break; }
			}
		}

		/// <summary>
		/// Opens only this node. Its descendants keep their own view state, so any that were opened
		/// before show again.
		/// </summary>
		internal void OpenDocumentChilds(int id) {
			ObservedDocument doc = (ObservedDocument) NonLeafDocumentHashtable[id];
			if (doc != null) {
				doc.viewState = ViewEnum.Opened;
			}
		}

		/// <summary>
		/// Sets Opened on the node and every descendant. Leaves get it too, but for them it changes
		/// nothing in the output.
		/// </summary>
		internal void OpenDocumentDescendentsOrSelf(int id) {
			ObservedDocument doc = (ObservedDocument) NonLeafDocumentHashtable[id];
			if (doc != null) {
				recursiveOpenDocumentDescendentsOrSelf(doc);
			}
		}			

		private void recursiveOpenDocumentDescendentsOrSelf(ObservedDocument doc) {
			if (doc != null) {
				doc.viewState = ViewEnum.Opened;
				if (doc.childDocuments != null) {
					foreach (ObservedDocument child in doc.childDocuments) {
						recursiveOpenDocumentDescendentsOrSelf(child);
					}
				}
			}
		}			

		internal void CloseDocumentChilds(int id) {
			ObservedDocument doc = (ObservedDocument) NonLeafDocumentHashtable[id];
			if (doc != null) {
				doc.viewState = ViewEnum.Closed;
			}
		}

		internal void CloseDocumentDescendentsOrSelf(int id) {
			ObservedDocument doc = (ObservedDocument) NonLeafDocumentHashtable[id];
			if (doc != null) {
				recursiveCloseDocumentDescendentsOrSelf(doc);
			}
		}			

		private void recursiveCloseDocumentDescendentsOrSelf(ObservedDocument doc) {
			if (doc != null) {
				doc.viewState = ViewEnum.Closed;
				if (doc.childDocuments != null) {
					foreach (ObservedDocument child in doc.childDocuments) {
						recursiveCloseDocumentDescendentsOrSelf(child);
					}
				}
			}
		}			

		internal string GenerateHtmlRepresentation() {
			// With no tree, the Init state gives an empty string and any other state gives the
			// not-found message.
			if (rootDocument == null) {
				if (ChangeState == ChangeStateEnum.Init) { 
					return ""; 
				} else {
					return "Keine Beobachtung gefunden.";
				}
			}
			sb = new StringBuilder();
			// Starting from Depth makes the root's indentation offset zero.
			recursiveGenerateHtmlRepresentation(Depth, rootDocument);
			return sb.ToString();
		}

		private void recursiveGenerateHtmlRepresentation(int depth, ObservedDocument doc) {
			// A node is drawn when its subtree bitmask meets the filter, even if its own state
			// does not. This keeps the ancestors of matching nodes visible. A node that fails is
			// dropped along with its whole subtree.
			if ((doc.changeStateAggregation & filterPattern) != 0) {

				generateHtmlRepresentationOfSingleObservedDocument(depth, doc);

				// Children are visited only when the node has a child list and is Opened.
				if (doc.childDocuments != null && doc.viewState == ViewEnum.Opened) {
					foreach(ObservedDocument child in doc.childDocuments) {
						recursiveGenerateHtmlRepresentation(depth-1, child);
					}
				}
			}
		}

		private void generateHtmlRepresentationOfSingleObservedDocument(int depth, ObservedDocument doc) {
				// Each level is indented 40px. depth falls by one per level, so the root is at 0px
				// and its children are at 40px.
				int offset = (Depth - depth) * 40;

				sb.Append("<span style=\"POSITION: relative; LEFT: " + offset + "px;\">");

				// A non-leaf gets a single-level toggle and a recursive toggle (open/openrec when
				// closed, close/closerec when opened); both leaves and non-leaves get the
				// follow-link icon.
				if (!doc.isLeaf) {
			  		if (doc.viewState == ViewEnum.Closed) {
						sb.Append("<a href=\"" + baseUrl + "?open=" + doc.id.ToString() + "\">" +
							"<img src=\"" + plusImg + "\" border=\"0\" /></a>");					
						sb.Append("<span style=\"POSITION: relative; LEFT: 5px;\"><a href=\"" + baseUrl + "?openrec=" + doc.id.ToString() + "\">" + 
							"<img src=\"" + plusRecursiveImg + "\" border=\"0\" /></a></span>");					
					} else {
						sb.Append("<a href=\"" + baseUrl + "?close=" + doc.id.ToString() + "\">" +
							"<img src=\"" + minusImg + "\" border=\"0\" /></a>");
						sb.Append("<span style=\"POSITION: relative; LEFT: 5px;\"><a href=\"" + baseUrl + "?closerec=" + doc.id.ToString() + "\">" + 
							"<img src=\"" + minusRecursiveImg + "\" border=\"0\" /></a></span>");					
					}					
					sb.Append("<span style=\"POSITION: relative; LEFT: 10px;\"><a href=\"" + linkHref(doc.url) + "\" target=\"_blank\">" + 
						"<img src=\"" + followLinkImg + "\" border=\"0\" /></a></span>");
					// The style attribute is left open here so the colour pair chosen below can be
					// appended to it.
					sb.Append("<span style=\"POSITION: relative; LEFT: 15px; ");
				} else {
					sb.Append("<span style=\"POSITION: relative; LEFT: 10px;\"><a href=\"" + linkHref(doc.url) + "\" target=\"_blank\">" + 
						"<img src=\"" + followLinkImg + "\" border=\"0\" /></a></span>");
					sb.Append("<span style=\"POSITION: relative; LEFT: 15px; ");
				}
				if (doc.changeState == ChangeObservation.ObservedDocumentState.Unchanged) {
					sb.Append("BACKGROUND-COLOR: " + unchangedBackColor + "; COLOR: " + unchangedColor + "\">");
				} else if (doc.changeState == ChangeObservation.ObservedDocumentState.Changed) {
					sb.Append("BACKGROUND-COLOR: " + changedBackColor + "; COLOR: " + changedColor + "\">");
				} else if (doc.changeState == ChangeObservation.ObservedDocumentState.New) {
					sb.Append("BACKGROUND-COLOR: " + newBackColor + "; COLOR: " + newColor + "\">");
				} else if (doc.changeState == ChangeObservation.ObservedDocumentState.InvalidMimeType) {
					sb.Append("BACKGROUND-COLOR: " + invalidMimeTypeBackColor + "; COLOR: " + invalidMimeTypeColor 
								+ "\">");
				} else if (doc.changeState == ChangeObservation.ObservedDocumentState.Unretrievable) {
					sb.Append("BACKGROUND-COLOR: " + unretrievableBackColor + "; COLOR: " + unretrievableColor 
								+ "\">");
				} else if (doc.changeState == ChangeObservation.ObservedDocumentState.NotHashable) {
					sb.Append("BACKGROUND-COLOR: " + notHashableBackColor + "; COLOR: " + notHashableColor 
								+ "\">");
				}
				// Title and url are HTML-encoded, and this closes both the colour span and the
				// indentation span.
				sb.Append("&nbsp;Titel:&nbsp;" + HttpUtility.HtmlEncode(doc.title) + "&nbsp;&nbsp;Url:&nbsp;" + HttpUtility.HtmlEncode(doc.url.ToString()) + "&nbsp;</span></span><br>");
		}

		/// <summary>
		/// Only http and https URLs are used as link targets, attribute-encoded. Null or any other
		/// scheme gives "#".
		/// </summary>
		private static string linkHref(Uri url) {
			if (url != null && (url.Scheme == Uri.UriSchemeHttp || url.Scheme == Uri.UriSchemeHttps)) {
				return HttpUtility.HtmlAttributeEncode(url.ToString());
			}
			return "#";
		}


	}
}
