/*
 * Drives the login and user-administration pages over HTTP with WebFormsClient, and for passwords
 * also reads the Users table directly. Each test first calls Hosts, which starts the database and
 * the site once per run, so users made in one test stay for later ones. For that reason every test
 * uses user names of its own.
 */
using System.Configuration;
using System.Data.SqlClient;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Web.Security;
using WebseitenMonitor.DataAccess;
using Xunit;

namespace WebseitenMonitor.Tests
{
	/// <summary>Login and the admin pages, through HTTP against the started site.</summary>
	public class AdminTests
	{
		/// <summary>
		/// Starts the site if it is not running yet and returns a client that has submitted the
		/// login form as Administrator. The tests then expect it to be on the user management page.
		/// </summary>
		static WebFormsClient admin()
		{
			Hosts.StartSite();
			WebFormsClient c = new WebFormsClient();
			c.Login("Administrator", "admin4wsm");
			return c;
		}

		/// <summary>The id of the list entry with this name, or null.</summary>
		static string id(WebFormsClient c, string name)
		{
			// Matches only an option whose whole text is the name, because of the surrounding >
			// and </option>, and returns its value attribute, which is the id the list posts back.
			Match m = Regex.Match(c.Html, "<option[^>]*value=\"(\\d+)\"[^>]*>" + name + "</option>");
			return m.Success ? m.Groups[1].Value : null;
		}

		/// <summary>The entries of the drop-down list with this id.</summary>
		static string list(WebFormsClient c, string listId)
		{
			// The lazy match stops at the first </select> after the list's id. A list that is not
			// on the page gives an empty string, since the group of a failed match is empty.
			return Regex.Match(c.Html, "id=\"" + listId + "\">(.*?)</select>", RegexOptions.Singleline).Groups[1].Value;
		}

		[Fact]
		public void AdminLandsOnUserManagementCannotDeleteLastAdminAndLogsOut()
		{
			WebFormsClient c = admin();
			Assert.EndsWith("/Admin/UserManagement_Main.aspx", c.Url);
			Assert.Contains(">Administrator<", list(c, "AdminList"));
			// With a single administrator, the button for deleting admins is rendered disabled.
			// The next test checks that it is enabled once a second admin exists.
			Assert.Matches("name=\"DeleteAdminButton\"[^>]*disabled", c.Html);

			c.Submit("LogoutButton");
			Assert.EndsWith("/Login.aspx", c.Url);
			c.Get("Admin/UserManagement_Main.aspx");
			// The protected page now redirects to the login page with a ReturnUrl, so the logout
			// took effect.
			Assert.Contains("/Login.aspx?ReturnUrl=", c.Url);
		}

		[Fact]
		public void AdminAddsEditsAndDeletesUsersAndAdmins()
		{
			WebFormsClient c = admin();
			c.Submit("NewUserButton");
			c.Submit("CreateButton", "NameTextBox", "admtEmpty", "PasswdTextBox", "", "PasswdConfirmTextBox", "");
			Assert.Contains("Es muss ein Passwort angegeben werden!", c.Html);
			// The form was rejected, so the client stays on the add-user page. The next submit
			// posts to that same page.
			Assert.EndsWith("/Admin/UserManagement_AddUser.aspx", c.Url);
			c.Submit("CreateButton", "NameTextBox", "admtUser", "PasswdTextBox", "pw1", "PasswdConfirmTextBox", "pw2");
			Assert.Contains("Das eingegebene Passwort stimmt mit dessen Wiederholung nicht überein!", c.Html);
			c.Submit("CreateButton", "NameTextBox", "admtUser", "PasswdTextBox", "pw1", "PasswdConfirmTextBox", "pw1");
			// This button is on the main page, so the valid create before it must have returned
			// there.
			c.Submit("NewAdminButton");
			c.Submit("CreateButton", "NameTextBox", "admtAdmin", "PasswdTextBox", "pw1", "PasswdConfirmTextBox", "pw1");
			Assert.Contains(">admtUser<", list(c, "UserList"));
			Assert.Contains(">admtAdmin<", list(c, "AdminList"));
			Assert.DoesNotMatch("name=\"DeleteAdminButton\"[^>]*disabled", c.Html);

			c.Submit("EditUserButton", "UserList", id(c, "admtUser"));
			Assert.Contains("value=\"admtUser\"", c.Html);
			c.Submit("ChangeButton", "NameTextBox", "admtUserLongName", "PasswdTextBox", "pw3", "PasswdConfirmTextBox", "pw3");
			// "admtUserLongName" has 16 characters, one over the limit. The page must show the
			// validation message instead of a database error.
			Assert.Contains("Der Benutzername darf maximal 15 Zeichen umfassen!", c.Html);
			Assert.DoesNotContain("Problem beim Datenbankzugriff", c.Html);
			c.Submit("ChangeButton", "NameTextBox", "admtUser2", "PasswdTextBox", "pw3", "PasswdConfirmTextBox", "pw3");
			// The rename replaced the entry rather than adding a second one.
			Assert.Null(id(c, "admtUser"));

			WebFormsClient user = new WebFormsClient();
			// A separate client logging in with the new name and password shows that both changes
			// were saved.
			user.Login("admtUser2", "pw3");
			Assert.EndsWith("/User/MainFrameset.aspx", user.Url);

			c.Submit("DeleteUserButton", "UserList", id(c, "admtUser2"));
			c.Submit("DeleteAdminButton", "AdminList", id(c, "admtAdmin"));
			Assert.Null(id(c, "admtUser2"));
			Assert.Null(id(c, "admtAdmin"));
			// admtEmpty was never created, because its form failed on the empty password.
			Assert.Null(id(c, "admtEmpty"));
			Assert.NotNull(id(c, "Administrator"));
		}

		[Fact]
		public void PasswordsAreStoredSaltedAndUnsaltedHashesStillLogIn()
		{
			Hosts.StartSite();
			string msg;
			// Creates users through the data layer directly, without the pages.
			Assert.Equal(UsersMediator.WriteResult.Ok, UsersMediator.CreateNewUser("saltA", "same4pw", "users", out msg));
			Assert.Equal(UsersMediator.WriteResult.Ok, UsersMediator.CreateNewUser("saltB", "same4pw", "users", out msg));
			using (SqlConnection conn = new SqlConnection(ConfigurationManager.AppSettings["DbConnectionString"])) {
				conn.Open();
				SqlCommand cmd = conn.CreateCommand();
				cmd.CommandText = "SELECT PwdHash FROM Users WHERE LoginName = @n";
				cmd.Parameters.AddWithValue("@n", "saltA");
				string a = (string) cmd.ExecuteScalar();
				// The same command is run again with only the parameter value changed.
				cmd.Parameters[0].Value = "saltB";
				string b = (string) cmd.ExecuteScalar();
				cmd.Parameters[0].Value = "Administrator";
				string admin = (string) cmd.ExecuteScalar();
				// The same password stored twice gives different hashes, and neither equals the
				// plain MD5 hash, so a salt is used. The Administrator's hash is not plain MD5
				// either.
				Assert.NotEqual(a, b);
				Assert.NotEqual(FormsAuthentication.HashPasswordForStoringInConfigFile("same4pw", "MD5"), a);
				Assert.NotEqual(FormsAuthentication.HashPasswordForStoringInConfigFile("admin4wsm", "MD5"), admin);
				// a user stored with the earlier unsalted hash
				cmd.CommandText = "INSERT INTO Users (LoginName, PwdHash, Role) VALUES (@n, @h, 'users')";
				cmd.Parameters[0].Value = "md5user";
				// Stores md5user with the plain MD5 hash, the old format that the login must still
				// accept.
				cmd.Parameters.AddWithValue("@h", FormsAuthentication.HashPasswordForStoringInConfigFile("old4pw", "MD5"));
				cmd.ExecuteNonQuery();
			}
			WebFormsClient c = new WebFormsClient();
			c.Login("saltB", "same4pw");
			Assert.EndsWith("/User/MainFrameset.aspx", c.Url);
			c = new WebFormsClient();
			c.Login("md5user", "old4pw");
			Assert.EndsWith("/User/MainFrameset.aspx", c.Url);
			c = new WebFormsClient();
			c.Login("saltB", "other");
			// A wrong password for a salted user is still refused.
			Assert.Contains("Benutzername oder Passwort ung&uuml;ltig!", c.Html);
		}

		[Fact]
		public void LoginPageDeclaresUtf8()
		{
			Hosts.StartSite();
			using (WebResponse r = WebRequest.Create(Hosts.SiteUrl + "/Login.aspx").GetResponse())
				Assert.Equal("text/html; charset=utf-8", r.ContentType);
		}

		[Fact]
		public void LoginGivesMessagesForWrongPasswordAndEmptyFieldsAndLogsThem()
		{
			Hosts.StartSite();
			WebFormsClient c = new WebFormsClient();
			c.Login("Administrator", "wrong");
			Assert.Contains("Benutzername oder Passwort ung&uuml;ltig!", c.Html);
			// The same client reloads the login page for each attempt, so the three messages are
			// checked one after the other.
			c.Login("", "x");
			Assert.Contains("Es wurde kein Benutzername eingegeben!", c.Html);
			c.Login("Administrator", "");
			Assert.Contains("Es wurde kein Passwort eingegeben!", c.Html);

			string config = File.ReadAllText(Path.Combine(Hosts.Work, "WebseitenMonitor/Web.config"));
			// Takes the log file path that the installer code wrote into the copied site's
			// Web.config (see Hosts.StartSite).
			string log = Regex.Match(config, "<param name=\"File\" value=\"([^\"]*)\"").Groups[1].Value;
			Assert.Contains("Authentication was negative for user: \"Administrator\".", File.ReadAllText(log));
		}
	}
}
