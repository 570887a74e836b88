using System;
using System.ComponentModel;
using System.Security.Principal;
using System.Web;
using System.Web.Security;
using System.Web.SessionState;
using WebseitenMonitor.Security;

namespace WebseitenMonitor
{
	/// <summary>
	/// Application class that attaches role information to each authenticated request.
	/// </summary>
	public class Global : System.Web.HttpApplication
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		public Global()
		{
			InitializeComponent();
		}	
		
		protected void Application_Start(Object sender, EventArgs e)
		{
			log4net.Config.XmlConfigurator.Configure();
		}
 
		protected void Session_Start(Object sender, EventArgs e)
		{

		}

		protected void Application_BeginRequest(Object sender, EventArgs e)
		{

		}

		protected void Application_EndRequest(Object sender, EventArgs e)
		{

		}

		/// <summary>
		/// Forms authentication sets an identity without roles. Wrapping it in a GenericPrincipal
		/// with the roles from UserDataWrapper lets role checks and role-based authorization rules
		/// work.
		/// </summary>
		protected void Application_AuthenticateRequest(Object sender, EventArgs e) 
		{ 
			FormsIdentity fi;
			HttpApplication ha = (HttpApplication) sender;
			
			// This runs on every request. Anonymous requests and other identity types keep the
			// principal ASP.NET already set.
			if (ha.Request.IsAuthenticated && ha.User.Identity is FormsIdentity) 
			{
				fi = (FormsIdentity) ha.User.Identity; 
				// Ticket.Name: fi.Name binds to ClaimsIdentity.Name, which Mono's FormsIdentity lacks.
				UserDataWrapper udw = new UserDataWrapper(fi.Ticket.Name);
				ha.Context.User = new GenericPrincipal(fi, udw.Roles);
			}		
		}

		protected void Application_Error(Object sender, EventArgs e)
		{

		}

		protected void Session_End(Object sender, EventArgs e)
		{

		}

		protected void Application_End(Object sender, EventArgs e)
		{

		}

		#region Web Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
		}
		#endregion
	}
}
