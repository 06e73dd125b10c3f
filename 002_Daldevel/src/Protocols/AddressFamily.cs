namespace Daldevel.Protocols
{
	/// <summary>
	/// Socket address family.
	/// </summary>
	public enum AddressFamily
	{
		Unspec,
		Ipv4,
		Ipv6,
		Name
	}
}
