// Stands in for the UI framework the program is built on: a view shown inside a framework window.
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace UIFramework.WinDesk.UserControls
{
    /// <summary>
    /// The window frame that hosts views.
    /// </summary>
    public interface IWindowFrameHost
    {
    }

    /// <summary>
    /// A page shown in a window frame. When it is loaded into a window it is linked to that window
    /// (when the window is a frame host) and started; when it is unloaded it is finished.
    /// </summary>
    public abstract class FrameworkView : UserControl, INotifyPropertyChanged
    {
        #region Constructor

        protected FrameworkView()
        {
            Loaded += OnViewLoaded;
            Unloaded += OnViewUnloaded;
        }

        #endregion

        #region Properties

        /// <summary>
        /// The heading of the page.
        /// </summary>
        public abstract string PageHeading { get; }

        #endregion

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region Lifecycle

        /// <summary>
        /// Called with the window frame the view has been loaded into.
        /// </summary>
        public abstract void LinkToHost(IWindowFrameHost host);

        /// <summary>
        /// Called each time the view has been loaded into its window.
        /// </summary>
        public abstract void Start();

        /// <summary>
        /// Called each time the view has been unloaded from its window.
        /// </summary>
        public abstract void Finish();

        private void OnViewLoaded(object sender, RoutedEventArgs e)
        {
            var host = Window.GetWindow(this) as IWindowFrameHost;
            if (host != null)
            {
                LinkToHost(host);
            }
            Start();
        }

        private void OnViewUnloaded(object sender, RoutedEventArgs e)
        {
            Finish();
        }

        #endregion
    }
}
