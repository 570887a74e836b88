using System;
using System.Text;

namespace WebseitenMonitor.Security
{
	/// <summary>
	/// Holds a user's identity and turns it into a core string and back; Login uses that string as
	/// the forms cookie name.
	/// </summary>
	public class UserDataWrapper {
		// Core members
		private bool authenticated;
		private string useridString;
		private string loginname;
		private string password;
		private string[] roles;

		// Core string generation method		************************
		public static string GenerateCoreString(bool authenticated, int userid, 
		string loginname, string password, string[] roles) {			
			// Format: one flag character, then each field as "<length>:<value>", with "-1:" for
			// null. Roles write their count first, then each entry the same way. Example: (true,
			// 42, "bob", null, {"users"}) gives "12:423:bob-1:1:5:users".
			StringBuilder coreStringBuilder = new StringBuilder();

			// Add authenticated - byte
			if(authenticated)
				coreStringBuilder.Append("1");
			else
				coreStringBuilder.Append("0");
			// Add user-data-elements with preceding length
			// UserId
			string useridstring = userid.ToString();
			// Any negative id is written as -1, so it parses back as null and Userid returns -1.
			if(userid >= 0)
				coreStringBuilder.Append(useridstring.Length + ":" + useridstring);
			else coreStringBuilder.Append(-1 + ":");
			// Loginname
			if(loginname != null)
				coreStringBuilder.Append(loginname.Length + ":" + loginname);
			else coreStringBuilder.Append(-1 + ":");
			// Password
			if(password != null)
				coreStringBuilder.Append(password.Length + ":" + password);
			else coreStringBuilder.Append(-1 + ":");
			// Roles
			if(roles != null) {
				coreStringBuilder.Append(roles.Length + ":"); // Roles-array length
				for(int i = 0; i < roles.Length; i++)
					if(roles[i] != null) {
						coreStringBuilder.Append(roles[i].Length + ":");
						coreStringBuilder.Append(roles[i]);
					} // end if - append roles-entry
					else coreStringBuilder.Append(-1 + ":");
			} // end if
			else coreStringBuilder.Append(-1 + ":");

			return coreStringBuilder.ToString();
		} // end public static method GenerateCoreString
		
		// Core constructor - by core-string
		public UserDataWrapper(string coreString) {
			// If null-parameter, generate "Anonymous" user-data-object
			if(coreString == null) {
				// A null string yields an anonymous, unauthenticated object with every field null.
				authenticated = false;
				useridString = null;
				loginname = null;
				password = null;
				roles = null;
			} // end if

			else {
				// Any first character other than '0' counts as authenticated.
				if(coreString.Length >= 1)
					if(coreString[0] == '0')
						authenticated = false;
					else
						authenticated = true;

				// Each field is read by its length prefix and skipped by that length, so values
				// may themselves contain ':'.
				int i = 1; // Current processing index in string - is set to 1 (ignoring the first authenticated-byte)
				int j = 1; // Processing-pivot-index
				int currentLength;
				bool colonFound = false;

				// UserId
				while(j < coreString.Length && !colonFound) { // Search for ':'
					if(coreString[j] == ':') colonFound = true;
					j++;
				} // end while
				// Now, i points on the length-text and j points after ':'

				currentLength = Convert.ToInt32(coreString.Substring(i, j - i - 1));
				
				// Check if null (UseridString)
				useridString = (currentLength <= -1) ? null : coreString.Substring(j, currentLength);
				if(currentLength > -1) i = j = j + currentLength; else i = j;

				// Loginname
				colonFound = false;
				while(j < coreString.Length && !colonFound) { // Search for next ':'
					if(coreString[j] == ':') colonFound = true;
					j++;
				} // end while

				currentLength = Convert.ToInt32(coreString.Substring(i, j - i - 1));

				// Check if null (Loginname)
				loginname = (currentLength <= -1) ? null : coreString.Substring(j, currentLength);
				if(currentLength > -1) i = j = j + currentLength; else i = j;
				
				// Password
				colonFound = false;
				while(j < coreString.Length && !colonFound) { // Search for next ':'
					if(coreString[j] == ':') colonFound = true;
					j++;
				} // end while

				currentLength = Convert.ToInt32(coreString.Substring(i, j - i - 1));

				// Check if null (Password)
				password = (currentLength <= -1) ? null : coreString.Substring(j, currentLength);
				if(currentLength > -1) i = j = j + currentLength; else i = j;

				// Roles: array length first, then the entries (or Roles is null)
				colonFound = false;
				while(j < coreString.Length && !colonFound) { // Search for next ':'
					if(coreString[j] == ':') colonFound = true;
					j++;
				} // end while

				currentLength = Convert.ToInt32(coreString.Substring(i, j - i - 1));
				
				// currentLength now holds the role count, and i points at the first entry's
				// length.
				i = j;
				colonFound = false;
				
				// Inner loop of arrays content...
				if(currentLength > -1) {
					int roleCount = currentLength;
					roles = new string[currentLength];
					for(int arrayIndex = 0; arrayIndex < roleCount; arrayIndex++) {
						while(j < coreString.Length && !colonFound) { // Search for next ':'
							if(coreString[j] == ':') colonFound = true;
							j++;
						} // end while
						
						currentLength = Convert.ToInt32(coreString.Substring(i, j - i - 1));

						roles[arrayIndex] = (currentLength <= -1) ? null : coreString.Substring(j, currentLength);
						if(currentLength > -1) i = j = j + currentLength; else i = j;
						
						colonFound = false;
					} // end for
				} // end if
				else roles = null;
			} // end else
		} // end public constructor UserDataWrapper (core string constructor)
		
		// Public interface methods and properties *****************


		public bool Authenticated {
			get {
				return authenticated;
			} // end get accessor
		} // end public property Authenticated
		
		public int Userid {
			get {
				if(useridString == null)
					return -1;
				else
					return Convert.ToInt32(useridString);
			} // end get accessor
		}// end public property Userid
		
		public string Loginname {
			get {
				return loginname;
			} // end get accessor
		} // end public property Loginname
		
		public string Password {
			get {
				return password;
			} // end get accessor
		} // end public property Password
		
		public string[] Roles {
			get {
				return roles;
			} // end get accessor
		} // end public property Roles
		
		// ********		
		public string CoreString {
			get {
				// Rebuilt from the fields on each call, so for a string made by
				// GenerateCoreString, parsing it and reading this property gives the same string
				// back.
				return GenerateCoreString(authenticated, Userid, loginname, password, roles);
			} // end get accessor
		} // end public property CoreString
		
		public bool IsUserInRole(string role) {
			if(Roles == null) return false;
			
			// The comparison is ordinal and case-sensitive; null entries never match.
			foreach(string eachRole in Roles)
                if(role.Equals(eachRole)) return true;

			return false;
		} // end public method IsUserInRole

	} // end public class UserDataWrapper
} // end namespace WebseitenMonitor.Security
