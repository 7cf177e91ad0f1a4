/*
 * Hosts one view per module bay and swaps it as that bay's hardware state changes: a no-hardware
 * view when the module is off, a flight-mode view in Flight state, and the main module view
 * otherwise. The bay subscribes to the shared hardware manager's change event, ignores events for
 * other bay ids and does the swap on the UI dispatcher. Views that are not shown are dropped. The
 * no-hardware and flight views are rebuilt lazily on next read, while the main view is only
 * created in the handler. Dispose detaches the content, disposes the main view and unsubscribes
 * from the manager.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using Brimeto.Empower.Hub.DataObjects;
using Brimeto.Empower.Hub.Util;


namespace Brimeto.Empower.Hub
{
    /// <summary>
    /// UserControl for Module Content region.
    /// </summary>
    public partial class ModuleBayControl : UserControl, IDisposable
    {
        //--Member Variables
        private ModuleState _previousState = ModuleState.OffForShutdown;
        /// <summary>
        /// Only one of the three views is shown at a time; the handler drops the ones not shown.
        /// </summary>
        private ModuleMainControl _moduleMainControl;
        private NoHardwareControl _noHardwareControl;
        private ModuleFlightModeControl _flightModeControl;
        private ModuleModelBroker _moduleBroker;
        private ModuleHardwareManager _hardwareManager;

        #region properties

        public ModuleFlightModeControl FlightModeControl
        {
            get
            {
                // Created on first read, so setting it to null makes the next read build a new
                // one.
                if (_flightModeControl == null)
                {
                    _flightModeControl = new ModuleFlightModeControl();
                }
                return this._flightModeControl;
            }
            set
            {
                _flightModeControl = value;
            }
        }

        public ModuleMainControl ModuleControl
        {
            get
            {
                // Not created lazily: it stays null until a state other than off or flight
                // arrives.
                return this._moduleMainControl;
            }
            set
            {
                _moduleMainControl = value;
            }
        }

        public NoHardwareControl NoHardwareControl
        {
            get
            {
                if (_noHardwareControl == null)
                {
                    _noHardwareControl = new NoHardwareControl();
                }
                return _noHardwareControl;
            }
            set
            {
                _noHardwareControl = value;
            }
        }

        /// <summary>
        /// Compared with the bay id of each hardware event.
        /// </summary>
        private Int32 ModuleBayId { get; set; }
        #endregion


        public ModuleBayControl()
            : this(-1)
        {}

        public ModuleBayControl(Int32 id)
        {
            ModuleBayId = id;
            // An id of 2 gives the name ModuleBay2; the parameterless constructor uses id -1.
            Name = string.Format("ModuleBay{0}", id);

            InitializeComponent();

            // A bay starts on the no-hardware view until its first hardware event arrives.
            ModuleBayContent.Content = NoHardwareControl;

            // In the designer the shared managers are not touched, so the bay only shows its
            // initial view there.
            if (!System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
            {
                _hardwareManager = ModuleHardwareManager.Instance;
                _hardwareManager.HardwareEntityChanged += OnModuleHardwareChanged;
                _moduleBroker = ModuleModelBroker.Instance;
            }
        }
        
        //--Public Methods
        public void ShowNotificationView()
        {
            ModuleMainControl mmc = this.ModuleControl;
            // Forwards only when the main view exists and is visible; otherwise the call does
            // nothing.
            if (mmc != null && mmc.Visibility == Visibility.Visible)
            {
                mmc.ShowNotificationView();
            }
        }

        // This is only called when the ModuleBay has loaded and card is inserted or removed from ModuleBay
        private void OnModuleHardwareChanged(Int32 moduleBayId, ModuleEntry newHardware)
        {
            // The manager is shared by all bays, so every bay receives every bay's events.
            if (moduleBayId != ModuleBayId)
            {
                return;
            }
            
            // Invoke blocks the raising thread until the swap finishes on the UI thread, the only
            // thread allowed to change the content.
            Application.Current.Dispatcher.Invoke(
                delegate
                {
                    ModuleState newState = newHardware.State;
                    if (newState == ModuleState.OffForShutdown || newState == ModuleState.OffError)
                    {
                        UpdateMainContentControl(NoHardwareControl);
                        // The views that aren't shown are dropped so the next state builds them
                        // fresh. The module control is disposed first, which removes its
                        // subscriptions.
                        ModuleControl?.Dispose();
                        ModuleControl = null;
                        FlightModeControl = null;
                    }
                    else if (newState == ModuleState.Flight)
                    {
                        UpdateMainContentControl(FlightModeControl);
                        ModuleControl?.Dispose();
                        ModuleControl = null;
                        NoHardwareControl = null;
                    }
                    else
                    {
                        // Kept across states other than off and flight, so the main view survives
                        // moves between them.
                        if (ModuleControl == null)
                        {
                            ModuleControl = new ModuleMainControl(moduleBayId);
                        }
                        UpdateMainContentControl(ModuleControl);
                        NoHardwareControl = null;
                        FlightModeControl = null;
                    }

                    _previousState = newState;
                }
            );
        }

        private void UpdateMainContentControl(UserControl newContent)
        {
            ModuleBayContent.Content = newContent;
        }

        /// <summary>Under many circumstance the Dispose method is not called. It is imperative that you unsubscribe or null any delegates
        /// that you are subscribed to that emit method calls.</summary>
        public void Dispose()
        {
            // Content is cleared first so the main view is detached from the bay before it is
            // disposed.
            ModuleBayContent.Content = null;

            ModuleMainControl mmc = ModuleControl;

            ModuleControl = null;
            if (mmc != null)
            {
                mmc.Dispose();
                mmc = null;
            }
            _noHardwareControl = null;
            _moduleBroker = null;
            // Removing the handler drops the singleton's reference to this bay. Without it, the
            // manager would keep calling into a disposed bay.
            if (_hardwareManager != null)
            {
                _hardwareManager.HardwareEntityChanged -= OnModuleHardwareChanged;
            }
        }

    }
}
