/*
 * Shows one user-defined message observation and lets its owner check, edit or delete it.
 * Page_Load finds the observation id in one of two ways. A "show" request parameter is parsed,
 * checked against the current user and stored in the session. Without that parameter, the id comes
 * back from the session. The observation is then loaded and shown in two views: general properties
 * and last result. The session keys CurrentUserDefinedMessageObservationDetailId, UserCheckCounter
 * and ErrorMessage are shared with the button handlers and with ErrorPage.aspx. Each failure
 * stores a German message in ErrorMessage and redirects there.
 */
namespace WebseitenMonitor.User
{
	using System;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	
	using WebseitenMonitor.DomainObjects.Behaviour;
	using WebseitenMonitor.DataAccess;
	using WebseitenMonitor.Security;
	using WebseitenMonitor.Ui;

	/// <summary>
	/// The button handlers read the id from the session and do not parse it again. They rely on
	/// Page_Load, which runs before postback events, having already checked the id and stored it.
	/// </summary>
	public class UserDefinedMessageObservationDetail : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.Label NameLabel;
		protected System.Web.UI.WebControls.Label UrlLabel;
		protected System.Web.UI.WebControls.Label DateLabel;
		protected System.Web.UI.WebControls.Label ChangeStateLabel;
		protected System.Web.UI.WebControls.Button CheckButton;
		protected System.Web.UI.WebControls.Button SettingsButton;
		protected System.Web.UI.WebControls.Button DeleteButton;
		protected System.Web.UI.WebControls.Label ResultStateLabel;
		protected System.Web.UI.WebControls.Label ResultTextLabel;
		protected System.Web.UI.WebControls.Panel ResultTextPanel;


		private void Page_Load(object sender, System.EventArgs e)
		{
			int udmObsId;
			
			#region change/restore Session["CurrentUserDefinedMessageObservationDetailId"]
			if(Request.Params["show"] != null) {
				try {
					// Convert.ToInt32 throws on input such as "abc" or "99999999999". Either case
					// lands in the catch block and goes to the error page.
					udmObsId = Convert.ToInt32(Request.Params["show"]);
				}	catch {
						Session["ErrorMessage"] = "Die Seite wurde ung&uuml;ltig parametrisiert.";
						Response.Redirect("./ErrorPage.aspx");
						return;
					}
				// only an observation in one of the user's own categories is shown
				int ownerId;
				string ownerMessage;
				// Because of the short-circuit ||, ownerId is compared only after the read
				// succeeded. The request is rejected if the read fails or if the owner is a
				// different user.
				if(ObservationsMediator.ReadObservationOwnerId(udmObsId, out ownerId, out ownerMessage) != ObservationsMediator.ReadResult.Ok
					|| ownerId != new UserDataWrapper(this.User.Identity.Name).Userid) {
					Session["ErrorMessage"] = "Es konnte kein Beobachtungskanal identifiziert werden.";
					Response.Redirect("./ErrorPage.aspx");
					return;
				}
				// The id is stored only after the ownership check passed. Later requests without
				// "show" therefore reuse an id this user already proved to own.
				Session["CurrentUserDefinedMessageObservationDetailId"] = udmObsId;
			}
			else {
				// The session value is a boxed int, so the cast unboxes it directly. If no id was
				// ever stored, the request goes to the error page.
				if(Session["CurrentUserDefinedMessageObservationDetailId"] != null) 
					udmObsId = (int)Session["CurrentUserDefinedMessageObservationDetailId"];
				else {
					Session["ErrorMessage"] = "Es konnte kein Beobachtungskanal identifiziert werden.";
					Response.Redirect("./ErrorPage.aspx");
					return;
				}
					
			}
			#endregion
			
			UserDefinedMessageObservation currUdmObs;
			string errorMessage;
			
			// loading currUdmObs for observationDetail from database
			if(UserDefinedMessageObservationMediator.LoadUserDefinedMessageObservation(udmObsId, out currUdmObs, out errorMessage) != UserDefinedMessageObservationMediator.ReadResult.Ok) {
				Session["ErrorMessage"] = "Beim Laden aus der Datenbank ist ein Problem aufgetreten!";
				// Response.Redirect with a single argument ends the request, so the view setup
				// below does not run after a failed load.
				Response.Redirect("./ErrorPage.aspx");
			}
			
			// init the general Properties View
			this.initGeneralPropertiesView(currUdmObs);
			
			// init the detail View - contains last Results
			this.initDetailView(currUdmObs);
		}

		#region init ViewMethods
		/// <summary>
		/// Only the Ok state shows the stored result text, framed by ObservedHtml.Frame. Every
		/// other listed state shows a red message and empties ResultTextLabel. A value not listed
		/// in the switch leaves both labels as they were.
		/// </summary>
		private void initDetailView(UserDefinedMessageObservation udmObs){
			switch(udmObs.ResultState){
				case UserDefinedMessageObservation.ResultStateEnum.Undefined:
					this.ResultStateLabel.Text = "&Uuml;ber diesen Kanal wurde noch keine Beobachtung angesto&szlig;en!";
					this.ResultStateLabel.Style["COLOR"] = "#ff0000";
					this.ResultTextLabel.Text = "";
					break;
				case UserDefinedMessageObservation.ResultStateEnum.Ok:
					this.ResultStateLabel.Text = "Ergebnis wurde erfolgreich bestimmt!";
					this.ResultStateLabel.Style["COLOR"] = "#00aa00";
					this.ResultTextLabel.Text = ObservedHtml.Frame(udmObs.ResultText);
					break;
				case UserDefinedMessageObservation.ResultStateEnum.NoSelectionMatch:
					this.ResultStateLabel.Text = "In der beobachteten Seite konnte keine &Uuml;bereinstimmung mit der definierten Selektion dieses Beobachtungskanals gefunden werden!";
					this.ResultStateLabel.Style["COLOR"] = "#ff0000";
					this.ResultTextLabel.Text = "";
					break;
				case UserDefinedMessageObservation.ResultStateEnum.NoSearchPatternMatch:
					this.ResultStateLabel.Text = "In der beobachteten Seite konnte keine &Uuml;bereinstimmung mit dem definierten Suchmuster dieses Beobachtungskanals gefunden werden!";
					this.ResultStateLabel.Style["COLOR"] = "#ff0000";
					this.ResultTextLabel.Text = "";
					break;
				case UserDefinedMessageObservation.ResultStateEnum.MessageTemplateParamNotFound:
					this.ResultStateLabel.Text = "Es konnte keine passende Abbildung des aus dem Suchmuster resultierenden Ergebnisses auf die Meldungsvorlage gefunden werden!";
					this.ResultStateLabel.Style["COLOR"] = "#ff0000";
					this.ResultTextLabel.Text = "";
					break;
				case UserDefinedMessageObservation.ResultStateEnum.Error:
					this.ResultStateLabel.Text = "W&auml;hrend der &Uuml;berpr&uuml;fung ist ein Fehler aufgetreten - die Seite konnte nicht bezogen werden!";
					this.ResultStateLabel.Style["COLOR"] = "#ff0000";
					this.ResultTextLabel.Text = "";
					break;
			}
		}
		
		/// <summary>
		/// In the Init state no check has run yet, so the date label shows a message instead of a
		/// date. Every other state shows a short date, two spaces and a short time, formatted with
		/// the current culture. A state not listed here shows "-".
		/// </summary>
		private void initGeneralPropertiesView(UserDefinedMessageObservation udmObs){
			this.NameLabel.Text = udmObs.Name;
			this.UrlLabel.Text = udmObs.Url.ToString();
			if(udmObs.ChangeState == ChangeStateEnum.Init){
				this.DateLabel.Text = "&Uuml;ber diesen Kanal wurde noch keine Beobachtung angesto&szlig;en.";
				this.ChangeStateLabel.Text = "Initialisiert";
			}
			else{
				this.DateLabel.Text = udmObs.Date.ToShortDateString() + "  " + udmObs.Date.ToShortTimeString();
				if(udmObs.ChangeState == ChangeStateEnum.Changed)
					this.ChangeStateLabel.Text = "Ver&auml;ndert";
				else if(udmObs.ChangeState == ChangeStateEnum.Unchanged)
					this.ChangeStateLabel.Text = "Unver&auml;ndert";
				else if(udmObs.ChangeState == ChangeStateEnum.Error){
					this.ChangeStateLabel.Text = "&Uuml;berpr&uuml;fungsfehler aufgetreten";
				}
				else if(udmObs.ChangeState == ChangeStateEnum.New)
					this.ChangeStateLabel.Text = "Neu";
				else
					this.ChangeStateLabel.Text = "-";
			}
		}
		#endregion

		#region button clicked events
		/// <summary>
		/// Page_Load has already filled the views with the stored state. This handler loads the
		/// observation again, runs Check and saves the result, then fills the views again with the
		/// checked state.
		/// </summary>
		protected void CheckButtonClicked(object sender, System.EventArgs args)
		{
			int udmObsId = (int)Session["CurrentUserDefinedMessageObservationDetailId"];
			UserDefinedMessageObservation currUdmObs;
			string errorMessage;

			// loading currUdmObs for observationDetail from database
			if(UserDefinedMessageObservationMediator.LoadUserDefinedMessageObservation(udmObsId, out currUdmObs, out errorMessage) == UserDefinedMessageObservationMediator.ReadResult.Ok){
				// calling update to check and update currUdmObs
				int userCheckCounter = (int)Session["UserCheckCounter"] + 1;
				// The counter is incremented before the check, for example from 41 to 42. The new
				// value is passed to Check and is kept only if Check returns Ok.
				if(currUdmObs.Check(userCheckCounter, out errorMessage) == CheckResult.Ok){
					// updating userCheckCounter
					UserDataWrapper userData = new UserDataWrapper(this.User.Identity.Name);
					// The counter is written to the database first. The session copy is updated
					// only after that succeeds, so the session never gets ahead of the stored
					// value.
					if(UsersMediator.UpdateUsersCheckCounter(userData.Userid, userCheckCounter, out errorMessage) != UsersMediator.UpdateResult.Ok){
						Session["ErrorMessage"] = "Beim Aktualisieren der Datenbank ist ein Problem aufgetreten.";
						Response.Redirect("./ErrorPage.aspx");
						return;
					}
					Session["UserCheckCounter"] = userCheckCounter;
					
					// updating Observation/userDefinedMessageObservation in database
					if(UserDefinedMessageObservationMediator.UpdateCheckedUserDefinedMessageObservation(currUdmObs, out errorMessage) == UserDefinedMessageObservationMediator.UpdateResult.Ok){
						//reinitialize the views
						this.initGeneralPropertiesView(currUdmObs);
						// The views are redrawn only after the checked observation has been saved.
						// Any failure before that point goes to the error page instead.
						this.initDetailView(currUdmObs);
					}
					else{
						Session["ErrorMessage"] = "Beim Aktualisieren der Datenbank ist ein Problem aufgetreten.";
						Response.Redirect("./ErrorPage.aspx");
					}
				}
				else {
					Session["ErrorMessage"] = "Beim Beobachten ist ein Problem aufgetreten.";
					Response.Redirect("./ErrorPage.aspx");
				}
			}
			else {
				Session["ErrorMessage"] = "Beim Lesen des Beobachtungskanals aus der Datenbank ist ein Problem aufgetreten.";
				Response.Redirect("./ErrorPage.aspx");
			}
		}
		
		protected void SettingsButtonClicked(object sender, System.EventArgs args)
		{
			// No id is passed along here.
			Response.Redirect("./UserDefinedMessageObservationEditProperties.aspx");
		}

		protected void DeleteButtonClicked(object sender, System.EventArgs args) 
		{
			int udmObsId = (int)Session["CurrentUserDefinedMessageObservationDetailId"];
			string errorMessage;

			// delete the "currUdmObs" (id=udmObsId) from the database
			ObservationsMediator.DeleteResult deleteResult = ObservationsMediator.DeleteObservation(udmObsId, out errorMessage);
			// After a successful delete the session id is removed, so a later visit without "show"
			// goes to the error page instead of showing a deleted observation.
			if(deleteResult == ObservationsMediator.DeleteResult.Ok){
				Session.Remove("CurrentUserDefinedMessageObservationDetailId");
				Response.Redirect("./CategoryContent.aspx");
			}
			else if(deleteResult == ObservationsMediator.DeleteResult.InvalidParams){
				Session["ErrorMessage"] = "Es konnte kein passender zu l&ouml;schender Beobachtungskanal gefunden werden.";
				Response.Redirect("./ErrorPage.aspx");
			}
			else if(deleteResult == ObservationsMediator.DeleteResult.Error){
				Session["ErrorMessage"] = "Beim L&ouml;schen aus der Datenbank ist ein Problem aufgetreten.";
				Response.Redirect("./ErrorPage.aspx");
			}
		}
		#endregion

		#region Web Form Designer generated code
		/// <summary>
		/// Page_Load is attached to Load here, before base.OnInit runs.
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
