using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;


namespace WebseitenMonitor.User.Select {
	/// <summary>
	/// Starting point of the selection flow. It stores the entered URL for EnhanceSelectedPage.
	/// </summary>
	public class SelectPage : System.Web.UI.Page {
		protected System.Web.UI.WebControls.Label urlLabel;
		protected System.Web.UI.WebControls.TextBox urlTextBox;
		protected System.Web.UI.WebControls.Button showButton;
		
		private void Page_Load(object sender, EventArgs e) {
			if (!IsPostBack) {
				urlTextBox.Text = "http://localhost/WSMTestseiten/ssw-pwg.html";
			}
		}


		protected void showSelectionMode(Object sender, EventArgs args) {
			// Bereitstellung der ausgewählten Seitenreferenz
			Session.Add ("SelectedPageURL", urlTextBox.Text);
			// no observation is made from here: a name left by an abandoned wizard must not make it one
			Session.Remove ("NewObservationName");

			// Passing false skips Response.End. No ThreadAbortException is raised, and the session
			// changes above are kept.
			Response.Redirect ("./EnhanceSelectedPage.aspx", false);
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
