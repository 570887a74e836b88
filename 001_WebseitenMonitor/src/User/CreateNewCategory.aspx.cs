/*
 * Creates a subcategory under the category currently selected in the CategoryNavigationForest held
 * in Session["UserForest"]. A server validator checks the name first. On OK the forest inserts the
 * category, the selected category is opened, the navigation flag is set and the user returns to
 * CategoryContent.aspx. A failed insert shows a red message on this page instead.
 */
namespace WebseitenMonitor.User {
	using System;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using WebseitenMonitor.Ui;
	using WebseitenMonitor.Ui.CustomControls;
	using WebseitenMonitor.Security;
	using log4net;

	/// <summary>
	/// Summary description for CreateNewCategory.
	/// </summary>
	public class CreateNewCategory : System.Web.UI.Page {

		private static readonly ILog log = LogManager.GetLogger(typeof(CreateNewCategory));

		protected TextBox NewCategoryNameTextBox;
		protected Button NewCategoryOkButton;
		protected Button NewCategoryCancelButton;
		protected Label NewCategoryInfoTitleLabel;
		protected Label NewCategoryInfoBodyLabel;

		protected RequiredFieldValidator CategoryNameRequiredFieldValidator;
		protected CustomValidator CategoryNameCustomValidator;

		
		private void Page_Load(object sender, System.EventArgs e) {
			// do nothing
		}


		// vgl. NewCategoryOkButtonClicked
		protected void ValidateCategoryName(object source, ServerValidateEventArgs args) {

			// Accepts 1 to 30 characters, each a letter or digit by Char.IsLetterOrDigit, '-' or
			// '_'. The length is checked on args.Value, and the characters on
			// NewCategoryNameTextBox.Text.
			if ( args.Value == null || args.Value.Length <= 0 ) {
				((CustomValidator)source).ErrorMessage = "Es muss ein Kategoriename eingegeben werden!";
				args.IsValid = false;
				return;
			}

			if ( args.Value.Length > 30 ) {
				((CustomValidator)source).ErrorMessage = "Der Kategoriename darf maximal 30 Zeichen lang sein!";
				args.IsValid = false;
				return;
			}

			foreach ( char c in NewCategoryNameTextBox.Text ) {
				if ( !(Char.IsLetterOrDigit(c) || (c.Equals('-')) || (c.Equals('_'))) ) {
					((CustomValidator)source).ErrorMessage = "Der Kategoriename darf nur aus Buchstaben, Ziffern, &acute;-&acute; und &acute;_&acute; bestehen!";
					args.IsValid = false;
					return;
				}
			}

			// Reached only when none of the rules above failed.
			args.IsValid = true;
		}


		protected void NewCategoryOkButtonClicked(object sender, System.EventArgs args) {
			// Stops when a validator failed; the page is shown again with that validator's
			// message.
			if ( !Page.IsValid )
				return;
			
			CategoryNavigationForest catNav = (CategoryNavigationForest)Session["UserForest"];
			string message;

			// Inserts under catNav.SelectedCategoryId. Any result other than Ok keeps the user on
			// this page with the error labels.
			switch ( catNav.InsertCategory(catNav.SelectedCategoryId, NewCategoryNameTextBox.Text, out message) ) {

				case CategoryNavigationForest.InsertCategoryResult.Ok:
					// The forest and the session flag are both updated before the redirect,
					// because code after Response.Redirect does not run.
					catNav.OpenCategory(catNav.SelectedCategoryId);
					Session["NavigationUpdateRequired"] = true;
					Response.Redirect("./CategoryContent.aspx");
					break;

				default:
					// Errors stay on this page in red inline text rather than going to
					// ErrorPage.aspx.
					NewCategoryInfoTitleLabel.Text = "Es ist ein Fehler aufgetreten!";
					NewCategoryInfoTitleLabel.Style.Add("COLOR", "#ff0000");
					NewCategoryInfoBodyLabel.Text = "Die neue Kategorie konnte nicht angelegt werden.";
					NewCategoryInfoBodyLabel.Style.Add("COLOR", "#ff0000");
					break;
			}
		}

		protected void NewCategoryCancelButtonClicked(object sender, System.EventArgs args) {
			 Response.Redirect("./CategoryContent.aspx");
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
