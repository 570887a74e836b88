/*
 * Shows and tests a selection made on the enhanced copy of a page. The first request is the form
 * post from that copy: its "selectionPath" field is shown HTML-encoded and stored in the session.
 * Later postbacks read the path back from the session. The select button builds a
 * UserDefinedMessageObservation from the session's page URL, selection path and stored page
 * source, then shows its position descriptor and result text.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data.SqlClient;
// log4net-Schnittstelle
using log4net;

// Zugehörigkeit:
using WebseitenMonitor.User.Select;
using WebseitenMonitor.DataAccess;




namespace WebseitenMonitor.User.Select {
	public class SelectionResultPage : System.Web.UI.Page {
		protected System.Web.UI.WebControls.Label selectionStringLabel;
		protected System.Web.UI.WebControls.Label serverSelectionStringLabel;
		protected System.Web.UI.WebControls.Button selectButton;
		protected System.Web.UI.WebControls.Label selectionResultLabel;

		private static readonly ILog log = LogManager.GetLogger(typeof(SelectionResultPage));

		private void Page_Load(object sender, EventArgs e) {


			// On the first request the path arrives as a posted form field. On postbacks from this
			// page's own button it is absent from the form, hence the session copy.
			if (! IsPostBack) {


				// get transferred data from calling page
				selectionStringLabel.Text = HttpUtility.HtmlEncode(Request.Form ["selectionPath"]);


				// store transferred data in session
				Session ["SelectionPath"] = Request.Form ["selectionPath"];

			} else {

				// get session data from calling page
				selectionStringLabel.Text = HttpUtility.HtmlEncode((string)Session ["SelectionPath"]);


			}

		}


		protected void selectUserSelectedElements(Object sender, EventArgs e) {
			// the selection applied to the page source it was made on, as the graphical wizard does
			DomainObjects.Behaviour.UserDefinedMessageObservation observation;
			string errorMsg;
			// new Uri requires "SelectedPageURL" in the session as an absolute URI. On any result
			// other than Ok only errorMsg is shown.
			if (DomainObjects.Behaviour.UserDefinedMessageObservation.CreateUserDefinedMessageObservation("Test",
				new Uri((string)Session ["SelectedPageURL"]), 0, null, null, (string)Session ["SelectionPath"],
				(string)Session ["NewObservationHtmlText"], DomainObjects.Behaviour.UserDefinedMessageObservation.ServerSearchDirection.Left,
				out observation, out errorMsg) == DomainObjects.Behaviour.UserDefinedMessageObservation.CreateUserDefinedMessageObservationResult.Ok) {
				serverSelectionStringLabel.Text = observation.SelectedElementsPositionDescriptor;
				// The result text is passed through ObservedHtml.Frame before it is placed in the
				// label.
				selectionResultLabel.Text = WebseitenMonitor.Ui.ObservedHtml.Frame(observation.ResultText);
			} else
				selectionResultLabel.Text = errorMsg;
		}

		protected override void OnInit(EventArgs e) {
			InitializeComponent ();
			base.OnInit (e);
		}

		private void InitializeComponent() {
			this.Load += new System.EventHandler (this.Page_Load);
		}
	}
}
