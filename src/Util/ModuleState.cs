namespace Brimeto.Empower.Hub.Util
{
    /// <summary>
    /// The state the Module Manager reports for a module bay.
    /// </summary>
    public enum ModuleState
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
}
