namespace WebseitenMonitor.User {
	using System;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;

    using log4net;

    using WebseitenMonitor.DomainObjects.Behaviour;
    using WebseitenMonitor.DataAccess;
    using WebseitenMonitor.User.Help;
    using WebseitenMonitor.Ui.CustomControls;
    using WebseitenMonitor.Ui;


	/// <summary>
    ///   Summary description for ObservationCreateWizard_ChangeObsGeneral.
    ///   This page handles the second page of the observation creation wizard, which deals with an change observation.
    ///   Only one wizard method exists:
    ///     1) The normal wizard method (only available method for creating change observations)
	/// </summary>
	public class ObservationCreateWizard_ChangeObsGeneral : Page {

		#region Injected UI-Controls

		protected TextBox DepthTextBox;

		protected RequiredFieldValidator DepthRequiredFieldValidator;
		protected CustomValidator DepthCustomValidator;
		
		protected Fold DepthHelpFold;
		
		protected Button CancelButton;
		protected Button BackButton;
		protected Button CreateButton;

		#endregion

		#region Page_Load

        /// <summary>
        ///   Initialize the page (only at the first call!).
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Additional event arguments.</param>
        private void Page_Load(object sender, EventArgs e) {
			if (!Page.IsPostBack) {
				// On a postback the text box keeps what the user typed, so the stored depth is
				// only loaded on the first request; with no stored value the field starts at 0.
				DepthTextBox.Text = Session["CreateWizard_DepthItem"] == null ? "0" : ((int)Session["CreateWizard_DepthItem"]).ToString();

				// The help text is set once; later postbacks keep it through view state of the
				// fold control.
				DepthHelpFold.AlternateText = HelpTextConstants.DepthHelpHtmlText;
			}

			return;
		}
		#endregion
		
		#region Validate ...

		/// <summary>
		///   Validate the depth.
		///   Note: Make an instance of CustomValidator send it to this method.
		/// </summary>
		/// <param name="source">the sending object</param>
		/// <param name="args">event parameters</param>
		protected void ValidateDepth(Object source, ServerValidateEventArgs args) {

			// not an empty string ?
			if (args.Value == null || args.Value.Length <= 0) {
				((CustomValidator)source).ErrorMessage = @"Es muss eine &Uuml;berpr&uuml;fungstiefe eingegeben werden!";
				args.IsValid = false;
			}
			else {
				// is it an number?
				try {
					// Convert.ToInt32 throws on non-numeric text and on values outside the int
					// range, so "abc" and "99999999999" both end in the "must be a number" message
					// below.
					int depth = Convert.ToInt32(args.Value);

					// is it in the range 0..3?
					if (0 > depth || 3 < depth) {
						((CustomValidator)source).ErrorMessage = @"Die &Uuml;berpr&uuml;fungstiefe muss im Bereich 0 bis 3 liegen!";
						// Accepted depths are exactly 0, 1, 2 and 3; for example "4" or "-1" parse
						// but are rejected here.
						args.IsValid = false;
					}
				} 
				catch {
					((CustomValidator)source).ErrorMessage = @"Die &Uuml;berpr&uuml;fungstiefe muss eine Zahl sein!";
					args.IsValid = false;
				}
			}

			return;
		}
		#endregion

		#region Button-Click events

        /// <summary>
        ///   The Cancel button has been clicked.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="args">Additional event arguments.</param>
        protected void CancelButtonClicked(object sender, EventArgs args) {
			// clear the session storage for the wizard dialog
			if (Session["CreateWizard_KindItem"] != null) Session.Remove("CreateWizard_KindItem");
			// Cancel clears every wizard key of both branches, so a later run of the wizard starts
			// from defaults whichever page it was left on.
			if (Session["CreateWizard_NameItem"] != null) Session.Remove("CreateWizard_NameItem");
			if (Session["CreateWizard_UrlItem"] != null) Session.Remove("CreateWizard_UrlItem");

			if (Session["CreateWizard_DepthItem"] != null) Session.Remove("CreateWizard_DepthItem");

			if (Session["CreateWizard_MsgObsGuiCreateMode"] != null) Session.Remove("CreateWizard_MsgObsGuiCreateMode");
			if (Session["CreateWizard_SearchPatternEnableChooseItem"] != null) Session.Remove("CreateWizard_SearchPatternEnableChooseItem");
			if (Session["CreateWizard_SearchPatternItem"] != null) Session.Remove("CreateWizard_SearchPatternItem");
			if (Session["CreateWizard_MessageTemplateItem"] != null) Session.Remove("CreateWizard_MessageTemplateItem");
			if (Session["CreateWizard_SelectedElementsPositionDescriptorItem"] != null) Session.Remove("CreateWizard_SelectedElementsPositionDescriptorItem");

			// go back to the main window
			Response.Redirect("./CategoryContent.aspx");
			return;
		}

        /// <summary>
        ///   The Back button has been clicked.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="args">Additional event arguments.</param>
        protected void BackButtonClicked(object sender, EventArgs args) {
			// save informations, user entered on this page
			int depth = 0;
			try {
				// Back skips validation, so unparsable text is stored as depth 0 rather than
				// blocking the way back; the range is not checked here, so an out-of-range number
				// such as 7 is stored as typed.
				depth = Int32.Parse(DepthTextBox.Text);
			} catch {
				depth = 0;
			}
			// Stored as an int because Page_Load casts the session value with (int) when the user
			// returns.
			Session["CreateWizard_DepthItem"] = depth;

			// go to last wizard page
			Response.Redirect("./ObservationCreateWizard_General.aspx");
			return;
		}

        /// <summary>
        ///   The Create button has been clicked.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="args">Additional event arguments.</param>
        protected void CreateButtonClicked(object sender, EventArgs args) {
			// on page error free ? (all validator must be valid)
			if (Page.IsValid) {
				// store answers of the user in the persistence system

				// 1. get details for the observation 
				string reason;
				// The new observation goes into the category currently selected in this forest;
				// without a "UserForest" entry in the session the next line fails on a null
				// forest.
				CategoryNavigationForest forest = (CategoryNavigationForest)Session["UserForest"];
				int newObservationId;
				
				// 2. persist the new observation
				ChangeObservationsMediator.WriteResult writeResult = ChangeObservationsMediator.WriteNewChangeObservation((string)Session["CreateWizard_NameItem"], (Uri)Session["CreateWizard_UrlItem"], forest.SelectedCategoryId, Convert.ToInt32(DepthTextBox.Text), out newObservationId, out reason);
				if (writeResult == ChangeObservationsMediator.WriteResult.Ok) {
					// endResponse false: the session cleanup below still runs.
					Response.Redirect("./ChangeObservationDetail.aspx?show=" + newObservationId, false);
				} else {
					Session["ErrorMessage"] = @"W&auml;hrend dem Anlegen des neuen Beobachtungskanals ist ein Problem beim Datenbankzugriff aufgetreten!<br>Es wurde kein neuer Beobachtungskanal angelegt.";
					Response.Redirect("./ErrorPage.aspx", false);
				}

				// clear the session storage for the wizard dialog
				if (Session["CreateWizard_KindItem"] != null) Session.Remove("CreateWizard_KindItem");
				if (Session["CreateWizard_NameItem"] != null) Session.Remove("CreateWizard_NameItem");
				if (Session["CreateWizard_UrlItem"] != null) Session.Remove("CreateWizard_UrlItem");

				if (Session["CreateWizard_DepthItem"] != null) Session.Remove("CreateWizard_DepthItem");

				if (Session["CreateWizard_MsgObsGuiCreateMode"] != null) Session.Remove("CreateWizard_MsgObsGuiCreateMode");
				if (Session["CreateWizard_SearchPatternEnableChooseItem"] != null) Session.Remove("CreateWizard_SearchPatternEnableChooseItem");
				if (Session["CreateWizard_SearchPatternItem"] != null) Session.Remove("CreateWizard_SearchPatternItem");
				if (Session["CreateWizard_MessageTemplateItem"] != null) Session.Remove("CreateWizard_MessageTemplateItem");
				if (Session["CreateWizard_SelectedElementsPositionDescriptorItem"] != null) Session.Remove("CreateWizard_SelectedElementsPositionDescriptorItem");
			}

			return;
		}
		#endregion

		#region Component Designer generierter Code
		
		/// <summary>
		///		Erforderliche Methode für die Designerunterstützung. 
		///		Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
		/// </summary>
        /// <param name="e">Additional event arguments.</param>
        protected override void OnInit(EventArgs e) {
			//
			// CODEGEN: Dieser Aufruf ist für den ASP.NET-Web Form-Designer erforderlich.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		///  Erforderliche Methode für die Designerunterstützung.
		///  Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
		/// </summary>
        private void InitializeComponent()
        {
            this.Load += new System.EventHandler(this.Page_Load);
        }
		#endregion
	}
}
