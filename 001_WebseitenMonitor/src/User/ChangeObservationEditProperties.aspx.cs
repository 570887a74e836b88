/*
 * Edits the name, URL and check depth of the observation held in Session["ObservedDocumentsTree"].
 * The first request fills the text boxes from that tree. On OK the three server validators must
 * pass; the observation is then reloaded from the database, changed through ChangeProperties and
 * written back only when something changed. A new tree built from it replaces the session entry
 * before the user returns to ChangeObservationDetail.aspx, while errors set
 * Session["ErrorMessage"] and redirect to ErrorPage.aspx.
 */
namespace WebseitenMonitor.User {
	using System;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using WebseitenMonitor.DataAccess;
	using WebseitenMonitor.DomainObjects.Behaviour;
	using WebseitenMonitor.Security;
	using WebseitenMonitor.Ui;
	using WebseitenMonitor.User.Help;
	using log4net;

	/// <summary>
	/// Summary description for ChangeObservationEditProperties.
	/// </summary>
	public class ChangeObservationEditProperties : System.Web.UI.Page {

		/// <summary>
		/// Class-wide logger, used for debug lines when loading or updating fails.
		/// </summary>
		private static readonly ILog log = LogManager.GetLogger(typeof(ChangeObservationEditProperties));

		protected TextBox NameTextBox;
		protected TextBox UrlTextBox;
		protected RequiredFieldValidator NameRequiredFieldValidator;
		protected CustomValidator NameCustomValidator;
		protected RequiredFieldValidator UrlRequiredFieldValidator;
		protected CustomValidator UrlCustomValidator;
		protected RequiredFieldValidator DepthRequiredFieldValidator;
		protected CustomValidator DepthCustomValidator;
		protected Button OkButton;
		protected Button CancelButton;
		protected TextBox DepthTextBox;
		protected Ui.CustomControls.Fold NameHelpFold;
		protected Ui.CustomControls.Fold UrlHelpFold;
		protected Ui.CustomControls.Fold DepthHelpFold;


		/// <summary>
		/// Only the first request fills the boxes. On postback the posted values stay, so a failed
		/// validation keeps the user's input.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e) {
			if ( !IsPostBack ) {
				ObservedDocumentsTree obsTree = (ObservedDocumentsTree)Session["ObservedDocumentsTree"];
				if ( obsTree == null ) {
					Session["ErrorMessage"] = "Es konnte kein aktueller Beobachtungskanal eruiert werden.";
					Response.Redirect("./ErrorPage.aspx");
					return;
				}

				NameTextBox.Text = obsTree.Name;
				UrlTextBox.Text = obsTree.Url.ToString();
				DepthTextBox.Text = obsTree.Depth.ToString();

				// Fold-Initialisierung
				NameHelpFold.AlternateText = HelpTextConstants.NameHelpHtmlText;
				UrlHelpFold.AlternateText = HelpTextConstants.UrlHelpHtmlText;
				DepthHelpFold.AlternateText = HelpTextConstants.DepthHelpHtmlText;
			}
		}

		// vgl. NewCategoryOkClicked
		protected void ValidateName(object source, ServerValidateEventArgs args) {
			// Accepts 1 to 50 characters, each a letter or digit by Char.IsLetterOrDigit (Unicode
			// letters such as umlauts included), '-' or '_'. "my site", for example, fails on the
			// space. The first failing rule sets the validator's message and stops.
			if ( args.Value == null || args.Value.Length <= 0 ) {
				((CustomValidator)source).ErrorMessage = "Es muss ein Name f&uuml;r den Beobachtungskanal eingegeben werden!";
				args.IsValid = false;
				return;
			}
			if ( args.Value.Length > 50 ) {
				((CustomValidator)source).ErrorMessage = "Der Name des Beobachtungskanals darf maximal 50 Zeichen lang sein!";
				args.IsValid = false;
				return;
			}
			foreach ( char c in args.Value ) {
				if ( !(Char.IsLetterOrDigit(c) || (c.Equals('-')) || (c.Equals('_'))) ) {
					((CustomValidator)source).ErrorMessage = "Der Name des Beobachtungskanals darf nur aus Buchstaben, Ziffern, &acute;-&acute; und &acute;_&acute; bestehen!";
					args.IsValid = false;
					return;
				}
			}
		}

		// vgl. StartObservation
		protected void ValidateUrl(object source, ServerValidateEventArgs args) {
			if ( args.Value == null || args.Value.Length <= 0 ) {
				((CustomValidator)source).ErrorMessage = "Es muss eine der Beobachtung zugrunde liegende Url angegeben werden!";
				args.IsValid = false;
				return;
			}
			try {
				// The Uri constructor throws for a string it cannot read as an absolute URI, for
				// example one without a scheme. The created object itself is not kept.
				Uri test = new Uri(args.Value); // Aufruf-Konstrukt zum Feststellen syntaktischer Gültigkeit
			} catch {
				((CustomValidator)source).ErrorMessage = "Die eingegebene Url ist syntaktisch ung&uuml;ltig!";
				args.IsValid = false;
				return;
			}
		}

		// vgl. StartObservation
		protected void ValidateDepth(object source, ServerValidateEventArgs args) {
			if ( args.Value == null || args.Value.Length <= 0 ) {
				((CustomValidator)source).ErrorMessage = "Es muss eine &Uuml;berpr&uuml;fungstiefe eingegeben werden!";
				args.IsValid = false;
				return;
			}
			try {
				// Valid depths are 0 to 3. "5" fails the range check, "abc" throws FormatException
				// and "99999999999" throws OverflowException; both exceptions land in the catch
				// and report that a number is required.
				int depth = Convert.ToInt32(args.Value);
				if ( (depth < 0) || (depth > 3) ) {
					((CustomValidator)source).ErrorMessage = "Die &Uuml;berpr&uuml;fungstiefe muss im Bereich 0 bis 3 liegen!";
					args.IsValid = false;
					return;
				}
			} catch {
				((CustomValidator)source).ErrorMessage = "Die &Uuml;berpr&uuml;fungstiefe muss eine Zahl sein!";
				args.IsValid = false;
				return;
			}
		}


		protected void OkButtonClicked(object sender, System.EventArgs args) {
			// Page.IsValid reflects the validators run on this postback. When any of them failed,
			// the page is shown again with their messages.
			if ( !Page.IsValid ) {
				// redirect aufgrund Casuistik der Validator-Controls überflüssig
				return;
			}
			
			ObservedDocumentsTree obsTree = (ObservedDocumentsTree)Session["ObservedDocumentsTree"];
			if ( obsTree == null ) {
				Session["ErrorMessage"] = "Es konnte kein aktueller Beobachtungskanal eruiert werden.";
				Response.Redirect("./ErrorPage.aspx");
				return;
			}

			ChangeObservation changeObs;
			string message;
			// Loads a fresh copy by the session tree's Id, so the edit is applied to the database
			// state rather than to the session copy.
			switch ( ChangeObservationsMediator.LoadChangeObservation(obsTree.Id, out changeObs, out message) ) {
				case ChangeObservationsMediator.ReadResult.Ok:

					// The Uri and Convert.ToInt32 calls depend on ValidateUrl and ValidateDepth
					// having passed. ChangeProperties returns NoChange, Inconsistence or Change.
					ChangeObservation.ChangePropertiesEnum changePropertiesResult = changeObs.ChangeProperties(NameTextBox.Text, new Uri(UrlTextBox.Text), Convert.ToInt32(DepthTextBox.Text));
					switch ( changePropertiesResult ) {
						
						case ChangeObservation.ChangePropertiesEnum.NoChange:
							// do nothing
							break;

						case ChangeObservation.ChangePropertiesEnum.Inconsistence:
							log.Debug("Problem while changing Properties of ChangeObservation in object-representation.");
							Session["ErrorMessage"] = "Beim Aktualisieren der Eigenschaften des Beobachtungskanals ist ein Problem aufgetreten!";
							Response.Redirect("./ErrorPage.aspx");
							return;
							
						case ChangeObservation.ChangePropertiesEnum.Change:
							// Only Change is written to the database; NoChange falls through to
							// the session update and the redirect.
							switch ( ChangeObservationsMediator.UpdateChangedPropertiesChangeObservation(changeObs, out message) ) {

								case ChangeObservationsMediator.UpdateResult.Ok:
									// do nothing
									break;
						
								default:
									log.Debug("Problem while changing Properties of ChangeObservation in database.");
									Session["ErrorMessage"] = "Beim Aktualisieren der Eigenschaften des Beobachtungskanals in der Datenbank ist ein Problem aufgetreten!";
									Response.Redirect("./ErrorPage.aspx");
									return;
							}
							break;
												
					}
		
					// Session aktualisieren
					Session["ObservedDocumentsTree"] = new ObservedDocumentsTree(changeObs);
					// The session tree is rebuilt from changeObs for NoChange and for a stored
					// Change alike. The detail page then finds the same Id in the session and
					// shows this tree without reloading it.
					Response.Redirect("./ChangeObservationDetail.aspx");
					break;
					
				default:
					log.Debug("Problem while loading ChangeObservation from Database: " + message);
					Session["ErrorMessage"] = "Beim Laden des Beobachtungskanals aus der Datenbank ist ein Problem aufgetreten!";
					Response.Redirect("./ErrorPage.aspx");
					break;
			}
		}


		/// <summary>
		/// Returns to the detail page and leaves the session untouched.
		/// </summary>
		protected void CancelButtonClicked(object sender, System.EventArgs args) {
			Response.Redirect("./ChangeObservationDetail.aspx");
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
