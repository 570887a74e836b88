using System;
using System.Text;

namespace WebseitenMonitor.UriUtilities {
	public class UriConvertion {

		/**
		 * @param uriToMakeAbsolute may be empty of absolute.
		 * @return Uri absolute to context, provided parameter contextUri was not null.
		 */
		internal static Uri GetAbsoluteUriCorrToContext(Uri contextUri, string uriToMakeAbsolute) {
			if (uriToMakeAbsolute == null) { return null; }
			uriToMakeAbsolute = uriToMakeAbsolute.Trim();

			/** I: Versuche durch direkte Auswertung von uriToMakeAbsolute Uri zu erhalten. **/
			Uri targetUri = null;
			try {targetUri = new Uri(uriToMakeAbsolute);}		//Die Auswertung versucht entweder eine Fehlermeldung zu werfen oder ist erfolgreich.
			catch(UriFormatException) {}						//Eine Fehlermeldung ist mit targetUri = null zu interpretieren.
			if(targetUri != null) { return targetUri; }			//Die gefundene Url zurueckliefern.
			/** II: Testen, ob ein Kontext ( == base url, ohne Datei) vorhanden existiert. **/
			if (contextUri == null) return null;				
			/** III: Testen, ob an uriToMakeAbsolute relevante "/" davorstehen - aus unterschiedlichem Grund.  **/
			int extraSlashes = 0;
			for (int i = 0; i < uriToMakeAbsolute.Length; i++) {
				if(uriToMakeAbsolute[i] == '/') {extraSlashes++;}
				else {break;}
			}
			// A leading "/" makes the link root-relative ("/a") and "//" makes it
			// protocol-relative; either way only the scheme or host part of the context is kept.
			bool useAllSlashesForCalculations = extraSlashes > 0;
			/** IV: Ermittlung des Index für den Kontext, der vordem zu uriToMakeAbsolute gehoert.  **/
			string contextUriString = contextUri.ToString();
			int contextStartIndex = -1;
			bool protocolSlashesPair = false;
			if(!useAllSlashesForCalculations) { extraSlashes = 1; }
			int slashesToBrowse = extraSlashes;
				for(int i = 0; i < contextUriString.Length; i++) {
					if(contextUriString[i] == '/') {
						if(!protocolSlashesPair) {
							if(slashesToBrowse == extraSlashes) {contextStartIndex = i;}
							slashesToBrowse--;
							if (slashesToBrowse == 0) {
								if (i == contextUriString.Length - 1) break;
								// gefundener "/"-Block wird fuer Kontext akzeptiert.
								if(contextUriString[i+1] == '/') { protocolSlashesPair = true; contextStartIndex = -1; slashesToBrowse = extraSlashes; }	 
										// Restart, wenn das Muster des Protokolls gefunden wurde.
								else break; 
										// sonst Ende: wir haben den konkreten Beginn des Kontexts eingegrenzt.
							}
						}
					}
					else {
						// Any other character ends the current slash run, so the count starts
						// again.
						contextStartIndex = -1;
						slashesToBrowse = extraSlashes;
						protocolSlashesPair = false;
					}
				}
			/** Falls  uriToMakeAbsolute absolut ist, ist die Konstruktion ist bereits fertig. **/
			if (useAllSlashesForCalculations) {
				// With no matching run, contextStartIndex stays -1 and Substring throws
				// ArgumentOutOfRangeException, which is not caught here.
				try {targetUri = new Uri(contextUriString.Substring(0, contextStartIndex) + uriToMakeAbsolute);}
				catch(UriFormatException) {}
				return targetUri;
			}
			else {
				/** V: Die Url kann mangels absoluter Testelemente nur noch relativ zum Context sein. **/
				if (contextStartIndex < 0) contextStartIndex = 0;
					//Context ist beim Anhaengen (s. unten) variant. Ist es Fullqualifiziert, duerfen aber nicht weggenommen werden.
						//Fullqualifisierter Kontext - nicht wegnehmen bzw. ".."...
				/** VI:  Base-Url des Contextes bis zum letzten "/" suchen, ":/" wird ignoriert. **/
				// Context reicht nur bis zum letzten "/" vor Query und Fragment
				int baseUrlEndIndex = -1;
				int pathEndIndex = contextUriString.IndexOfAny(new char[] {'?', '#'});
				for (int i = (pathEndIndex < 0 ? contextUriString.Length : pathEndIndex) - 1; i >= 0; i--) {
					if(contextUriString[i] == '/') {
						baseUrlEndIndex = i;
						break;
					}
				}
				if (baseUrlEndIndex == -1) { return null; }
				/** VII: Base-Url des Contextes und uriToMakeAbsolute zusammenfassen. **/
				StringBuilder sb = new StringBuilder(contextUriString.Substring(0, baseUrlEndIndex + 1));
				sb.Append(uriToMakeAbsolute);

				int outerStartIndex = baseUrlEndIndex;
				int outerEndIndex = -1;

				string workingSegment = null;

				// Goes through the segments after the base. "." is dropped, ".." removes itself
				// and the segment before it, and a trailing "." or ".." leaves the path ending in
				// "/".
				while((workingSegment = readSegment(sb, outerStartIndex, out outerEndIndex)) != null) {
					if (workingSegment.Equals(".")) {
						if (outerEndIndex == -1) { 
							sb.Remove(outerStartIndex + 1, sb.Length - outerStartIndex - 1); 
							break; 
						}
						sb.Remove(outerStartIndex + 1, outerEndIndex - outerStartIndex);
					} else if (workingSegment.Equals("..")) {
						// ".." may not go below contextStartIndex. Past that point the whole
						// result is null.
						int prevOuterStartIndex = getPreviousOuterStartIndex(sb, contextStartIndex, outerStartIndex);
						if (prevOuterStartIndex == -1) { return null; }
						if (outerEndIndex == -1) { 
							sb.Remove(prevOuterStartIndex + 1, sb.Length - prevOuterStartIndex - 1); 
							break; 
						}
						sb.Remove(prevOuterStartIndex + 1, outerEndIndex - prevOuterStartIndex);
						outerStartIndex = prevOuterStartIndex;
					} else {
						if (outerEndIndex == -1) { break; }
						outerStartIndex = outerEndIndex;
					}
				}

				try {targetUri = new Uri(sb.ToString());}
				catch(UriFormatException) {}
				return targetUri;
			}
		}

		/// <summary>
		/// Returns the last "/" before outerStartIndex at or after rootSlashIndex, or -1 when there
		/// is none.
		/// </summary>
		private static int getPreviousOuterStartIndex(StringBuilder sb, int rootSlashIndex, int outerStartIndex) {
			if (outerStartIndex <= rootSlashIndex) {
				return -1;
			}
			for (int i = outerStartIndex - 1; i >= rootSlashIndex; i--) {
				if(sb[i] == '/'){ return i; }
			}
			return -1;
		}

		/// <summary>
		/// Returns the text between outerStartIndex and the next "/", or null when outerStartIndex
		/// is the last character. outerEndIndex is -1 for the final segment.
		/// </summary>
		private static string readSegment(StringBuilder sb, int outerStartIndex, out int outerEndIndex) {
			if (outerStartIndex == sb.Length - 1) {
				outerEndIndex = -1;
				return null;
			}
			for (int i = outerStartIndex + 1; i < sb.Length; i++) {
				if (sb[i] == '/') {
					outerEndIndex = i;
					return sb.ToString(outerStartIndex + 1, i - outerStartIndex - 1);
				}
			}
			outerEndIndex = -1;
			return sb.ToString(outerStartIndex + 1, sb.Length - outerStartIndex - 1);
		}

		internal static string getUrisBasePathUriString(Uri sourceResponseUri) {
			if (sourceResponseUri == null) { return null; }
			string uriString = sourceResponseUri.ToString();
			int previousSlashPos = -1;
			int pathEndPos = uriString.IndexOfAny(new char[] {'?', '#'});
			for (int i = (pathEndPos < 0 ? uriString.Length : pathEndPos) - 1; i >= 0; i--) {
				if (uriString[i] == '/') { previousSlashPos = i; break;} 
			}
			if (previousSlashPos == -1) { return null; }
			return uriString.Substring(0, previousSlashPos + 1);
		}
	}
}
