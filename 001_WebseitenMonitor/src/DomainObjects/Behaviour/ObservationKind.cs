using log4net;
using System.Data.Common;

namespace WebseitenMonitor.DomainObjects.Behaviour {	
	/// <summary>
	/// Art einer Beobachtung
	/// </summary>
	public enum ObservationKind
	{
		/// <summary>
		/// Values are explicit, so added kinds should take new numbers.
		/// </summary>
		ChangeObservation =0
		,
		UserDefinedMessageObservation=1
	}
}
