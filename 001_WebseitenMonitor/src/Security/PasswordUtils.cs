using System;
using System.Security.Cryptography;
using System.Web.Security;

namespace WebseitenMonitor.Security
{
	public class PasswordUtils {
		// A random salt per password and PBKDF2 (HMAC-SHA256); stored as "salt:hash" in base64,
		// 49 characters, so it fits the 50 characters of Users.PwdHash.
		internal static string GeneratePasswordHashString(string pwd) {
			// 16 salt bytes give 24 base64 characters and 18 hash bytes give 24 more; with the
			// colon that makes 49.
			byte[] salt = new byte[16];
			new RNGCryptoServiceProvider().GetBytes(salt);
			return Convert.ToBase64String(salt) + ":" + derive(pwd, salt);
		} // end internal static method GeneratePasswordHashString()

		// Hashes stored before salting (MD5 hex strings, without ':') are still accepted.
		internal static bool VerifyPassword(string pwd, string pwdHash) {
			if(pwdHash == null)
				return false;
			// Neither base64 nor hex contains ':', so its presence tells the two formats apart.
			int separator = pwdHash.IndexOf(':');
			if(separator < 0)
				return FormsAuthentication.HashPasswordForStoringInConfigFile(pwd, "MD5").Equals(pwdHash);
			return derive(pwd, Convert.FromBase64String(pwdHash.Substring(0, separator))).Equals(pwdHash.Substring(separator + 1));
		} // end internal static method VerifyPassword()

		private static string derive(string pwd, byte[] salt) {
			// Changing the iteration count, the algorithm or the byte count makes every stored
			// salted hash fail to verify.
			return Convert.ToBase64String(new Rfc2898DeriveBytes(pwd, salt, 100000, HashAlgorithmName.SHA256).GetBytes(18));
		} // end private static method derive()
	} // end public class PasswordUtils
} // end namespace WebseitenMonitor.Security
