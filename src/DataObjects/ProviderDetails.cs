/*
 * Holds one device module's details and keeps the database and any UI bindings in step with them:
 * its identifiers, installer names, three associated app slots, friendly names, content provider
 * class and assembly path. Most properties only store values. The associated apps and friendly
 * names raise PropertyChanged, and their Update methods also save the change through the
 * DatabaseManager. Those saves are keyed by vid_pid_key together with DefaultFriendlyName, so both
 * should be set before any Update call. Setting DefaultFriendlyName also hands the object to the
 * database manager, whose user data the comment there ranks above the default name.
 */
using System.ComponentModel;
using Brimeto.Empower.Hub.Database;

namespace Brimeto.Empower.Hub.DataObjects
{
    /// <summary>
    /// Provides details for a device, including vid pid, apk used and package used.
    /// 
    /// Details are received from a content provider in the device and will change depending on that
    /// so getter and setters are implemented to notify and command these values need to be updated.
    /// </summary>
    public class ProviderDetails : INotifyPropertyChanged
    {
        //Members:

        /// <summary>
        /// ProviderDetails represents this module's details, displayed and cached
        /// </summary>
        private int _vid_pid_key;
        private string _apkName;
        private string _installerPackageName;
        private AssociatedApp _associatedAppOne;
        private AssociatedApp _associatedAppTwo;
        private AssociatedApp _associatedAppThree;
        private string _defaultFriendlyName;
        private int _vid;
        private int _pid;
        private string _uid;
        private string _contentProviderClassName;
        private string _assemblyPath;
        private string _userSetFriendlyName;

        /// <summary>
        /// used to update the database
        /// </summary>
        private DatabaseManager _databaseManager = DatabaseManager.Instance();

        /// <summary>
        /// Empty strings are passed in as (null)              
        /// </summary>
        public ProviderDetails(string apk, string pkg, AssociatedApp appOne, AssociatedApp appTwo, AssociatedApp appThree, string defaultFriendly, int vid, int pid, string uniqueModuleID, string contentProviderClassName, string assemblyPath, string friendlyName)
        {
            // Without a stored key this stays -1, and the Update methods pass that -1 to the
            // database as it is.
            _vid_pid_key = -1;
            // Fields are assigned directly rather than through the properties, so construction
            // raises no PropertyChanged and makes no database call.
            _apkName = apk;
            _installerPackageName = pkg;
            _associatedAppOne = appOne;
            _associatedAppTwo = appTwo;
            _associatedAppThree = appThree;
            _defaultFriendlyName = defaultFriendly;
            _vid = vid;
            _pid = pid;
            _uid = uniqueModuleID;
            _contentProviderClassName = contentProviderClassName;
            _assemblyPath = assemblyPath;
            _userSetFriendlyName = friendlyName;
        }

        /// <summary>
        /// Used when the key is already known; otherwise it matches the other constructor and also
        /// bypasses the setters.
        /// </summary>
        public ProviderDetails(int vid_pid_key, string apk, string pkg, AssociatedApp appOne, AssociatedApp appTwo, AssociatedApp appThree, string defaultFriendly, int vid, int pid, string uniqueModuleID, string contentProviderClassName, string assemblyPath, string friendlyName)
        {
            _vid_pid_key = vid_pid_key;
            _apkName = apk;
            _installerPackageName = pkg;
            _associatedAppOne = appOne;
            _associatedAppTwo = appTwo;
            _associatedAppThree = appThree;
            _defaultFriendlyName = defaultFriendly;
            _vid = vid;
            _pid = pid;
            _uid = uniqueModuleID;
            _contentProviderClassName = contentProviderClassName;
            _assemblyPath = assemblyPath;
            _userSetFriendlyName = friendlyName;
        }


        /// <summary>
        /// A plain get/set with no notification, but every Update method reads it, so changing it
        /// redirects later database writes.
        /// </summary>
        public int vid_pid_key
        {
            get => _vid_pid_key;
            set => _vid_pid_key = value;
        }
        public string ApkName
        {
            get => _apkName;
            set => _apkName = value;
        }
        public string InstallerPackageName
        {
            get => _installerPackageName;
            set => _installerPackageName = value;
        }
        public AssociatedApp AssociatedAppOne
        {
            get => _associatedAppOne;
            set
            {
                _associatedAppOne = value;
                OnPropertyChanged(nameof(AssociatedAppOne));
            }
        }
        /// <summary>
        /// Sets the property first, which raises PropertyChanged, then saves the new app as slot 1
        /// for this key and default name. The slot number is the only difference between the three
        /// Update methods.
        /// </summary>
        public void UpdateAssociatedAppOne(AssociatedApp newApp)
        {
            AssociatedAppOne = newApp;
            _databaseManager.SetAssociatedApp(vid_pid_key, DefaultFriendlyName, 1, AssociatedAppOne);
        }
        public AssociatedApp AssociatedAppTwo
        {
            get => _associatedAppTwo;
            set
            {
                _associatedAppTwo = value;
                OnPropertyChanged(nameof(AssociatedAppTwo));
            }
        }
        public void UpdateAssociatedAppTwo(AssociatedApp newApp)
        {
            AssociatedAppTwo = newApp;
            _databaseManager.SetAssociatedApp(vid_pid_key, DefaultFriendlyName, 2, AssociatedAppTwo);
        }
        public AssociatedApp AssociatedAppThree
        {
            get => _associatedAppThree;
            set
            {
                _associatedAppThree = value;
                OnPropertyChanged(nameof(AssociatedAppThree));
            }
        }
        public void UpdateAssociatedAppThree(AssociatedApp newApp)
        {
            AssociatedAppThree = newApp;
            _databaseManager.SetAssociatedApp(vid_pid_key, DefaultFriendlyName, 3, AssociatedAppThree);
        }
        /// <summary>
        /// DefaultFriendlyName is assigned first, so its database lookup and DisplayName
        /// notification happen before Uid changes; the Uid setter raises no notification.
        /// </summary>
        public void UpdateDetails(string defaultFriendly, string uniqueModuleID)
        {
            DefaultFriendlyName = defaultFriendly;
            Uid = uniqueModuleID;            
        }
        public string DefaultFriendlyName
        {
            get => _defaultFriendlyName;
            set
            {
                _defaultFriendlyName = value;
                // Runs after the new default is stored and before the notifications, so the
                // manager sees the updated name and listeners hear of it only after the call
                // returns.
                _databaseManager.GetUserDataDetails(this);  //top priority is the user set friendly               
                OnPropertyChanged(nameof(DefaultFriendlyName));
                // DisplayName is computed, so it must be announced here and from
                // UserSetFriendlyName, or bound views keep the old text.
                OnPropertyChanged(nameof(DisplayName));
            }
        }
        public string UserSetFriendlyName
        {
            get => _userSetFriendlyName;
            set
            {
                _userSetFriendlyName = value;               
                OnPropertyChanged(nameof(UserSetFriendlyName));
                OnPropertyChanged(nameof(DisplayName));
            }
        }
        /// <summary>
        /// Prefers the user's name and falls back to the default when that is null or empty; for
        /// example, a user name of "" with a default of "Sensor" yields "Sensor".
        /// </summary>
        public string DisplayName
        {
            get
            {
                if (!string.IsNullOrEmpty(UserSetFriendlyName))
                {
                    return UserSetFriendlyName;
                }
                else
                {
                    return DefaultFriendlyName;
                }
            }
        }
        public void UpdateUserSetFriendlyName(string newFriendlyName)
        {
            // A value comparison, so assigning the same text again skips both the notifications
            // and the database write, while null and "" count as different.
            if (UserSetFriendlyName != newFriendlyName)
            {
                UserSetFriendlyName = newFriendlyName;
                // Saved under the key and the current default name after the property has raised
                // its notifications.
                _databaseManager.SetFriendlyName(_vid_pid_key, DefaultFriendlyName ,UserSetFriendlyName);
            }
        }
        /// <summary>
        /// Vid, Pid, Uid, ContentProviderClassName and AssemblyPath store values without raising
        /// PropertyChanged, so bindings to them do not refresh on change.
        /// </summary>
        public int Vid
        {
            get => _vid;
            set => _vid = value;
        }
        public int Pid
        {
            get => _pid;
            set => _pid = value;
        }
        public string Uid
        {
            get => _uid;
            set => _uid = value;
        }
        /// <summary>
        /// This content provider class name represents the base module class name to be provided
        /// to the module when it is opened in a new UI.
        /// </summary>
        public string ContentProviderClassName
        {
            get => _contentProviderClassName;
            set => _contentProviderClassName = value;
        }

        public string AssemblyPath
        {
            get => _assemblyPath;
            set => _assemblyPath = value;
        }

        /// <summary>
        /// PropertyChanged event handler used to notify the listeners when this component is changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;        
        /// <summary>
        /// With no subscribers the null-conditional call does nothing, so setters can raise without
        /// checking.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
