using System;
using System.IO;
using System.Net;
using System.Text;
using log4net;

namespace WebseitenMonitor.DomainObjects.DataSource
{
	public class HttpDataSource : DataSource
	{
		private static readonly ILog log = LogManager.GetLogger(typeof(HttpDataSource));

		private HttpWebRequest httpRequest;
		private HttpWebResponse httpResponse;

		public HttpDataSource()
		{
		} //end ctor - HttpDataSource()

		/// <summary>
		/// Null until GetSourceReader has received a response. ResponseUri can differ from
		/// SourceURL when the server redirected.
		/// </summary>
		public override Uri RetrievedSourceURI
		{
			get
			{
				if (httpResponse == null)
					return null;
				return httpResponse.ResponseUri;
			} //end get
		} //end property - RetrievedSourceURI

		#region methods

		public override bool SetSourceURL(string sourceURL, out string errorMessage)
		{
			if (sourceURL == null ||
				sourceURL.Length < 7 ||
				! sourceURL.Substring(0, 7).ToLower().Equals("http://"))
			{
				errorMessage = "URL einer HTTP-Datenquelle muss mit \"http://\" beginnen.";
				return false;
			} //end if

			// Success reports an empty message, not null.
			errorMessage = "";
			this.sourceURL = sourceURL;
			return true;
		} //end method - SetSourceURL

		public override bool SetSourceEncoding(Encoding sourceEncoding, out string errorMessage)
		{
			if (sourceEncoding == null)
			{
				log.Error("Attempt to explicitly set source encoding to null - not allowed.");
				errorMessage = "SourceEncoding darf nicht explizit auf null gesetzt werden.";
				return false;
			} //end if

			this.sourceEncoding = sourceEncoding;

			errorMessage = "";
			return true;
		} //end method - SetSourceEncoding

		/// <summary>
		/// On an unknown name GetEncoding throws, and the catch turns that into false; the current
		/// encoding is then left as it was.
		/// </summary>
		public override bool SetSourceEncoding(string sourceEncodingName, out string errorMessage)
		{
			if (sourceEncodingName == null)
			{
				log.Error("Invalid parameter - sourceEncodingName is null.");
				errorMessage = "Ungültiger Parameter - SourceEncoding-Name ist null.";
				return false;
			} //end if

			try
			{
				sourceEncoding = Encoding.GetEncoding(sourceEncodingName);
			}
			catch (Exception exc)
			{
				log.Error("Exception occured during try to set source encoding by name.", exc);
				errorMessage = "Ungültiger Parameter - Entsprechendes Encoding nicht unterstützt.";
				return false;
			}

			errorMessage = "";
			return true;
		} //end method - SetSourceEncoding

		public override bool SetSourceEncoding(int sourceEncodingCodePage, out string errorMessage)
		{
			try
			{
				log.Error("Invalid parameter - sourceEncodingCodePage is null.");
				sourceEncoding = Encoding.GetEncoding(sourceEncodingCodePage);
			}
			catch (Exception exc)
			{
				log.Error("Exception occured during try to set source encoding by codepage.", exc);
				errorMessage = "Ungültiger Parameter - Entsprechendes Encoding nicht unterstützt.";
				return false;
			} //end try - catch

			errorMessage = "";
			return true;
		} //end method - SetSourceEncoding

		public override GetSourceReaderResult GetSourceReader(out TextReader sourceReader, out string errorMessage)
		{
			// A null or empty URL is rejected before any network access.
			if (sourceURL == null ||
				sourceURL.Length == 0)
			{
				sourceReader = null;
				errorMessage = "Für die Datenquelle ist keine URL definiert.";
				return GetSourceReaderResult.NoUrlDefined;
			} //end if

			Stream stream = null;
			TextReader reader = null;

			try
			{
				httpRequest =
					(HttpWebRequest) HttpWebRequest.Create(sourceURL);

				// Non-success HTTP statuses make GetResponse throw a WebException, so they end in
				// the catch and return ExceptionOccured.
				httpResponse =
					(HttpWebResponse) httpRequest.GetResponse();

				if (httpResponse != null)
				{
					stream = httpResponse.GetResponseStream();

					// An explicitly set encoding takes precedence; otherwise the charset from the
					// response header is tried.
					if (sourceEncoding == null)
					{
						Encoding httpRenderingEncoding = null;

						try
						{
							// CharacterSet may be empty or name an unsupported charset; the throw
							// is swallowed so the fallback below applies.
							httpRenderingEncoding =
								Encoding.GetEncoding(httpResponse.CharacterSet);
						}
						catch
						{
							//bad: probably the webserver is misconfigured
						} //end try - catch

						//try iso-8859-1 encoding as fallback/default if http header isn't well formed...
						if (httpRenderingEncoding == null)
						{
							try
							{
								httpRenderingEncoding =
									Encoding.GetEncoding("iso-8859-1");
							}
							catch
							{
								//odd
							} //end try - catch
						} //end if

						// A StreamReader without an encoding decodes as UTF-8.
						if (httpRenderingEncoding != null)
							reader = new StreamReader(stream, httpRenderingEncoding);
						else
							reader = new StreamReader(stream);
					}
					else
					{
						reader = new StreamReader(stream, sourceEncoding);
					} //end if - else
				} //end if
			}
			catch (Exception exc)
			{
				log.Warn("Exception occured while obtaining DataSource stream", exc);

				sourceReader = null;
				errorMessage = "Zugriff auf Datenquelle fehlgeschlagen. Exception aufgetreten.";

				// Only the outermost object created so far is closed, because closing the reader
				// also closes the stream it wraps.
				try
				{
					if (reader != null)
						reader.Close();
					else if (stream != null)
						stream.Close();
					else if (httpResponse != null)
						httpResponse.Close();
				}
				catch (Exception exc2)
				{
					log.Warn("Exception occured while trying to close DataSource stream in response to an exception", exc2);
				} //end try - catch

				return GetSourceReaderResult.ExceptionOccured;
			} //end try - catch

			// The reader stays null only when GetResponse returned null, which is reported as
			// NoSourceStreamObtainable.
			if (reader != null)
			{
				sourceReader = reader;
				errorMessage = "";
				return GetSourceReaderResult.Ok;
			}
			else
			{
				sourceReader = null;
				errorMessage = "Zugriff auf Datenquelle ist fehlgeschlagen.";
				return GetSourceReaderResult.NoSourceStreamObtainable;
			} //end if - else
		} //end method - GetSourceReader

		#endregion methods
	}
}
