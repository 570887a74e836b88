using WebseitenMonitor.DomainObjects.Behaviour;

namespace WebseitenMonitor.User {
	using System;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;

    using log4net;

    using WebseitenMonitor.DataAccess;
    using WebseitenMonitor.User.Help;
    using WebseitenMonitor.Ui.CustomControls; 
    using WebseitenMonitor.Ui;

	/// <summary>
    ///   Summary description for ObservationCreateWizard_MsgObsExpert.
    ///   This page handles the second page of the observation creation wizard, which deals with an UserDefinedMessageObservation.
    ///   The second wizard method is used to specify all details manually.
	/// </summary>
	public class ObservationCreateWizard_MsgObsExpert : Page {

		#region Injected UI-Controls

		protected CheckBox SearchPatternEnabledCheckBox;
		protected TextBox SearchPatternTextBox;
		
		protected RequiredFieldValidator SearchPatternRequiredFieldValidator;
		protected CustomValidator SearchPatternCustomValidator;
		
		protected TextBox MessageTemplateTextBox;
		
		protected RequiredFieldValidator MessageTemplateRequiredFieldValidator;
		protected CustomValidator MessageTemplateCustomValidator;
		
		protected TextBox SelectedElementsPositionDescriptorTextBox;
		
		protected RequiredFieldValidator SelectedElementsPositionDescriptorRequiredFieldValidator;
		protected CustomValidator SelectedElementsPositionDescriptorCustomValidator; 
		
		protected Fold SearchPatternEnableHelpFold;
		protected Fold SearchPatternHelpFold;
		protected Fold MessageTemplateHelpFold;
		protected Fold SelectedElementsPositionDescriptorHelpFold;
		
		protected Button CancelButton;
		protected Button BackButton;
		protected Button CreateButton;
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

				// first time this page is called
				if (Session["CreateWizard_SearchPatternEnableChooseItem"] != null) 
					SearchPatternEnabledCheckBox.Checked = (bool)Session["CreateWizard_SearchPatternEnableChooseItem"];
				else SearchPatternEnabledCheckBox.Checked = true;
				SearchPatternEnableChanged(this, EventArgs.Empty);
				if (Session["CreateWizard_SearchPatternItem"] != null) 
					SearchPatternTextBox.Text = (string)Session["CreateWizard_SearchPatternItem"];
				else SearchPatternTextBox.Text = "";
				if (Session["CreateWizard_MessageTemplateItem"] != null) 
					MessageTemplateTextBox.Text = (string)Session["CreateWizard_MessageTemplateItem"];
				else MessageTemplateTextBox.Text = "";
				if (Session["CreateWizard_SelectedElementsPositionDescriptorItem"] != null)
					SelectedElementsPositionDescriptorTextBox.Text = (string)Session["CreateWizard_SelectedElementsPositionDescriptorItem"];
				else SelectedElementsPositionDescriptorTextBox.Text = "-";

				SearchPatternEnableHelpFold.AlternateText = HelpTextConstants.SearchPatternEnableHelpHtmlText;
				SearchPatternHelpFold.AlternateText = HelpTextConstants.SearchPatternHelpHtmlText;
				MessageTemplateHelpFold.AlternateText = HelpTextConstants.MessageTemplateHelpHtmlText;
				SelectedElementsPositionDescriptorHelpFold.AlternateText = HelpTextConstants.SelectedElementsPositionDescriptorHelpHtmlText;
			}

			return;
		}
		#endregion


		#region Handle search pattern enable check box

        /// <summary>
        ///   The search pattern enable check box has been changed.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="args">Additional event arguments.</param>
        protected void SearchPatternEnableChanged(object sender, EventArgs args) {
			// Turning the search pattern off also disables its validators and the message template
			// ones, so a page with empty pattern and template can still pass Page.IsValid.
			if (SearchPatternEnabledCheckBox.Checked) {
				SearchPatternTextBox.Enabled = true;
				MessageTemplateTextBox.Enabled = true;

				SearchPatternRequiredFieldValidator.Enabled = true;
				MessageTemplateRequiredFieldValidator.Enabled = true;

				SearchPatternCustomValidator.Enabled = true;
				MessageTemplateCustomValidator.Enabled = true;

				SearchPatternHelpFold.Visible = true;
				MessageTemplateHelpFold.Visible = true;
			} else {
				SearchPatternTextBox.Enabled = false;
				MessageTemplateTextBox.Enabled = false;

				SearchPatternRequiredFieldValidator.Enabled = false;
				MessageTemplateRequiredFieldValidator.Enabled = false;

				SearchPatternCustomValidator.Enabled = false;
				MessageTemplateCustomValidator.Enabled = false;

				SearchPatternHelpFold.Visible = false;
				MessageTemplateHelpFold.Visible = false;
			}

			return;
		}
		#endregion


		#region Validate ...

        /// <summary>
        ///   Validate search pattern.
        ///   Note: Make an instance of CustomValidator send it to this method.
        /// </summary>
        /// <param name="source">the sending object</param>
        /// <param name="args">event parameters</param>
        protected void ValidateSearchPattern(Object source, ServerValidateEventArgs args) {
			string message;

			// The rule for a valid pattern lives in UserDefinedMessageObservation and its message
			// is shown unchanged, so the page and the domain object apply the same check.
			if (! UserDefinedMessageObservation.CheckSearchPattern(args.Value, out message)) {
				((CustomValidator)source).ErrorMessage = message;
				args.IsValid = false;
			}
			return;
		}


        /// <summary>
        ///   Validate message template.
        ///   Note: Make an instance of CustomValidator send it to this method.
        /// </summary>
        /// <param name="source">the sending object</param>
        /// <param name="args">event parameters</param>
        protected void ValidateMessageTemplate(Object source, ServerValidateEventArgs args) {
			string message;

			if (! UserDefinedMessageObservation.CheckMessageTemplate(args.Value, out message)) {
				((CustomValidator)source).ErrorMessage = message;
				args.IsValid = false;
			}
			return;
		}


        /// <summary>
        ///   Validate position descriptor.
        ///   Note: Make an instance of CustomValidator send it to this method.
        /// </summary>
        /// <param name="source">the sending object</param>
        /// <param name="args">event parameters</param>
        protected void ValidateSelectedElementsPositionDescriptor(Object source, ServerValidateEventArgs args) {
			string message;

			if (! UserDefinedMessageObservation.CheckSelectedElementsPositionDescriptor(args.Value, out message)) {
				((CustomValidator)source).ErrorMessage = message;
				args.IsValid = false;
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
		///   The Back button has been clicked.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="args">Additional event arguments.</param>
        protected void BackButtonClicked(object sender, EventArgs args) {
			// save informations, user entered on this page
			Session["CreateWizard_SearchPatternEnableChooseItem"] = SearchPatternEnabledCheckBox.Checked;
			Session["CreateWizard_SearchPatternItem"] = SearchPatternTextBox.Text;
			Session["CreateWizard_MessageTemplateItem"] = MessageTemplateTextBox.Text;
			Session["CreateWizard_SelectedElementsPositionDescriptorItem"] = SelectedElementsPositionDescriptorTextBox.Text;

			// go to last wizard page
			Response.Redirect("./ObservationCreateWizard_MsgObsGeneral.aspx");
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
				// details for the observation 
				CategoryNavigationForest forest = (CategoryNavigationForest)Session["UserForest"];
				int newObservationId;
				string reason;

				// persist the data held in the UI fields + session informations
				UserDefinedMessageObservationMediator.WriteResult writeResult = UserDefinedMessageObservationMediator.WriteInitUserDefinedMessageObservation((string)Session["CreateWizard_NameItem"], (Uri)Session["CreateWizard_UrlItem"], forest.SelectedCategoryId, SearchPatternEnabledCheckBox.Checked, SearchPatternTextBox.Text, MessageTemplateTextBox.Text, SelectedElementsPositionDescriptorTextBox.Text, out newObservationId, out reason);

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

				// goto result page
				if (writeResult != UserDefinedMessageObservationMediator.WriteResult.Ok) {
					Session["ErrorMessage"] = @"Es ist ein Problem w&auml;hrend dem Datenbankzugriff aufgetreten!";
					Response.Redirect("./ErrorPage.aspx");
				}
				// The detail page takes the id from the session rather than from the query string,
				// unlike the change observation detail page.
				Session["CurrentUserDefinedMessageObservationDetailId"] = newObservationId;
				Response.Redirect("UserDefinedMessageObservationDetail.aspx");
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
