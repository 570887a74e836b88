/*
 * Abstract base for one observed web resource. The internal constructor sets its id, name, URL,
 * date, check-counter stamp and change state, and the class exposes them only through read-only
 * properties. Subclasses implement Check, which takes a new check-counter stamp and returns a
 * CheckResult, with any error text passed back through an out parameter.
 */
namespace WebseitenMonitor.DomainObjects.Behaviour
{
	using System;

	public abstract class Observation
	{
		#region fields

		protected int id;
		protected string name;
		protected Uri url;
		protected DateTime date;
		protected int checkCounterTimeStamp;
		protected ChangeStateEnum changeState;

		#endregion fields

		#region methods

		internal abstract CheckResult Check(int newCheckCounterTimeStamp, out string errorMsg);

		#endregion methods

		internal Observation(int id, string name, Uri url, DateTime date, int checkCounterTimeStamp, ChangeStateEnum changeState)
		{
			this.id = id;
			this.name = name;
			this.url = url;
			this.date = date;
			this.checkCounterTimeStamp = checkCounterTimeStamp;
			this.changeState = changeState;
		} //end ctor - Observation()

		#region properties

		internal int Id
		{
			get { return id; }
		}

		internal string Name
		{
			get { return name; }
		} //end property - Name

		internal Uri Url
		{
			get { return url; }
		} //end property - url

		internal DateTime Date
		{
			get { return date; }
		} //end property - date

		internal int CheckCounterTimeStamp
		{
			get { return checkCounterTimeStamp; }
		} //end property - CheckCounterTimeStamp

		internal ChangeStateEnum ChangeState
		{
			get { return changeState; }
		} //end property - ChangeState

		#endregion properties

		/// <summary>
		/// Default DateTime value (DateTime.MinValue), shared as a marker for a date that has not
		/// been set.
		/// </summary>
		internal static readonly DateTime InitDateTime = new DateTime();
	} //end class - Observation
} //end namespace
