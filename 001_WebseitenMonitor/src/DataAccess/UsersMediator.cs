namespace WebseitenMonitor.DataAccess
{
	using System;
	using System.Collections;
	using System.Configuration;
	using System.Data;
	using System.Data.SqlClient;
	using log4net;
	using WebseitenMonitor.Security;

	/// <summary>
	/// Static helpers for the Users table. Each method opens and closes its own connection and
	/// returns a result enum plus a German message for the user. Database exceptions are logged and
	/// mapped to Error, never rethrown.
	/// </summary>
	public class UsersMediator
	{
		private static readonly ILog log = LogManager.GetLogger(typeof(UsersMediator));

		#region fields

		/// <summary>
		/// Read once when the type loads and prepended unchanged to "Users", so it must carry its
		/// own separator: "dbo." gives "dbo.Users". If the key is missing, Trim throws and the type
		/// fails to initialise.
		/// </summary>
		private static readonly string DbTableOwnerPrefix =
			ConfigurationSettings.AppSettings["DbTableOwnerPrefix"].Trim();

		#endregion fields

		#region methods

		#region write-methods

		internal enum WriteResult
		{
			Ok,
			InvalidParams,
			Error
		} //end enum - WriteResult

		/// <summary>
		/// Creates a new user entry in Users table.
		/// </summary>
		/// <param name="username">Login name of new user. Not case-sensitive.</param>
		/// <param name="passwd">Password of the new user.</param>
		/// <param name="role">Role of the new user.</param>
		/// <param name="errorMsg">Error-Message of reason why to fail, or null</param>
		/// <returns>Result of operation - WriteResult enum</returns>
		internal static WriteResult CreateNewUser(string username, string passwd, string role, out string errorMsg)
		{
			// The password is logged only as "null" or "***", so its value never reaches the log.
			if (username == null || passwd == null || role == null)
			{
				log.Error("Tried to create new user with invalid parameters : (" +
					username + "," + (passwd == null ? "null" : "***") + "," + role + ")");
				errorMsg = "Der Datenbankzugriff wurde ungültig parametrisiert.";
				return WriteResult.InvalidParams;
			} //end if

			//hash password
			string passwdHash = PasswordUtils.GeneratePasswordHashString(passwd);

			// The limit is checked on the hash, not the plain password, and before any connection
			// is opened.
			if (passwdHash.Length > 50)
			{
				log.Error("Tried to create new user with invalid parameters - hash of password is longer than 50 signs!");
				errorMsg = "Der Datenbankzugriff wurde ungültig parametrisiert.";
				return WriteResult.InvalidParams;
			} //end if

			string connectionString =
				ConfigurationSettings.AppSettings["DbConnectionString"];
			IDbConnection connection = null;

			// Any failure in opening or inserting, including a row the database refuses, comes
			// back as Error rather than an exception.
			try
			{
				connection = new SqlConnection(connectionString);
				connection.Open();

				IDbCommand cmd = connection.CreateCommand();
				cmd.CommandText = "INSERT INTO " + DbTableOwnerPrefix +
					"Users (LoginName, PwdHash, Role) VALUES(@LoginName,@PwdHash,@Role);";
				cmd.Parameters.Add(new SqlParameter("@LoginName", username));
				cmd.Parameters.Add(new SqlParameter("@PwdHash", passwdHash));
				cmd.Parameters.Add(new SqlParameter("@Role", role));

				cmd.ExecuteNonQuery();

				errorMsg = null;
				return WriteResult.Ok;
			}
			catch (Exception exc)
			{
				log.Error("Exception occured during writing new User to database", exc);
				errorMsg = "Es ist ein Problem beim Datenbankzugriff aufgetreten.";
				return WriteResult.Error;
			}
			finally
			{
				// A failed Close is only logged, so it cannot replace the result already being
				// returned.
				try
				{
					if (connection != null)
						connection.Close();
				}
				catch (Exception exc)
				{
					log.Warn("Unable to close connection - exception occured.", exc);
				} //end try - catch
			} //end try - catch - finally
		} //end method - CreateNewUser

		internal enum UpdateResult
		{
			Ok,
			InvalidParams,
			Error
		} //end enum - UpdateResult

		/// <summary>
		/// Updates an user (by id) in Users table.
		/// </summary>
		/// <param name="userId">User id of the user to update.</param>
		/// <param name="username">New login name of the user. Not case-sensitive.</param>
		/// <param name="passwd">New password of the user.</param>
		/// <param name="errorMsg">Error-Message of reason why to fail, or null</param>
		/// <returns>Result of operation - UpdateResult enum</returns>
		internal static UpdateResult UpdateUser(int userId, string username, string passwd, out string errorMsg)
		{
			// Role is not part of this update; only the login name and hash change.
			if (username == null || passwd == null)
			{
				log.Error("Tried to update user with invalid parameters: (" +
					userId + "," + username + "," + (passwd == null ? "null" : "***") + ")");
				errorMsg = "Der Datenbankzugriff wurde ungültig parametrisiert.";
				return UpdateResult.InvalidParams;
			} //end if

			//hash password
			string passwdHash = PasswordUtils.GeneratePasswordHashString(passwd);

			if (passwdHash.Length > 50)
			{
				log.Error("Tried to update user with invalid parameters - hash of password is longer than 50 signs!");
				errorMsg = "Der Datenbankzugriff wurde ungültig parametrisiert.";
				return UpdateResult.InvalidParams;
			} //end if

			string connectionString =
				ConfigurationSettings.AppSettings["DbConnectionString"];
			IDbConnection connection = null;

			try
			{
				connection = new SqlConnection(connectionString);
				connection.Open();

				IDbCommand cmd = connection.CreateCommand();
				cmd.CommandText = "UPDATE " + DbTableOwnerPrefix +
					"Users SET LoginName=@LoginName, PwdHash=@PwdHash WHERE Id = @ID";
				cmd.Parameters.Add(new SqlParameter("@LoginName", username));
				cmd.Parameters.Add(new SqlParameter("@PwdHash", passwdHash));
				cmd.Parameters.Add(new SqlParameter("@ID", userId));

				int affectedRows = cmd.ExecuteNonQuery();

				// Zero rows (unknown id) and several rows both map to Error here. DeleteUser
				// instead reports zero rows as InvalidParams.
				if (affectedRows != 1)
				{
					log.Error("Update of Users table for user update didn't affect exactly one row (#affected: " + affectedRows + "].");
					errorMsg = "Es ist eine Datenbankinkonsistenz aufgetreten.";
					return UpdateResult.Error;
				} //end if

				errorMsg = null;
				return UpdateResult.Ok;
			}
			catch (Exception exc)
			{
				log.Error("Exception occured during update of user Users with Id=" + userId, exc);
				errorMsg = "Problem beim Datenbankzugriff aufgetreten.";
				return UpdateResult.Error;
			}
			finally
			{
				try
				{
					if (connection != null)
						connection.Close();
				}
				catch (Exception exc)
				{
					log.Warn("Unable to close connection - exception occured.", exc);
				} //end try - catch
			} //end try - catch - finally
		} //end method - UpdateUser

		internal enum DeleteResult
		{
			Ok,
			InvalidParams,
			Error
		} //end enum - DeleteResult

		/// <summary>
		/// Deletes an user (by id) in Users table.
		/// </summary>
		/// <param name="userId">User id of the user to delete.</param>
		/// <param name="errorMsg">Error-Message of reason why to fail, or null</param>
		/// <returns>Result of operation - DeleteResult enum</returns>
		internal static DeleteResult DeleteUser(int userId, out string errorMsg)
		{
			string connectionString =
				ConfigurationSettings.AppSettings["DbConnectionString"];
			IDbConnection connection = null;

			try
			{
				connection = new SqlConnection(connectionString);
				connection.Open();

				IDbCommand cmd = connection.CreateCommand();
				cmd.CommandText = "DELETE FROM " + DbTableOwnerPrefix +
					"Users WHERE Id = @ID";
				cmd.Parameters.Add(new SqlParameter("@ID", userId));

				int affectedRows = cmd.ExecuteNonQuery();

				// Zero rows means no user has this id. It is reported as InvalidParams so callers
				// can tell it apart from a database fault.
				if (affectedRows == 0)
				{
					log.Error("Delete of user in Users-table didn't affect any Row [Id: " + userId + "]");
					errorMsg = "Der Benutzer konnte nicht korrekt identifiziert werden.";
					return DeleteResult.InvalidParams;
				} //end if

				if (affectedRows != 1)
				{
					log.Error("Delete of user in Users-table didn't affect exactly one row [Id: " +
						userId + ", #affected: " + affectedRows + "]");
					errorMsg = "Es ist eine Datenbankinkonsistenz aufgetreten.";
					return DeleteResult.Error;
				} //end if

				errorMsg = null;
				return DeleteResult.Ok;
			}
			catch (Exception exc)
			{
				log.Error("Exception occured during try to delete user from database.", exc);
				errorMsg = "Es ist ein Problem beim Datenbankzugriff aufgetreten.";
				return DeleteResult.Error;
			}
			finally
			{
				try
				{
					if (connection != null)
						connection.Close();
				}
				catch (Exception exc)
				{
					log.Warn("Unable to close connection - exception occured.", exc);
				} //end try - catch
			} //end try - catch - finally
		} //end method - DeleteUser

		/// <summary>
		/// Stores a new CheckCounter for one user. A missing user or a multi-row match yields
		/// Error.
		/// </summary>
		internal static UpdateResult UpdateUsersCheckCounter(int userId, int newCheckCounter, out string errorMsg)
		{
			// Only negative ids are rejected; 0 is still sent to the database.
			if (userId < 0)
			{
				log.Error("Tried to update Userse CheckCounter with invalid userid of : " + userId);
				errorMsg = "Es wurde eine ungültige Userid übergeben.";
				return UpdateResult.InvalidParams;
			} //end if

			string connectionString =
				ConfigurationSettings.AppSettings["DbConnectionString"];
			IDbConnection connection = null;

			try
			{
				connection = new SqlConnection(connectionString);
				connection.Open();

				IDbCommand cmd = connection.CreateCommand();
				cmd.CommandText = "UPDATE " + DbTableOwnerPrefix +
					"Users SET CheckCounter = @CC WHERE Id = @ID";
				cmd.Parameters.Add(new SqlParameter("@CC", newCheckCounter));
				cmd.Parameters.Add(new SqlParameter("@ID", userId));

				int affectedRows = cmd.ExecuteNonQuery();

				if (affectedRows != 1)
				{
					log.Error("Update of Users table for CheckCounter update didn't affect exactly one row (#affected: " + affectedRows + "].");
					errorMsg = "Es ist eine Datenbankinkonsistenz aufgetreten.";
					return UpdateResult.Error;
				} //end if

				errorMsg = null;
				return UpdateResult.Ok;
			}
			catch (Exception exc)
			{
				log.Error("Exception occured during update of CheckCounter in Users with Id=" + userId, exc);
				errorMsg = "Problem beim Datenbankzugriff aufgetreten.";
				return UpdateResult.Error;
			}
			finally
			{
				try
				{
					if (connection != null)
						connection.Close();
				}
				catch (Exception exc)
				{
					log.Warn("Unable to close connection - exception occured.", exc);
				} //end try - catch
			} //end try - catch - finally
		}

		#endregion write-methods

		#region read-methods

		internal enum ReadResult
		{
			Ok,
			InvalidParams,
			Error
		} //end enum - ReadResult

		/// <summary>
		/// Loads (out of database) all Users which have a role specified
		/// in in parameter (or all that are a <code>null</code>-role (only)
		/// if <code>null</code> is part of the <code>roles</code> array
		/// parameter).
		/// </summary>
		/// <param name="roles">Roles of the users to load.</param>
		/// <param name="users">Hashtable with Id - name key pairs.</param>
		/// <param name="errorMsg">Error-Message of reason why to fail, or null</param>
		/// <returns>Result of operation - ReadResult enum</returns>
		internal static ReadResult LoadUsers(string[] roles, out Hashtable users, out string errorMsg)
		{
			Hashtable foundUsers = new Hashtable();

			string connectionString =
				ConfigurationSettings.AppSettings["DbConnectionString"];
			IDbConnection connection = null;

			try
			{
				connection = new SqlConnection(connectionString);
				connection.Open();
				IDbCommand cmd = connection.CreateCommand();
				cmd.CommandText = "SELECT * FROM " + DbTableOwnerPrefix +
					"Users";

				IDataReader reader = cmd.ExecuteReader();

				while (reader.Read())
				{
					bool match = false;
					// DBNull becomes null through "as", so a null entry in roles matches rows
					// without a role.
					string role = reader["Role"] as string;
					if (roles != null)
					{
						for (int i = 0; i < roles.Length; i++)
						{
							if (roles[i] == null)
							{
								if (role == null)
								{
									match = true;
									break;
								} //end if
							}
							else
							{
								if (roles[i] == role)
								{
									match = true;
									break;
								} //end if
							} //end if - else
						} //end for
					} //end if

					if (match)
						foundUsers.Add((int)reader["ID"], (string)reader["LoginName"]);
				} //end while

				// An empty match is a failure with users null, not Ok with an empty table.
				if (foundUsers.Count <= 0)
				{
					log.Error("No User found during read of Users.");
					users = null;
					errorMsg = "Es konnte kein entsprechender Benutzer gefunden werden.";
					return ReadResult.InvalidParams;
				} //end if

				users = foundUsers;
				errorMsg = null;
				return ReadResult.Ok;
			}
			catch (Exception exc)
			{
				log.Error("Exception occured during read of Users", exc);
				users = null;
				errorMsg = "Problem beim Datenbankzugriff aufgetreten.";
				return ReadResult.Error;
			}
			finally
			{
				try
				{
					if (connection != null)
						connection.Close();
				}
				catch (Exception exc)
				{
					log.Warn("Unable to close connection - exception occured.", exc);
				} //end try - catch
			} //end try - catch - finally
		} //end method - LoadUsers

		/// <summary>
		/// checkCounter is -1 on every path except Ok.
		/// </summary>
		internal static ReadResult ReadUsersCheckCounter(int userId, out int checkCounter, out string errorMsg)
		{
			if (userId < 0)
			{
				log.Error("Tryed to read Users CheckCounter with invalid userid of : " + userId);
				checkCounter = -1;
				errorMsg = "Es wurde eine ungültige Userid übergeben.";
				return ReadResult.InvalidParams;
			} //end if

			string connectionString =
				ConfigurationSettings.AppSettings["DbConnectionString"];
			IDbConnection connection = null;

			try
			{
				connection = new SqlConnection(connectionString);
				connection.Open();

				IDbCommand cmd = connection.CreateCommand();
				cmd.CommandText = "SELECT CheckCounter FROM " + DbTableOwnerPrefix +
					"Users WHERE Id = @ID";
				cmd.Parameters.Add(new SqlParameter("@Id", userId));

				IDataReader reader = cmd.ExecuteReader();

				int cnt = 0;
				checkCounter = -1;
				while (reader.Read())
				{
					// A second row aborts at once, keeping -1 rather than the first row's value.
					if (cnt > 0)
					{
						log.Error("Multiple Users with same userid " + userId + " found during read of CheckCounter. Inconsistence.");
						checkCounter = -1;
						errorMsg = "Es ist eine Datenbankinkonsistenz aufgetreten.";
						return ReadResult.Error;
					} //end if

					checkCounter = (int)reader["CheckCounter"];
					++cnt;
				} //end while

				// Only reachable with cnt 0, so checkCounter is still -1.
				if (cnt != 1)
				{
					log.Error("No User with userid of " + userId + " found during read of CheckCounter.");
					errorMsg = "Es konnte kein entsprechender Benutzer gefunden werden.";
					return ReadResult.InvalidParams;
				} //end if

				errorMsg = null;
				return ReadResult.Ok;
			}
			catch (Exception exc)
			{
				log.Error("Exception occured during read of CheckCounter in Users with Id=" + userId, exc);
				checkCounter = -1;
				errorMsg = "Problem beim Datenbankzugriff aufgetreten.";
				return ReadResult.Error;
			}
			finally
			{
				try
				{
					if (connection != null)
						connection.Close();
				}
				catch (Exception exc)
				{
					log.Warn("Unable to close connection - exception occured.", exc);
				} //end try - catch
			} //end try - catch - finally
		}

		#endregion read-methods

		#endregion methods
	} //end class - UsersMediator
} //end namespace
