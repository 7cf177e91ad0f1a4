using System;
using System.Collections.Generic;

namespace Brimeto.Empower.Hub.SDK
{
    /// <summary>
    /// The contract between Empower Hub and a module vendor's content provider. A content provider
    /// is a class in a DLL packed into a .scp package; the hub creates it, matches it to a module by
    /// its VID/PID (and serial number when it gives one), calls OnCreate with the module's bay, shows
    /// its details and drives its firmware update, then calls OnDestroy and Dispose when the module
    /// leaves the bay.
    /// </summary>
    public interface IEmpowerContentProvider : IDisposable
    {
        #region Module Identity

        /// <summary>
        /// USB vendor ID of the module this provider serves.
        /// </summary>
        uint ModuleVendorID { get; }

        /// <summary>
        /// USB product ID of the module this provider serves.
        /// </summary>
        uint ModuleProductID { get; }

        /// <summary>
        /// Serial number of the one module this provider serves, or null (or empty) for every module
        /// with its VID/PID.
        /// </summary>
        string ModuleSerialNumber { get; }

        #endregion

        #region Module Details

        string ProductName { get; }

        string Manufacturer { get; }

        /// <summary>
        /// The firmware version the module runs now; it changes after a successful InstallFirmware.
        /// </summary>
        string FirmwareVersion { get; }

        /// <summary>
        /// Extra details shown on the module's details view.
        /// </summary>
        IEnumerable<CustomData> CustomDataCollection { get; }

        /// <summary>
        /// Applications linked to the module's app slots until the user picks others; the first
        /// item belongs to slot one, the second to slot two, the third to slot three.
        /// </summary>
        IList<DefaultApplication> DefaultApplications { get; }

        #endregion

        #region Life Cycle

        /// <summary>
        /// Called when the provider is given the module in the bay (zero-based bay number).
        /// </summary>
        void OnCreate(uint moduleBay);

        /// <summary>
        /// Called when the module leaves the bay or another provider takes it; Dispose follows.
        /// </summary>
        void OnDestroy();

        #endregion

        #region Firmware Update

        /// <summary>
        /// True when the provider can check for and download firmware updates.
        /// </summary>
        bool SupportsOnlineFirmwareUpdate { get; }

        /// <summary>
        /// True when the provider can install firmware that it already holds.
        /// </summary>
        bool SupportsOfflineFirmwareUpdate { get; }

        /// <summary>
        /// True when a running download or install can be stopped with CancelFirmwareUpdate.
        /// </summary>
        bool IsFirmwareUpdateCancelable { get; }

        /// <summary>
        /// Returns true when firmware newer than FirmwareVersion is available, false when there is
        /// none. Throws when the check fails.
        /// </summary>
        bool CheckForFirmwareUpdate();

        /// <summary>
        /// Downloads the update found by CheckForFirmwareUpdate, reporting progress from 0 to 100.
        /// Returns true when the firmware is ready to install, false when it failed or was
        /// cancelled.
        /// </summary>
        bool DownloadFirmware(Action<int> progress);

        /// <summary>
        /// Installs the downloaded firmware on the module, reporting progress from 0 to 100.
        /// Returns true when the module runs the new firmware (FirmwareVersion is then the new
        /// version), false when it failed or was cancelled.
        /// </summary>
        bool InstallFirmware(Action<int> progress);

        /// <summary>
        /// Asks a running DownloadFirmware or InstallFirmware to stop; it then returns false.
        /// </summary>
        void CancelFirmwareUpdate();

        #endregion
    }
}
