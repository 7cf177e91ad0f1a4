/*
 * Keeps a folder of content-provider packages in step with the database of installed providers,
 * and raises an event for each provider it installs. Start first prepares the folder: it deletes
 * extracted subfolders, re-extracts and reinstalls each recorded package whose file still exists,
 * uninstalls records whose file is gone, then adds any other file not yet extracted. Only after
 * that does it watch the folder for "*.scp" files. Add extracts a package into a subfolder named
 * after it, loads its DLLs through ContentProviderLoader and records each provider. Created,
 * Renamed and Deleted events add or remove packages, and Changed events are debounced by a
 * one-second timer.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Threading;
using Brimeto.Empower.Hub.Database;
using Brimeto.Empower.Hub.DataObjects;
using Brimeto.Empower.Hub.SDK;

namespace Brimeto.Empower.Hub
{
    /// <summary>
    /// A class for monitoring a folder for content provider plugins.
    /// </summary>
    public class ContentProviderManager : IDisposable
    {
        #region Events

        /// <summary>
        /// Raised once for each provider that Add installs. It can fire on the caller's thread
        /// during Start or on a watcher thread later, so handlers attached after Start miss the
        /// providers added while the folder was prepared.
        /// </summary>
        public event Action<IEmpowerContentProvider, ProviderDetails> ContentProviderInstalled;

        #endregion

        #region Member Variables

        private static readonly log4net.ILog
            _log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Non-null exactly while started; Start and Stop use it as the state flag.
        /// </summary>
        private FileSystemWatcher _watcher;
        /// <summary>
        /// One-shot timer that is replaced on every Changed event, so OnUpdated runs only after
        /// changes have stopped for a second.
        /// </summary>
        private Timer _updateTimer;
        private readonly object _updateTimerLock = new object();

        #endregion

        #region Properties

        /// <summary>
        /// Read from app settings on every access, with %NAME% environment variables expanded.
        /// </summary>
        public static string ContentProvidersFolder
        {
            get
            {
                return Environment.ExpandEnvironmentVariables(ConfigurationManager.AppSettings["contentProviderInstallDiretory"]);
            }
        }
        #endregion

        #region Methods

        private DatabaseManager _databaseManager = DatabaseManager.Instance();

        public ContentProviderManager()
        {
        }

        public void Start()
        {
            if (_watcher != null)
                throw new InvalidOperationException("ContentProviderManager is already started");

            // The folder is prepared before the watcher exists, so the files handled here raise no
            // watcher events.
            PrepareContentProviderDirectory();

            CreateFileWatcherForDirectory(ContentProvidersFolder);
        }

        public void Stop()
        {
            var watcher = _watcher;
            // The field is cleared before the null check, so a second Stop throws instead of
            // disposing twice.
            _watcher = null;

            if (watcher == null)
                throw new InvalidOperationException("ContentProviderManager is already stopped");

            // Events are switched off before the handlers are detached, so no new callbacks start.
            watcher.EnableRaisingEvents = false;
            watcher.Deleted -= OnDeleted;
            watcher.Changed -= OnChanged;
            watcher.Renamed -= OnRenamed;
            watcher.Created -= OnCreated;

            watcher.Dispose();
        }

        public void Dispose()
        {
            // Stop throws when not started, so Dispose before Start, or a second Dispose, throws
            // before any folder is deleted.
            Stop();
            DeleteDirectoriesFromContentProviderPath();
        }

        #region Public Methods

        public IEmpowerContentProvider GetContentProvider(int vid, int pid, string uid, out ProviderDetails contentProviderDetails)
        {
            IEmpowerContentProvider result = null;
            var providerDetails = _databaseManager.GetContentProviderDetails(vid, pid, uid);
            contentProviderDetails = providerDetails; // We may want to send this back even if we dont find a content provider.
            if (providerDetails != null)
            {
                List<IEmpowerContentProvider> contentProviders = null;
                Assembly assembly = null;
                // Loads fresh instances from the recorded assembly path on every call. On failure
                // Load leaves contentProviders null, and the result stays null.
                ContentProviderLoader.Load(providerDetails.AssemblyPath, out assembly, out contentProviders);
                if (contentProviders != null)
                    result = contentProviders.FirstOrDefault(cp => cp.GetType().ToString().Contains(providerDetails.ContentProviderClassName)); // For not we only support 1
            }
            
            return result;
        }

        #endregion Methods

        #region Private Methods

        private void CreateFileWatcherForDirectory(string directory)
        {
            var watcher = new FileSystemWatcher(directory, "*.scp");

            // LastWrite is what raises Changed events while a package is being written.
            watcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.LastWrite;
            // Subfolders are watched too, but the "*.scp" filter limits events to package files.
            watcher.IncludeSubdirectories = true;
            watcher.InternalBufferSize = 65536;

            watcher.Created += OnCreated;
            watcher.Changed += OnChanged;
            watcher.Renamed += OnRenamed;
            watcher.Deleted += OnDeleted;

            watcher.EnableRaisingEvents = true;

            _watcher = watcher;
        }

        private void PrepareContentProviderDirectory()
        {
            CheckContentProviderPath();
            // Stale extracted folders are removed so that every package is extracted afresh below.
            DeleteDirectoriesFromContentProviderPath();

            var installedContentProviders = _databaseManager.GetAllInstalledContentProviders();

            // Returns the recorded names whose package file is missing; those still present have
            // been added by this point.
            var uninstalledProviders = ExtractInstalledContentProviders(installedContentProviders);

            UninstallContentProviders(uninstalledProviders);

            CheckForContentProvidersNotYetInstalled();
        }

        private void UninstallContentProviders(List<string> uninstalledProviders)
        {
            foreach (var provider in uninstalledProviders)
            {
                // Builds the full path, the same form that Remove passes to the database.
                _databaseManager.UninstallContentProvider(Path.Combine(ContentProvidersFolder, provider));
            }
        }

        private List<string> ExtractInstalledContentProviders(List<string> installedProviders)
        {
            // Works on a copy, so names can be removed without changing the list being enumerated.
            var uninstalledProviders = new List<string>(installedProviders);
            foreach (var contentProvider in installedProviders)
            {
                var fullContentProviderPath = Path.Combine(ContentProvidersFolder, contentProvider);
                if (File.Exists(fullContentProviderPath))
                {
                    Add(fullContentProviderPath);
                    uninstalledProviders.Remove(contentProvider);
                }
            }
            return uninstalledProviders;
        }

        private void DeleteDirectoriesFromContentProviderPath()
        {
            // Removes only subfolders; the package files in the folder itself stay.
            var availableDirectories = Directory.GetDirectories(ContentProvidersFolder);
            foreach (var availableDir in availableDirectories)
            {
                try
                {
                    Directory.Delete(availableDir, true);
                }
                catch (Exception e)
                {
                    _log.ErrorFormat("Unable to delete {0}.", availableDir);
                    _log.Error(e.Message, e);
                }
            }
        }
        private void CheckForContentProvidersNotYetInstalled()
        {
            // Lists every file, not only "*.scp". A file whose folder already exists, for example
            // one reinstalled just above, is skipped.
            var files = Directory.EnumerateFiles(ContentProvidersFolder);

            foreach (var file in files)
            {
                var fileName = Path.GetFileNameWithoutExtension(file);
                var directoryPath = Path.Combine(ContentProvidersFolder, fileName);

                if (Directory.Exists(directoryPath))
                    continue;

                Add(file);
            }
        }

        private void CheckContentProviderPath()
        {
            if (Directory.Exists(ContentProvidersFolder) == false)
                Directory.CreateDirectory(ContentProvidersFolder);
        }

        /// <summary>
        /// Every failure is logged and swallowed, so one bad package does not stop the others or
        /// the watcher.
        /// </summary>
        private void Add(string fullPath)
        {
            try
            {
                string filename = Path.GetFileNameWithoutExtension(fullPath);
                string installationFolder = Path.Combine(ContentProvidersFolder, filename);

                // Skipped when the installation folder already exists, in which case the existing
                // extracted DLLs are loaded.
                ExtractContentProvider(fullPath, installationFolder);

                // We have extracted the content provider and we now need to tell it where to live so resources can be loaded.
                ReadOnlyCollection<Assembly> contentAssembly = null;
                ReadOnlyCollection<IEmpowerContentProvider> contentProvider = null;
                // LoadAll returns false when no DLL in the folder yields a provider, which ends
                // this install through the catch below.
                if (!ContentProviderLoader.LoadAll(installationFolder, out contentAssembly, out contentProvider))
                    throw new InvalidOperationException("Failed to load content providers");

                var cpFileName = Path.GetFileName(fullPath);
                foreach (IEmpowerContentProvider cp in contentProvider)
                {
                    // Keeps the last segment of the full type name, for example
                    // "A.B.CameraProvider" becomes "CameraProvider".
                    var cpType = cp.GetType().ToString().Split('.').Last();
                    // Each provider is recorded against the assembly that defines it.
                    var cpPath = cp.GetType().Assembly.Location;

                    // The record holds the package file name and full path, the module IDs the
                    // provider reports (cast to int), the short type name and the path of the
                    // defining assembly.
                    var providerDetails = new ProviderDetails(cpFileName, fullPath, null, null, null, cp.ProductName, (int)cp.ModuleVendorID, (int)cp.ModuleProductID, cp.ModuleSerialNumber, cpType, cpPath, "");

                    _databaseManager.InstallContentProvider(providerDetails);

                    if (ContentProviderInstalled != null)
                        ContentProviderInstalled(cp, providerDetails);
                }
            }
            catch (Exception e)
            {
                _log.Error(e.Message, e);
            }
        }

        /// <summary>
        /// Tries an exclusive read open. Any IOException, including a missing file, counts as
        /// locked.
        /// </summary>
        private bool IsFileLocked(FileInfo file)
        {
            FileStream stream = null;

            try
            {
                stream = file.Open(FileMode.Open, FileAccess.Read, FileShare.None);
            }
            catch (IOException e)
            {
                _log.Error(e.Message, e);
                //the file is unavailable because it is:
                //still being written to
                //or being processed by another thread
                //or does not exist (has already been processed)
                return true;
            }
            finally
            {
                if (stream != null)
                    stream.Close();
            }

            //file is not locked
            return false;
        }

        /// <summary>
        /// IOException is logged here; other exceptions, such as an invalid archive, reach the
        /// catch in Add.
        /// </summary>
        private void ExtractContentProvider(string fullPath, string installationFolder)
        {
            try
            {
                if (!Directory.Exists(installationFolder))
                {
                    // Polls every 50 ms with no limit while the file is locked; a deleted file ends
                    // the loop, and the extraction below fails and is logged.
                    while (File.Exists(fullPath) && IsFileLocked(new FileInfo(fullPath)))
                        Thread.Sleep(50);

                    ZipFile.ExtractToDirectory(fullPath, installationFolder);
                }
            }
            catch (IOException e)
            {
                _log.Error(e.Message, e);
            }
        }

        private void Remove(string fullPath)
        {
            try
            {
                // The folder name is derived the same way as in Add, from the package name without
                // its extension.
                Directory.Delete(Path.Combine(ContentProvidersFolder, Path.GetFileNameWithoutExtension(fullPath)), true);
            }
            catch (UnauthorizedAccessException)
            {
                // Deletion fails this way while the extracted DLLs are still loaded in the
                // process.
                _log.WarnFormat("Content Provider : {0} was uninstalled while loaded in memory. Unable to delete extracted files.", fullPath);
            }
            catch (Exception e)
            {
                _log.Error(e.Message, e);
            }
            finally
            {
                // Runs in finally, so the database record is removed even when the folder cannot
                // be deleted.
                _databaseManager.UninstallContentProvider(fullPath);
            }
        }

        private  void OnCreated(object sender, FileSystemEventArgs e)
        {
            _log.Debug("[Content Provider] [CREATE]: " + e.Name);
            Add(e.FullPath);
        }

        private void OnChanged(object sender, FileSystemEventArgs e)
        {
            // Watcher events and timer callbacks run on pool threads, so the timer field is
            // only touched under its lock.
            lock (_updateTimerLock)
            {
                if (_updateTimer != null)
                {
                    _updateTimer.Dispose();
                    _updateTimer = null;
                }
                // Due in 1000 ms with an infinite period, so it fires once. For example, three
                // changes 300 ms apart give a single OnUpdated about a second after the last one.
                _updateTimer = new Timer(w => OnUpdated(sender, e), null, 1000, System.Threading.Timeout.Infinite);
            }
        }

        private void OnRenamed(object sender, RenamedEventArgs e)
        {
            _log.Debug("[Content Provider] [RENAMED]: From " + e.OldName + " To: " + e.Name);
            // The old folder and record are removed first, then the package is added under its new
            // name and a new folder.
            Remove(e.OldFullPath);
            Add(e.FullPath);
        }

        private void OnDeleted(object sender, FileSystemEventArgs e)
        {
            _log.Debug("[Content Provider] [DELETED]: " + e.Name);
            Remove(e.FullPath);
        }

        /// <summary>
        /// Only clears the timer and logs; it does not reload the changed package.
        /// </summary>
        private void OnUpdated(object sender, FileSystemEventArgs e)
        {
            lock (_updateTimerLock)
            {
                // A callback queued before OnChanged disposed its timer may find the field null.
                _updateTimer?.Dispose();
                _updateTimer = null;
            }
            _log.Debug("[Content Provider] [UPDATED]: " + e.Name);
        }
        #endregion
        #endregion
    }
}
