using System;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using WebseitenMonitor.Security;
using WebseitenMonitor.DataAccess;

namespace WebseitenMonitor
{
	/// <summary>
	/// Login form: checks the input, authenticates against the database, stores the user's check
	/// counter in the session and sets the forms cookie before redirecting by role.
	/// </summary>
	public class Login : System.Web.UI.Page {
		private static readonly log4net.ILog log =
			log4net.LogManager.GetLogger(typeof(Login));
		
		protected System.Web.UI.WebControls.TextBox UsernameBox;
		protected System.Web.UI.WebControls.TextBox PasswordBox;
		protected System.Web.UI.WebControls.Button LoginButton;
		protected System.Web.UI.WebControls.Label Output;

		private void Page_Load(object sender, System.EventArgs e) { /* Dont't touch! */ }

		protected void OnLogIn(Object sender, EventArgs e) {
			log.Debug("Login request with username: \"" + UsernameBox.Text + "\".");

			string errorMsg;
			// Empty fields are rejected before any database access.
			if(!validateLoginCredentials(UsernameBox.Text, PasswordBox.Text, out errorMsg)) {
				log.Info("Validation of login credentials failed (Username: " + UsernameBox.Text + ").");
				Output.Text = "Ung&uuml;ltige Eingabe: <br/>" + errorMsg;
				return;
			} // end if

			UserDataWrapper userData;
			AuthenticationResult authenticationResult =
				AuthenticationProvider.authenticate(UsernameBox.Text, PasswordBox.Text, out userData);

			// Once authentication succeeds, session values from an earlier login are dropped
			// before anything new is stored.
			if(authenticationResult == AuthenticationResult.Positive) {
				// Clear all currently present session variables.
				Session.Clear();

				if(userData == null) {
					log.Fatal("Login failed due to internal error. Returned UserDataWrapper-object is null.");
					Output.Text = "Interner Fehler aufgetreten!";
					return;
				} // end if

				int userCheckCounter;
				UsersMediator.ReadResult readResult = UsersMediator.ReadUsersCheckCounter(userData.Userid,
					out userCheckCounter, out errorMsg);

				if(readResult == UsersMediator.ReadResult.Ok)
					// Add to session
					Session["UserCheckCounter"] = userCheckCounter;
				else {
					log.Error("Login failed because read of users CheckCounter failed!");
					Output.Text = "Fehler beim Datenbankzugriff aufgetreten!";
					return;
				} // end if-else
				
				// The auth cookie is set only after this check, so an authenticated user without
				// either role stays logged out, though the session already holds the check
				// counter. The cookie name is the whole core string, and the cookie is not
				// persistent.
				if(!userData.IsUserInRole("users") && !userData.IsUserInRole("admins")) {
					log.Warn("Successfully authenticated user (Username: " + UsernameBox.Text +
						") not in users or admins role. Login denied!");
					Output.Text = "Sie haben keine Loginberechtigung!";
					return;
				} // end if

				// Set authcookie
				FormsAuthentication.SetAuthCookie(userData.CoreString, false);

				// Validate user role to determine right login-destination-page:

				if(userData.IsUserInRole("admins")) { // ADMINS ROLE
					// Admins is tested first, so a user in both roles lands on the admins page.
					// Response.Redirect ends the response, so nothing after it runs.
					log.Info("User (Username: " + UsernameBox.Text +
						", Role: admins) successfully authenticated, logged in and AuthCookie set.");
					Response.Redirect(ConfigurationSettings.AppSettings["LoginRedirectPage_admins"]);
				} else if(userData.IsUserInRole("users")) { // USERS ROLE
					log.Info("User (Username: " + UsernameBox.Text +
						", Role: users) successfully authenticated, logged in and AuthCookie set.");
					Response.Redirect(ConfigurationSettings.AppSettings["LoginRedirectPage_users"]);
				} // end else if
			} // end if
			else if(authenticationResult == AuthenticationResult.Negative) {
				log.Warn("Authentication was negative for user: \"" + UsernameBox.Text + "\".");
				Output.Text = "Benutzername oder Passwort ung&uuml;ltig!";
				return;
			} // end else if

			else {
				log.Error("Authentication failed (error) for user: \"" + UsernameBox.Text + "\".");
				Output.Text = "Technisches Problem während Authentifizierung aufgetreten!";
				return;
			} // end else

		} // end protected method OnLogin-eventhandler

		/// <summary>
		/// Null means the fields did not post. When both fields are empty, the username message
		/// wins.
		/// </summary>
		private bool validateLoginCredentials(string username, string password, out string errorMsg) {
			if(username == null || password == null)
				errorMsg = "Eingabe konnte nicht verarbeitet werden!";
			else if(username.Length == 0)
				errorMsg = "Es wurde kein Benutzername eingegeben!";
			else if(password.Length == 0)
				errorMsg = "Es wurde kein Passwort eingegeben!";
			else {
				errorMsg = "";
				return true;
			} // end else
			return false;
		} // end private method validateLoginCredentials

		override protected void OnInit(EventArgs e) {
			//
			// CODEGEN: Dieser Aufruf ist für den ASP.NET Web Form-Designer erforderlich.
			//
			InitializeComponent();
			base.OnInit(e);
		} // end method onInit
		
		///		Erforderliche Methode für die Designerunterstützung. Der Inhalt der Methode darf nicht 
		///		mit dem Code-Editor geändert werden
		private void InitializeComponent() {
			this.ID = "LoginForm";
			this.Load += new System.EventHandler(this.Page_Load);
		} // end method InitializeComponent
	} // end public class Login
} // end namespace WebseitenMonitor
