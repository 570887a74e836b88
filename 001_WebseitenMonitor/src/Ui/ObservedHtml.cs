using System.Web;

namespace WebseitenMonitor.Ui {
	/// <summary>
	/// Shows HTML taken from an observed page (a selection or a message built from it) inside the
	/// application's pages: in a sandboxed frame, so its markup is rendered but its scripts do not
	/// run in the user's session.
	/// </summary>
	internal class ObservedHtml {

		internal static string Frame(string html) {
			return "<iframe sandbox=\"\" srcdoc=\"" + HttpUtility.HtmlAttributeEncode(html) + "\"></iframe>";
		}

	}
}
