/*
 * Central admin page that shows regular users and admins in two drop-down lists. Each list is
 * loaded with UsersMediator.LoadUsers for a single group name, "users" or "admins", into a
 * Hashtable of id to name. The New buttons store the role in "NewUser_Role" and redirect to the
 * add page. The Edit buttons store the selected id and name in "EditUser_Id" and "EditUser_Name"
 * for the edit page. The Delete buttons call UsersMediator.DeleteUser directly and then reload
 * this page.
 */
using System;
using System.Collections;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using WebseitenMonitor.DataAccess;

namespace WebseitenMonitor.Admin {
	public class UserManagement_Main: System.Web.UI.Page {
		protected System.Web.UI.WebControls.DropDownList UserList;
		protected System.Web.UI.WebControls.Button NewUserButton;
		protected System.Web.UI.WebControls.Button EditUserButton;
		protected System.Web.UI.WebControls.Button LogoutButton;
		protected System.Web.UI.WebControls.DropDownList AdminList;
		protected System.Web.UI.WebControls.Button NewAdminButton;
		protected System.Web.UI.WebControls.Button EditAdminButton;
		protected System.Web.UI.WebControls.Button DeleteAdminButton;
		protected System.Web.UI.WebControls.Button DeleteUserButton;
		protected System.Web.UI.WebControls.Label ErrorLabel;

		private void Page_Load(object sender, EventArgs e) {
			// The lists are bound only on the first request, so a postback keeps the posted
			// selection that the button handlers read.
			if (IsPostBack)
				return;

			Hashtable users;
			string outMessage;

			UsersMediator.ReadResult readResult = UsersMediator.LoadUsers (new string[] { "users" }, out users, out outMessage);

			if (readResult == UsersMediator.ReadResult.Ok) {
				// Binding a Hashtable yields DictionaryEntry items: Key (the id) becomes each
				// item's value and Value (the name) its text. The order follows the hash table,
				// not the names.
				UserList.DataSource = users;
				UserList.DataTextField = "Value";
				UserList.DataValueField = "Key";
				UserList.DataBind ();
			}

			Hashtable admins;
			readResult = UsersMediator.LoadUsers (new string[] { "admins" }, out admins, out outMessage);
			
			if (readResult == UsersMediator.ReadResult.Ok) {
				AdminList.DataSource = admins;
				AdminList.DataTextField = "Value";
				AdminList.DataValueField = "Key";
				AdminList.DataBind ();
			}

			// With one admin or none, deleting admins is switched off. For example, a single entry
			// {1: name} gives Count 1, so the button is disabled and the last admin cannot be
			// removed here.
			if (admins.Count <= 1)
				DeleteAdminButton.Enabled = false;
		}

		protected void NewUserButtonClicked(Object sender, EventArgs args) {
			// The add page passes this role string unchanged to CreateNewUser.
			Session ["NewUser_Role"] = "users";
			Response.Redirect ("./UserManagement_AddUser.aspx");
		}

		protected void EditUserButtonClicked(Object sender, EventArgs args) {
			ErrorLabel.Text = "";

			if (UserList.SelectedItem != null) {
				// The item value is the id as text; int.Parse turns it back into the int the edit
				// page unboxes.
				Session ["EditUser_Id"] = int.Parse(UserList.SelectedItem.Value);
				Session ["EditUser_Name"] = UserList.SelectedItem.Text;

				Response.Redirect ("./UserManagement_EditUser.aspx");

			} else {
				ErrorLabel.Text = "Es wurde kein Element selektiert!";
			}
		}

		protected void DeleteUserButtonClicked(Object sender, EventArgs args) {
			ErrorLabel.Text = "";

			if (UserList.SelectedItem != null) {
				int id = int.Parse(UserList.SelectedItem.Value);
				string outMessage;
				UsersMediator.DeleteResult deleteResult = UsersMediator.DeleteUser (id, out outMessage);

				if (deleteResult == UsersMediator.DeleteResult.Ok) {
					// Redirecting to this page starts a fresh first request, which reloads both
					// lists and recomputes whether the admin delete button is enabled.
					Response.Redirect ("./UserManagement_Main.aspx");
				} else {
					ErrorLabel.Text = outMessage;
				}

			} else {
				ErrorLabel.Text = "Es wurde kein Element selektiert!";
			}
		}

		protected void NewAdminButtonClicked(Object sender, EventArgs args) {
			// Same hand-off as for users, but with role "admins".
			Session ["NewUser_Role"] = "admins";
			Response.Redirect ("./UserManagement_AddUser.aspx");
		}

		protected void EditAdminButtonClicked(Object sender, EventArgs args) {
			ErrorLabel.Text = "";

			if (AdminList.SelectedItem != null) {
				Session ["EditUser_Id"] = int.Parse(AdminList.SelectedItem.Value);
				Session ["EditUser_Name"] = AdminList.SelectedItem.Text;

				Response.Redirect ("./UserManagement_EditUser.aspx");

			} else {
				ErrorLabel.Text = "Es wurde kein Element selektiert!";
			}
		}

		protected void DeleteAdminButtonClicked(Object sender, EventArgs args) {
			ErrorLabel.Text = "";

			if (AdminList.SelectedItem != null) {
				int id = int.Parse(AdminList.SelectedItem.Value);
				string outMessage;
				// Admins are deleted by id through the same mediator call as regular users.
				UsersMediator.DeleteResult deleteResult = UsersMediator.DeleteUser (id, out outMessage);

				if (deleteResult == UsersMediator.DeleteResult.Ok) {
					Response.Redirect ("./UserManagement_Main.aspx");
				} else {
					ErrorLabel.Text = outMessage;
				}

			} else {
				ErrorLabel.Text = "Es wurde kein Element selektiert!";
			}
		}
	
		protected void LogoutClicked(Object sender, EventArgs args) {
			// Ends the forms login and clears all session keys before returning to the login page.
			FormsAuthentication.SignOut ();
			Session.Clear ();
			Response.Redirect ("../Login.aspx");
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
