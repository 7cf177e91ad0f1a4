using System;
using System.Reflection;
using System.Windows;
using log4net;

namespace Brimeto.Empower.Hub
{
    /// <summary>
    /// Shows the program's name, its maker and the version of this assembly.
    /// </summary>
    public partial class AboutWindow : Window
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region Constructor

        public AboutWindow()
        {
            InitializeComponent();
            DataContext = this;
            _log.DebugFormat("About window opened, version {0}", VersionNumber);
        }

        #endregion

        #region Properties

        /// <summary>
        /// The company this assembly names as its maker.
        /// </summary>
        public string Manufacturer
        {
            get
            {
                var company = (AssemblyCompanyAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyCompanyAttribute));
                return company != null ? company.Company : string.Empty;
            }
        }

        public string VersionNumber
        {
            get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); }
        }

        #endregion
    }
}
