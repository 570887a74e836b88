using log4net;
using System.Data.Common;

namespace WebseitenMonitor.DomainObjects.Behaviour
{
    /// <summary>
    /// result enum for Change-checks 
    /// </summary>
    public enum ChangeStateEnum
    {
        /// <summary>
        /// The numbers are set explicitly, so reordering members does not change any stored or
        /// compared value.
        /// </summary>
        Unchanged = 0,
        Changed = 1,
        Error = 2,
        Init = 3,
        New = 4
    }
	
	/// <summary>       
	/// result enum for all Check-behaviours
	/// </summary>
	public enum CheckResult
	{
		/// <summary>
		/// Values are fixed explicitly; a new member needs a new number rather than a reused one.
		/// </summary>
		Ok = 0,
		Error = 1,
		InvalidParams = 2,
	}

}
