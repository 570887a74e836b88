namespace WebseitenMonitor.User {
	using System;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.Security;
	using WebseitenMonitor.Security;

	/// <summary>
	/// Summary description for Header.
	/// </summary>
	public class Header : System.Web.UI.Page {

		protected Button LogoutButton;
		
		protected Label UserNameLabel;

		protected bool LogOutClicked;

		
		private void Page_Load(object sender, System.EventArgs e) {		
			// Reset on every load. Postback events run after Load, so it is true only on the
			// request whose click ran OnLogOut.
			LogOutClicked = false;
			UserNameLabel.Text = GetUserName();
		}



		protected void OnLogOut(object sender, System.EventArgs args) {
			// Signing out removes the authentication ticket. Clearing the session drops cached
			// trees and counters of the user.
			FormsAuthentication.SignOut();
			Session.Clear();
			LogOutClicked = true;
		}



		protected string GetUserName() {
			UserDataWrapper user = new UserDataWrapper(User.Identity.Name);

			return user.Loginname;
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
