namespace Brimeto.Empower.Hub.Util
{
	/// <summary>
	/// Steps of a module's firmware update, as ModuleModel walks them.
	/// </summary>
	public enum FirmwareUpdateState
	{
		/// <summary>
		/// Nothing running; an update check can be started.
		/// </summary>
		CheckForUpdate,

		/// <summary>
		/// The content provider is looking for newer firmware.
		/// </summary>
		Checking,

		/// <summary>
		/// Newer firmware was found and can be downloaded.
		/// </summary>
		DownloadAvailable,

		/// <summary>
		/// The newer firmware is being downloaded.
		/// </summary>
		Downloading,

		/// <summary>
		/// The firmware is downloaded and can be installed.
		/// </summary>
		ReadyToInstall,

		/// <summary>
		/// The firmware is being installed on the module.
		/// </summary>
		Updating
	}
}
