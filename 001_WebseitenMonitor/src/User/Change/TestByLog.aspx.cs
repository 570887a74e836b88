using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using WebseitenMonitor.DataAccess;
using WebseitenMonitor.DataManipulation.VersionControl;
using WebseitenMonitor.DomainObjects;
using WebseitenMonitor.Event;
using WebseitenMonitor.Log;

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
