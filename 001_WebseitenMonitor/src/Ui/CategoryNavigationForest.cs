/*
 * Keeps one user's category tree in memory, built from the SQL Server Categories table. It lets
 * callers open and close nodes, rename, insert and delete categories, and renders the visible part
 * of the tree as HTML navigation links. LoadWholeForest has to run first because it creates the
 * roots list that the search, edit and render methods walk. Every change is written to the
 * database first and mirrored into the in-memory nodes only after the write succeeds. The roots
 * list and selectedCategoryId are shared by all methods, and -1 stands for the synthetic "/" entry
 * above the real roots.
 */
namespace WebseitenMonitor.Ui
{
	using System;
	using System.Configuration;
	using System.Collections;
	using System.Data;
	using System.Data.SqlClient;
	using System.Text;
	using System.Web;
	using log4net;
	
	internal class CategoryNavigationForest
	{
		#region Member variables -----------------------------------------------
		
		/// <summary>
		/// Scopes the root query, the rename update and both inserts through the Fk_Users column.
		/// </summary>
		private int      userId;
		/// <summary>
		/// Holds the nodes whose FatherNode is null, in database read order or insertion order; it
		/// stays null until LoadWholeForest assigns it.
		/// </summary>
		private ArrayList roots;
		/// <summary>
		/// -1 highlights the "/" entry; the initial -2 is not -1, so "/" renders unselected until a
		/// caller sets a value.
		/// </summary>
		private int      selectedCategoryId               = -2;
		/// <summary>
		/// These image and URL fields are filled by GenerateHtmlRepresentation and read by the
		/// single-node renderer during that same call.
		/// </summary>
		private string   selectedFolderImg;
		private string   unselectedFolderImg;
		private string   plusImg;
		private string   minusImg;
		private string   neutralImg;
		private string   navigBaseUrl;
		private string   contentBaseUrl;

		#endregion -------------------------------------------------------------
			

		#region Constructors ---------------------------------------------------

		internal CategoryNavigationForest(int userId) {
			this.userId = userId;
		}

		#endregion -------------------------------------------------------------


		#region Accessors and Mutators -----------------------------------------

		internal int SelectedCategoryId {
			get { return selectedCategoryId; }
			set { selectedCategoryId = value; }
		}

		/// <summary>
		/// Yields null when the selection is -1 or when no loaded node has that id.
		/// </summary>
		internal CategoryNode SelectedCategory {
			get { return findCategoryNode(selectedCategoryId); }
		}

		/// <summary>
		/// Before loading, this returns a fresh empty list, so anything added to it never reaches
		/// the forest.
		/// </summary>
		internal ArrayList RootNodes {
			get { return (roots == null)?(new ArrayList()):roots; }
		}
		#endregion -------------------------------------------------------------

		
		#region Internal methods -----------------------------------------------
		/// <summary>
		/// -1 is the "/" entry, which has no node and is always drawn expanded. Opening a node only
		/// changes its state; the renderer then shows its children.
		/// </summary>
		internal void OpenCategory(int Id) {
			if (Id == -1) return;
			
			CategoryNode Node = findCategoryNode(Id);
	
			if (Node == null) {
				log.Error("Tried to open non existing Category Node! Application inconsistence or http-request-fake.");
			} else {
				Node.State = CategoryNodeState.Open;
			}		
		}
		
		/// <summary>
		/// There is no -1 guard here, so -1 takes the not-found path and is logged at Fatal level.
		/// </summary>
		internal void CloseCategory(int Id) {
			CategoryNode Node = findCategoryNode(Id);
	
			if (Node == null) {
				log.Fatal("Tried to close non existing Category Node! Application inconsistence or http-request-fake");
			} else {
				Node.State = CategoryNodeState.Close;
			}
		}
		
		/// <summary>
		/// Searches each root's subtree in list order and returns the first match, or null if no
		/// node has the id.
		/// </summary>
		private CategoryNode findCategoryNode(int Id) {
			CategoryNode retVal;
			
			foreach (CategoryNode CN in roots) {
				retVal = recursiveFindCategoryNode(Id,CN);
				if (retVal != null) {
					return retVal;
				}
			}
			
			return null;
		}
		
		/// <summary>
		/// Pre-order search: the node itself is checked before its children, and the first hit ends
		/// the walk.
		/// </summary>
		private CategoryNode recursiveFindCategoryNode(int Id, CategoryNode Node) {
			if (Node.Id == Id) {
				return Node;
			}
			
			CategoryNode retVal;
			foreach( CategoryNode CN in Node.ChildNodes) {
				retVal = recursiveFindCategoryNode(Id,CN);
				if (retVal != null) {
					return retVal;
				}
			}
			return null;
		}
		
		/// <summary>
		/// Changes memory only; DeleteCategory calls it after the commit. A selection inside the
		/// removed subtree moves to the father. Example: deleting 5 while its child 7 is selected,
		/// under father 3, makes 3 selected; for a root the selection becomes -1.
		/// </summary>
		private void removeNodeFromForest(CategoryNode node) {
			if (node == null) {
				return;
			}
			if (node.Id < 0) {
				return; // shuld never be true but anyway			
			}
			
			if (node.FatherNode == null) {
				// it is a root node
				if (recursiveFindCategoryNode(selectedCategoryId, node) != null) {
					selectedCategoryId = -1;
				}
				roots.Remove(node);
			} else {
				if (recursiveFindCategoryNode(selectedCategoryId, node) != null) {
					selectedCategoryId = node.FatherNode.Id;
				}
				node.FatherNode.ChildNodes.Remove(node);
				// A father left without children turns back into a Leaf, so it is drawn with the
				// neutral image instead of a plus or minus link.
				if (node.FatherNode.ChildNodes.Count == 0) {
					node.FatherNode.Kind = CategoryNodeKind.Leaf;
				}
			}
		}

		/// <summary>
		/// Ids below -1 are rejected before any database work. The UPDATE also matches Fk_Users, so
		/// an id belonging to another user changes zero rows and returns Error without touching
		/// memory.
		/// </summary>
		internal ChangeCategoryResult ChangeCategoryName(int id, string name, out string errorMsg) {
			
			if (id < -1) {
				errorMsg = "Es wurde eine ungültige Kategorie-Identifikation übergeben.";
				return ChangeCategoryResult.InvalidParams;
			}
			
			string connString = ConfigurationSettings.AppSettings["DbConnectionString"];
			IDbConnection con = null;
			
			try {
				con = new SqlConnection(connString);
				con.Open();
				
				IDbCommand cmd = con.CreateCommand();
				cmd.CommandText = "UPDATE " + DbTableOwnerPrefix + "Categories SET CategoryName = @CATNAME WHERE Id = @ID AND Fk_Users = @USRID";
				cmd.Parameters.Add(new SqlParameter("@CATNAME", name));
				cmd.Parameters.Add(new SqlParameter("@ID", id));
				cmd.Parameters.Add(new SqlParameter("@USRID", userId));
				int affected = cmd.ExecuteNonQuery();
				// Exactly one changed row counts as success; zero or several rows return Error.
				if (affected != 1) {
					// error inconsistence in db
					log.Error("Update of Categories table for change of categoryname didn't affect exactly one row [#affected: " + affected + "].");
					errorMsg = "Es ist eine Datenbankinkonsistenz aufgetreten.";
					return ChangeCategoryResult.Error;
				}
			} catch (Exception e) {
				log.Error("Exception occured during update of categoryname [id: " + id + "] by database access", e);
				errorMsg = "Es ist ein Problem beim Datenbankzugriff aufgetreten.";
				return ChangeCategoryResult.Error;
			} finally {
				try {
					if (con != null) {
						con.Close();
					}
				} catch (Exception e2) {
					log.Warn("Unable to close connection - exception occured.", e2);
				}
			}
			
			// changed in database, also change it in actual forest
			
			errorMsg = null;
			// The in-memory name is changed only after the database update succeeded.
			findCategoryNode(id).CategoryName = name;
			return ChangeCategoryResult.Ok;
		}

		/// <summary>
		/// parentId -1 creates a root; any other id must already be in the loaded forest. The new
		/// node starts closed and as a Leaf.
		/// </summary>
		internal InsertCategoryResult InsertCategory(int parentId, string name, out string errorMsg) {
			if (parentId < -1) {
				errorMsg = "Es wurde eine ungülige Identifikation der Einfügeposition übergeben.";
				return InsertCategoryResult.InvalidParams;
			}
			
			CategoryNode parentNode;
			
			if (parentId == -1) {
				parentNode = null;
			} else {
				parentNode = findCategoryNode(parentId);
				if (parentNode == null) {
					errorMsg = "Die übergebene Einfügeposition existiert nicht.";
					return InsertCategoryResult.InvalidParams;
				}
			}
						
			string connString = ConfigurationSettings.AppSettings["DbConnectionString"];
			IDbConnection con = null;
						
			try {
				con = new SqlConnection(connString);
				con.Open();
				IDbCommand cmd = con.CreateCommand();
				
				if (parentNode == null) {
					// create new root node
					cmd.CommandText = "INSERT INTO " + DbTableOwnerPrefix + "Categories (CategoryName,Fk_Users) VALUES (@CATNAME,@USRID);SELECT SCOPE_IDENTITY() AS [SCOPE_IDENTITY]";
					cmd.Parameters.Add(new SqlParameter("@CATNAME", name));
					cmd.Parameters.Add(new SqlParameter("@USRID", userId));
				} else {
					// create new child node
					cmd.CommandText = "INSERT INTO " + DbTableOwnerPrefix + "Categories (CategoryName,Fk_Users,Fk_ParentCategory) VALUES (@CATNAME,@USRID,@PARCAT);SELECT SCOPE_IDENTITY() AS [SCOPE_IDENTITY]";
					cmd.Parameters.Add(new SqlParameter("@CATNAME", name));
					cmd.Parameters.Add(new SqlParameter("@USRID", userId));
					cmd.Parameters.Add(new SqlParameter("@PARCAT", parentNode.Id));
				}
											
				// SCOPE_IDENTITY() comes back as a decimal, so it is unboxed as decimal before
				// conversion; for example 42m becomes 42.
				int newId = Convert.ToInt32((decimal)cmd.ExecuteScalar());
		
				if (parentNode == null) {
					roots.Add(new CategoryNode(newId,name,null));
				} else {
					// The parent becomes NonLeaf so the renderer gives it an open or close link.
					parentNode.Kind = CategoryNodeKind.NonLeaf;
					parentNode.ChildNodes.Add(new CategoryNode(newId,name,parentNode));
				}
		
			} catch (Exception e) {
				log.Error("Exception occured during insert of new Category [ParentId: " + parentId + "] by database access", e);
				errorMsg = "Es ist ein Problem beim Datenbankzugriff aufgetreten.";
				return InsertCategoryResult.Error;
			} finally {
				try {
					if (con != null) {
						con.Close();
					}
				} catch (Exception e2) {
					log.Warn("Unable to close connection - exception occured.", e2);
				}
			}			
			
			errorMsg = null;
			return InsertCategoryResult.Ok;
		}

		/// <summary>
		/// Assigning a new list first discards the previous tree and every node's open state.
		/// Returns false after logging any failure; roots may then hold only part of the tree.
		/// </summary>
		internal bool LoadWholeForest() {
			string connString = ConfigurationSettings.AppSettings["DbConnectionString"];
			IDbConnection con = null;
			roots = new ArrayList();
			
			try {
				con = new SqlConnection(connString);
				con.Open();
				
				IDbCommand cmd = con.CreateCommand();
				cmd.CommandText = "SELECT Id, CategoryName FROM " + DbTableOwnerPrefix + "Categories WHERE Fk_Users = @USRID AND Fk_ParentCategory IS NULL";
				cmd.Parameters.Add(new SqlParameter("@USRID", userId));
				
				IDataReader reader = cmd.ExecuteReader();
				while (reader.Read()) {
					roots.Add(new CategoryNode((int)reader["Id"],(string)reader["CategoryName"],null));
				}
				// The reader is closed before LoadChilds issues more commands on the same
				// connection, because a SqlConnection normally allows only one open reader.
				reader.Close();
				
				foreach( CategoryNode cn in roots) {
					if (!LoadChilds(cn,con)) {
						return false;
					}
				}
			} catch (Exception e) {
				log.Error("Exception occured during load of Categories from database", e);
				return false;
			} finally {
				try {
					if (con != null) {
						con.Close();
					}
				} catch (Exception e2) {
					log.Warn("Unable to close connection - exception occured.", e2);
				}
			}
			
			return true;
		}
		
		/// <summary>
		/// Reads the direct children of parentNode and closes the reader before recursing
		/// depth-first on the same connection, so one query runs per loaded node. The parent is
		/// marked NonLeaf as soon as one child row arrives.
		/// </summary>
		private bool LoadChilds(CategoryNode parentNode, IDbConnection con) {
			parentNode.ChildNodes = new ArrayList();
			
			try {
				IDbCommand cmd = con.CreateCommand();
				cmd.CommandText = "SELECT Id, CategoryName FROM " + DbTableOwnerPrefix + "Categories WHERE Fk_ParentCategory = @PARCAT";
				cmd.Parameters.Add(new SqlParameter("@PARCAT", parentNode.Id));
				
				IDataReader reader = cmd.ExecuteReader();
				while (reader.Read()) {
					parentNode.Kind = CategoryNodeKind.NonLeaf;
					parentNode.ChildNodes.Add(new CategoryNode((int)reader["Id"],(string)reader["CategoryName"],parentNode));
				}
				reader.Close();
			} catch (Exception e) {
				log.Error("Exception occured during load of CategoryNode from database", e);
				return false;
			}
			
			foreach (CategoryNode cn in parentNode.ChildNodes) {
				if (!LoadChilds(cn,con)) {
					return false;
				}
			}
			
			return true;
		}
		
		/// <summary>
		/// Removes the node and its whole subtree in one transaction. An id missing from memory
		/// returns Error without opening a connection. On success errorMsg is an empty string, not
		/// null as in the other methods.
		/// </summary>
		internal DeleteCategoryResult DeleteCategory(int id, out string errorMsg) {
			
			string connString = ConfigurationSettings.AppSettings["DbConnectionString"];

			CategoryNode cn = findCategoryNode(id);
			
			if (cn == null) {
				errorMsg = "Es wurde versucht eine nicht vorhandene Kategorie zu löschen.";
				return DeleteCategoryResult.Error;
			}
			
			IDbConnection con = null;
			IDbTransaction trans = null;
						
			try {
				con = new SqlConnection(connString);
				con.Open();
				trans = con.BeginTransaction();
									
				// A false result from the recursion means some DELETE failed, so none of this
				// subtree's deletes are kept.
				if (!recursiveDeleteCategory(cn,con,trans)) {
					trans.Rollback();
					errorMsg = "Es ist ein Fehler beim Datenbankzugriff aufgetreten.";
					return DeleteCategoryResult.Error;
				}
				
				// done
				
				trans.Commit();
				removeNodeFromForest(cn);
				errorMsg = "";
				return DeleteCategoryResult.Ok;
				
			} catch (Exception e) {
				// After a commit or rollback, a SqlTransaction reports a null Connection, so this
				// test skips rolling back a transaction that has already ended.
				if (trans != null && trans.Connection != null) {
					trans.Rollback();
				}
				log.Error("Exception occured during deleting a Category [Id: " + id + "]", e);
				errorMsg = "Es ist ein Fehler beim Datenbankzugriff aufgetreten.";
				return DeleteCategoryResult.Error;
			} finally {
				try {
					if (con != null) {
						con.Close();
					}
				} catch (Exception e2) {
					log.Warn("Unable to close connection - exception occured.", e2);
				}
			}
		}
		
		/// <summary>
		/// Post-order walk: children are deleted before their own row, so no remaining row still
		/// names a deleted category in Fk_ParentCategory. Each DELETE must affect exactly one row,
		/// and the first failure stops the walk and returns false.
		/// </summary>
		private bool recursiveDeleteCategory(CategoryNode node, IDbConnection con, IDbTransaction trans) {
			if (node == null) {
				return false;
			}
			
			if (node.ChildNodes != null) {
				foreach (CategoryNode cn in node.ChildNodes) {
					if (!recursiveDeleteCategory(cn,con,trans)) {
						return false;
					}
				}
			}
			
			IDbCommand cmd;
			int affected;
						
			// Delete Category
			try {
				cmd = con.CreateCommand();
				cmd.CommandText = "DELETE FROM " + DbTableOwnerPrefix + "Categories WHERE Id = @ID";
				cmd.Parameters.Add(new SqlParameter("@ID", node.Id));
				
				// Commands on a connection with an open SqlTransaction must be enlisted in it, or
				// execution throws.
				cmd.Transaction = trans;
				affected = cmd.ExecuteNonQuery();
				if (affected != 1) {
					log.Error("Deleting Category didnt't affect exactly one Row as expected [Id: " + node.Id + " #Affected: " + affected + "]");
					return false;
				}				
			} catch (Exception e) {
				log.Error("An exception occured during deleting Category [Id: " + node.Id + "]", e);
				return false;
			}
			return true;
		}
		
		/// <summary>
		/// Stores the images and URLs for the helpers, then draws the "/" entry and each root at
		/// depth 1. "/" gets the minus image when roots exist and the neutral image otherwise; it
		/// links only to show=-1 and is never collapsible.
		/// </summary>
		internal string GenerateHtmlRepresentation(string selectedFolderImg, string unselectedFolderImg, string plusImg, string minusImg, string neutralImg, string navigBaseUrl, string contentBaseUrl) {
			this.selectedFolderImg   = selectedFolderImg;
			this.unselectedFolderImg = unselectedFolderImg;
			this.plusImg             = plusImg;
			this.minusImg            = minusImg;
			this.neutralImg          = neutralImg;
			this.navigBaseUrl        = navigBaseUrl;
			this.contentBaseUrl      = contentBaseUrl;
			
			StringBuilder sb = new StringBuilder();
			
			sb.Append("<nobr>");
			
			if (roots.Count > 0) {
				sb.Append("<img src=\"" + this.minusImg + "\" border=\"0\" />");
			} else {
				sb.Append("<img src=\"" + this.neutralImg + "\" border=\"0\" />");
			}
			
			if (this.selectedCategoryId == -1) {
				sb.Append("<a href=\"" + this.contentBaseUrl + "?show=-1\" target=\"content\"><span><img src=\"" + this.selectedFolderImg + "\" border=\"0\" /><span style=\"POSITION: relative; BOTTOM: 2px; BACKGROUND-COLOR: #003f94; COLOR: white; TEXT-DECORATION: none;\">&nbsp;/&nbsp;</span></span></a>");
			} else {
				sb.Append("<a href=\"" + this.contentBaseUrl + "?show=-1\" target=\"content\"><span><img src=\"" + this.unselectedFolderImg + "\" border=\"0\" /><span style=\"POSITION: relative; BOTTOM: 2px; TEXT-DECORATION: none;\">&nbsp;/&nbsp;</span></span></a>");
			}
			
			sb.Append("<br>");
			foreach(CategoryNode node in roots) {
				recursiveGenerateHtmlRepresentation(1,sb,node);
			}
			
			sb.Append("</nobr>");
			
			return sb.ToString();
		}
		
		/// <summary>
		/// Pre-order rendering: a node is written before its children, and children are visited
		/// only while the node is Open, each one level deeper. A closed node hides its whole
		/// subtree whatever the descendants' own states are.
		/// </summary>
		private void recursiveGenerateHtmlRepresentation(int depth, StringBuilder sb, CategoryNode node) {
			sb.Append(generateHtmlRepresentationOfSingleNode(depth,node));
			
			if (node.State == CategoryNodeState.Open) {
				foreach (CategoryNode cn in node.ChildNodes) {
					recursiveGenerateHtmlRepresentation(depth+1,sb,cn);
				}
			}
			
			return;
		}
		
		
		/// <summary>
		/// Indents three non-breaking spaces per level, so depth 2 gives six. A Leaf gets the
		/// neutral image, a closed node an open link and an open node a close link to navigBaseUrl.
		/// The category name is HTML-encoded, but the URLs and image paths are inserted as given.
		/// </summary>
		private string generateHtmlRepresentationOfSingleNode(int depth, CategoryNode node) {
			StringBuilder sb = new StringBuilder();
			
			for(int i = 0; i < depth;i++) {
				sb.Append("&nbsp;&nbsp;&nbsp;");
			}
			
			if (node.Kind == CategoryNodeKind.Leaf) {
				sb.Append("<img src=\"" + neutralImg + "\" border=\"0\" />");	
			} else if (node.State == CategoryNodeState.Close) {
				sb.Append("<a href=\"" + navigBaseUrl + "?open=" + node.Id + "\"><img src=\"" + plusImg + "\" border=\"0\" /></a>");	
			} else if (node.State == CategoryNodeState.Open) {
				sb.Append("<a href=\"" + navigBaseUrl + "?close=" + node.Id + "\"><img src=\"" + minusImg + "\" border=\"0\" /></a>");	
			}
			
			if (node.Id == selectedCategoryId) {
				sb.Append("<a href=\"" + contentBaseUrl + "?show=" + node.Id + "\" target=\"content\"><span><img src=\"" + selectedFolderImg + "\" border=\"0\" /><span style=\"POSITION: relative; BOTTOM: 2px; BACKGROUND-COLOR: #003f94; COLOR: white; TEXT-DECORATION: none;\">&nbsp;" + HttpUtility.HtmlEncode(node.CategoryName) + "&nbsp;</span></span></a>");
			} else {
				sb.Append("<a href=\"" + contentBaseUrl + "?show=" + node.Id + "\" target=\"content\"><span><img src=\"" + unselectedFolderImg + "\" border=\"0\" /><span style=\"POSITION: relative; BOTTOM: 2px; TEXT-DECORATION: none;\">&nbsp;" + HttpUtility.HtmlEncode(node.CategoryName) + "&nbsp;</span></span></a>");
			}
			sb.Append("<br>");
			
			return sb.ToString();
		}
		
		#endregion -------------------------------------------------------------
		
		#region Internal Types -------------------------------------------------

		/// <summary>
		/// A node starts closed, as a Leaf, with an empty child list; a null FatherNode marks a
		/// root.
		/// </summary>
		internal class CategoryNode {
			internal CategoryNodeState State;
			internal CategoryNodeKind  Kind;

			internal int      Id;
			internal string   CategoryName;
			internal ArrayList ChildNodes;
			internal CategoryNode FatherNode;

			internal CategoryNode(int Id, string CategoryName, CategoryNode FatherNode) {
				this.State            = CategoryNodeState.Close;
				this.Kind             = CategoryNodeKind.Leaf;
				this.Id               = Id;
				this.CategoryName     = CategoryName;
				this.ChildNodes       = new ArrayList();
				this.FatherNode       = FatherNode;
			}
		}
		
		internal enum CategoryNodeKind {
			Leaf    = 0,
			NonLeaf = 1
		}
		
		internal enum CategoryNodeState {
			Open  = 0,
			Close = 1
		}
		
		internal enum DeleteCategoryResult {
			Ok,
			Failed,
			Error
		} 
		
		internal enum InsertCategoryResult {
			Ok            = 0,
			InvalidParams = 1,
			Error         = 2
		}
		
		/// <summary>
		/// Ok is implicitly 0, so the numeric values match those of InsertCategoryResult.
		/// </summary>
		internal enum ChangeCategoryResult {
			Ok,
			InvalidParams = 1,
			Error         = 2
		}
		
		#endregion -------------------------------------------------------------

		#region Instance Logger ------------------------------------------------

		private static readonly ILog log = LogManager.GetLogger(typeof(CategoryNavigationForest));

		#endregion Instance Logger ---------------------------------------------

		#region DbTableOwnerPrefix ---------------------------------------------

		/// <summary>
		/// Read once, when the class is first used, and trimmed; it is prepended to the table name
		/// in every SQL text of this class.
		/// </summary>
		private static readonly string DbTableOwnerPrefix = ConfigurationSettings.AppSettings["DbTableOwnerPrefix"].Trim();

		#endregion DbTableOwnerPrefix ------------------------------------------
	}
}
