/*
 * Exposes Domain; RdpSettings and CommandLineSettings implement it.
 */
namespace Daldevel.Launcher.Api
{
    public interface IDomainSettings
    {
        string Domain { get; set; }
    }
}
