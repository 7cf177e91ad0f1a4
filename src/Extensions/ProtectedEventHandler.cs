namespace Brimeto.Empower.Hub.Extensions
{
	/// <summary>
	/// Event handlers raised through ProtectedEventHandlerExtensions.Publish, which calls every
	/// subscriber even when some throw.
	/// </summary>
	public delegate void ProtectedEventHandler();

	public delegate void ProtectedEventHandler<T1>(T1 arg1);

	public delegate void ProtectedEventHandler<T1, T2>(T1 arg1, T2 arg2);

	public delegate void ProtectedEventHandler<T1, T2, T3>(T1 arg1, T2 arg2, T3 arg3);

	public delegate void ProtectedEventHandler<T1, T2, T3, T4>(T1 arg1, T2 arg2, T3 arg3, T4 arg4);
}
