using WebseitenMonitor.Ui;
using WebseitenMonitor.DomainObjects.Behaviour;
using WebseitenMonitor.DataAccess;


namespace WebseitenMonitor.User {

	/// <summary>
	/// Receives the element selection posted by the previous step. It creates and stores a new
	/// observation from values that earlier steps left in the session.
	/// </summary>
	public class UserDefinedObservationSelectTarget : System.Web.UI.Page {

		private void Page_Load(object sender, System.EventArgs e) {

			// Read from the raw form post, not from a server control. A missing field gives null.
			string selectionPath = Request.Form["selectionPath"];
			if (selectionPath == null) {
				// no selection transmitted -> Error page
				Session["ErrorMessage"] = "Es wurde keine Selektion übermittelt!";
				Response.Redirect("./ErrorPage.aspx");
				return;
			}

			// Each missing key sends the user to the error page instead of failing in the casts
			// below.
			if ((Session["NewObservationName"] == null)
				|| (Session["SelectedPageUrl"] == null)
				|| (Session["UserForest"] == null)
				|| (Session["NewObservationHtmlText"] == null)) {
				// session incorrectly parameterized
				Session["ErrorMessage"] = "Die Aktion wurde nicht ausreichend parametrisiert!";
				Response.Redirect("./ErrorPage.aspx");
				return;
			}

			// create-factory call
			WebseitenMonitor.DomainObjects.Behaviour.UserDefinedMessageObservation observation;
			string connectionErrorMessage;
			// Pattern and template are null, so the new observation starts with content search
			// disabled. The selection path, matched against the cached page HTML, defines the
			// watched elements.
			WebseitenMonitor.DomainObjects.Behaviour.UserDefinedMessageObservation.CreateUserDefinedMessageObservationResult createRes
				= WebseitenMonitor.DomainObjects.Behaviour.UserDefinedMessageObservation.CreateUserDefinedMessageObservation(
																(string) Session["NewObservationName"],
																new System.Uri((string) Session["SelectedPageUrl"]),
																(int) Session["UserCheckCounter"],
																null, null, selectionPath, (string) Session["NewObservationHtmlText"],
																WebseitenMonitor.DomainObjects.Behaviour.UserDefinedMessageObservation.ServerSearchDirection.Left,
																out observation,
																out connectionErrorMessage);
			if (createRes == WebseitenMonitor.DomainObjects.Behaviour.UserDefinedMessageObservation.CreateUserDefinedMessageObservationResult.NoMatch) {
				// selection 'noMatch' -> Error page
				Session["ErrorMessage"] = "Die übermittelte Selektion konnte serverseitig nicht erfolgreich abgeglichen werden!";
				Response.Redirect("./ErrorPage.aspx");
				return;
			}
			else if (createRes != WebseitenMonitor.DomainObjects.Behaviour.UserDefinedMessageObservation.CreateUserDefinedMessageObservationResult.Ok) {
				// other creation error (should not occur) -> Error page
				Session["ErrorMessage"] = "Es ist ein Verarbeitungsfehler aufgetreten!";
				Response.Redirect("./ErrorPage.aspx");
				return;
			}

			// create write to database
			CategoryNavigationForest forest = (CategoryNavigationForest) Session["UserForest"];
			// The new observation goes into the category currently selected in the user's forest.
			// It is passed by ref, so the mediator can replace the instance.
			WebseitenMonitor.DataAccess.UserDefinedMessageObservationMediator.WriteResult writeRes =
				WebseitenMonitor.DataAccess.UserDefinedMessageObservationMediator.WriteNewUserDefinedMessageObservation(forest.SelectedCategoryId,
																															ref observation, out connectionErrorMessage);

			// clear caches
			Session.Remove("NewObservationHtmlText");
			// The creation caches are removed whether or not the write succeeded. Repeating this
			// request afterwards fails the session check above.
			Session.Remove("NewObservationName");
			Session.Remove("SelectedPageUrl");

			// test database write result
			if (writeRes != WebseitenMonitor.DataAccess.UserDefinedMessageObservationMediator.WriteResult.Ok) {
				// error writing to database -> Error page
				Session["ErrorMessage"] = "Es ist ein Problem während dem Datenbankzugriff aufgetreten!";
				Response.Redirect("./ErrorPage.aspx");
			}

			// success -> forward to new observation's detail page
			Session["CurrentUserDefinedMessageObservationDetailId"] = observation.Id;
			Response.Redirect("./UserDefinedMessageObservationDetail.aspx");
		}


		#region Web Form Designer generated code
		override protected void OnInit(System.EventArgs e) {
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
		private void InitializeComponent() {
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
