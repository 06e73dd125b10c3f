namespace Daldevel.Launcher.Managers
{
    /// <summary>
    /// Describes the machine the launcher runs on, as reported to the web sources.
    /// </summary>
    public abstract class DeviceManager : Manager
    {
        public abstract float DisplayScale { get; }

        public abstract string OSInfo { get; }

        public abstract string RunningArchitectureBit { get; }

        public abstract string Platform { get; }
    }
}
