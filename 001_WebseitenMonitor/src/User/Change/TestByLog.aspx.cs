/*
 * Diagnostic page that builds a ChangeObservation for an entered URL and depth, runs its Check,
 * and on success writes the resulting document tree to the log, showing a confirmation or the
 * check's error message.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using WebseitenMonitor.DataAccess;
using WebseitenMonitor.DomainObjects;

namespace WebseitenMonitor.User.Change {
	public class TestByLog : System.Web.UI.Page {
		protected System.Web.UI.WebControls.Label urlLabel;
		protected System.Web.UI.WebControls.TextBox urlTextBox;
		protected System.Web.UI.WebControls.Label depthLabel;
		protected System.Web.UI.WebControls.TextBox depthTextBox;
		protected System.Web.UI.WebControls.Button logButton;
		protected System.Web.UI.WebControls.Label responseLabel;

		private void Page_Load(object sender, EventArgs e) {
		}
	
		protected void logTree(object sender, EventArgs e) {
			DomainObjects.Behaviour.ChangeObservation observation = new DomainObjects.Behaviour.ChangeObservation(0, "TestByLog",
				new Uri(urlTextBox.Text), Convert.ToInt32(depthTextBox.Text));
			string message;
			// The tree is logged only after Check returns Ok, because RootDocument is taken from
			// the checked observation.
			if (observation.Check(0, out message) == DomainObjects.Behaviour.CheckResult.Ok) {
				observation.logObservedDocumentTree(observation.RootDocument);
				responseLabel.Text = "Der Dokumentenbaum wurde ins Log geschrieben.";
			} else
				responseLabel.Text = "Fehler: " + message;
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
