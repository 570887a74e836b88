using System;
using System.Configuration;
using System.Web;
// log4net-Schnittstelle
using log4net;

namespace WebseitenMonitor.User.Select {
	/// <summary>
	/// Loads the page named in "SelectedPageURL", adds the selection script and form target, and
	/// writes the result straight into the response. Every error is written as a minimal HTML page.
	/// </summary>
	public class EnhanceSelectedPage: System.Web.UI.Page {
		private static readonly ILog log = LogManager.GetLogger(typeof(EnhanceSelectedPage));

		private void Page_Load(object sender, EventArgs e) {

			DomainObjects.DataSource.DataSource ds = new DomainObjects.DataSource.HttpDataSource ();

			# region Laden des Quelleninhaltes, welcher Gegenstand der Auswahl sein soll

			string recentlySelectedPageURL = (string)Session ["SelectedPageURL"];

			// Null and empty both mean no page was chosen.
			if (recentlySelectedPageURL == null || recentlySelectedPageURL.Equals ("")) {
				Response.Output.Write ("<html><head></head><body><p>Es wurde keine Seite ausgewählt.</p></body></html>");
				return;
			}

			string logMessage = "";

			bool sourceSet = ds.SetSourceURL (recentlySelectedPageURL, out logMessage);

			if (sourceSet == false) {
				Response.Output.Write ("<html><head></head><body><p>Es ist ein Fehler aufgetreten: " + logMessage + "</p></body></html>");
				return;
			}

			System.IO.TextReader sourceReader;

			DomainObjects.DataSource.DataSource.GetSourceReaderResult getSourceReaderResult = ds.GetSourceReader (out sourceReader, out logMessage);

			if (getSourceReaderResult != DomainObjects.DataSource.DataSource.GetSourceReaderResult.Ok) {
				Response.Output.Write ("<html><head></head><body><p>Es ist ein Fehler aufgetreten: " + logMessage + "</p></body></html>");
				return;
			}

			// Absolute URI der ausgewählten Quelle (für Link-Generierung)

			Uri absoluteBaseSourceUri = ds.RetrievedSourceURI;

			// Fallback when the data source reports no retrieved URI: links then resolve against
			// the URL as it was entered. A relative or malformed URL throws and is reported.
			if (absoluteBaseSourceUri == null) {
				try {
					absoluteBaseSourceUri = new Uri(recentlySelectedPageURL);
				} catch {
					Response.Output.Write ("<html><head></head><body><p>Es ist ein Fehler aufgetreten: Keine absolute Quell URI oder -URL bestimmbar.</p></body></html>");
					return;
				}
			}
			# endregion




			# region Build abosulute Uri's to scripts and other web application ressources.


			System.Text.StringBuilder enhancedPage = null;
			string absoluteUriToUserSelectionScript = null;
			string absoluteUriToFormTarget = null;
			Uri formTargetUri;

			try {
				absoluteUriToUserSelectionScript = new Uri (
					new Uri (System.Configuration.ConfigurationSettings.AppSettings ["myAppUriAbsolutePathPrefix"]  // z. B. "http://localhost"
						+ Request.ApplicationPath // z. B. "/MyApplicationName"
						+ "/" // Application ressources are assumed to be located directly under MyApplication.
					)
					,
					// name of file relative to the base URI:
					"./User/Select/Script/UserSelectScript.js"
				).AbsoluteUri;

				formTargetUri = new Uri (
					new Uri (System.Configuration.ConfigurationSettings.AppSettings ["myAppUriAbsolutePathPrefix"]  // z. B. "http://localhost"
						+ Request.ApplicationPath // z. B. "/MyApplicationName"
						+ "/" // Application ressources are assumed to be located directly under MyApplication.
					)
					,
					// name of file relative to the base URI: the wizard's target while it makes an observation, else the selection's test page
					Session ["NewObservationName"] != null ? "./User/UserDefinedObservationSelectTarget.aspx" : "./User/Select/SelectionResultPage.aspx"
				);

				absoluteUriToFormTarget = formTargetUri.AbsoluteUri;

			} catch {
				Response.Output.Write ("<html><head></head><body><p>Es ist ein Fehler aufgetreten: Keine absoluten Script-bezogenen URI's bestimmbar.</p></body></html>");
				return;
			}
			# endregion





			// The source is read once. The same text is fed to the enhancer and kept in session.
			string sourceContents = sourceReader.ReadToEnd ();
			sourceReader.Close ();

			// Zuweisung von Auswahl-Funktionalität an Quellenbestandteile

			UserSelection.UserSelectionHtmlPageEnhancer userSelectionHandler = new UserSelection.UserSelectionHtmlPageEnhancer ();

			UserSelection.UserSelectionHtmlPageEnhancer.EnhanceHtmlPageResult enhanceResult = userSelectionHandler.EnhanceHtmlPage ( new System.IO.StringReader(sourceContents), // Text
				absoluteBaseSourceUri, // Teil der Auswahlstring-Mappings
				absoluteUriToUserSelectionScript, // Script Location
				absoluteUriToFormTarget,
    			out enhancedPage,
				out logMessage
			);

			if (enhanceResult != UserSelection.UserSelectionHtmlPageEnhancer.EnhanceHtmlPageResult.Ok) {
				Response.Output.Write ("<html><head></head><body><p>Es ist ein Fehler aufgetreten: " + logMessage + "</p></body></html>");
				return;
			}




			// Ausgabe des "angereicherten" Quelleninhaltes.
			Response.Output.Write (enhancedPage.ToString ());

			// The unmodified source is kept rather than the enhanced page, so a selection path is
			// later applied to the same text it was made on.
			Session ["NewObservationHtmlText"] = // alternativ aus der Datenbank laden
				sourceContents;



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
