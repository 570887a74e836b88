/*
 * Lets an admin rename an existing account and set a new password. The account is chosen on the
 * main page, which stores its numeric id in "EditUser_Id" (as an int) and its name in
 * "EditUser_Name" before redirecting here. Page_Load sends the browser back when no id is present
 * and fills the form only on the first request. Change validates the input, checks the
 * confirmation and calls UsersMediator.UpdateUser with the session id; on Ok it removes the id and
 * returns to the main page, otherwise it shows the mediator's message. Cancel removes the id as
 * well.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.Security;

using WebseitenMonitor.DataAccess;

namespace WebseitenMonitor.Admin {
	public class UserManagement_EditUser: System.Web.UI.Page {
		protected System.Web.UI.WebControls.Button LogoutButton;
		protected System.Web.UI.WebControls.TextBox NameTextBox;
		protected System.Web.UI.WebControls.TextBox PasswdTextBox;
		protected System.Web.UI.WebControls.TextBox PasswdConfirmTextBox;
		protected System.Web.UI.WebControls.Button ChangeButton;
		protected System.Web.UI.WebControls.Button CancelButton;
		protected System.Web.UI.WebControls.RequiredFieldValidator NameRequiredFieldValidator;
		protected System.Web.UI.WebControls.CustomValidator NameCustomValidator;
		protected System.Web.UI.WebControls.RequiredFieldValidator PasswdRequiredFieldValidator;
		protected System.Web.UI.WebControls.CustomValidator PasswdCustomValidator;
		protected System.Web.UI.WebControls.Label IdLabel;
		protected System.Web.UI.WebControls.Label ErrorLabel;
	
		private void Page_Load(object sender, EventArgs e) {
			// Without a chosen id there is nothing to edit, for example when the page is opened
			// directly.
			if (Session ["EditUser_Id"] == null) {
				Response.Redirect ("./UserManagement_Main.aspx");
				// The return keeps the rest of Page_Load from running after the redirect.
				return;
			}
			// The form is filled only on the first request, so a postback keeps what the admin
			// typed instead of restoring the old name.
			if (!IsPostBack) {
				NameTextBox.Text = (string)Session ["EditUser_Name"];
				// The unboxing cast needs an int in the session, which the main page provides
				// through int.Parse.
				IdLabel.Text = ((int)Session ["EditUser_Id"]).ToString ();
			}
		}

		protected override void OnInit(EventArgs e) {
			InitializeComponent ();
			base.OnInit (e);
		}

		private void InitializeComponent() {
			this.Load += new System.EventHandler (this.Page_Load);
		}
	
		/// <summary>
		/// Names of 1 to 15 characters pass. Each branch sets its own ErrorMessage on the shared
		/// validator.
		/// </summary>
		protected void ValidateName(object source, System.Web.UI.WebControls.ServerValidateEventArgs args) {
			if (args.Value == null || args.Value.Length <= 0) {
				((CustomValidator)source).ErrorMessage = "Es muss ein Benutzername angegeben werden!";
				args.IsValid = false;

			} else if (args.Value.Length > 15) {
				((CustomValidator)source).ErrorMessage = "Der Benutzername darf maximal 15 Zeichen umfassen!";
				args.IsValid = false;
			}
		}

		/// <summary>
		/// Lengths 1 to 20 pass. The hash check below always runs afterwards, so its message
		/// overrides an earlier one when both fail.
		/// </summary>
		protected void ValidatePasswd(object source, System.Web.UI.WebControls.ServerValidateEventArgs args) {
			if (args.Value == null || args.Value.Length <= 0) {
				((CustomValidator)source).ErrorMessage = "Es muss ein Passwort angegeben werden!";
				args.IsValid = false;

			} else if (args.Value.Length > 20) {
				((CustomValidator)source).ErrorMessage = "Das Passwort darf maximal 20 Zeichen umfassen!";
				args.IsValid = false;
			}

			if (FormsAuthentication.HashPasswordForStoringInConfigFile (args.Value, "md5").Length > 50) {
				((CustomValidator)source).ErrorMessage = "Das Passwort hat zu viele Zeichen!";
				args.IsValid = false;

			}
		}
	
		protected void ChangeButtonClicked(Object sender, EventArgs args) {
			if (!Page.IsValid)
				return;

			// An ordinal comparison. A mismatch shows a message and leaves the stored account
			// untouched.
			if (PasswdTextBox.Text != PasswdConfirmTextBox.Text)
				ErrorLabel.Text = "Das eingegebene Passwort stimmt mit dessen Wiederholung nicht überein!";
	
			else {
				string outMessage;
				// The id comes from the session, not from IdLabel, so the update targets the
				// account picked on the main page.
				UsersMediator.UpdateResult updateResult =UsersMediator.UpdateUser ((int)Session ["EditUser_Id"], NameTextBox.Text, PasswdTextBox.Text, out outMessage);
				
				if (updateResult == UsersMediator.UpdateResult.Ok) {
					// The id is cleared only on success, so a failed update can be retried without
					// going back.
					Session.Remove ("EditUser_Id");
					Response.Redirect ("./UserManagement_Main.aspx");
				} else {
					ErrorLabel.Text = outMessage;
				}
			}
		}

		protected void CancelButtonClicked(Object sender, EventArgs args) {
			// The id is removed so a later visit to the edit page without a new choice is sent
			// back to the main page.
			if (Session ["EditUser_Id"] != null)
				Session.Remove ("EditUser_Id");

			Response.Redirect ("./UserManagement_Main.aspx");
		}

		protected void LogoutClicked(Object sender, EventArgs args) {
			// Ends the forms login, discards all session keys including the edit id, and returns
			// to the login page.
			FormsAuthentication.SignOut ();
			Session.Clear ();
			Response.Redirect ("../Login.aspx");
		}
	}
}
