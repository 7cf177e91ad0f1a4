namespace Brimeto.Empower.Hub
{
    /// <summary>
    /// What a module panel shows: the app buttons (front), the editable side with the module's
    /// details (back), the module's notifications, or the install prompt of a module that no
    /// content provider has claimed.
    /// </summary>
    public enum ModuleMode
    {
        FrontContent,
        BackContent,
        Notifications,
        NoContent
    }
}
