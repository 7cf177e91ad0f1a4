using System;
using System.Collections.Generic;
using System.Reflection;
using Brimeto.Empower.Hub.DataObjects;
using log4net;

namespace Brimeto.Empower.Hub
{
    /// <summary>
    /// Holds the module model of each bay. It owns the ModuleClaimsCoordinator, keeps the models
    /// the coordinator raises and tells the bays' views when a bay's model changes.
    /// </summary>
    public class ModuleModelBroker
    {
        #region Events

        /// <summary>
        /// Raised with the bay and its new model; the model is null after the module is removed.
        /// </summary>
        public event Action<int, ModuleModel> ModuleModelChanged;

        #endregion

        #region Member Variables

        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private static readonly ModuleModelBroker _instance = new ModuleModelBroker();

        private readonly Dictionary<int, ModuleModel> _models = new Dictionary<int, ModuleModel>();
        private ModuleClaimsCoordinator _coordinator;

        #endregion

        #region Properties

        public static ModuleModelBroker Instance
        {
            get { return _instance; }
        }

        #endregion

        #region Constructor

        private ModuleModelBroker()
        {
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Creates the coordinator, which starts the content provider manager, then initializes it,
        /// which replays the modules already in the bays.
        /// </summary>
        public void Initialize()
        {
            _log.Info("Initializing ModuleModelBroker");
            var coordinator = new ModuleClaimsCoordinator();
            coordinator.ModuleModelChanged += OnModuleModelChanged;
            _coordinator = coordinator;

            coordinator.Initialize();
        }

        /// <summary>
        /// The model of the bay, or null when the bay has none.
        /// </summary>
        public ModuleModel GetModelForBay(int bay)
        {
            lock (_models)
            {
                ModuleModel model;
                return _models.TryGetValue(bay, out model) ? model : null;
            }
        }

        /// <summary>
        /// Destroys and disposes the bay's content provider and drops its model.
        /// </summary>
        public void OnModuleRemoved(int bay, ModuleEntry entry)
        {
            _log.InfoFormat("Module removed from bay {0}", bay);

            ModuleModel model;
            lock (_models)
            {
                if (_models.TryGetValue(bay, out model))
                    _models.Remove(bay);
            }

            var contentProvider = model != null ? model.ContentProvider : null;
            if (contentProvider != null)
            {
                contentProvider.OnDestroy();
                contentProvider.Dispose();
            }

            ModuleModelChanged?.Invoke(bay, null);
        }

        /// <summary>
        /// Stops the coordinator and drops the models; Initialize may be called again afterwards.
        /// </summary>
        public void Stop()
        {
            var coordinator = _coordinator;
            _coordinator = null;
            if (coordinator != null)
            {
                coordinator.ModuleModelChanged -= OnModuleModelChanged;
                coordinator.Stop();
            }

            lock (_models)
            {
                _models.Clear();
            }
        }

        #endregion

        #region Event Handlers

        private void OnModuleModelChanged(ModuleModel model)
        {
            lock (_models)
            {
                _models[model.ModuleBay] = model;
            }

            ModuleModelChanged?.Invoke(model.ModuleBay, model);
        }

        #endregion
    }
}
