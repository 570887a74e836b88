using log4net;
using System.Data.Common;

namespace WebseitenMonitor.Security
{
    /// <summary>
    /// result enum for authentication
    /// </summary>
    enum AuthenticationResult
    {
        /// <summary>
        /// Zero is Positive, so a default-initialised value reads as a successful authentication.
        /// </summary>
        Positive = 0,
        Negative = 1,
		Error= 2
    }
}
