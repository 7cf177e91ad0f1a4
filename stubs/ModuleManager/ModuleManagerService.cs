// Stands in for the Module Manager: the hub's service that watches the module bays and reports the
// module hardware in each of them. This build has no such service, so this one holds the number of
// bays the appSetting "moduleManagerBays" gives (absent or 0: the service is unavailable), starts
// with the modules the appSetting "moduleManagerModules" gives ("bay,vid,pid,uid" entries separated
// by ';', bay zero-based, VID and PID in hex; a malformed entry or a bay out of range is skipped),
// and then reports what a test or example puts into the bays through InsertModule, SetState and
// RemoveModule. Every other bay starts empty (Vacant); removing the modules brings it back to that.
using System;
using System.Configuration;
using System.Globalization;

namespace ModuleManager
{
    /// <summary>
    /// A bay's state; the names match the hub's ModuleState, which maps them by name.
    /// </summary>
    public enum BayState
    {
        Vacant,
        Enabled,
        Disabled,
        DisabledByUser,
        Busy,
        Idle,
        Error,
        OffError,
        OffForShutdown,
        Flight
    }

    /// <summary>
    /// What one bay holds. A new record is made for each change.
    /// </summary>
    public class BayHardware
    {
        public BayHardware(int bay, int vid, int pid, string uid, BayState state)
        {
            Bay = bay;
            Vid = vid;
            Pid = pid;
            Uid = uid;
            State = state;
        }

        /// <summary>
        /// Zero-based bay index.
        /// </summary>
        public int Bay { get; private set; }

        public int Vid { get; private set; }

        public int Pid { get; private set; }

        public string Uid { get; private set; }

        public BayState State { get; private set; }
    }

    public static class ModuleManagerService
    {
        private static readonly BayHardware[] _bays;

        static ModuleManagerService()
        {
            int count;
            int.TryParse(ConfigurationManager.AppSettings["moduleManagerBays"], out count);
            _bays = new BayHardware[Math.Max(count, 0)];
            for (int bay = 0; bay < _bays.Length; bay++)
            {
                _bays[bay] = new BayHardware(bay, 0, 0, null, BayState.Vacant);
            }

            var modules = ConfigurationManager.AppSettings["moduleManagerModules"] ?? string.Empty;
            foreach (var module in modules.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = module.Split(',');
                int bay, vid, pid;
                if (parts.Length == 4 && int.TryParse(parts[0].Trim(), out bay) && bay >= 0 && bay < _bays.Length &&
                    int.TryParse(parts[1].Trim(), NumberStyles.HexNumber, null, out vid) &&
                    int.TryParse(parts[2].Trim(), NumberStyles.HexNumber, null, out pid))
                {
                    _bays[bay] = new BayHardware(bay, vid, pid, parts[3].Trim(), BayState.Enabled);
                }
            }
        }

        /// <summary>
        /// Raised, on the caller's thread, with the bay's new record after each insert, state
        /// change and removal.
        /// </summary>
        public static event Action<BayHardware> BayChanged;

        public static bool Available
        {
            get { return _bays.Length > 0; }
        }

        public static int NumberOfBays
        {
            get { return _bays.Length; }
        }

        public static BayHardware GetBay(int bay)
        {
            return _bays[bay];
        }

        /// <summary>
        /// Puts a module into the bay; it reports the state Enabled.
        /// </summary>
        public static void InsertModule(int bay, int vid, int pid, string uid)
        {
            Change(new BayHardware(bay, vid, pid, uid, BayState.Enabled));
        }

        public static void SetState(int bay, BayState state)
        {
            var current = _bays[bay];
            Change(new BayHardware(bay, current.Vid, current.Pid, current.Uid, state));
        }

        public static void RemoveModule(int bay)
        {
            Change(new BayHardware(bay, 0, 0, null, BayState.Vacant));
        }

        private static void Change(BayHardware hardware)
        {
            _bays[hardware.Bay] = hardware;
            var handler = BayChanged;
            if (handler != null)
            {
                handler(hardware);
            }
        }
    }
}
