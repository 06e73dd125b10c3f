/*
 * Supplies Windows device details: a fixed display scale of 1, the platform name, the OS version
 * string and the process bitness.
 */
using Daldevel.Launcher.DependencyServices;
using System;

namespace Daldevel.Launcher.Managers
{
    [DependencyService(typeof(DeviceManager))]
    [DependencyService(typeof(WindowsDeviceManager))]
    public class WindowsDeviceManager : DeviceManager
    {
        public override float DisplayScale => 1f;

        public override string OSInfo => Environment.OSVersion.ToString();

        /// <summary>
        /// Describes the process, not the OS: a 32-bit process on 64-bit Windows reports "32 bits".
        /// </summary>
        public override string RunningArchitectureBit => Environment.Is64BitProcess ? "64 bits" : "32 bits";

        public override string Platform => "Windows";
    }
}
