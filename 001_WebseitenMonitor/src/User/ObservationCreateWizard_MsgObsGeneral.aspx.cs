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
    ///   Summary description for ObservationCreateWizard_MsgObsGeneral.
    ///   This page handles the second page of the observation creation wizard, which deals with an UserDefinedMessageObservation.
	/// </summary>
	public class ObservationCreateWizard_MsgObsGeneral : Page {

		#region Injected UI-Controls

		protected RadioButton MsgGuiDrivenChoosenRadioButton;
		protected RadioButton MsgExpertChoosenRadioButton;
		
		protected Fold GuiDrivenChooseHelpFold;
		protected Fold ExpertModeChooseHelpFold;
		
		protected Button CancelButton;
		protected Button BackButton;
		protected Button ForwardButton;

		#endregion

		#region Page_Load

        /// <summary>
        ///   Initialize the page (only at the first call!).
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Additional event arguments.</param>
        private void Page_Load(object sender, EventArgs e) {
			if (!Page.IsPostBack) {
				// this is the first call of the page, initialize every display fields

				// default or previous choice ?
				if (Session["CreateWizard_MsgObsGuiCreateMode"] != null) {
					MsgGuiDrivenChoosenRadioButton.Checked = (bool)Session["CreateWizard_MsgObsGuiCreateMode"];
					MsgExpertChoosenRadioButton.Checked = !MsgGuiDrivenChoosenRadioButton.Checked;
				} else {
					MsgGuiDrivenChoosenRadioButton.Checked = true;
					MsgExpertChoosenRadioButton.Checked = false;
				}

				GuiDrivenChooseHelpFold.AlternateText = HelpTextConstants.CreateNewUserDefinedMessageObservationGuiChooseHelpHtmlText;
				ExpertModeChooseHelpFold.AlternateText = HelpTextConstants.CreateNewUserDefinedMessageObservationExpertChooseHelpHtmlText;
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
			if (Session["CreateWizard_DepthItem"] != null) Session.Remove("CreateWizard_DepthItem");

			if (Session["CreateWizard_MsgObsGuiCreateMode"] != null) Session.Remove("CreateWizard_MsgObsGuiCreateMode");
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
        ///   The Back button has been clicked.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="args">Additional event arguments.</param>
        protected void BackButtonClicked(object sender, EventArgs args) {
			// save informations, user entered on this page
			Session["CreateWizard_MsgObsGuiCreateMode"] = MsgGuiDrivenChoosenRadioButton.Checked;

			// go to last wizard page
			Response.Redirect("./ObservationCreateWizard_General.aspx");
			return;
		}

		/// <summary>
        ///   The Forward button has been clicked.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="args">Additional event arguments.</param>
        protected void ForwardButtonClicked(object sender, EventArgs args) {
			// save informations, user entered on this page
			if (MsgGuiDrivenChoosenRadioButton.Checked) {
				// The guided mode works from other session keys, so name and url are copied there
				// before the wizard keys are removed.
				Session["NewObservationName"] = (string)Session["CreateWizard_NameItem"];
				// The url is handed over as a string, not as a Uri.
				Session["SelectedPageUrl"] = ((Uri)Session["CreateWizard_UrlItem"]).ToString();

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

				// The guided mode leaves the wizard here; nothing is persisted by this page.
				Response.Redirect("./Select/EnhanceSelectedPage.aspx");
			}
			else {
				// The choice is only stored on the expert path, so Back from the expert page shows
				// expert mode again.
				Session["CreateWizard_MsgObsGuiCreateMode"] = MsgGuiDrivenChoosenRadioButton.Checked;
				Response.Redirect("./ObservationCreateWizard_MsgObsExpert.aspx");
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
