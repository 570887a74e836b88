namespace WebseitenMonitor.User {
	using System;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;

    using log4net;

    using WebseitenMonitor.DomainObjects.Behaviour;
    using WebseitenMonitor.User.Help;
    using WebseitenMonitor.Ui.CustomControls;


	/// <summary>
    ///   Summary description for ObservationCreateWizard_General.
	/// </summary>
	public class ObservationCreateWizard_General : Page {

		#region Injected UI-Controls

		protected TextBox NameTextBox;
		protected TextBox UrlTextBox;
		
		protected RadioButton MsgObsChoosenRadioButton;
		protected RadioButton ChangeObsChoosenRadioButton;
		
		protected Fold NameHelpFold;
		protected Fold UrlHelpFold;
		protected Fold ChooseKindHelpFold;
		
		protected Button CancelButton;
		protected Button ForwardButton;
		
		protected RequiredFieldValidator NameRequiredFieldValidator;
		protected CustomValidator NameCustomValidator;
		protected RequiredFieldValidator UrlRequiredFieldValidator;
		protected CustomValidator UrlCustomValidator;
		#endregion

		#region Page_Load

		/// <summary>
		///   Initialize the page (only at the first call!).
		/// </summary>
		/// <param name="sender">sending object</param>
		/// <param name="e">event parameter</param>
		private void Page_Load(object sender, EventArgs e) {
			if (!Page.IsPostBack) {
				// this is the first call of the page, initialize every display fields

				// default or previous kind
				if (Session["CreateWizard_KindItem"] == null){
					// With no earlier choice the message observation is preselected.
					MsgObsChoosenRadioButton.Checked = true;
					ChangeObsChoosenRadioButton.Checked = false;
				} else {
					MsgObsChoosenRadioButton.Checked = ( (ObservationKind)Session["CreateWizard_KindItem"] == ObservationKind.UserDefinedMessageObservation);
					// The two radio buttons are kept mutually exclusive by setting the second from
					// the first.
					ChangeObsChoosenRadioButton.Checked = ! MsgObsChoosenRadioButton.Checked;
				}

				NameTextBox.Text = (Session["CreateWizard_NameItem"] == null) ? "" : (string)Session["CreateWizard_NameItem"];
				// The url is kept in the session as a Uri, so it is turned back into text for the
				// box; a "CreateWizard_UrlItem" of another type would fail this cast.
				UrlTextBox.Text = (Session["CreateWizard_UrlItem"]== null) ? "" : ((Uri)Session["CreateWizard_UrlItem"]).ToString();

				ChooseKindHelpFold.AlternateText = HelpTextConstants.ChooseKindHelpHtmlText;
				NameHelpFold.AlternateText = HelpTextConstants.NameHelpHtmlText;
				UrlHelpFold.AlternateText = HelpTextConstants.UrlHelpHtmlText;
			}

			return;
		}
		#endregion
		
		#region Validate ...

		/// <summary>
		///   Validate the name.
		///   Note: Make an instance of CustomValidator send it to this method.
		/// </summary>
		/// <param name="source">the sending object</param>
		/// <param name="args">event parameters</param>
		protected void ValidateName(Object source, ServerValidateEventArgs args) {

			// not an empty string ?
			if (args.Value == null || args.Value.Length <= 0) {
				((CustomValidator)source).ErrorMessage = @"Es muss ein Name f&uuml;r den Beobachtungskanal eingegeben werden!";
				args.IsValid = false;

			} else if(args.Value.Length > 50) {        // max length of database field
				((CustomValidator)source).ErrorMessage = @"Der Name des Beobachtungskanals darf maximal 50 Zeichen lang sein!";
				args.IsValid = false;

			} else {
				// only allowed chars (alphanumeric and '-' and '_')
				char character;
				string name = args.Value;
				for (int i = 0; i < name.Length; i++) {
					character = name[i];

					// is valid character ?
					if (!( char.IsLetterOrDigit(character) || (character == '-') || (character == '_') )) {
						((CustomValidator)source).ErrorMessage = @"Der Name des Beobachtungskanals darf nur aus Buchstaben, Ziffern, &acute;-&acute; und &acute;_&acute; bestehen!";
						args.IsValid = false;
						break;
					}
				}
			}

			return;
		}


		/// <summary>
		///   Validate the Url.
		///   Note: Make an instance of CustomValidator send it to this method.
		/// </summary>
		/// <param name="source">the sending object</param>
		/// <param name="args">event parameters</param>
		protected void ValidateUrl(Object source, ServerValidateEventArgs args) {

			// not an empty string ?
			if (args.Value == null || args.Value.Length <= 0) {
				((CustomValidator)source).ErrorMessage = @"Es muss eine der Beobachtung zugrunde liegende Url angegeben werden!";
				args.IsValid = false;

			} else {
				// is it a valid url ?
				try {
					Uri url = new Uri(args.Value);
				} catch {
					((CustomValidator)source).ErrorMessage = @"Die eingegebene Url ist syntaktisch ung&uuml;ltig!";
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
        ///   The Forward button has been clicked.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="args">Additional event arguments.</param>
        protected void ForwardButtonClicked(object sender, EventArgs args) {
			// on page error free ? (all validator must be valid)
			if (Page.IsValid) {
				// save informations, user entered on this page
				Session["CreateWizard_KindItem"] = (MsgObsChoosenRadioButton.Checked ? ObservationKind.UserDefinedMessageObservation : ObservationKind.ChangeObservation);
				Session["CreateWizard_NameItem"] = NameTextBox.Text;
				// Parsing cannot fail here because ValidateUrl already built a Uri from the same
				// text before Page.IsValid became true.
				Session["CreateWizard_UrlItem"] = new Uri(UrlTextBox.Text);

				// go to next wizard page
				if (MsgObsChoosenRadioButton.Checked)
					Response.Redirect("./ObservationCreateWizard_MsgObsGeneral.aspx");
				else
					Response.Redirect("./ObservationCreateWizard_ChangeObsGeneral.aspx");
			}
			return;
		}

		#endregion

		#region Component Designer generierter Code
		
		/// <summary>
		///		Erforderliche Methode für die Designerunterstützung. 
		///     Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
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
