using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Reflection;
using Brimeto.Empower.Hub.SDK;

namespace Brimeto.Empower.Hub
{
    /// <summary>
    /// This class is called by the application on loading.
    /// The job is to search folders for ALL Empower compatible Content Providers
    /// and create a dictionary of these for the application to use.
    /// </summary>
    public class ContentProviderLoader
    {
        #region Member Variables

        private static readonly log4net.ILog
            _log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        #region Methods

        /// <summary>
        /// Create an instance of the target implementation class found in the DLL.
        /// </summary>
        public static IEmpowerContentProvider CreateInstance(Assembly assembly, string contentProviderName)
        {
            // Returns null when the named type does not implement IEmpowerContentProvider, so
            // callers may receive null entries.
            return assembly.CreateInstance(contentProviderName) as IEmpowerContentProvider;
        }

        /// <summary>
        /// Load a DLL containing a plugin
        /// </summary>
        public static bool LoadAll(string directoryPath, out ReadOnlyCollection<Assembly> contentProviderAssemblies, out ReadOnlyCollection<IEmpowerContentProvider> contentProviders)
        {
            contentProviderAssemblies = null;
            contentProviders = null;

            var tempContentProviderAssemblies = new List<Assembly>();
            Assembly tempContentProviderAssembly = null;
            List<IEmpowerContentProvider> tempContentProviders = null;

            var tempContentProvidersDiscovered = new List<IEmpowerContentProvider>();

            // Only top-level DLLs are scanned; assemblies in subfolders of the directory are not
            // considered.
            var contentProvidersFiles = Directory.EnumerateFiles(directoryPath, "*.dll");
            foreach (string fullPath in contentProvidersFiles)
            {
                if (Load(fullPath, out tempContentProviderAssembly, out tempContentProviders))
                {
                    tempContentProviderAssemblies.Add(tempContentProviderAssembly);
                    tempContentProvidersDiscovered.AddRange(tempContentProviders);
                }

                // Reset so a failed Load on the next file cannot leave values from the previous
                // file in place.
                tempContentProviderAssembly = null;
                tempContentProviders = null;
            }

            // An empty result is reported as failure and both out values stay null, so callers
            // must check the return value before touching them.
            if (tempContentProviderAssemblies.Count == 0 || tempContentProvidersDiscovered.Count == 0)
                return false;

            contentProviderAssemblies = new ReadOnlyCollection<Assembly>(tempContentProviderAssemblies);
            contentProviders = new ReadOnlyCollection<IEmpowerContentProvider>(tempContentProvidersDiscovered);

            return true;
        }

        public static bool Load(string fullPath, out Assembly contentProvidersAssembly, out List<IEmpowerContentProvider> contentProviders)
        {
            var retVal = false;
            contentProvidersAssembly = null;
            contentProviders = null;

            // The SDK assembly is skipped because it defines the interface itself and is not a
            // provider.
            if (fullPath.EndsWith("\\Empower.Hub.SDK.dll"))
                return false;

            try
            {
                _log.DebugFormat("Attempting to load ContentProvider from : {0}", fullPath);

                // LoadFile loads by exact path, so the same DLL extracted to two folders loads
                // twice, as two separate assemblies.
                var contentProvidersAssemblyLoaded = Assembly.LoadFile(fullPath);

                var typesInAssembly = contentProvidersAssemblyLoaded.GetTypes();

                var contentProvidersInAssembly = new List<IEmpowerContentProvider>();
                foreach (Type type in typesInAssembly)
                {
                    // Matches by interface name only, so an interface with the same simple name
                    // from another assembly also counts. Abstract classes and interfaces can't be
                    // created, so they are passed over.
                    if (!type.IsAbstract && null != type.GetInterface(typeof(IEmpowerContentProvider).Name))
                        contentProvidersInAssembly.Add(CreateInstance(contentProvidersAssemblyLoaded, type.FullName));
                }

                // An assembly with no provider types still counts as a failure and is left loaded.
                if (contentProvidersInAssembly.Count > 0)
                {
                    contentProvidersAssembly = contentProvidersAssemblyLoaded;
                    contentProviders = contentProvidersInAssembly;
                    retVal = true;
                }
            }
            catch (ReflectionTypeLoadException r)
            {
                foreach (var ex in r.LoaderExceptions)
                    _log.Error(ex.Message, ex);

                _log.Error(r.Message, r);
            }
            catch (Exception e)
            {
                _log.Error(e.Message, e);
            }

            return retVal;
        }

        #endregion
    }
}
