/*
 * Lets a running instance be told to bring its window forward. Start opens a NamedEvent under a
 * fixed key and runs a background thread that blocks on it. ShowTheOtherInstance sets an event
 * opened under that same key, which wakes the listener, and the listener then raises
 * ShowWindowRequested. Stop must follow Start, because it uses the thread and event that Start
 * created.
 */
namespace Brimeto.Empower.Hub.Util
{
	using System;
	using System.Reflection;
	using System.Threading;
	using Extensions;
	using log4net;

	internal class MultipleInstanceListener
	{
		private const string _activationKey = "CDDDDB91-DA22-4124-998A-EE6C5A5B2698";
		public ProtectedEventHandler ShowWindowRequested;
		private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		private NamedEvent _activateEvent;

		private bool Interrupted { get; set; }
		private Thread _thread;

		public void Start()
		{
			if (_activateEvent == null)
			{
				_activateEvent = new NamedEvent(_activationKey, false);
			}

			Interrupted = false;
			_thread = new Thread(OnThreadStart);
			_thread.Name = "MultiInstanceListener";
			_thread.Start();
		}

		public void Stop()
		{
			Interrupted = true;
			// Setting the event releases the blocked WaitOne so the thread sees Interrupted and
			// leaves its loop; without it, Join would wait forever.
			_activateEvent.Set();
			_thread.Join();
			_thread = null;
			_activateEvent.Dispose();
			_activateEvent = null;
		}

		public void ShowTheOtherInstance()
		{
			try
			{
				using (var namedEvent = new NamedEvent(_activationKey, false))
				{
					namedEvent.Set();
				}
			}
			catch (Exception E)
			{
				_log.Error(E.Message, E);
			}
		}

		void OnThreadStart()
		{
			_log.Info("[OnThreadStart] Begin.");
			while (!Interrupted)
			{
				try
				{
					_log.Info("[OnThreadStart] Sleeping...");
					if (!_activateEvent.WaitOne())
					{
						_log.Info("[OnThreadStart] Awoken.");
						continue;
					}

					_log.Info("[OnThreadStart] Awoken.");
					if (Interrupted)
					{
						break;
					}

					_log.Info("[OnThreadStart] Show Window requested");
					ShowWindowRequested.Publish();
					// Resetting after publishing makes the next pass block again until a new
					// request arrives.
					_activateEvent.Reset();
				}
				catch (Exception E)
				{
					// Failures, including a ReadOnlyExceptionCollection from subscribers, are only
					// logged so the listener keeps running.
					_log.Debug(E.Message, E);
				}
			}

			_log.Info("[OnThreadStart] End.");
		}
	}
}
