/*
 * Shows one change observation to its owner. Page_Load takes the observation id from the "show"
 * parameter or from the session, loads the observation into an ObservedDocumentsTree kept in
 * Session["ObservedDocumentsTree"], fills the property labels and the colour legend, then applies
 * any open or close request to the tree. FilterChanged, the delete, settings and check handlers
 * and RenderObservedDocumentsTree all read that session tree, so they rely on Page_Load having
 * stored it first. Checking re-reads the observation, runs it with an incremented per-user check
 * counter, stores both, and replaces the session tree. Failures put a German message in
 * Session["ErrorMessage"] and redirect to ErrorPage.aspx.
 */
namespace WebseitenMonitor.User {
	using System;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using WebseitenMonitor.DataAccess;
	using WebseitenMonitor.DomainObjects;
	using WebseitenMonitor.DomainObjects.Behaviour;
	using WebseitenMonitor.Ui;
	using WebseitenMonitor.Security;
	using log4net;

	/// <summary>
	/// Summary description for ChangeObservationDetail.
	/// </summary>
	public class ChangeObservationDetail : System.Web.UI.Page {

		/// <summary>
		/// Class-wide logger, used here only for a debug line after an observation is loaded.
		/// </summary>
		private static readonly ILog log = LogManager.GetLogger(typeof(ChangeObservationDetail));


		/// <summary>
		/// Filled by initGeneralPropertiesView from the current tree on every request.
		/// </summary>
		protected Label NameLabel;
		protected Label UrlLabel;
		protected Label DateLabel;
		protected Label ChangeStateLabel;
		
		protected Button DeleteButton;
		protected Button SettingsButton;
		protected Button CheckButton;

		/// <summary>
		/// One check box per state bit of DescendentOrSelfChangeStateAggregation; FilterChanged ORs
		/// the checked ones together into the tree's filter pattern.
		/// </summary>
		protected CheckBox UnchangedFilter;
		protected CheckBox ChangedFilter;
		protected CheckBox NewFilter;
		protected CheckBox InvalidMimeTypeFilter;
		protected CheckBox UnretrievableFilter;
		protected CheckBox NotHashableFilter;

		/// <summary>
		/// Coloured by initFilterView with the colour pair that ObservedDocumentsTree defines for
		/// the matching state.
		/// </summary>
		protected Label UnchangedLegendLabel;
		protected Label ChangedLegendLabel;
		protected Label NewLegendLabel;
		protected Label InvalidMimeTypeLegendLabel;
		protected Label UnretrievableLegendLabel;
		protected Label NotHashableLegendLabel;
		protected Label DepthLabel;
		

		private void Page_Load(object sender, System.EventArgs e) {

			// Prioritätsfolge bei unvollständiger Parametrisierung:
			// 1. "show"
			// 2. vorhandenes relevantes Session-Objekt

			int showObsId;
			if ( Request.Params["show"] != null ) {
				try {
					// Convert.ToInt32 throws on text such as "abc" or on a value beyond the Int32
					// range, and both cases end in the catch and on the error page.
					showObsId = Convert.ToInt32(Request.Params["show"]);
				} catch {
					Session["ErrorMessage"] = "Die Seite wurde ung&uuml;ltig parametrisiert.";
					Response.Redirect("./ErrorPage.aspx");
					return;
				}
			} else if ( Session["ObservedDocumentsTree"] != null ) {
				// Without "show", the tree already in the session decides which observation is
				// shown.
				showObsId = ((ObservedDocumentsTree)Session["ObservedDocumentsTree"]).Id;
			} else {
				Session["ErrorMessage"] = "Es konnte kein Beobachtungskanal identifiziert werden.";
				Response.Redirect("./ErrorPage.aspx");
				return;
			}

			// Festlegung der anzuzeigenden Seite

			ObservedDocumentsTree obsTree;
			// The stored tree is reused only when its Id equals the requested id. A first visit,
			// or a "show" for another observation, rebuilds the tree from the database.
			if ( (Session["ObservedDocumentsTree"] == null) || (showObsId != ((ObservedDocumentsTree)Session["ObservedDocumentsTree"]).Id) ) {
				
				ChangeObservation changeObs;
				string message;
				// only an observation in one of the user's own categories is shown
				int ownerId;
				// The || short-circuits, so ownerId is only compared when the read returned Ok. A
				// failed read and a foreign owner lead to the same error message.
				if ( ObservationsMediator.ReadObservationOwnerId(showObsId, out ownerId, out message) != ObservationsMediator.ReadResult.Ok
					|| ownerId != new UserDataWrapper(User.Identity.Name).Userid ) {
					Session["ErrorMessage"] = "Es konnte kein Beobachtungskanal identifiziert werden.";
					Response.Redirect("./ErrorPage.aspx");
					return;
				}
				// Only ReadResult.Ok builds a tree; every other result ends on the error page.
				switch ( ChangeObservationsMediator.LoadChangeObservation(showObsId, out changeObs, out message) ) {

					case ChangeObservationsMediator.ReadResult.Ok:
						obsTree = new ObservedDocumentsTree(changeObs);
						// Later requests, and the event handlers of this request, read the tree
						// back from here.
						Session["ObservedDocumentsTree"] = obsTree;
						log.Debug("obsTree.Id: " + obsTree.Id + "obsTree.ChangeState: " + obsTree.ChangeState + " " + (int)obsTree.ChangeState);
						break;

					default:
						Session["ErrorMessage"] = "Beim Lesen des Beobachtungskanals aus der Datenbank ist ein Problem aufgetreten.";
						Response.Redirect("./ErrorPage.aspx");
						return;

				}

			} else {
				obsTree = (ObservedDocumentsTree)Session["ObservedDocumentsTree"];
			}
			
			// Runs on every request, postbacks included, so the labels show the session tree
			// before any click handler runs. CheckButtonClicked fills them again after it replaces
			// the tree.
			initGeneralPropertiesView(obsTree);
			initFilterView();

			// Behandlung der Open- bzw. Close-Änderungsanforderung

			int documentId;
			// The four requests are independent and are handled in this order, so a URL carrying
			// both "open" and "close" calls OpenDocumentChilds before CloseDocumentChilds. Each
			// try also covers the tree call, so an exception thrown by the tree leads to the error
			// page as well.
			if ( Request.Params["open"] != null ) {
				try {
					documentId = Convert.ToInt32(Request.Params["open"]);
					obsTree.OpenDocumentChilds(documentId);
				} catch {
					Session["ErrorMessage"] = "Die Seite wurde ung&uuml;ltig parametrisiert.";
					Response.Redirect("./ErrorPage.aspx");
					return;
				}
			}
			if ( Request.Params["close"] != null ) {
				try {
					documentId = Convert.ToInt32(Request.Params["close"]);
					obsTree.CloseDocumentChilds(documentId);
				} catch {
					Session["ErrorMessage"] = "Die Seite wurde ung&uuml;ltig parametrisiert.";
					Response.Redirect("./ErrorPage.aspx");
					return;
				}
			}
			// "openrec" and "closerec" call the DescendentsOrSelf methods instead of the Childs
			// methods, with the same conversion and the same error handling.
			if ( Request.Params["openrec"] != null ) {
				try {
					documentId = Convert.ToInt32(Request.Params["openrec"]);
					obsTree.OpenDocumentDescendentsOrSelf(documentId);
				} catch {
					Session["ErrorMessage"] = "Die Seite wurde ung&uuml;ltig parametrisiert.";
					Response.Redirect("./ErrorPage.aspx");
					return;
				}
			}
			if ( Request.Params["closerec"] != null ) {
				try {
					documentId = Convert.ToInt32(Request.Params["closerec"]);
					obsTree.CloseDocumentDescendentsOrSelf(documentId);
				} catch {
					Session["ErrorMessage"] = "Die Seite wurde ung&uuml;ltig parametrisiert.";
					Response.Redirect("./ErrorPage.aspx");
					return;
				}
			}
			
			// Behandlung der Filterwerte nebst View-Initialisierung
			if ( !IsPostBack ) {
				// The check boxes are set from the tree's stored pattern only on first load. On
				// postback they keep their posted state, which FilterChanged then writes back into
				// the tree.
				UnchangedFilter.Checked			= obsTree.ReadFilterPattern(ObservedDocumentsTree.DescendentOrSelfChangeStateAggregation.Unchanged);
				ChangedFilter.Checked			= obsTree.ReadFilterPattern(ObservedDocumentsTree.DescendentOrSelfChangeStateAggregation.Changed);
				NewFilter.Checked				= obsTree.ReadFilterPattern(ObservedDocumentsTree.DescendentOrSelfChangeStateAggregation.New);
				InvalidMimeTypeFilter.Checked	= obsTree.ReadFilterPattern(ObservedDocumentsTree.DescendentOrSelfChangeStateAggregation.InvalidMimeType);
				UnretrievableFilter.Checked		= obsTree.ReadFilterPattern(ObservedDocumentsTree.DescendentOrSelfChangeStateAggregation.Unretrievable);
				NotHashableFilter.Checked		= obsTree.ReadFilterPattern(ObservedDocumentsTree.DescendentOrSelfChangeStateAggregation.NotHashable);
			}
		}

		/// <summary>
		/// With state Init there is no observation date yet, so a fixed text stands in for it. The
		/// other states map to German labels, and any state not listed shows "-". The texts contain
		/// HTML entities, which the labels pass unencoded to the page.
		/// </summary>
		private void initGeneralPropertiesView(ObservedDocumentsTree obs) {
			NameLabel.Text = obs.Name;
			UrlLabel.Text = obs.Url.ToString();
			if ( obs.ChangeState == ChangeStateEnum.Init ) {
				DateLabel.Text = "&Uuml;ber diesen Kanal wurde noch keine Beobachtung angesto&szlig;en.";
				ChangeStateLabel.Text = "Initialisiert";
			} else {
				// Date and time use the short formats of the current culture, separated by two
				// spaces.
				DateLabel.Text = obs.Date.ToShortDateString() + "  " + obs.Date.ToShortTimeString();
				if ( obs.ChangeState == ChangeStateEnum.Changed )
					ChangeStateLabel.Text = "Ver&auml;ndert";
				else if ( obs.ChangeState == ChangeStateEnum.Unchanged )
					ChangeStateLabel.Text = "Unver&auml;ndert";
				else if ( obs.ChangeState == ChangeStateEnum.Error )
					ChangeStateLabel.Text = "&Uuml;berpr&uuml;fungsfehler aufgetreten";
				else if ( obs.ChangeState == ChangeStateEnum.New )
					ChangeStateLabel.Text = "Neu";
				else
					ChangeStateLabel.Text = "-";
			}
			DepthLabel.Text = obs.Depth.ToString();
		}

		/// <summary>
		/// Each of the six legend labels gets, as inline CSS, the foreground and background colour
		/// stored in the static fields of ObservedDocumentsTree for its state.
		/// </summary>
		private void initFilterView() {
			UnchangedLegendLabel.Style.Add("COLOR", ObservedDocumentsTree.unchangedColor);
			UnchangedLegendLabel.Style.Add("BACKGROUND-COLOR", ObservedDocumentsTree.unchangedBackColor);

			ChangedLegendLabel.Style.Add("COLOR", ObservedDocumentsTree.changedColor);
			ChangedLegendLabel.Style.Add("BACKGROUND-COLOR", ObservedDocumentsTree.changedBackColor);

			NewLegendLabel.Style.Add("COLOR", ObservedDocumentsTree.newColor);
			NewLegendLabel.Style.Add("BACKGROUND-COLOR", ObservedDocumentsTree.newBackColor);

			InvalidMimeTypeLegendLabel.Style.Add("COLOR", ObservedDocumentsTree.invalidMimeTypeColor);
			InvalidMimeTypeLegendLabel.Style.Add("BACKGROUND-COLOR", ObservedDocumentsTree.invalidMimeTypeBackColor);

			UnretrievableLegendLabel.Style.Add("COLOR", ObservedDocumentsTree.unretrievableColor);
			UnretrievableLegendLabel.Style.Add("BACKGROUND-COLOR", ObservedDocumentsTree.unretrievableBackColor);

			NotHashableLegendLabel.Style.Add("COLOR", ObservedDocumentsTree.notHashableColor);
			NotHashableLegendLabel.Style.Add("BACKGROUND-COLOR", ObservedDocumentsTree.notHashableBackColor);
		}

		/// <summary>
		/// The mask starts at 0, so with no box checked the pattern is empty. With Changed and New
		/// checked, for example, the pattern becomes Changed | New.
		/// </summary>
		protected void FilterChanged(object sender, System.EventArgs args) {

			// Filterbestimmung anhand der GUI-Zustände
			ObservedDocumentsTree.DescendentOrSelfChangeStateAggregation filter =
				(ObservedDocumentsTree.DescendentOrSelfChangeStateAggregation)0;
			
			if ( UnchangedFilter.Checked )
				filter |= ObservedDocumentsTree.DescendentOrSelfChangeStateAggregation.Unchanged;
			if ( ChangedFilter.Checked )
				filter |= ObservedDocumentsTree.DescendentOrSelfChangeStateAggregation.Changed;
			if ( NewFilter.Checked )
				filter |= ObservedDocumentsTree.DescendentOrSelfChangeStateAggregation.New;
			if ( InvalidMimeTypeFilter.Checked )
				filter |= ObservedDocumentsTree.DescendentOrSelfChangeStateAggregation.InvalidMimeType;
			if ( UnretrievableFilter.Checked )
				filter |= ObservedDocumentsTree.DescendentOrSelfChangeStateAggregation.Unretrievable;
			if ( NotHashableFilter.Checked )
				filter |= ObservedDocumentsTree.DescendentOrSelfChangeStateAggregation.NotHashable;

			// Setzen des neuen Filterwertes
			ObservedDocumentsTree obsTree = (ObservedDocumentsTree)Session["ObservedDocumentsTree"];
			// Changes the tree instance held in the session; the tree is not stored again here.
			obsTree.SetFilterPattern(filter);
		}


		/// <summary>
		/// On Ok the tree is removed from the session before the redirect. A later request to this
		/// page without "show" then ends on the error page instead of showing the deleted
		/// observation. The switch has no default, so any other result leaves the page as it is.
		/// </summary>
		protected void DeleteButtonClicked(object sender, System.EventArgs args) {

			ObservedDocumentsTree obsTree = (ObservedDocumentsTree)Session["ObservedDocumentsTree"];
			
			string message;
			switch ( ObservationsMediator.DeleteObservation(obsTree.Id, out message)) {

				case ObservationsMediator.DeleteResult.Ok:
					Session.Remove("ObservedDocumentsTree");
					Response.Redirect("./CategoryContent.aspx");
					break;

				case ObservationsMediator.DeleteResult.InvalidParams:
					Session["ErrorMessage"] = "Es konnte kein passender zu l&ouml;schender Beobachtungskanal gefunden werden.";
					Response.Redirect("./ErrorPage.aspx");
					break;

				case ObservationsMediator.DeleteResult.Error:
					Session["ErrorMessage"] = "Beim L&ouml;schen aus der Datenbank ist ein Problem aufgetreten.";
					Response.Redirect("./ErrorPage.aspx");
					break;
								
			}
		}


		/// <summary>
		/// The edit page finds the observation through Session["ObservedDocumentsTree"], not
		/// through a parameter.
		/// </summary>
		protected void SettingsButtonClicked(object sender, System.EventArgs args) {
			Response.Redirect("./ChangeObservationEditProperties.aspx");
		}


		/// <summary>
		/// Reloads the observation from the database by the session tree's Id instead of checking
		/// the session copy. The steps are nested so that each runs only when the one before
		/// returned Ok: run the check, store the user's counter, then store the checked
		/// observation.
		/// </summary>
		protected void CheckButtonClicked(object sender, System.EventArgs args) {

			ObservedDocumentsTree obsTree = (ObservedDocumentsTree)Session["ObservedDocumentsTree"];
			ChangeObservation changeObs;
			string message;
			
			switch ( ChangeObservationsMediator.LoadChangeObservation(obsTree.Id, out changeObs, out message) ) {
				case ChangeObservationsMediator.ReadResult.Ok:
					
					// Datenbankzugriff aktualisieren
					int updatedUserCheckCounter = (int)Session["UserCheckCounter"] + 1;
					// Check receives the session counter plus one. With a session value of 4, the
					// check runs with 5, and 5 is what gets stored for the user. The int cast
					// requires Session["UserCheckCounter"] to be set.
					switch ( changeObs.Check(updatedUserCheckCounter, out message) ) {
						case CheckResult.Ok:
							UserDataWrapper user = new UserDataWrapper(User.Identity.Name);

							// The session counter advances only after this database update returns
							// Ok.
							switch ( UsersMediator.UpdateUsersCheckCounter(user.Userid, updatedUserCheckCounter, out message) ) {
								case UsersMediator.UpdateResult.Ok:
									
									// Session aktualisieren
									Session["UserCheckCounter"] = updatedUserCheckCounter;

									switch ( ChangeObservationsMediator.UpdateCheckedChangeObservation(changeObs, out message) ) {
										case ChangeObservationsMediator.UpdateResult.Ok:

											// The fresh tree is built from the observation just
											// checked and stored, not from the session copy.
											ObservedDocumentsTree updatedObsTree = new ObservedDocumentsTree(changeObs);
											
											Session["ObservedDocumentsTree"] = updatedObsTree;
											// Applies the current check-box states to the new
											// tree. The labels are then refreshed, because
											// Page_Load filled them from the old tree.
											FilterChanged(sender, args);
											initGeneralPropertiesView(updatedObsTree);
											break;

										default:
											Session["ErrorMessage"] = "Beim Aktualisieren der Datenbank ist ein Problem aufgetreten.";
											Response.Redirect("./ErrorPage.aspx");
											break;
									}
									break;

								default:
									Session["ErrorMessage"] = "Beim Aktualisieren der Datenbank ist ein Problem aufgetreten.";
									Response.Redirect("./ErrorPage.aspx");
									break;
							}

							break;
		
						default:
							Session["ErrorMessage"] = "Beim Beobachten ist ein Problem aufgetreten.";
							Response.Redirect("./ErrorPage.aspx");
							break;
					}

					break;

				default:
					Session["ErrorMessage"] = "Beim Lesen des Beobachtungskanals aus der Datenbank ist ein Problem aufgetreten.";
					Response.Redirect("./ErrorPage.aspx");
					break;
			}
		}


		/// <summary>
		/// Writes the tree's HTML straight into the response. For an Init tree a notice about the
		/// empty tree is written first, and the tree HTML follows anyway.
		/// </summary>
		protected void RenderObservedDocumentsTree() {
			ObservedDocumentsTree obsTree = (ObservedDocumentsTree)Session["ObservedDocumentsTree"];

			if ( obsTree.ChangeState == ChangeStateEnum.Init )
				Response.Write("Dieser Beobachtungskanal ist neu initialisiert, es wurde noch keine Beobachtung angesto&szlig;en.<br>Der Beobachtungsbaum ist also leer.");

			Response.Write(obsTree.GenerateHtmlRepresentation());
		}


		#region Web Form Designer generated code
		/// <summary>
		/// InitializeComponent attaches Page_Load to the Load event before base.OnInit runs.
		/// </summary>
		override protected void OnInit(EventArgs e) {
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {    
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
