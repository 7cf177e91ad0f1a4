// Stand-in for a module vendor's content provider plug-in and the module it drives. It serves one
// made-up VID/PID (any serial). The device's firmware version starts at 1.0.0 and is kept by this
// instance. Its firmware updates are files named by version in the "firmware" folder beside this
// DLL (for example firmware/1.1.0.bin): check finds a newer one, download copies it with progress
// into the "download" folder beside this DLL, install takes its version.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Brimeto.Empower.Hub.SDK;

namespace SampleContentProvider
{
    public class SampleModuleProvider : IEmpowerContentProvider
    {
        #region Constants

        public const uint VendorId = 0xE11B;
        public const uint ProductId = 0x0001;
        public const string InitialFirmwareVersion = "1.0.0";

        #endregion

        #region Member Variables

        private readonly string _folder = Path.GetDirectoryName(typeof(SampleModuleProvider).Assembly.Location);
        private Version _firmwareVersion = new Version(InitialFirmwareVersion);
        private string _availableFirmwareFile;
        private string _downloadedFirmwareFile;
        private volatile bool _cancelRequested;
        private uint? _moduleBay;

        #endregion

        #region Properties

        public uint ModuleVendorID => VendorId;
        public uint ModuleProductID => ProductId;
        public string ModuleSerialNumber => null;
        public string ProductName => "Sample Module";
        public string Manufacturer => "Sample Vendor";
        public string FirmwareVersion => _firmwareVersion.ToString();

        public IEnumerable<CustomData> CustomDataCollection => new[]
        {
            new CustomData("Hardware revision", "A", CustomData.CustomDataType.String),
            new CustomData("Interfaces", new List<string> { "USB", "Serial" }, CustomData.CustomDataType.StringList),
            // The bay the hub gave the module in OnCreate; not shown before that.
            new CustomData("Module bay", _moduleBay.ToString(), _moduleBay.HasValue ? CustomData.CustomDataType.String : CustomData.CustomDataType.None)
        };

        public IList<DefaultApplication> DefaultApplications { get; } = new List<DefaultApplication>
        {
            new DefaultApplication("Sample Viewer", "notepad.exe")
        };

        public bool SupportsOnlineFirmwareUpdate => true;
        public bool SupportsOfflineFirmwareUpdate => false;
        public bool IsFirmwareUpdateCancelable => true;

        /// <summary>
        /// Folder of the firmware files this vendor publishes.
        /// </summary>
        public string FirmwareFolder => Path.Combine(_folder, "firmware");

        /// <summary>
        /// Folder the download copies the firmware file into.
        /// </summary>
        public string DownloadFolder => Path.Combine(_folder, "download");

        #endregion

        #region Life Cycle

        public void OnCreate(uint moduleBay)
        {
            _moduleBay = moduleBay;
        }

        public void OnDestroy()
        {
            _cancelRequested = true;
            _moduleBay = null;
        }

        public void Dispose()
        {
        }

        #endregion

        #region Firmware Update

        public bool CheckForFirmwareUpdate()
        {
            _availableFirmwareFile = null;
            if (!Directory.Exists(FirmwareFolder))
                return false;

            Version newest = _firmwareVersion;
            foreach (var file in Directory.GetFiles(FirmwareFolder, "*.bin"))
            {
                Version version;
                if (Version.TryParse(Path.GetFileNameWithoutExtension(file), out version) && version > newest)
                {
                    newest = version;
                    _availableFirmwareFile = file;
                }
            }
            return _availableFirmwareFile != null;
        }

        public bool DownloadFirmware(Action<int> progress)
        {
            _cancelRequested = false;
            if (_availableFirmwareFile == null)
                return false;

            Directory.CreateDirectory(DownloadFolder);
            var target = Path.Combine(DownloadFolder, Path.GetFileName(_availableFirmwareFile));
            using (var source = File.OpenRead(_availableFirmwareFile))
            using (var destination = File.Create(target))
            {
                var buffer = new byte[4096];
                long copied = 0;
                int read;
                while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
                {
                    if (_cancelRequested)
                        break;

                    destination.Write(buffer, 0, read);
                    copied += read;
                    progress((int)(copied * 100 / source.Length));
                }
            }

            if (_cancelRequested)
            {
                File.Delete(target);
                return false;
            }

            progress(100);
            _downloadedFirmwareFile = target;
            return true;
        }

        public bool InstallFirmware(Action<int> progress)
        {
            _cancelRequested = false;
            if (_downloadedFirmwareFile == null || !File.Exists(_downloadedFirmwareFile))
                return false;

            progress(0);
            if (_cancelRequested)
                return false;

            _firmwareVersion = Version.Parse(Path.GetFileNameWithoutExtension(_downloadedFirmwareFile));
            _availableFirmwareFile = null;
            _downloadedFirmwareFile = null;
            progress(100);
            return true;
        }

        public void CancelFirmwareUpdate()
        {
            _cancelRequested = true;
        }

        #endregion
    }
}
