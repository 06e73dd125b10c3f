namespace Daldevel.Protocols
{
	/// <summary>
	/// Represents a command connection state code.
	/// </summary>
	public enum ConnectionState
	{
		Disconnected,
		Connecting,
		Connected,
		Disconnecting,
		Closed
	}
}
