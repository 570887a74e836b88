using System;
using System.Text;
using System.IO;
using System.Net;

namespace WebseitenMonitor.HttpUtilities
{
	/// <summary>
	/// Fetches an HTML page in two steps: a HEAD request checks status and mime type, then a GET
	/// returns the body as a reader. The encoding comes from SetSourceEncoding if set, otherwise
	/// from the response charset.
	/// </summary>
	public class HttpHtmlRetriever {
		// Enum-Type RetrieveResult:
		internal enum RetrieveResult { Ok, InvalidUrl, NotAHttpUrl, InvalidResponseMimeType,
			InvalidResponseStatusCode, NoSourceStreamObtainable, ExceptionOccured, Error };
		// log4net logger
		private static readonly log4net.ILog log =
			log4net.LogManager.GetLogger(typeof(HttpHtmlRetriever));
		
		// accepted response mime-types
		string[] acceptTypes = { "text/html", "application/xhtml+xml" };
		// explicitly set source encoding
		private Encoding sourceEncoding = null;

		// Method to build the Accept-Header-Value for the Request DOES CURRENTLY RETURN NULL AND IS UNUSED
		private string createRequestAcceptValue() {
			return null;
		} // end private method createRequestAcceptValue

		// Method to check a response mime-type for validity (compliance with acceptTypes)
		private bool checkResponseMimeType(string mimeType) {
			// StartsWith lets parameters pass, e.g. "text/html; charset=utf-8" matches
			// "text/html". ToLower makes "Text/HTML" match too.
			mimeType = mimeType.Trim().ToLower();

			foreach(string acceptType in acceptTypes) {
				if(mimeType.StartsWith(acceptType))
					return true;
			} // end foreach

			return false;
		} // end private method checkResponseMimeType

		/*
		 * Method setSourceEncoding
		 * does explicitly set the source encoding for the html response content sent by the targeted web server.
		 * After using this method, calls to Retrieve(...) will obtain their response stream with the explicitly defined source encoding.
		 */
		public bool SetSourceEncoding(Encoding sourceEncoding, out string errorMessage) {
			// Null is refused, so once an encoding is set this instance never falls back to the
			// response charset again.
			if(sourceEncoding == null) {
				log.Error("Attempt to explicitly set source encoding to null - not allowed.");
				errorMessage = "SourceEncoding darf nicht explizit auf null gesetzt werden.";
				return false;
			} // end if

			this.sourceEncoding = sourceEncoding;
			errorMessage = "";
			return true;
		} // end public method setSourceEncoding (1st overloaded)

		/*
		 * Method setSourceEncoding
		 * does explicitly set the source encoding for the html response content sent by the targeted web server.
		 * After using this method, calls to Retrieve(...) will obtain their response stream with the explicitly defined source encoding.
		 */
		public bool SetSourceEncoding(string sourceEncodingName, out string errorMessage) {
			if(sourceEncodingName == null) {
				log.Error("Invalid parameter - sourceEncodingName is null.");
				errorMessage =  "Ungültiger Parameter - SourceEncoding-Name ist null.";
				return false;
			} // end if
			
			try {
				// GetEncoding throws for unknown names before the assignment, so a failed call
				// keeps the previous encoding.
				sourceEncoding = Encoding.GetEncoding(sourceEncodingName);
			} // end try

			catch(Exception e) {
				log.Error("Exception occured during try to set source encoding by name.", e);
				errorMessage = "Ungültiger Parameter - Entsprechendes Encoding nicht unterstützt.";
				return false;
			} // end catch

			errorMessage = "";
			return true;
		} // end public method setSourceEncoding (2nd overloaded)
		
		/*
		 * Method setSourceEncoding
		 * does explicitly set the source encoding for the html response content sent by the targeted web server.
		 * After using this method, calls to Retrieve(...) will obtain their response stream with the explicitly defined source encoding.
		 */
		public bool SetSourceEncoding(int sourceEncodingCodePage, out string errorMessage) {
			try {
				// Unsupported code pages throw before the assignment, so the previous encoding
				// stays in place.
				sourceEncoding = Encoding.GetEncoding(sourceEncodingCodePage);
			} // end try

			catch(Exception e) {
				log.Error("Exception occured during try to set source encoding by codepage.", e);
				errorMessage = "Ungültiger Parameter - Entsprechendes Encoding nicht unterstützt.";
				return false;
			} // end catch

			errorMessage = "";
			return true;
		} // end public method setSourceEncoding (3rd overloaded)

		/*
		 * Method Retrieve
		 * does retrieve html-content from a given url and reads it into a string.
		 */
		internal RetrieveResult Retrieve(string sourceUrl, out string sourceString, out string errorMsg) {
			// On Ok the whole body is read and the reader is closed here; the caller gets only the
			// string.
			System.IO.TextReader sourceReader;
			RetrieveResult result = Retrieve(sourceUrl, out sourceReader, out errorMsg);
			if(sourceReader != null) try {
				sourceString = sourceReader.ReadToEnd();
				sourceReader.Close(); }
			catch {
				errorMsg =
					"Response-Text konnte nicht erfolgreich ausgelesen werden.";
				sourceString = null;
				// A read failure overrides whatever result Retrieve returned.
				return RetrieveResult.ExceptionOccured;
			}
			else
				sourceString = null;

			return result;
		} // end internal method Retrieve (1st overloaded)

		/*
		 * Method Retrieve
		 * is the central HTML-retrieving function which does retrieve html-content from a given url.
		 */
		internal RetrieveResult Retrieve(string sourceUrl, out TextReader sourceReader,
		out string errorMsg) {
			if(sourceUrl == null) {
				sourceReader = null;
				errorMsg =
					"Es wurde keine Quell-Url übergeben.";
				return RetrieveResult.InvalidUrl;
			} // end if

			Uri reqUri = null;

			// Relative or malformed strings throw UriFormatException and end as InvalidUrl, the
			// same as null.
			try { reqUri = new Uri(sourceUrl); }
			catch(UriFormatException) { /* Caught: do not nothing - proceed as if reqUri null */ }

			if(reqUri == null) {
				sourceReader = null;
				errorMsg =
					"Es wurde eine syntaktisch inkorrekte Quell-Url übergeben.";
				return RetrieveResult.InvalidUrl;
			} // end if

			Stream responseStream = null;
			TextReader resultTextReader = null;

			WebRequest preRequest = null;
			HttpWebRequest preHttpRequest = null;
			WebRequest mainRequest = null;
			HttpWebRequest mainHttpRequest = null;
			HttpWebResponse mainHttpResponse = null;

			try {
				preRequest = WebRequest.Create(reqUri);
				if(preRequest == null) {
					sourceReader = null;
					errorMsg =
						"Es konnte kein Web-Request erzeugt werden.";
					return RetrieveResult.Error;
				} // end if

				// Non-HTTP schemes produce a different WebRequest type and are rejected here.
				preHttpRequest = preRequest as HttpWebRequest;
				if(preHttpRequest == null) {
					sourceReader = null;
					errorMsg =
						"Bei der übergebenen Url handelt es sich um keine Http-entsprechende.";
					return RetrieveResult.NotAHttpUrl;
				} // end if

				// Keep-alive leaves the connection open for the GET that follows.
				preHttpRequest.KeepAlive = true;
				preHttpRequest.Method = "HEAD";

				// An error status (405 among them) comes as a WebException that carries the response.
				HttpWebResponse preHttpResponse;
				try { preHttpResponse = (HttpWebResponse) preHttpRequest.GetResponse(); }
				catch(WebException we) {
					if(we.Response == null) throw;
					preHttpResponse = (HttpWebResponse) we.Response;
				} // end catch

				if(preHttpResponse == null) {
					sourceReader = null;
					errorMsg =
						"Es konnte kein Web-Response bezogen werden.";
					return RetrieveResult.Error;
				} // end if

				try { preHttpResponse.Close(); } catch { /* Caught; do not nothing */ }

				// 405 means the server refuses HEAD. The page is still fetched with GET, but the
				// mime type is then checked only on the GET response.
				if(preHttpResponse.StatusCode == HttpStatusCode.OK || // Statuscode OK
					preHttpResponse.StatusCode == HttpStatusCode.NoContent || // Statuscode NoContent
					preHttpResponse.StatusCode == HttpStatusCode.MethodNotAllowed) { // Statuscode MethodNotAllowed

					if(preHttpResponse.StatusCode == HttpStatusCode.MethodNotAllowed) // If Statuscode MethodNotAllowed
						log.Info("HTTP-HEAD Request answered with MethodNotAllowed-Response-Statuscode (Url: " + reqUri.ToString() + ")");
					// If Status-Code is MethodNotAllowed, we can not check the preResponse mime-type

					else if(!checkResponseMimeType(preHttpResponse.ContentType)) {
						sourceReader = null;
						errorMsg =
							"Der bezogene Web-Response hat einen ungültigen Mime-Type.";
						return RetrieveResult.InvalidResponseMimeType;
					} // end if

					mainRequest = WebRequest.Create(reqUri);
					if(mainRequest == null) {
						sourceReader = null;
						errorMsg =
							"Es konnte kein Web-Request erzeugt werden.";
						return RetrieveResult.Error;
					} // end if

					mainHttpRequest = mainRequest as HttpWebRequest;
					if(mainHttpRequest == null) {
						sourceReader = null;
						errorMsg =
							"Bei der übergebenen Url handelt es sich um keine Http-entsprechende.";
						return RetrieveResult.NotAHttpUrl;
					} // end if

					mainHttpRequest.KeepAlive = false;
					mainHttpRequest.Method = "GET";

					// Unlike the HEAD request, an error status here throws WebException and ends
					// in the outer catch as ExceptionOccured. The status check below therefore
					// sees only non-error codes.
					mainHttpResponse = (HttpWebResponse) mainHttpRequest.GetResponse();

					if(mainHttpResponse == null) {
						sourceReader = null;
						errorMsg =
							"Es konnte kein Web-Response bezogen werden.";
						return RetrieveResult.Error;
					} // end if

					if(mainHttpResponse.StatusCode != HttpStatusCode.OK) {
						try { mainHttpResponse.Close(); } catch { /* Caught; do not nothing */ }
						sourceReader = null;
						errorMsg =
							"Der bezogene Web-Response hat einen ungültigen Statuscode.";
						return RetrieveResult.InvalidResponseStatusCode;
					} // end if

					if(!checkResponseMimeType(mainHttpResponse.ContentType)) {
						try { mainHttpResponse.Close(); } catch { /* Caught; do not nothing */ }
						sourceReader = null;
						errorMsg =
							"Der bezogene Web-Response hat einen ungültigen Mime-Type.";
						return RetrieveResult.InvalidResponseMimeType;
					} // end if
				} // end if

				else { // Invalid status code
					sourceReader = null;
					errorMsg =
						"Der bezogene Web-Response hat einen ungültigen Statuscode.";
					return RetrieveResult.InvalidResponseStatusCode;
				} // end else

				// From here the stream belongs to the returned reader; closing the reader closes
				// the stream and releases the response.
				responseStream = mainHttpResponse.GetResponseStream();

				if(sourceEncoding == null) { // Use the character set reported by the response
					Encoding encoding = null;
					try {
						// A missing or unknown charset throws here and falls through to
						// ISO-8859-1. If even that fails, StreamReader uses its UTF-8 default.
						encoding = System.Text.Encoding.GetEncoding(mainHttpResponse.CharacterSet);
					} // end try
					catch { /* Caught; do not nothing */ }

					if(encoding == null) { // Unsuccessfull encoding by parsed character set; using ISO-8859-1 as default
						try {
							encoding = System.Text.Encoding.GetEncoding("iso-8859-1");
						} // end try
						catch { /* Caught; do not nothing */ }

						if(encoding == null) // Unsuccessfull encoding by ISO-8859-1; giving up
							resultTextReader = new System.IO.StreamReader(responseStream);
						else
							resultTextReader = new System.IO.StreamReader(responseStream, encoding);
					} // end if - unsuccessfull encoding by parsed character set
					else
						resultTextReader = new System.IO.StreamReader(responseStream, encoding);
				} // end if - no explicitly set source encoding

				else // use explicitly set source encoding for charactersets
					resultTextReader = new System.IO.StreamReader(responseStream, sourceEncoding);
				
			} // end try
			
			catch(Exception e) {
				log.Warn("Exception occured while obtaining DataSource stream", e);
				sourceReader = null;
				errorMsg =
					"Zugriff auf Datenquelle fehlgeschlagen. Exception aufgetreten.";
				// Try to close resources
				try {
					// Closing the outermost object that exists also closes the ones beneath it, so
					// one Close is enough.
					if(resultTextReader != null) resultTextReader.Close();
					else if(responseStream != null) responseStream.Close();
					else if(mainHttpResponse != null) mainHttpResponse.Close();
				}
				catch(Exception ce) {
					log.Warn("Exception occured while trying to close DataSource stream in response to an exception", ce);
				} // end catch
				return RetrieveResult.ExceptionOccured;
			} // end catch
			
			// On Ok the caller owns sourceReader and must close it.
			if(resultTextReader != null) {
				sourceReader = resultTextReader;
				errorMsg =
					"";
				return RetrieveResult.Ok;
			} // end if

			else {
				sourceReader = null;
				errorMsg =
					"Zugriff auf Datenquelle ist fehlgeschlagen.";
				return RetrieveResult.NoSourceStreamObtainable;
			} // end else
			
		} // end internal method Retrieve (2nd overloaded)

	} // end public class HttpHtmlRetriever
} // end namespace WebseitenMonitor.HttpUtilities
