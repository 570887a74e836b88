using System.Web.Security;

namespace WebseitenMonitor.Security
{
	public class PasswordUtils {
		internal static string GeneratePasswordHashString(string pwd) {
			return FormsAuthentication.HashPasswordForStoringInConfigFile(pwd, "MD5");
		} // end internal static method GeneratePasswordHashString()
	} // end public class PasswordUtils
} // end namespace WebseitenMonitor.Security
