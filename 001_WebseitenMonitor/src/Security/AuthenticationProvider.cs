using System;
using System.Data;
using System.Data.SqlClient;
using System.Configuration;

namespace WebseitenMonitor.Security
{
	/// <summary>
	/// Checks login name and password against the Users table. On success it builds a
	/// UserDataWrapper with the id, the login name and the single stored role.
	/// </summary>
	internal class AuthenticationProvider {
		private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(AuthenticationProvider));
		/// <summary>
		/// Read once when the type is first used, so the key must exist. The prefix goes directly
		/// before the table name, e.g. "dbo." gives "dbo.Users".
		/// </summary>
		private static readonly string DbTableOwnerPrefix =
			ConfigurationSettings.AppSettings["DbTableOwnerPrefix"].Trim();

		internal static AuthenticationResult authenticate(string username, string password, out UserDataWrapper userData) {
			int userId = -1; // == -1 -> not "fetched"
			string role = null;
			string pwdHash = null;

			string connString = ConfigurationSettings.AppSettings["AuthenticationDbConnectionString"];
			IDbConnection conn = null;

			try {
				conn = new SqlConnection(connString);
				conn.Open();
				
				IDbCommand nativeCmd = conn.CreateCommand();
				nativeCmd.CommandText =
					"SELECT * FROM " + DbTableOwnerPrefix + "Users WHERE LoginName = @LoginName";
				IDbDataParameter loginNameParam = nativeCmd.CreateParameter();
				loginNameParam.ParameterName = "@LoginName";
				loginNameParam.Value = (username != null) ? (object) username : DBNull.Value;
				nativeCmd.Parameters.Add(loginNameParam);
				IDataReader reader = nativeCmd.ExecuteReader();
				
				int recordCounter = 0;
				// Reading stops at a second row; only the first row's values are kept.
				while(reader.Read()) {
					recordCounter++;
					if(recordCounter > 1) {
						break;
					} // end if
					
					userId = (int) reader["ID"];
					pwdHash = (string) reader["PwdHash"];
					role = (string) reader["Role"];
				} // end while

				reader.Close(); // Close data-reader
				
				// A duplicate login name is an error, not a match with either row.
				if(recordCounter > 1) { // 1 < recordCounter: username not unique...
					log.Fatal("LoginName: " + username + " not unique in Users-databasetable!");
					userData = null;
					return AuthenticationResult.Error;
				} // end if
				
				// An unknown user gives the same Negative result as a wrong password.
				if(recordCounter == 0) { // 0 == recordCounter: recordCounter did not change (was initialized with 0...)
					userData = null;
					return AuthenticationResult.Negative;
				} // end if
								
				// GenerateCoreString writes any negative id as -1, so such an id could not be
				// carried.
				if(userId < 0 && recordCounter == 1) { // 0 > userId: negative id read from the database
					log.Fatal("LoginName: " + username + " has negative id in Users-databasetable!");
					userData = null;
					return AuthenticationResult.Error;
				} // end if
				
				if(PasswordUtils.VerifyPassword(password, pwdHash)) // Username/pwd ok...
				{
					string[] userRolesArray;
                    if(role != null)
						userRolesArray = new string[]{ role };
					
					else userRolesArray = null; // kein null-handling hier, sondern in UserDataWrapper!
					userData = new UserDataWrapper(
						UserDataWrapper.GenerateCoreString(
							true, userId, username, null, userRolesArray));
					
					return AuthenticationResult.Positive;
				} // end if

				userData = null;
				return AuthenticationResult.Negative;
			} // end try

			catch(Exception e) {
				log.Error("Exception occured during authentication against database", e);
				userData = null;
				return AuthenticationResult.Error;
			} // end catch

			finally {
				// Runs on every return path, including the early ones.
				try {
					if(conn != null) conn.Close();
				} // end try
				catch(Exception e) {
					log.Warn("Unable to close connection - exception occured.", e);
				} // end catch
			} // end finally

		} // end internal method authenticate
	} // end internal class AuthenticationProvider
} // end namespace WebseitenMonitor.Security
