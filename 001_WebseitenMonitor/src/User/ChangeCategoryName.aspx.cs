/*
 * Renames the forest's selected category. On load the current name is shown. The new name is
 * checked by a server-side validator, and only a valid name is passed to the session forest's
 * ChangeCategoryName. On success the category is opened, a session flag asks CategoryContent to
 * refresh the navigator, and the browser returns there. On failure the error is shown in red on
 * this page. Cancel returns without changes.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using log4net;

using WebseitenMonitor.Ui;
using WebseitenMonitor.DataAccess;
using WebseitenMonitor.DomainObjects;

namespace WebseitenMonitor.User
{
	/// <summary> 
	/// Modification of a CategoryNode's name
	/// </summary>
	public class ChangeCategoryName : System.Web.UI.Page
	{
		// declare log4net logger
		private static readonly log4net.ILog log = 
			log4net.LogManager.GetLogger(typeof(ChangeCategoryName));

		#region protected web controls

		protected System.Web.UI.WebControls.TextBox			CurrentCategoryNameTextBox			;
		protected System.Web.UI.WebControls.TextBox			NewCategoryNameTextBox				;
		protected System.Web.UI.WebControls.RequiredFieldValidator CategoryNameRequiredFieldValidator;
		protected System.Web.UI.WebControls.CustomValidator	CategoryNameCustomValidator			;
		protected System.Web.UI.WebControls.Button NewCategoryNameOkButton;
		protected System.Web.UI.WebControls.Label NewCategoryNameInfoTitleLabel;
		protected System.Web.UI.WebControls.Label NewCategoryNameInfoBodyLabel;
		protected System.Web.UI.WebControls.Button NewCategoryNameCancelButton;		

		#endregion


		private void Page_Load(object sender, System.EventArgs e)
		{
			// restore forest from session state
			CategoryNavigationForest forest;
			// Expects both a forest in session and a selected category, since its name is read
			// right away.
			forest = (CategoryNavigationForest) Session["UserForest"];

			CurrentCategoryNameTextBox.Text = forest.SelectedCategory.CategoryName;
		}

		#region content validators

		/// <summary>
		/// Accepts 1 to 30 characters, each a letter, a digit, '-' or '_'. Example: "News_2024-a"
		/// passes, while "My News" fails at the space. char.IsLetterOrDigit also accepts non-ASCII
		/// letters such as umlauts.
		/// </summary>
		protected void ValidateCategoryName(object source, ServerValidateEventArgs args)
		{
			// not empty?
			if((args.Value == null) || (args.Value.Length <= 0)) 
			{
				((CustomValidator)source).ErrorMessage = "Es muss ein Kategoriename eingegeben werden!";
				args.IsValid = false;
				return;
			}
			// short enough?
			if(args.Value.Length > 30)
			{
				((CustomValidator)source).ErrorMessage = "Der Kategoriename darf maximal 30 Zeichen lang sein!";
				args.IsValid = false;
				return;
			}
			// only letters, digits, - and _?
			char next;
			string nameSource = NewCategoryNameTextBox.Text;
			for(int index=0; index < nameSource.Length; index++)
			{
				next = nameSource[index];
				if( !char.IsLetterOrDigit(next) &&
					!(next=='-') &&
					!(next=='_') )
				{
					((CustomValidator)source).ErrorMessage = "Der Kategoriename darf nur aus Buchstaben, Ziffern, &acute;-&acute; und &acute;_&acute; bestehen!";
					args.IsValid = false;
					return;
				}
			}
			
			args.IsValid = true;
		}

		#endregion

		#region user event handler methods

		protected void NewCategoryNameOkButtonClicked(object sender, System.EventArgs args)
		{
			// check if form values are valid
			if(! Page.IsValid)
				return;

			CategoryNavigationForest forest = (CategoryNavigationForest) Session["UserForest"];
			string errorMessage;
			
			CategoryNavigationForest.ChangeCategoryResult changeResult;
			changeResult = forest.ChangeCategoryName(forest.SelectedCategoryId, NewCategoryNameTextBox.Text, out errorMessage);

			// check for success
			if(! changeResult.Equals(CategoryNavigationForest.ChangeCategoryResult.Ok))
			{
				// On failure the page stays open and the message is shown in red.
				NewCategoryNameInfoTitleLabel.Text = "Es ist ein Fehler aufgetreten!";
				NewCategoryNameInfoTitleLabel.Style.Add("COLOR", "#ff0000");
				NewCategoryNameInfoBodyLabel.Text = "Der Kategoriename konnte nicht ge&auml;ndert werden.";
				NewCategoryNameInfoBodyLabel.Style.Add("COLOR", "#ff0000");
			}
			else
			{
				// open category after update
				forest.OpenCategory(forest.SelectedCategoryId);
				// update category navigator
				Session["NavigationUpdateRequired"] = true;

				// No "show" parameter is passed, so CategoryContent keeps the forest's current
				// selection and picks up the NavigationUpdateRequired flag.
				Response.Redirect("./CategoryContent.aspx");
			}
		}

		protected void NewCategoryNameCancelButtonClicked(object sender, System.EventArgs args)
		{
			Response.Redirect("./CategoryContent.aspx");
		}

		#endregion

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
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
		private void InitializeComponent()
		{
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion			
	}
}
