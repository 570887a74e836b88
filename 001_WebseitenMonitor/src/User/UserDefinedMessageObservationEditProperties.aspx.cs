// included for intellisense
using System;
using System.Web.UI;


namespace WebseitenMonitor.User {

	/// <summary>
	/// Edit form for an existing observation. On the first request it loads the observation whose
	/// id is stored in session and fills the form. Server-side validators check each field. OK
	/// reloads the observation, applies the edits and writes them only when the domain object
	/// reports them as applied. Preview fetches the page using the unsaved form values and saves
	/// nothing.
	/// </summary>
	public class UserDefinedMessageObservationEditProperties : System.Web.UI.Page {
		private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(UserDefinedMessageObservationEditProperties));


		protected System.Web.UI.WebControls.TextBox NameTextBox;
		protected System.Web.UI.WebControls.RequiredFieldValidator NameRequiredFieldValidator;
		protected System.Web.UI.WebControls.CustomValidator NameCustomValidator;
		protected System.Web.UI.WebControls.TextBox UrlTextBox;
		protected System.Web.UI.WebControls.RequiredFieldValidator UrlRequiredFieldValidator;
		protected System.Web.UI.WebControls.CustomValidator UrlCustomValidator;
		/// <summary>
		/// Controls whether the search-pattern and message-template inputs, their validators and
		/// their help folds are active; both Page_Load and SearchPatternEnableChanged keep these
		/// three groups in step with it.
		/// </summary>
		protected System.Web.UI.WebControls.CheckBox SearchPatternEnabledCheckBox;
		protected System.Web.UI.WebControls.TextBox SearchPatternTextBox;
		protected System.Web.UI.WebControls.CustomValidator SearchPatternCustomValidator;
		protected System.Web.UI.WebControls.TextBox MessageTemplateTextBox;
		protected System.Web.UI.WebControls.CustomValidator MessageTemplateCustomValidator;
		protected System.Web.UI.WebControls.TextBox SelectedElementsPositionDescriptorTextBox;
		protected System.Web.UI.WebControls.CustomValidator SelectedElementsPositionDescriptorCustomValidator;
		protected System.Web.UI.WebControls.Button OkButton;
		protected System.Web.UI.WebControls.RequiredFieldValidator SearchPatternRequiredFieldValidator;
		protected System.Web.UI.WebControls.RequiredFieldValidator MessageTemplateRequiredFieldValidator;
		protected System.Web.UI.WebControls.RequiredFieldValidator SelectedElementsPositionDescriptorRequiredFieldValidator;
		protected System.Web.UI.WebControls.Button CancelButton;
		protected WebseitenMonitor.Ui.CustomControls.Fold NameHelpFold;
		protected WebseitenMonitor.Ui.CustomControls.Fold UrlHelpFold;
		protected WebseitenMonitor.Ui.CustomControls.Fold SearchPatternEnableHelpFold;
		protected WebseitenMonitor.Ui.CustomControls.Fold SearchPatternHelpFold;
		protected WebseitenMonitor.Ui.CustomControls.Fold MessageTemplateHelpFold;
		/// <summary>
		/// Preview controls stay hidden until PreviewButtonClicked produces a result; the two radio
		/// buttons choose between the rendered HTML label and the raw text box.
		/// </summary>
		protected System.Web.UI.WebControls.Button PreviewButton;
		protected System.Web.UI.WebControls.Label PreviewHeaderLabel;
		protected System.Web.UI.WebControls.RadioButton HtmlPreviewRadioButton;
		protected System.Web.UI.WebControls.RadioButton TextPreviewRadioButton;
		protected System.Web.UI.WebControls.Label PreviewErrorLabel;
		protected System.Web.UI.WebControls.Label PreviewHtmlLabel;
		protected System.Web.UI.WebControls.TextBox PreviewTextTextBox;
		protected WebseitenMonitor.Ui.CustomControls.Fold SelectedElementsPositionDescriptorHelpFold;

		/// <summary>
		/// Fills the form only on the initial GET. On postbacks the controls keep the user's edits
		/// through view state, and refilling them from the database would overwrite those edits.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e) {

			// The id must already be in session, because casting a missing entry to int throws
			// before any read is attempted.
			if (!IsPostBack) {
				// get requested observation's data
				int observationId = (int) Session["CurrentUserDefinedMessageObservationDetailId"];
				WebseitenMonitor.DomainObjects.Behaviour.UserDefinedMessageObservation observation;
				string connectionErrorMessage;
				WebseitenMonitor.DataAccess.UserDefinedMessageObservationMediator.ReadResult readRes
					= WebseitenMonitor.DataAccess.UserDefinedMessageObservationMediator.LoadUserDefinedMessageObservation(observationId, out observation, out connectionErrorMessage);

				// Any read result other than Ok leaves the form unfilled and sends the user to the
				// error page.
				if (readRes == WebseitenMonitor.DataAccess.UserDefinedMessageObservationMediator.ReadResult.Ok) {

					// populate form fields
					NameTextBox.Text = observation.Name;
					// The stored Uri is written back as its full string, so ValidateUrl can parse
					// it again unchanged when the form is submitted.
					UrlTextBox.Text = observation.Url.ToString();
					// When search is enabled, both inputs and all four of their validators are
					// switched on. When it is disabled, the validators are switched off so that
					// empty, greyed-out fields cannot block validation. The text is also cleared
					// there, so no stale pattern is shown.
					if (observation.SearchPatternEnabled) { // detail content search enabled
						// enable area
						SearchPatternEnabledCheckBox.Checked = true;
						SearchPatternTextBox.Text = observation.SearchPattern;
						MessageTemplateTextBox.Text = observation.MessageTemplate;
						// enable inputs
						SearchPatternTextBox.Enabled = true;
						MessageTemplateTextBox.Enabled = true;
						// enable validators
						SearchPatternRequiredFieldValidator.Enabled = true;
						MessageTemplateRequiredFieldValidator.Enabled = true;
						SearchPatternCustomValidator.Enabled = true;
						MessageTemplateCustomValidator.Enabled = true;
						// enable help fold's
						SearchPatternHelpFold.Visible = true;
						MessageTemplateHelpFold.Visible = true;
					}
					else { // detail content search disabled
						// disable area
						SearchPatternEnabledCheckBox.Checked = false;
						// clear area inputs
						SearchPatternTextBox.Text = "";
						MessageTemplateTextBox.Text = "";
						// disable input fields
						SearchPatternTextBox.Enabled = false;
						MessageTemplateTextBox.Enabled = false;
						// disable validators
						SearchPatternRequiredFieldValidator.Enabled = false;
						MessageTemplateRequiredFieldValidator.Enabled = false;
						SearchPatternCustomValidator.Enabled = false;
						MessageTemplateCustomValidator.Enabled = false;
						// disable help fold's
						SearchPatternHelpFold.Visible = false;
						MessageTemplateHelpFold.Visible = false;
					}
					// The position descriptor is filled in both branches; its validators are never
					// switched off anywhere in this page.
					SelectedElementsPositionDescriptorTextBox.Text = observation.SelectedElementsPositionDescriptor;

					// populate fold texts
					NameHelpFold.AlternateText = WebseitenMonitor.User.Help.HelpTextConstants.NameHelpHtmlText;
					// Help texts are assigned only on this first request, together with the field
					// values.
					UrlHelpFold.AlternateText = WebseitenMonitor.User.Help.HelpTextConstants.UrlHelpHtmlText;
					SearchPatternEnableHelpFold.AlternateText = WebseitenMonitor.User.Help.HelpTextConstants.SearchPatternEnableHelpHtmlText;
					SearchPatternHelpFold.AlternateText = WebseitenMonitor.User.Help.HelpTextConstants.SearchPatternHelpHtmlText;
					MessageTemplateHelpFold.AlternateText = WebseitenMonitor.User.Help.HelpTextConstants.MessageTemplateHelpHtmlText;
					SelectedElementsPositionDescriptorHelpFold.AlternateText = WebseitenMonitor.User.Help.HelpTextConstants.SelectedElementsPositionDescriptorHelpHtmlText;

					// initialize preview to no result
					PreviewHeaderLabel.Visible = false;
					// HTML mode is preselected, so the first successful preview shows the framed
					// HTML rather than the raw text.
					HtmlPreviewRadioButton.Visible = false;
					TextPreviewRadioButton.Visible = false;
					HtmlPreviewRadioButton.Checked = true;
					TextPreviewRadioButton.Checked = false;

					PreviewErrorLabel.Visible = false;
					PreviewHtmlLabel.Visible = false;
					PreviewTextTextBox.Visible = false;
				}
				else {
					// read error -> Error page
					Session["ErrorMessage"] = "Beim Lesen des Beobachtungskanals aus der Datenbank ist ein Problem aufgetreten.";
					// Redirecting with this overload ends the current response, so no form state
					// from this request is rendered.
					Response.Redirect("./ErrorPage.aspx");
				}
			}
		}


		/// <summary>
		/// A name passes only if it is non-empty, at most 50 characters long and made solely of
		/// letters, digits, '-' and '_'. For example, "news_feed-2" passes, while "news feed" fails
		/// at the space. char.IsLetterOrDigit also accepts non-ASCII letters such as umlauts. Each
		/// failing branch sets its own ErrorMessage on the validator, so one CustomValidator can
		/// report three different texts.
		/// </summary>
		protected void ValidateName(Object source, System.Web.UI.WebControls.ServerValidateEventArgs args) {
			if ((args.Value == null) || (args.Value.Length <= 0)) {
				(source as System.Web.UI.WebControls.CustomValidator).ErrorMessage = "Es muss ein Name f&uuml;r den Beobachtungskanal eingegeben werden!";
				args.IsValid = false;
			}
			else if (args.Value.Length > 50) {
				(source as System.Web.UI.WebControls.CustomValidator).ErrorMessage = "Der Name des Beobachtungskanals darf maximal 50 Zeichen lang sein!";
				args.IsValid = false;
			}
			else {
				char c;
				// The loop stops at the first disallowed character, so only one message is
				// produced however many characters are bad.
				for (int i=0; i < args.Value.Length; i++) {
					c = args.Value[i];
					// name contains only letters, digits, '-' and '_'
					if (!((char.IsLetterOrDigit(c)) || (c.Equals('-')) || (c.Equals('_')))) {
						(source as System.Web.UI.WebControls.CustomValidator).ErrorMessage = "Der Name des Beobachtungskanals darf nur aus Buchstaben, Ziffern, &acute;-&acute; und &acute;_&acute; bestehen!";
						args.IsValid = false;
						break;
					}
				}
			}
		}


		protected void ValidateUrl(Object source, System.Web.UI.WebControls.ServerValidateEventArgs args) {
			if ((args.Value == null) || (args.Value.Length <= 0)) {
				(source as System.Web.UI.WebControls.CustomValidator).ErrorMessage = "Es muss eine der Beobachtung zugrunde liegende Url angegeben werden!";
				args.IsValid = false;
			}
			else {
				// The parsed value is discarded; only whether the constructor throws matters, and
				// the bare catch treats every exception as a syntax error.
				try {
					// try parse url
					System.Uri url = new System.Uri(args.Value);
				}
				catch {
					(source as System.Web.UI.WebControls.CustomValidator).ErrorMessage = "Die eingegebene Url ist syntaktisch ung&uuml;ltig!";
					args.IsValid = false;
				}
			}
		}


		/// <summary>
		/// Repeats the enable/disable logic of Page_Load but leaves the text boxes untouched.
		/// Unchecking and then rechecking the box therefore restores what the user had typed.
		/// </summary>
		protected void SearchPatternEnableChanged(object sender, System.EventArgs args) {

			if (SearchPatternEnabledCheckBox.Checked) {
				// enable inputs
				SearchPatternTextBox.Enabled = true;
				MessageTemplateTextBox.Enabled = true;
				// enable validators
				SearchPatternRequiredFieldValidator.Enabled = true;
				MessageTemplateRequiredFieldValidator.Enabled = true;
				SearchPatternCustomValidator.Enabled = true;
				MessageTemplateCustomValidator.Enabled = true;
				// enable help fold's
				SearchPatternHelpFold.Visible = true;
				MessageTemplateHelpFold.Visible = true;
			}
			else {
				// disable input fields
				SearchPatternTextBox.Enabled = false;
				MessageTemplateTextBox.Enabled = false;
				// disable validators
				SearchPatternRequiredFieldValidator.Enabled = false;
				MessageTemplateRequiredFieldValidator.Enabled = false;
				SearchPatternCustomValidator.Enabled = false;
				MessageTemplateCustomValidator.Enabled = false;
				// disable help fold's
				SearchPatternHelpFold.Visible = false;
				MessageTemplateHelpFold.Visible = false;
			}
		}


		/// <summary>
		/// Delegates the rule to the domain class, so the page and the stored object share one
		/// definition of a valid pattern. The domain's own message is shown to the user.
		/// </summary>
		protected void ValidateSearchPattern(Object source, System.Web.UI.WebControls.ServerValidateEventArgs args) {
			string errorMessage;

			if (!WebseitenMonitor.DomainObjects.Behaviour.UserDefinedMessageObservation.CheckSearchPattern(args.Value, out errorMessage)) {
				(source as System.Web.UI.WebControls.CustomValidator).ErrorMessage = errorMessage;
				args.IsValid = false;
			}
		}


		protected void ValidateMessageTemplate(Object source, System.Web.UI.WebControls.ServerValidateEventArgs args) {
			string errorMessage;
			if (!WebseitenMonitor.DomainObjects.Behaviour.UserDefinedMessageObservation.CheckMessageTemplate(args.Value, out errorMessage)) {
				(source as System.Web.UI.WebControls.CustomValidator).ErrorMessage = errorMessage;
				args.IsValid = false;
			}
		}


		/// <summary>
		/// Runs whether or not search is enabled, because this validator is never disabled in the
		/// page.
		/// </summary>
		protected void ValidateSelectedElementsPositionDescriptor(Object source, System.Web.UI.WebControls.ServerValidateEventArgs args) {
			string errorMessage;
			if (!WebseitenMonitor.DomainObjects.Behaviour.UserDefinedMessageObservation.CheckSelectedElementsPositionDescriptor(args.Value, out errorMessage)) {
				(source as System.Web.UI.WebControls.CustomValidator).ErrorMessage = errorMessage;
				args.IsValid = false;
			}
		}


		/// <summary>
		/// Acts only when every enabled validator has passed. Otherwise nothing happens and the
		/// page re-renders with the validator messages.
		/// </summary>
		protected void OkButtonClicked(Object sender, System.EventArgs args) {

			if (Page.IsValid) {
				// page valid

				// get requested observation's data
				int observationId = (int) Session["CurrentUserDefinedMessageObservationDetailId"];
				WebseitenMonitor.DomainObjects.Behaviour.UserDefinedMessageObservation observation;
				string connectionErrorMessage;
				WebseitenMonitor.DataAccess.UserDefinedMessageObservationMediator.ReadResult readRes
					= WebseitenMonitor.DataAccess.UserDefinedMessageObservationMediator.LoadUserDefinedMessageObservation(observationId, out observation, out connectionErrorMessage);

				// When the checkbox is unchecked, the pattern and template are passed as null
				// instead of whatever text the disabled boxes still hold.
				if (readRes == WebseitenMonitor.DataAccess.UserDefinedMessageObservationMediator.ReadResult.Ok) {

					// apply changes
					WebseitenMonitor.DomainObjects.Behaviour.UserDefinedMessageObservation.ChangePropertiesEnum changeRes
						// detail content search enabled
						= (SearchPatternEnabledCheckBox.Checked) ?

							observation.ChangeProperties(NameTextBox.Text, new System.Uri(UrlTextBox.Text),
											SearchPatternEnabledCheckBox.Checked, SearchPatternTextBox.Text, MessageTemplateTextBox.Text,
											SelectedElementsPositionDescriptorTextBox.Text)

							// detail content search disabled
							: observation.ChangeProperties(NameTextBox.Text, new System.Uri(UrlTextBox.Text),
											SearchPatternEnabledCheckBox.Checked, null, null, SelectedElementsPositionDescriptorTextBox.Text);

					// NoChange skips the database write. Inconsistence goes to the error page.
					// OkApplied is written to the database. Any other result falls through to the
					// detail page without a write.
					if (changeRes != WebseitenMonitor.DomainObjects.Behaviour.UserDefinedMessageObservation.ChangePropertiesEnum.NoChange) {

						if (changeRes == WebseitenMonitor.DomainObjects.Behaviour.UserDefinedMessageObservation.ChangePropertiesEnum.Inconsistence) {
							// domain object inconsistence -> Error page
							Session["ErrorMessage"] = "Beim Aktualisieren der Eigenschaften des Beobachtungskanals ist ein Problem aufgetreten!";
							Response.Redirect("./ErrorPage.aspx");
							// The return keeps the method from reaching the detail-page redirect
							// if execution continues past the error redirect.
							return;
						}
						else if (changeRes == WebseitenMonitor.DomainObjects.Behaviour.UserDefinedMessageObservation.ChangePropertiesEnum.OkApplied) {
							// changes successfully applied -> write to database
							WebseitenMonitor.DataAccess.UserDefinedMessageObservationMediator.UpdateResult updateResult =
								WebseitenMonitor.DataAccess.UserDefinedMessageObservationMediator.UpdateChangedPropertiesUserDefinedMessageObservation(observation, out connectionErrorMessage);
							// A failed write goes to the error page even though the in-memory
							// object already holds the changes; those changes are then lost with
							// the request.
							if (updateResult != WebseitenMonitor.DataAccess.UserDefinedMessageObservationMediator.UpdateResult.Ok) {
								// write error -> Error page
								Session["ErrorMessage"] = "Beim Aktualisieren der Eigenschaften des Beobachtungskanals in der Datenbank ist ein Problem aufgetreten!";
								Response.Redirect("./ErrorPage.aspx");
								return;
							}
						}
					}
					// changes successfully applied / no changes / partially applied
					// -> redirect to detail page
					Response.Redirect("./UserDefinedMessageObservationDetail.aspx");
				}
				else {
					// read error -> Error page
					Session["ErrorMessage"] = "Beim Laden des Beobachtungskanals aus der Datenbank ist ein Problem aufgetreten!";
					Response.Redirect("./ErrorPage.aspx");
				}
			}
		}


		/// <summary>
		/// Discards all edits: nothing is reloaded or written.
		/// </summary>
		protected void CancelButtonClicked(Object sender, System.EventArgs args) {
			// cancel editing -> back to detail page
			Response.Redirect("./UserDefinedMessageObservationDetail.aspx");
		}


		/// <summary>
		/// Builds a preview from the current, possibly unsaved form values, so the user can test a
		/// pattern before pressing OK. The preview requires the same validation as saving.
		/// </summary>
		protected void PreviewButtonClicked(Object sender, System.EventArgs args) {

			if (Page.IsValid) {
				// page valid
				string htmlPart; // html page's/fragment's result text
				// Read only in the RegExParamNotFound case, where it is appended to the error
				// text.
				string scanPart; // server scanned and manipulated html page/fragment

				// generate preview result
				WebseitenMonitor.DomainObjects.Behaviour.UserDefinedMessageObservation.PreviewResult previewRes
					= WebseitenMonitor.DomainObjects.Behaviour.UserDefinedMessageObservation.GetPreview(UrlTextBox.Text, SearchPatternEnabledCheckBox.Checked,
																														SearchPatternTextBox.Text, MessageTemplateTextBox.Text,
																														SelectedElementsPositionDescriptorTextBox.Text,
																														out htmlPart, out scanPart);

				// generate output
				PreviewErrorLabel.Text = "";
				// All three outputs are cleared first, so no text from an earlier preview survives
				// a failing one.
				PreviewHtmlLabel.Text = "";
				PreviewTextTextBox.Text = "";
				switch (previewRes) {
					case WebseitenMonitor.DomainObjects.Behaviour.UserDefinedMessageObservation.PreviewResult.Ok:
						// The same htmlPart goes into both the framed HTML label and the text box.
						// PreviewModeChanged can then switch views without fetching the page
						// again.
						PreviewHtmlLabel.Text = WebseitenMonitor.Ui.ObservedHtml.Frame(htmlPart);
						PreviewTextTextBox.Text = htmlPart;
						break;
					case WebseitenMonitor.DomainObjects.Behaviour.UserDefinedMessageObservation.PreviewResult.InvalidParams:
						PreviewErrorLabel.Text = "Parameter sind ung&uuml;tig!";
						break;
					case WebseitenMonitor.DomainObjects.Behaviour.UserDefinedMessageObservation.PreviewResult.RetrieveError:
						PreviewErrorLabel.Text = "Die angegebene Seite konnte nicht bezogen werden oder ist keine Html-Seite.";
						break;
					case WebseitenMonitor.DomainObjects.Behaviour.UserDefinedMessageObservation.PreviewResult.NoSelectionMatch:
						PreviewErrorLabel.Text = "Nach der angegebenen Selektionsbeschreibung konnte keine &Uuml;bereinstimmung erzielt werden.";
						break;
					case WebseitenMonitor.DomainObjects.Behaviour.UserDefinedMessageObservation.PreviewResult.NoRegExMatch:
						PreviewErrorLabel.Text = "Nach dem angegenbenen Suchmuster konnte kein Treffer gefunden werden.";
						break;
					case WebseitenMonitor.DomainObjects.Behaviour.UserDefinedMessageObservation.PreviewResult.RegExParamNotFound:
						// Only this case uses scanPart, placed after a line break in the error
						// label.
						PreviewErrorLabel.Text = "Es konnten nicht alle Parameter der Meldungsvorlage aufgel&ouml;st werden:<br>" + scanPart;
						break;
					default:
						// Catches any result value not listed above.
						PreviewErrorLabel.Text = "Es ist ein undefinierter Fehler aufgetreten.";
						break;
				}

				// init preview control's appearance
				PreviewHeaderLabel.Visible = true;
				// The header and mode buttons are shown for errors as well as for successful
				// previews.
				HtmlPreviewRadioButton.Visible = true;
				TextPreviewRadioButton.Visible = true;
				// On success, the radio button chooses which of the two filled outputs is visible.
				// On failure, only the error label is visible.
				if (previewRes == WebseitenMonitor.DomainObjects.Behaviour.UserDefinedMessageObservation.PreviewResult.Ok) {
					PreviewErrorLabel.Visible = false;
					if (HtmlPreviewRadioButton.Checked) {
						PreviewHtmlLabel.Visible = true;
						PreviewTextTextBox.Visible = false;
					}
					else {
						PreviewTextTextBox.Visible = true;
						PreviewHtmlLabel.Visible = false;
					}
				}
				else {
					PreviewErrorLabel.Visible = true;
					PreviewHtmlLabel.Visible = false;
					PreviewTextTextBox.Visible = false;
				}
			}
			else {
				// page invalid -> clear content
				PreviewHeaderLabel.Visible = false;
				// A failed validation hides the preview and empties every output, so an older
				// preview is not shown beside the new validation errors.
				HtmlPreviewRadioButton.Visible = false;
				TextPreviewRadioButton.Visible = false;
				PreviewErrorLabel.Visible = false;
				PreviewErrorLabel.Text = "";
				PreviewHtmlLabel.Visible = false;
				PreviewHtmlLabel.Text = "";
				PreviewTextTextBox.Visible = false;
				PreviewTextTextBox.Text = "";
			}
		}


		/// <summary>
		/// Only swaps visibility between the two outputs. It relies on the content set by the last
		/// PreviewButtonClicked and does not call GetPreview.
		/// </summary>
		protected void PreviewModeChanged(object sender, System.EventArgs args) {
			// update preview mode (html/text)
			if (HtmlPreviewRadioButton.Checked) {
				PreviewHtmlLabel.Visible = true;
				PreviewTextTextBox.Visible = false;
			}
			else {
				PreviewTextTextBox.Visible = true;
				PreviewHtmlLabel.Visible = false;
			}
		}


		#region Web Form Designer generated code
		
		/// <summary>
		/// InitializeComponent attaches Page_Load before base.OnInit runs, so the handler is in
		/// place when the Load event fires.
		/// </summary>
		override protected void OnInit(EventArgs e) {
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.Load += new System.EventHandler(this.Page_Load);
		}

		#endregion

	}
}
