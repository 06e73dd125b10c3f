/*
 * Holds one compile-time string constant, DllPath, usable in attribute arguments.
 */
namespace Daldevel.Protocols
{
    public class DaldevelProtocolsPath
    {
        public const string DllPath = "DaldevelProtocols";
    }
}
