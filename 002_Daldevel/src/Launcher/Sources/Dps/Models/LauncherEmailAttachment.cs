/*
 * Holds one attachment as a file name and its raw bytes.
 */
namespace Daldevel.Launcher.Sources.Dps.Models
{
    public class LauncherEmailAttachment
    {
        public byte[] Bytes { get; set; }
        public string Name { get; set; }
    }
}
