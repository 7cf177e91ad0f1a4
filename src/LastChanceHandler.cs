using System;
using System.Diagnostics;
using System.Reflection;

namespace Brimeto.Empower.Hub
{
    /// <summary>
    /// Handler to be called when another thread has had an unhandled exception. This
    /// handler attempts to log that exception to the log file before the process dies. 
    /// </summary>
    public class LastChanceHandler
    {
        #region Member Variables

        private static readonly log4net.ILog
            _log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        // By default, the LastChanceHandler will runtime will kill the
        // application if another exception occurs while processing this handler.
        // However, if the same exception is fired multiple times (common
        // in our scenario since they maintained their log handle), then
        // we end up with a partially terminated application before the
        // exception handler completes. Set up a single flag to
        // let us know if we are already terminating the application.
        private bool _hadUnhandledException;

        #endregion

        #region Methods

        public void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // An unhandled exception has occurred on another thread of our application.
            // Try to log this exception - however, we are in "unknown" territory so
            // we may not succeed in doing so.

            string defaultExceptionMessage =
                "The application has encountered a critical error and must close.";

            Exception exception = e.ExceptionObject as Exception;
            if (null == exception)
            {
                _log.FatalFormat
                (
                    "Unhandled exception (that we cannot cast to Exception), killing application: {0}",
                    e.ExceptionObject
                );
            }
            else
            {
                // There are certain exception objects that would not actually be "Exception" - eg. 
                // calling IntPtr.FindClose on an invalid bookmark would bubble up an SEHException.
                // From these sorts of exception, we do not know where they originated from.
                // We will catch the general case here and give a more specific catch for out of memory.
                // This should cover many of the "unknown" cases.

                Exception memoryException = exception;
                // Walks the inner exception chain so a wrapped OutOfMemoryException still picks
                // the memory message.
                while (null != memoryException)
                {
                    if (memoryException is System.OutOfMemoryException)
                    {
                        defaultExceptionMessage = "Program memory is critically low and the application must close.";
                        break;
                    }
                    memoryException = memoryException.InnerException;
                }

                _log.Fatal(defaultExceptionMessage, exception);
            }

            // Next, kill the process - we will not be able to recover the application at this point.
            if (_hadUnhandledException)
            {
                // Already going down, just return and let the other thread kill things
                return;
            }

            _hadUnhandledException = true;
            // Kill ends the process at once, so no finally blocks or shutdown handlers run after
            // this.
            Process.GetCurrentProcess().Kill();
        }

        #endregion
    }
}
