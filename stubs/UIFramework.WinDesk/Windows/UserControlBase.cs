// Stands in for the UI framework the program is built on: the base of the program's user controls.
using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using log4net;

namespace UIFramework.WinDesk.Windows
{
    /// <summary>
    /// Base of the program's user controls. The constructor runs the setup hooks in a fixed order:
    /// InitializeControls, SetDataContext, then Subscribe, which routes SizeChanged to
    /// OnControlSizeChanged. Dispose runs Unsubscribe.
    /// </summary>
    public abstract class UserControlBase : UserControl, INotifyPropertyChanged, IDisposable
    {
        #region Fields

        protected static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private bool _disposed;

        #endregion

        #region Constructor

        protected UserControlBase()
        {
            InitializeControls();
            SetDataContext();
            Subscribe();
        }

        #endregion

        #region Properties

        /// <summary>
        /// True while the control is wider than it is tall.
        /// </summary>
        protected bool IsModuleBayLandscape
        {
            get { return ActualWidth > ActualHeight; }
        }

        #endregion

        #region Setup Hooks

        /// <summary>
        /// Builds the control's content, typically by calling InitializeComponent. Controls that
        /// build their content themselves leave it as is.
        /// </summary>
        protected virtual void InitializeControls()
        {
        }

        /// <summary>
        /// Sets the control's DataContext. Controls that keep the one they inherit, or are given
        /// one later, leave it as is.
        /// </summary>
        protected virtual void SetDataContext()
        {
        }

        /// <summary>
        /// Attaches the control's handlers; the base routes SizeChanged to OnControlSizeChanged.
        /// </summary>
        protected virtual void Subscribe()
        {
            SizeChanged += OnSizeChanged;
        }

        /// <summary>
        /// Detaches what Subscribe attached.
        /// </summary>
        protected virtual void Unsubscribe()
        {
            SizeChanged -= OnSizeChanged;
        }

        /// <summary>
        /// Called each time the control's size has changed.
        /// </summary>
        public virtual void OnControlSizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            OnControlSizeChanged(sender, e);
        }

        #endregion

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region Threading

        /// <summary>
        /// Runs the action on the control's UI thread and waits for it; on that thread it runs
        /// at once.
        /// </summary>
        protected void InvokeOnMainThread(Action action)
        {
            if (Dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                Dispatcher.Invoke(action);
            }
        }

        #endregion

        #region IDisposable

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                Unsubscribe();
            }
            _disposed = true;
        }

        #endregion
    }
}
