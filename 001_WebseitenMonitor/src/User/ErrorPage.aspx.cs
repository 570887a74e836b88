namespace WebseitenMonitor.User {
	using System;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;

	/// <summary>
	/// Summary description for ErrorPage.
	/// </summary>
	public class ErrorPage : System.Web.UI.Page {

		protected HtmlForm Form1;
		protected Label ErrorMessageLabel;

		private void Page_Load(object sender, System.EventArgs e) {
			// The message stays in the session, so a later visit shows it again. It is rendered
			// unencoded, so its HTML entities display as characters.
			string message = (string)Session["ErrorMessage"];
			if ( message != null )
				ErrorMessageLabel.Text = message;
		}


		#region Web Form Designer generated code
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
