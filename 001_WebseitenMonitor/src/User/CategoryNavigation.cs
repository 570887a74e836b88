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
using WebseitenMonitor.Security;

namespace WebseitenMonitor.User
{
	/// <summary> 
	/// Shows the category forest of a user
	/// </summary>
	public class CategoryNavigation : System.Web.UI.Page
	{
		#region code-behind web controls

		protected System.Web.UI.WebControls.Label TitleLabel;

		#endregion
	
		// declare log4net logger
		private static readonly log4net.ILog log = 
			log4net.LogManager.GetLogger(typeof(CategoryNavigation));
					
		/// <summary>
		/// Runs on every request; the forest lives in session under "UserForest" and is loaded from
		/// the database only when the session has none, so other pages see the same open/closed and
		/// selection state.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
			TitleLabel.Text = "Kategorien ";

			// get user from the authenticated identity
			UserDataWrapper user = new UserDataWrapper(User.Identity.Name);

			// restore forest from session state
			CategoryNavigationForest forest;
			forest = (CategoryNavigationForest) Session["UserForest"];

			// no forest in session so create new one for user
			if(forest==null)
			{
				// create new forest
				forest = new CategoryNavigationForest(user.Userid);

				// load forest from database
				forest.LoadWholeForest();

				// store refreshed forest in session state
				Session["UserForest"] = forest;
			}

			// process openreqeust from navigationtree
			string open,close;
			// "open" wins over "close": when both parameters are present only the open request is
			// handled.
			if((open = Request.Params["open"])!=null)
			{
				// param open found -> convert to int
				try
				{
					forest.OpenCategory(Convert.ToInt32(open));
				}
				catch(Exception ex)
				{
					// A non-numeric or overflowing parameter is only logged; the page still
					// renders the unchanged forest.
					log.Error("Couldn't convert querystring open-parameter value " + open + " to Int32", ex);
				}
			}
			
			// process closerqeust from navigationtree
			else if((close = Request.Params["close"])!=null)
			{
				// param close found -> convert to int
				try
				{
					forest.CloseCategory(Convert.ToInt32(close));
				}
				catch(Exception ex)
				{
					log.Error("Couldn't convert querystring close-parameter value " + close + " to Int32", ex);
				}
			}
		}

		/// <summary>
		/// Called from the page markup during rendering, after Page_Load has ensured the forest
		/// exists in session.
		/// </summary>
		protected void RenderNavigationForest()
		{
			// restore user's forest from session state
			CategoryNavigationForest forest;
			forest = (CategoryNavigationForest) Session["UserForest"];

			// forest found in session state -> render
			if(forest!=null)
				this.Response.Write(forest.GenerateHtmlRepresentation(
					"../img/Folder_Selected.bmp"	,
					"../img/Folder_Unselected.bmp"	,
					"../img/Plus.bmp"				,
					"../img/Minus.bmp"				,
					"../img/Neutral.bmp"			,
					"./CategoryNavigation.aspx"		,
					"./CategoryContent.aspx"		));
			else
				// no forest in session state
				log.Error("No CategoryNavigationForest to render found in session-state!");
		}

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
