using System;
using System.Collections;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using log4net;

using WebseitenMonitor.DomainObjects.Behaviour;

namespace WebseitenMonitor.DataAccess {
	/// <summary>
	/// Vermittler/Mediator zwischen Berechnungsobjekten (Observation) und Datenbank 
	/// </summary>
	public class ObservationsMediator {
		/// <summary>
		/// Typisiertes Ergebnis für Read*-Methode dieser Klasse.
		/// </summary>
		internal enum ReadResult {
			/// <summary>
			/// Erfolg ohne Probleme.
			/// </summary>
			Ok,
			/// <summary>
			/// Ein Fehler ist aufgetreten, da ungültige Parameter übergeben wurden.
			/// </summary>
			InvalidParams,
			/// <summary>
			/// Ein Fehler ist aufgetreten.
			/// </summary>
			Error
		}

		/// <summary>
		/// Typisiertes Ergebnis für Delete*-Methode dieser Klasse.
		/// </summary>
		internal enum DeleteResult {
			/// <summary>
			/// Erfolg ohne Probleme.
			/// </summary>
			Ok,
			/// <summary>
			/// Ein Fehler ist aufgetreten, da ungültige Parameter übergeben wurden.
			/// </summary>
			InvalidParams,
			/// <summary>
			/// Ein Fehler ist aufgetreten.
			/// </summary>
			Error
		}
		
		/// <summary>
		/// Logger Instanz
		/// </summary>
		private static readonly ILog log = LogManager.GetLogger(typeof(ObservationsMediator));
		
		/// <summary>
		/// Prefix vor den Tabellennamen. Zu verwenden, da bei MS SQL Server der Benutzer
		/// standardmässig DBO heisst, und somit die SQL-Anweisungen einfach haben werden.
		/// Allerdings ist es möglich, einen anderen Owner (Prefix) in der Datenbankkonfiguration
		/// festzulegen, sodass die Tabellen dann einen anderen Prefix hätten.
		/// </summary>
		private static readonly string DbTableOwnerPrefix = 
			ConfigurationSettings.AppSettings["DbTableOwnerPrefix"].Trim();

		/// <summary>
		/// Löscht die Beobachtung mit der übergebenen Id aus der Datenbank.
		/// Rollback bei Problem
		/// </summary>
		/// <param name="id"></param>
		/// <param name="errorMsg"></param>
		/// <returns></returns>
		internal static DeleteResult DeleteObservation(int id, out string errorMsg) {
			// Erster Test der Eingabedaten
			if(id < 0) {
				// Id 0 passes this check; only negative ids are rejected before any database
				// access.
				errorMsg = "Es wurde eine ungültige Identifikationsnummer übergeben.";
				return DeleteResult.InvalidParams;
			}
			
			// Read Connection-String
			string cs = ConfigurationSettings.AppSettings["DbConnectionString"];
			                            
			// Database Access
			IDbConnection connection = null;
			// Kept null until BeginTransaction succeeds so the catch block only rolls back a
			// transaction that was actually started.
			IDbTransaction transaction = null;
			try {
				// Open Connection
				connection = new SqlConnection(cs);
				connection.Open();
				
				// Open Transaction
				transaction = connection.BeginTransaction();
				
				// Build and execute SQL Statement
				IDbCommand command = connection.CreateCommand();
				// The owner prefix is concatenated into the SQL text because table names cannot be
				// passed as parameters; only the id goes in as @ID.
				command.CommandText = "DELETE FROM "+DbTableOwnerPrefix+"Observations WHERE Id = @ID";
				command.Parameters.Add(new SqlParameter("@ID", id));
				command.Transaction = transaction;
				
				// Perform SQL-Delete
				int recordsDeleted = command.ExecuteNonQuery();
				
				// Check results of SQL-Delete
				if(recordsDeleted == 0) {
					log.Error("Delete of Observation didn't affect any Row " +
						"[Id: " + id + "]");
					// Zero affected rows means the id did not exist; this is reported as invalid
					// input rather than a database error, and the empty transaction is still
					// rolled back before returning.
					transaction.Rollback();
					errorMsg = "Es wurde eine nicht existente Identifikationsnummer übergeben.";
					return DeleteResult.InvalidParams;
				} else if(recordsDeleted != 1) {
					// Bei einem einzelnen Delete mit PK-Wert in Where wird immer
					// nur  genau eine Zeile gelöscht. Ist das nicht der Fall,
					// so ist was ganz gewaltig falsch.
					// Rollback und Fehler melden.
					log.Error("Delete of Observation didn't affect exactly one row " +
						"[Id: " + id + ", #affected: " + recordsDeleted + "]");
					// More than one deleted row is rolled back so the table is left unchanged and
					// the caller gets Error instead of Ok.
					transaction.Rollback();
					errorMsg = "Es ist eine Datenbankinkonsistenz aufgetreten.";
					return DeleteResult.Error;
				}
				
				// All Data saved to Database--Commit
				transaction.Commit();

				// All OK!
				errorMsg = null;
				return DeleteResult.Ok;
			} catch(Exception ex) {
				// Perform Rollback on error
				if(transaction != null && transaction.Connection != null) transaction.Rollback();
				
				// Warn user
				log.Error("Exception occured writing checked ChangeObservation to database.", ex);
				errorMsg = "Es ist ein Problem beim Datenbankzugriff aufgetreten.";
				return DeleteResult.Error;
			} finally {
				// Cleanup
				try {
					// Closing in finally runs on every return path, including the early returns
					// after a rollback; a failing Close is only logged so it cannot replace the
					// result already chosen.
					if(connection != null) connection.Close();
				} catch(Exception ex) {
					log.Warn("Unable to close connection - exception occured.", ex);
				}
			}
		}

		/// <summary>
		/// Type to hold one result item
		/// </summary>
		public class CategoryObservationItem {
			private int id;
			public int Id {
				get { return id; }
			}

			private ObservationKind kind;
			public ObservationKind Kind {
				get { return kind; }
			}

			private string name;
			public string Name {
				get { return name; }
			}

			private Uri url;
			public Uri Url {
				get { return url; }
			}

			private DateTime date;
			public DateTime Date {
				get { return date; }
				// Date and ChangeState are settable, unlike the other fields, so holders of an
				// item can update its check state after reading.
				set { date = value; }
			}
			
			private ChangeStateEnum changeState;
			public ChangeStateEnum ChangeState {
				get { return changeState; }
				set { changeState = value; }
			}

			public CategoryObservationItem(int id, ObservationKind kind,string name, 
				Uri url, DateTime date, ChangeStateEnum changeState) {
				this.id = id;
				this.kind = kind;
				this.name = name;
				this.url = url;
				this.date = date;
				this.changeState = changeState;
			}
		}

		/// <summary>
		/// Gibt alle Beobachtungen der angegebenen Kategorie in einer ArrayList
		/// zurück
		/// </summary>
		/// <returns>Ergebnis des Lesevorgangs</returns>
		internal static ReadResult ReadCategoryObservationItemListForCategory(int categoryId, 
			out ArrayList observationItemList, out string errorMsg) {
			// Erster Test der Eingabedaten
			if(categoryId < 0) {
				// The out parameters must be assigned on every path; on failure the list is null,
				// not empty, so callers must check the result before using it.
				observationItemList = null;
				errorMsg = "Ungültige Kategorie-Id übergeben.";
				return ReadResult.InvalidParams;
			}

			// Create Result
			ArrayList result = new ArrayList();
			
			// Read Connection-String
			string cs = ConfigurationSettings.AppSettings["DbConnectionString"];
			                            
			// Database Access
			IDbConnection connection = null;
			try {
				// Open Connection
				connection = new SqlConnection(cs);
				connection.Open();
				
				// Build SQL Select Statement
				IDbCommand command = connection.CreateCommand();					
				// Columns are read by name from SELECT *, so the table must keep the columns Id,
				// Kind, Name, Url, Date and ChangeState.
				command.CommandText = "SELECT * FROM "+DbTableOwnerPrefix+"Observations " +
					"WHERE Fk_Categories = @CategoryId";
				command.Parameters.Add(new SqlParameter("@CategoryId", categoryId));

				// Execute Query
				IDataReader reader = command.ExecuteReader();

				// Add Result for each Row
				while(reader.Read()) {
					// Rows with a NULL Date get Observation.InitDateTime, so callers never see
					// DBNull and must compare against that value to detect an observation that was
					// never checked.
					DateTime date = Observation.InitDateTime;
					if(!(reader["Date"] is DBNull)) date = (DateTime)reader["Date"];
					result.Add(new CategoryObservationItem(
						(int)reader["Id"],
						(ObservationKind)reader["Kind"], 
						(string)reader["Name"],
						new Uri((string)reader["Url"]),
						date, 
						(ChangeStateEnum)(int)reader["ChangeState"]));
					
				}
			} catch(Exception ex) {
				// Warn user
				log.Error("Exception occured during read of Observations in Category with Id=" + categoryId, ex);
				observationItemList = null;
				errorMsg = "Problem beim Datenbankzugriff aufgetreten.";
				return ReadResult.Error;
			} finally {
				// Cleanup
				try {
					if(connection != null) connection.Close();
				} catch(Exception ex) {
					log.Warn("Unable to close connection - exception occured.", ex);
				}
			}

			// An existing category with no observations yields Ok with an empty list, and so does
			// a category id that does not exist.
			observationItemList = result;
			errorMsg = null;
			return ReadResult.Ok;
		}

		/// <summary>
		/// Liest die Id des Benutzers, dem die Beobachtung über ihre Kategorie gehört.
		/// </summary>
		/// <returns>Ergebnis des Lesevorgangs; InvalidParams, wenn es die Beobachtung nicht gibt</returns>
		internal static ReadResult ReadObservationOwnerId(int observationId, out int userId, out string errorMsg) {
			userId = -1;
			IDbConnection connection = null;
			try {
				connection = new SqlConnection(ConfigurationSettings.AppSettings["DbConnectionString"]);
				connection.Open();
				IDbCommand command = connection.CreateCommand();
				command.CommandText = "SELECT c.Fk_Users FROM "+DbTableOwnerPrefix+"Observations o, "+DbTableOwnerPrefix+"Categories c " +
					"WHERE o.Id = @ID AND c.Id = o.Fk_Categories";
				command.Parameters.Add(new SqlParameter("@ID", observationId));
				object owner = command.ExecuteScalar();
				if(owner == null) {
					errorMsg = "Es konnte kein Beobachtungskanal identifiziert werden.";
					return ReadResult.InvalidParams;
				}
				userId = (int)owner;
			} catch(Exception ex) {
				log.Error("Exception occured during read of the owner of Observation with Id=" + observationId, ex);
				errorMsg = "Problem beim Datenbankzugriff aufgetreten.";
				return ReadResult.Error;
			} finally {
				try {
					if(connection != null) connection.Close();
				} catch(Exception ex) {
					log.Warn("Unable to close connection - exception occured.", ex);
				}
			}
			errorMsg = null;
			return ReadResult.Ok;
		}
	}
}
