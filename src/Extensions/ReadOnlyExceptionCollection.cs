namespace Brimeto.Empower.Hub.Extensions
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;

	/// <summary>
	/// Thrown by Publish after all handlers have run, holding the exceptions the failing handlers
	/// threw, in the order they ran.
	/// </summary>
	public class ReadOnlyExceptionCollection : Exception
	{
		public ReadOnlyExceptionCollection(List<Exception> exceptions)
			: base(string.Format("{0} event handler(s) threw an exception.", exceptions.Count), exceptions.Count > 0 ? exceptions[0] : null)
		{
			// Copied, so later changes to the caller's list don't show here.
			Exceptions = new ReadOnlyCollection<Exception>(new List<Exception>(exceptions));
		}

		public ReadOnlyCollection<Exception> Exceptions { get; private set; }
	}
}
