namespace Brimeto.Empower.Hub.SDK
{
    /// <summary>
    /// An application a content provider links to one of its module's app slots by default.
    /// </summary>
    public class DefaultApplication
    {
        #region Constructor

        public DefaultApplication(string shortcutName, string applicationPath)
        {
            ShortcutName = shortcutName;
            ApplicationPath = applicationPath;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Name shown for the application.
        /// </summary>
        public string ShortcutName { get; set; }

        /// <summary>
        /// Path of the file started when the application is launched.
        /// </summary>
        public string ApplicationPath { get; set; }

        #endregion
    }
}
