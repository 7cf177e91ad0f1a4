namespace Brimeto.Empower.Hub.Util
{
	using System;
	using System.Threading;

	/// <summary>
	/// A manual-reset event known by name: every NamedEvent made with the same name opens the same
	/// event, so setting one wakes whoever waits on another. On Windows the name is shared across
	/// processes; under Mono named events are shared only inside one process.
	/// </summary>
	internal sealed class NamedEvent : IDisposable
	{
		private EventWaitHandle _handle;

		/// <summary>
		/// Creates the event, or opens it when it already exists; initialState applies only when it
		/// is created.
		/// </summary>
		public NamedEvent(string name, bool initialState)
		{
			_handle = new EventWaitHandle(initialState, EventResetMode.ManualReset, name);
		}

		public void Set()
		{
			_handle.Set();
		}

		public void Reset()
		{
			_handle.Reset();
		}

		/// <summary>
		/// Blocks until the event is set. It stays set until Reset.
		/// </summary>
		public bool WaitOne()
		{
			return _handle.WaitOne();
		}

		public void Dispose()
		{
			if (_handle != null)
			{
				_handle.Dispose();
				_handle = null;
			}
		}
	}
}
