/*
 * Shows the observations of the forest's selected category and runs actions on it. Page_Load takes
 * the user's CategoryNavigationForest from session, applies a "show" request by changing its
 * selection, and hides the category actions when the root or nothing is selected. It then binds
 * that category's observation items to the grid. The button handlers work on the same session
 * forest and on the list bound during Page_Load: they delete the category, start the observation
 * wizard, or check observations. A check first raises the user's check counter in the database and
 * in session, then loads, checks and stores each observation, copying the new date and state back
 * into the grid items. Failures go into Session["ErrorMessage"] and redirect to the error page.
 */
using System;
using System.Collections;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using log4net;

using WebseitenMonitor.Ui;
using WebseitenMonitor.DataAccess;
using WebseitenMonitor.DomainObjects.Behaviour;
using WebseitenMonitor.Security;

namespace WebseitenMonitor.User
{
	/// <summary> 
	/// Shows the observations of the selected category
	/// </summary>
	public class CategoryContent : System.Web.UI.Page
	{
		#region protected web controls

		protected System.Web.UI.WebControls.Button CreateNewCategoryButton;
		protected System.Web.UI.WebControls.Button DeleteCategoryButton;
		protected System.Web.UI.WebControls.Button CreateNewObservationButton;
		protected System.Web.UI.WebControls.Button CheckCategoryButton;
		protected System.Web.UI.WebControls.Button CheckCategoryRecursiveButton;
		protected System.Web.UI.WebControls.Button ChangeCategoryNameButton;
		protected System.Web.UI.WebControls.DataGrid CategoryObservationsDataGrid;

		#endregion

		// declare log4net logger
		private static readonly log4net.ILog log = 
			log4net.LogManager.GetLogger(typeof(CategoryContent));

		// set when the category navigator has to be reloaded
		protected bool RefreshCategoryNavigation = false;

		/// <summary>
		/// Runs before any button handler on a postback, so the grid's DataSource that the check
		/// handlers read is always the list bound here in the same request. It expects
		/// Session["UserForest"] to be filled already.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
			// restore forest from session state
			CategoryNavigationForest forest = (CategoryNavigationForest) Session["UserForest"];

			// process show request from navigationtree
			string show = Request.Params["show"];
			if(show != null)
			{
				int categoryId = -1;
				try
				{
					// A non-numeric "show" value leaves the page for the error page, so categoryId
					// is never used unparsed.
					categoryId = Convert.ToInt32(show);
				}
				catch
				{
					Response.Redirect("../User/ErrorPage.aspx", true);
				}
				// The forest lives in session and outlives this request. The old selection is kept
				// so that a rejected id can be undone before redirecting, rather than leaving the
				// forest pointing at nothing.
				int previousCategoryId = forest.SelectedCategoryId;
				forest.SelectedCategoryId = categoryId;

				// the requested category has to be part of the user's forest
				if(categoryId >= 0 && forest.SelectedCategory == null)
				{
					// Only ids of 0 or more must resolve to a category. Negative ids are accepted
					// as the root or no selection; for example, show=-1 is kept and then hides the
					// actions below.
					forest.SelectedCategoryId = previousCategoryId;
					Session["ErrorMessage"] = "Es konnte keine passende Kategorie identifiziert werden!";
					Response.Redirect("../User/ErrorPage.aspx", true);
				}
				RefreshCategoryNavigation = true;

				// With -1 (root) there is no category to add an observation to.
				if(categoryId == -1)
					CreateNewObservationButton.Visible = false;
			}

			// root or nothing selected -> hide category actions
			if(forest.SelectedCategoryId < 0)
			{
				CreateNewObservationButton.Visible = false;
				DeleteCategoryButton.Visible = false;
				CheckCategoryButton.Visible = false;
				ChangeCategoryNameButton.Visible = false;
			}

			// another page requested an update of the category navigator
			if(Session["NavigationUpdateRequired"] != null && (bool) Session["NavigationUpdateRequired"])
			{
				// The flag is consumed once, so only the next load of this page refreshes the
				// navigator. ChangeCategoryName sets it after a rename.
				RefreshCategoryNavigation = true;
				Session["NavigationUpdateRequired"] = false;
			}

			// The grid is rebound on every request, including postbacks.
			initializeDataGrid(forest);
		}

		private void initializeDataGrid(CategoryNavigationForest forest)
		{
			CategoryObservationsDataGrid.Visible = true;

			ArrayList observationItems;
			string errorMessage;
			// If the read is not Ok, DataSource stays unset. The check handlers detect this as
			// null and report a read error.
			ObservationsMediator.ReadResult readResult = ObservationsMediator.ReadCategoryObservationItemListForCategory(
				forest.SelectedCategoryId, out observationItems, out errorMessage);

			if(readResult == ObservationsMediator.ReadResult.Ok)
			{
				CategoryObservationsDataGrid.DataSource = observationItems;
				CategoryObservationsDataGrid.DataBind();
				// An empty category hides the grid instead of showing an empty table.
				CategoryObservationsDataGrid.Visible = observationItems.Count > 0;
			}
		}

		/// <summary>
		/// Rebinds a list already in memory without reading the database. It is used after
		/// checkCategory has updated the items' Date and ChangeState in place.
		/// </summary>
		private void initializeDataGrid(ArrayList myCategoryObservationItems)
		{
			CategoryObservationsDataGrid.DataSource = myCategoryObservationItems;
			CategoryObservationsDataGrid.DataBind();
			CategoryObservationsDataGrid.Visible = myCategoryObservationItems.Count > 0;
		}

		#region data binding helpers

		/// <summary>
		/// Reads the session forest on each call and uses the same "negative id means root or none"
		/// rule as Page_Load.
		/// </summary>
		protected bool IsRootOrNoneSelected()
		{
			CategoryNavigationForest forest = (CategoryNavigationForest) Session["UserForest"];
			return forest.SelectedCategoryId < 0;
		}

		/// <summary>
		/// Any kind other than the two handled ones gets an empty image URL.
		/// </summary>
		protected string GetObservationKindImageUrl(ObservationKind kind)
		{
			if(kind == ObservationKind.ChangeObservation)
				return "../img/ObsKindIconChange.bmp";
			else if(kind == ObservationKind.UserDefinedMessageObservation)
				return "../img/ObsKindIconMessage.bmp";
			else
				return "";
		}

		/// <summary>
		/// Any state not listed maps to an empty URL.
		/// </summary>
		protected string GetObservationStateImageUrl(ChangeStateEnum state)
		{
			if(state == ChangeStateEnum.Unchanged)
				return "../img/ObsStateIconUnchanged.bmp";
			else if(state == ChangeStateEnum.Changed)
				return "../img/ObsStateIconChanged.bmp";
			else if(state == ChangeStateEnum.Error)
				return "../img/ObsStateIconError.bmp";
			else if(state == ChangeStateEnum.Init)
				return "../img/ObsStateIconInit.bmp";
			else if(state == ChangeStateEnum.New)
				return "../img/ObsStateIconNew.bmp";
			else
				return "";
		}

		/// <summary>
		/// Example: a ChangeObservation with Id 42 links to
		/// "./ChangeObservationDetail.aspx?show=42". An unknown kind links to the error page.
		/// </summary>
		protected string GetShowInDetailUrl(ObservationKind kind, int Id)
		{
			if(kind == ObservationKind.ChangeObservation)
				return "./ChangeObservationDetail.aspx?show=" + Id;
			else if(kind == ObservationKind.UserDefinedMessageObservation)
				return "./UserDefinedMessageObservationDetail.aspx?show=" + Id;
			else
				return "./ErrorPage.aspx";
		}

		/// <summary>
		/// Observation.InitDateTime marks a date that was never set and is shown as "-". Other
		/// dates are shown as culture-formatted date and time, separated by two spaces.
		/// </summary>
		protected string GetObservationDate(DateTime date)
		{
			if(date == Observation.InitDateTime)
				return "-";
			else
				return date.ToShortDateString() + "  " + date.ToShortTimeString();
		}

		#endregion

		#region user event handler methods

		protected void DeleteCategoryClicked(object source, System.EventArgs args)
		{
			CategoryNavigationForest forest = (CategoryNavigationForest) Session["UserForest"];
			string errorMessage;

			CategoryNavigationForest.DeleteCategoryResult deleteResult;
			// DeleteCategory changes forest.SelectedCategoryId, so the id read afterwards is the
			// selection the forest chose after deleting.
			deleteResult = forest.DeleteCategory(forest.SelectedCategoryId, out errorMessage);
			if(deleteResult != CategoryNavigationForest.DeleteCategoryResult.Ok)
			{
				Session["ErrorMessage"] = errorMessage;
				Response.Redirect("./ErrorPage.aspx");
				return;
			}

			RefreshCategoryNavigation = true;

			if(forest.SelectedCategoryId < 0)
			{
				CreateNewObservationButton.Visible = false;
				DeleteCategoryButton.Visible = false;
			}
			else
				initializeDataGrid(forest);

			// Redirecting with "show" makes the next request validate the new selection in
			// Page_Load and refresh the navigator. A negative id there takes the root path.
			Response.Redirect("./CategoryContent.aspx?show=" + forest.SelectedCategoryId);
			log.Debug("SELECTED NODE AFTER DELETE: " + forest.SelectedCategoryId);
		}

		protected void CreateNewCategoryButtonClicked(object source, System.EventArgs args)
		{
			// Server.Transfer runs the other page within this request, so the browser's URL stays
			// on CategoryContent.
			Server.Transfer("./CreateNewCategory.aspx");
		}

		protected void ChangeCategoryNameButtonClicked(object source, System.EventArgs args)
		{
			Server.Transfer("./ChangeCategoryName.aspx");
		}

		protected void CreateNewObservationButtonClicked(object source, System.EventArgs args)
		{
			// reset state of the creation wizard
			if(Session["CreateWizard_KindItem"] != null)
				Session.Remove("CreateWizard_KindItem");
			if(Session["CreateWizard_NameItem"] != null)
				Session.Remove("CreateWizard_NameItem");
			if(Session["CreateWizard_UrlItem"] != null)
				Session.Remove("CreateWizard_UrlItem");
			if(Session["CreateWizard_DepthItem"] != null)
				Session.Remove("CreateWizard_DepthItem");
			if(Session["CreateWizard_MsgObsGuiCreateMode"] != null)
				Session.Remove("CreateWizard_MsgObsGuiCreateMode");
			if(Session["CreateWizard_SearchPatternEnableChooseItem"] != null)
				Session.Remove("CreateWizard_SearchPatternEnableChooseItem");
			if(Session["CreateWizard_SearchPatternItem"] != null)
				Session.Remove("CreateWizard_SearchPatternItem");
			if(Session["CreateWizard_MessageTemplateItem"] != null)
				Session.Remove("CreateWizard_MessageTemplateItem");
			if(Session["CreateWizard_SelectedElementsPositionDescriptorItem"] != null)
				Session.Remove("CreateWizard_SelectedElementsPositionDescriptorItem");

			Response.Redirect("./ObservationCreateWizard_General.aspx");
		}

		protected void CheckCategoryButtonClicked(object sender, System.EventArgs args)
		{
			// This is the list bound in Page_Load. It is null only when that read failed.
			ArrayList observationItems = (ArrayList) CategoryObservationsDataGrid.DataSource;
			if(observationItems == null)
			{
				Session["ErrorMessage"] = "Der Inhalt der Kategorie konnte nicht ordungsgem&auml;&szlig; aus der Datenbank gelesen werden!";
				Response.Redirect("./ErrorPage.aspx");
				return;
			}
			// The cast expects Session["UserCheckCounter"] to hold an int. The counter is written
			// to the database before session, so session changes only once the database accepted
			// the new value.
			int newCheckCounter = (int) Session["UserCheckCounter"] + 1;

			UserDataWrapper user = new UserDataWrapper(User.Identity.Name);
			string errorMessage;

			UsersMediator.UpdateResult updateResult = UsersMediator.UpdateUsersCheckCounter(user.Userid, newCheckCounter, out errorMessage);
			if(updateResult != UsersMediator.UpdateResult.Ok)
			{
				Session["ErrorMessage"] = "Beim Aktualisieren der Datenbank ist ein Problem aufgetreten.";
				Response.Redirect("./ErrorPage.aspx");
				return;
			}

			Session["UserCheckCounter"] = newCheckCounter;

			bool problemOccured;
			// Each observation is checked with the same new counter value.
			checkCategory(observationItems, newCheckCounter, out problemOccured, out errorMessage);

			if(problemOccured)
			{
				Session["ErrorMessage"] = "W&auml;hrend der &Uuml;berpr&uuml;fung sind folgende Probleme aufgetreten:<br>" + errorMessage;
				Response.Redirect("./ErrorPage.aspx");
			}
			else
				initializeDataGrid(observationItems);
		}

		protected void CheckCategoryRecursiveButtonClicked(object sender, System.EventArgs args)
		{
			// The report collects problems from every category checked, so one failing category
			// does not stop the others.
			StringBuilder problemReport = new StringBuilder();
			problemReport.Append("W&auml;hrend der &Uuml;berpr&uuml;fung sind folgende Probleme aufgetreten:<br>");
			bool anyProblemOccured = false;
			bool problemOccured;
			string errorMessage;

			CategoryNavigationForest forest = (CategoryNavigationForest) Session["UserForest"];
			CategoryNavigationForest.CategoryNode selectedNode = forest.SelectedCategory;

			// determine the nodes below the selected category
			ArrayList currentLevel = null;
			// The starting level is the forest's root nodes for -1, otherwise the selected node's
			// children. An unknown selection ends with an error.
			if(forest.SelectedCategoryId == -1)
				currentLevel = forest.RootNodes;
			else if(selectedNode != null)
				currentLevel = selectedNode.ChildNodes;
			else
			{
				Session["ErrorMessage"] = "Es konnte keine passende Kategorie identifiziert werden!";
				Response.Redirect("./ErrorPage.aspx");
				return;
			}

			// A real category needs its own list from Page_Load. The root has no list of its own
			// to check.
			if(forest.SelectedCategoryId >= 0 && CategoryObservationsDataGrid.DataSource == null)
			{
				Session["ErrorMessage"] = "Der Inhalt der Kategorie konnte nicht ordungsgem&auml;&szlig; aus der Datenbank gelesen werden!";
				Response.Redirect("./ErrorPage.aspx");
				return;
			}

			int newCheckCounter = (int) Session["UserCheckCounter"] + 1;
			UserDataWrapper user = new UserDataWrapper(User.Identity.Name);

			UsersMediator.UpdateResult updateResult = UsersMediator.UpdateUsersCheckCounter(user.Userid, newCheckCounter, out errorMessage);
			if(updateResult != UsersMediator.UpdateResult.Ok)
			{
				Session["ErrorMessage"] = "Beim Aktualisieren der Datenbank ist ein Problem aufgetreten.";
				Response.Redirect("./ErrorPage.aspx");
				return;
			}

			Session["UserCheckCounter"] = newCheckCounter;

			// check the selected category itself
			if(forest.SelectedCategoryId >= 0)
			{
				// Only the selected category's own list is rebound to the grid. Subcategories are
				// loaded fresh and stored, but they are not shown here.
				ArrayList observationItems = (ArrayList) CategoryObservationsDataGrid.DataSource;
				checkCategory(observationItems, newCheckCounter, out problemOccured, out errorMessage);
				if(problemOccured)
				{
					anyProblemOccured = true;
					problemReport.Append(selectedNode.CategoryName + ": <br>");
					problemReport.Append(errorMessage);
				}
				else
					initializeDataGrid(observationItems);
			}

			// check all subcategories level by level
			while(currentLevel != null && currentLevel.Count > 0)
			{
				ArrayList nextLevel = new ArrayList();
				foreach(CategoryNavigationForest.CategoryNode node in currentLevel)
				{
					checkCategory(node, newCheckCounter, out problemOccured, out errorMessage);
					if(problemOccured)
					{
						anyProblemOccured = true;
						problemReport.Append(node.CategoryName + ": <br>");
						problemReport.Append(errorMessage);
					}
					nextLevel.AddRange(node.ChildNodes);
				}
				currentLevel = nextLevel;
			}

			// With no problems the page simply renders. With any problem all collected messages go
			// to the error page at once.
			if(anyProblemOccured)
			{
				Session["ErrorMessage"] = problemReport.ToString();
				Response.Redirect("./ErrorPage.aspx");
			}
		}

		#endregion

		#region check helpers

		/// <summary>
		/// Loads one category's items from the database and hands them to the list overload. A
		/// failed read yields a single message naming the category.
		/// </summary>
		private void checkCategory(CategoryNavigationForest.CategoryNode node, int newCheckCounter, out bool problemOccured, out string errorMessage)
		{
			ArrayList observationItems;
			string readMessage;
			ObservationsMediator.ReadResult readResult = ObservationsMediator.ReadCategoryObservationItemListForCategory(
				node.Id, out observationItems, out readMessage);

			if(readResult != ObservationsMediator.ReadResult.Ok)
			{
				problemOccured = true;
				errorMessage = "Der Inhalt der Kategorie namens \"" + node.CategoryName + "\" konnte nicht ordungsgem&auml;&szlig; aus der Datenbank gelesen werden!";
			}
			else
				checkCategory(observationItems, newCheckCounter, out problemOccured, out errorMessage);
		}

		/// <summary>
		/// For each item it loads the observation by kind, checks it with the new counter, stores
		/// it, and then copies Date and ChangeState back into the item. A failure at any step adds
		/// a line to the report and moves on to the next item. An empty list gives problemOccured
		/// false and errorMessage null.
		/// </summary>
		private void checkCategory(ArrayList categoryObservationItems, int newCheckCounter, out bool problemOccured, out string errorMessage)
		{
			bool anyProblem = false;
			StringBuilder problemReport = new StringBuilder();
			string message;

			foreach(ObservationsMediator.CategoryObservationItem item in categoryObservationItems)
			{
				Observation observation = null;

				// load observation from database
				if(item.Kind == ObservationKind.ChangeObservation)
				{
					ChangeObservation changeObservation;
					ChangeObservationsMediator.ReadResult readResult = ChangeObservationsMediator.LoadChangeObservation(item.Id, out changeObservation, out message);
					observation = changeObservation;
					if(readResult != ChangeObservationsMediator.ReadResult.Ok)
					{
						anyProblem = true;
						problemReport.Append("Der Beobachtungskanal namens \"" + item.Name + "\" konnte nicht ordnugsgem&auml;&szlig; von der Datenbank gelesen werden!<br>");
						// A failed load skips the check and the store for this item.
						continue;
					}
				}
				else
				{
					UserDefinedMessageObservation messageObservation;
					UserDefinedMessageObservationMediator.ReadResult readResult = UserDefinedMessageObservationMediator.LoadUserDefinedMessageObservation(item.Id, out messageObservation, out message);
					observation = messageObservation;
					if(readResult != UserDefinedMessageObservationMediator.ReadResult.Ok)
					{
						anyProblem = true;
						problemReport.Append("Der Beobachtungskanal namens \"" + item.Name + "\" konnte nicht ordnugsgem&auml;&szlig; von der Datenbank gelesen werden!<br>");
						continue;
					}
				}

				// check observation
				CheckResult checkResult = observation.Check(newCheckCounter, out message);
				if(checkResult != CheckResult.Ok)
				{
					anyProblem = true;
					problemReport.Append("Der Beobachtungskanal namens \"" + item.Name + "\" konnte nicht ordnugsgem&auml;&szlig; &uuml;berpr&uuml;ft werden!<br>");
				}
				// store checked observation
				else if(observation is ChangeObservation)
				{
					ChangeObservationsMediator.UpdateResult updateResult = ChangeObservationsMediator.UpdateCheckedChangeObservation((ChangeObservation) observation, out message);
					if(updateResult != ChangeObservationsMediator.UpdateResult.Ok)
					{
						anyProblem = true;
						problemReport.Append("Der Beobachtungskanl namens \"" + item.Name + "\" konnte nicht ordnungsgem&auml;&szlig; in die Datenbank geschrieben werden!<br>");
					}
					else
					{
						// Values are copied only after the store succeeds, so the grid never shows
						// a state that was not saved.
						item.Date = observation.Date;
						item.ChangeState = observation.ChangeState;
					}
				}
				else
				{
					UserDefinedMessageObservationMediator.UpdateResult updateResult = UserDefinedMessageObservationMediator.UpdateCheckedUserDefinedMessageObservation((UserDefinedMessageObservation) observation, out message);
					if(updateResult == UserDefinedMessageObservationMediator.UpdateResult.Ok)
					{
						item.Date = observation.Date;
						item.ChangeState = observation.ChangeState;
					}
					else
					{
						anyProblem = true;
						problemReport.Append("Der Beobachtungskanl namens \"" + item.Name + "\" konnte nicht ordnungsgem&auml;&szlig; in die Datenbank geschrieben werden!<br>");
					}
				}
			}

			// errorMessage is null whenever no problem occurred. Callers test only problemOccured.
			if(anyProblem)
			{
				problemOccured = true;
				errorMessage = problemReport.ToString();
			}
			else
			{
				problemOccured = false;
				errorMessage = null;
			}
		}

		#endregion

		#region Web Form Designer generated code
		/// <summary>
		/// InitializeComponent wires Page_Load before base.OnInit runs.
		/// </summary>
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
