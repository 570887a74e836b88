using System;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data.SqlClient;
// log4net-Schnittstelle
using log4net;

// Zugehörigkeit:
using WebseitenMonitor.Event; // Ereignis-Eigenschaften
using WebseitenMonitor.User.Select;
using WebseitenMonitor.Meta;
using WebseitenMonitor.SiteModel;
using WebseitenMonitor.DataAccess;




namespace WebseitenMonitor.User.Select {
	public class SelectionResultPage : System.Web.UI.Page {
		protected System.Web.UI.WebControls.Label selectionStringLabel;
		protected System.Web.UI.WebControls.Label serverSelectionStringLabel;
		protected System.Web.UI.WebControls.Button selectButton;
		protected System.Web.UI.WebControls.Label selectionResultLabel;

		private static readonly ILog log = LogManager.GetLogger(typeof(SelectionResultPage));

		private void Page_Load(object sender, EventArgs e) {


			if (! IsPostBack) {


				// get transferred data from calling page
				selectionStringLabel.Text = Request.Form ["selectionPath"];


				// store transferred data in session
				Session ["SelectionPath"] = Request.Form ["selectionPath"];

			} else {

				// get session data from calling page
				selectionStringLabel.Text = (string)Session ["SelectionPath"];


			}

		}


		protected void selectUserSelectedElements(Object sender, EventArgs e) {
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
