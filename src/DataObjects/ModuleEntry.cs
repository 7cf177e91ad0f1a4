using Brimeto.Empower.Hub.Util;

namespace Brimeto.Empower.Hub.DataObjects
{
    /// <summary>
    /// The hardware in one module bay as the Module Manager reports it.
    /// </summary>
    public class ModuleEntry
    {
        /// <summary>
        /// Zero-based bay index.
        /// </summary>
        public int ModuleBay { get; set; }

        public int VID { get; set; }

        public int PID { get; set; }

        /// <summary>
        /// The module's unique id (serial number); null when the bay is empty.
        /// </summary>
        public string UID { get; set; }

        public ModuleState State { get; set; }
    }
}
