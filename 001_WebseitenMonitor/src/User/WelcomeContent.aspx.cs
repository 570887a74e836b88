using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace WebseitenMonitor.User {
	/// <summary>
	/// Welcome page. All its content is in the markup; there is no server-side logic.
	/// </summary>
	public class WelcomeContent : System.Web.UI.Page
	{
		/// <summary>
		/// The empty handler stays because InitializeComponent subscribes it to Load.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
		}

		#region Vom Web Form-Designer generierter Code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: Dieser Aufruf ist für den ASP.NET Web Form-Designer erforderlich.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Erforderliche Methode für die Designerunterstützung. Der Inhalt der Methode darf
		/// nicht mit dem Code-Editor geändert werden.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
