namespace WebseitenMonitor.DomainObjects.DataSource
{
	using System;
	using System.IO;
	using System.Text;
	using log4net;

	/// <summary>
	/// Abstract text source. The Set methods report a rejected value through false and a message
	/// instead of throwing.
	/// </summary>
	public abstract class DataSource
	{
		private static readonly ILog log = LogManager.GetLogger(typeof(DataSource));

		#region fields

		protected string sourceURL;
		protected Encoding sourceEncoding;

		#endregion fields

		#region constructors

		protected DataSource()
		{
		} //end ctor - DataSource()

		#endregion constructors

		#region properties

		/// <summary>
		/// The resource identifier for the datasource (typically URL).
		/// </summary>
		public string SourceURL
		{
			get { return sourceURL; }
		}

		/// <summary>
		/// The encoding/codepage used when reading the source.
		/// </summary>
		public Encoding SourceEncoding
		{
			get { return sourceEncoding; }
		}

		#endregion properties

		#region methods

		public enum GetSourceReaderResult
		{
			Ok,
			NoUrlDefined,
			NoSourceStreamObtainable,
			ExceptionOccured
		} //end enum - GetSourceReaderResult

		public abstract bool SetSourceURL(string sourceURL, out string errorMessage);

		public abstract bool SetSourceEncoding(Encoding sourceEncoding, out string errorMessage);

		public abstract bool SetSourceEncoding(string sourceEncodingName, out string errorMessage);

		public abstract bool SetSourceEncoding(int sourceEncodingCodePage, out string errorMessage);

		/// <summary>
		/// On Ok the caller owns the returned reader and must close it; the source does not keep
		/// track of it.
		/// </summary>
		public abstract GetSourceReaderResult GetSourceReader(out TextReader sourceReader, out string errorMessage);

		/// <summary>
		/// The address that actually answered; in HttpDataSource this can differ from SourceURL
		/// after redirects, and it is null before any response.
		/// </summary>
		public abstract Uri RetrievedSourceURI{ get; }

		#endregion methods
	} //end class - DataSource
} //end namespace
