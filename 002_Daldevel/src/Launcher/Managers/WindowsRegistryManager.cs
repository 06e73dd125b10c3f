/*
 * Sets the embedded browser emulation level for this executable when the manager initializes, and
 * offers general registry helpers for other code. At startup it reads the per-user FeatureControl
 * value named after the entry executable. Only when no recognized value is there does it read the
 * installed Internet Explorer version from the local machine and write a matching value. Most
 * helpers log exceptions and return null, false or nothing instead of throwing. Each helper opens
 * and closes its keys within the call, so no handle is kept between calls.
 */
using Daldevel.Launcher.DependencyServices;
using Microsoft.Win32;
using System;
using System.IO;
using System.Globalization;
using System.Reflection;
using System.Threading.Tasks;

namespace Daldevel.Launcher.Managers
{
    [DependencyService(typeof(WindowsRegistryManager))]
    public class WindowsRegistryManager : Manager
    {
        /// <summary>
        /// Per-user key whose values map executable file names to emulation numbers.
        /// </summary>
        private const string RegBrowserEmulationKey = "SOFTWARE\\Microsoft\\Internet Explorer\\MAIN\\FeatureControl\\FEATURE_BROWSER_EMULATION";
        private const string RegInternetExplorerRootKey = "Software\\Microsoft\\Internet Explorer";

        private readonly LogManager logManager;

        internal WindowsRegistryManager(LogManager logManager)
        {
            this.logManager = logManager;
        }

        protected override Task InitializeCoreAsync()
        {
            // Runs synchronously before the base task is returned, so the value is in place early
            // in startup.
            SetIEBrowserEmulation();

            return base.InitializeCoreAsync();
        }

        /// <summary>
        /// Only the file name of the entry executable is used as the value name, never its path. A
        /// missing value or an unknown number maps to Default.
        /// </summary>
        private IEBrowserEmulationMode GetIEBrowserEmulationMode()
        {
            try
            {
                var iebrowserEmulationMode = GetIntegerValue(Registry.CurrentUser,
                    RegBrowserEmulationKey, Path.GetFileName(Assembly.GetEntryAssembly().Location)) ?? 0;

                switch (iebrowserEmulationMode)
                {
                    case (int)IEBrowserEmulationMode.IE7:
                        return IEBrowserEmulationMode.IE7;

                    case (int)IEBrowserEmulationMode.IE8:
                        return IEBrowserEmulationMode.IE8;

                    case (int)IEBrowserEmulationMode.IE9:
                        return IEBrowserEmulationMode.IE9;

                    case (int)IEBrowserEmulationMode.IE10:
                        return IEBrowserEmulationMode.IE10;

                    case (int)IEBrowserEmulationMode.IE11:
                        return IEBrowserEmulationMode.IE11;

                    case (int)IEBrowserEmulationMode.Edge:
                        return IEBrowserEmulationMode.Edge;

                    default:
                        return IEBrowserEmulationMode.Default;
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged and read as Default, which lets SetIEBrowserEmulation go
                // on to write a value.
                logManager.LogException(ex);

                return IEBrowserEmulationMode.Default;
            }
        }

        /// <summary>
        /// Returns 0 when the key or both values are missing, when the version has no dot, or when
        /// the part before the dot is not a number.
        /// </summary>
        private int GetIEMajorVersion()
        {
            int ieMajorVersion = 0;

            try
            {
                using (var ieKey = Registry.LocalMachine.OpenSubKey(RegInternetExplorerRootKey))
                {
                    if (ieKey == null)
                    {
                        return 0;
                    }

                    var value = ieKey.GetValue("svcVersion", null) ?? ieKey.GetValue("Version", null);

                    if (value != null)
                    {
                        var ieVersion = value.ToString();
                        var majorEndIndex = ieVersion.IndexOf('.');

                        if (majorEndIndex != -1)
                        {
                            // Example: "11.0.9600.1" gives "11" and so 11; TryParse leaves 0 when
                            // that part is not a number.
                            int.TryParse(ieVersion.Substring(0, majorEndIndex), out ieMajorVersion);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logManager.LogException(ex);
            }

            return ieMajorVersion;
        }

        private void SetIEBrowserEmulation()
        {
            // A recognized value already present, Edge included, is left untouched; only a missing
            // or unknown one leads to a write.
            if (GetIEBrowserEmulationMode() != IEBrowserEmulationMode.Default)
            {
                return;
            }

            int ieMajorVersion = GetIEMajorVersion();

            // Version 11 or higher maps to IE11 (11000), 10 to IE10 and 9 to IE9. Anything else,
            // including 0 when the version could not be read, falls to IE10.
            if (ieMajorVersion > 10)
            {
                SetIEBrowserEmulationMode(IEBrowserEmulationMode.IE11);
            }
            else if (ieMajorVersion == 10)
            {
                SetIEBrowserEmulationMode(IEBrowserEmulationMode.IE10);
            }
            else if (ieMajorVersion == 9)
            {
                SetIEBrowserEmulationMode(IEBrowserEmulationMode.IE9);
            }
            else
            {
                SetIEBrowserEmulationMode(IEBrowserEmulationMode.IE10);
            }
        }

        private void SetIEBrowserEmulationMode(IEBrowserEmulationMode iebrowserEmulationMode)
        {
            int iewinValue = 0;

            // Default and Edge have no case, so they leave iewinValue at 0 and remove the value
            // instead of writing one.
            switch (iebrowserEmulationMode)
            {
                case IEBrowserEmulationMode.IE7:
                    iewinValue = (int)IEBrowserEmulationMode.IE7;
                    break;

                case IEBrowserEmulationMode.IE8:
                    iewinValue = (int)IEBrowserEmulationMode.IE8;
                    break;

                case IEBrowserEmulationMode.IE9:
                    iewinValue = (int)IEBrowserEmulationMode.IE9;
                    break;

                case IEBrowserEmulationMode.IE10:
                    iewinValue = (int)IEBrowserEmulationMode.IE10;
                    break;

                case IEBrowserEmulationMode.IE11:
                    iewinValue = (int)IEBrowserEmulationMode.IE11;
                    break;
            }

            try
            {
                if (iewinValue == 0)
                {
                    DeleteValue(Registry.CurrentUser, RegBrowserEmulationKey, Path.GetFileName(Assembly.GetEntryAssembly().Location));
                    return;
                }

                // Stored as a DWORD; SetValue creates the FeatureControl key if it is missing.
                SetIntegerValue(Registry.CurrentUser, RegBrowserEmulationKey, Path.GetFileName(Assembly.GetEntryAssembly().Location), iewinValue);
            }
            catch (Exception ex)
            {
                logManager.LogException(ex);
            }
        }

        /// <summary>
        /// Unlike the other helpers, this one throws on a null root key. A missing subkey does
        /// nothing, and a missing value makes DeleteValue throw, which is logged and ignored.
        /// </summary>
        public void DeleteValue(RegistryKey registryKey, string subKey, string name)
        {
            if (registryKey == null)
            {
                throw new ArgumentNullException(nameof(registryKey));
            }

            RegistryKey regkey = null;

            try
            {
                regkey = registryKey.OpenSubKey(subKey, RegistryKeyPermissionCheck.ReadWriteSubTree);
                regkey?.DeleteValue(name);
            }
            catch (Exception ex)
            {
                logManager.LogException(ex);
                return;
            }
            finally
            {
                regkey?.Close();
            }
        }

        /// <summary>
        /// A missing value gives false. Strings are true only when exactly "1", so "true" reads as
        /// false. Other types go through Convert.ToBoolean, so DWORD 0 is false and any other
        /// number is true. A type it cannot convert throws to the caller.
        /// </summary>
        public bool GetBoolValue(RegistryKey registryKey, string subKey, string name)
        {
            var value = GetValue(registryKey, subKey, name);

            if (value == null)
            {
                return false;
            }

            if (value is string sValue)
            {
                return sValue == "1";
            }

            return Convert.ToBoolean(value);
        }

        public byte[] GetBytesValue(RegistryKey registryKey, string subKey, string name)
        {
            return GetValue(registryKey, subKey, name) as byte[];
        }

        public int? GetIntegerValue(RegistryKey registryKey, string subKey, string name)
        {
            // Only REG_DWORD data comes back as int. A QWORD reads as long and a string such as
            // "5" stays a string, so both give null.
            return GetValue(registryKey, subKey, name) is int intValue ? intValue : (int?)null;
        }

        /// <summary>
        /// Null when the root is null, the subkey is missing or opening fails; an empty array when
        /// the key has no subkeys.
        /// </summary>
        public string[] GetKeyNames(RegistryKey registryKey, string subKey)
        {
            if (registryKey == null)
            {
                return null;
            }

            try
            {
                using (var keyRoot = registryKey.OpenSubKey(subKey))
                {
                    return keyRoot?.GetSubKeyNames();
                }
            }
            catch (Exception ex)
            {
                logManager.LogException(ex);
                return null;
            }
        }

        /// <summary>
        /// Same conversion as GetBoolValue, but a missing value gives null, so callers can tell
        /// absent from false.
        /// </summary>
        public bool? GetNullableBoolValue(RegistryKey registryKey, string subKey, string name)
        {
            var value = GetValue(registryKey, subKey, name);
            if (value == null)
            {
                return null;
            }

            if (value is string sValue)
            {
                return sValue == "1";
            }

            return Convert.ToBoolean(value);
        }

        /// <summary>
        /// An empty machine name opens the hive on this computer. The stored kind must equal kind
        /// exactly before conversion to T with invariant culture, so a DWORD 1 read as bool gives
        /// true. A missing value makes GetValueKind throw, which is logged and returns false.
        /// Failures opening the hive or subkey are not caught here.
        /// </summary>
        public bool GetRegistryValue<T>(RegistryHive hive, string key, string value, RegistryValueKind kind, out T data)
        {
            var success = false;
            data = default(T);

            using (var registryKey = RegistryKey.OpenRemoteBaseKey(hive, string.Empty))
            {
                using (var subKey = registryKey.OpenSubKey(key, RegistryKeyPermissionCheck.ReadSubTree))
                {
                    if(subKey != null)
                    {
                        try
                        {
                            if (subKey.GetValueKind(value) == kind)
                            {
                                object tmpData = subKey.GetValue(value);
                                if (tmpData != null)
                                {
                                    data = (T)Convert.ChangeType(tmpData, typeof(T), CultureInfo.InvariantCulture);
                                    success = true;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            logManager.LogException(ex);
                        }
                    }
                }
            }

            return success;
        }

        public string GetStringValue(RegistryKey registryKey, string subKey, string name)
        {
            return GetValue(registryKey, subKey, name) as string;
        }

        /// <summary>
        /// The typed Get helpers read through this; a null root, missing subkey or missing value
        /// gives null.
        /// </summary>
        public object GetValue(RegistryKey registryKey, string subKey, string name)
        {
            if (registryKey == null)
            {
                return null;
            }

            try
            {
                using (var keyRoot = registryKey.OpenSubKey(subKey))
                {
                    return keyRoot?.GetValue(name, null);
                }
            }
            catch (Exception ex)
            {
                logManager.LogException(ex);
                return null;
            }
        }

        /// <summary>
        /// False for a null root, a missing key or any error opening it, such as denied access.
        /// </summary>
        public bool KeyExists(RegistryKey registryKey, string subKey)
        {
            if (registryKey == null)
            {
                return false;
            }

            try
            {
                using (var key = registryKey.OpenSubKey(subKey))
                {
                    return key != null;
                }
            }
            catch (Exception ex)
            {
                logManager.LogException(ex);

                return false;
            }
        }

        public void SetBinaryValue(RegistryKey registryKey, string subKey, string name, byte[] value)
        {
            SetValue(registryKey, subKey, name, value, RegistryValueKind.Binary);
        }

        public void SetIntegerValue(RegistryKey registryKey, string subKey, string name, int value)
        {
            SetValue(registryKey, subKey, name, value, RegistryValueKind.DWord);
        }

        public void SetStringValue(RegistryKey registryKey, string subKey, string name, string value)
        {
            SetValue(registryKey, subKey, name, value, RegistryValueKind.String);
        }

        /// <summary>
        /// Does nothing when the root is null or subKey or name is empty, so a key's unnamed
        /// default value cannot be set here.
        /// </summary>
        public void SetValue(RegistryKey registryKey, string subKey, string name, object value, RegistryValueKind registryValueKind)
        {
            if (registryKey == null || string.IsNullOrEmpty(subKey) || string.IsNullOrEmpty(name))
            {
                return;
            }

            RegistryKey regkey = null;

            try
            {
                // CreateSubKey builds any missing part of the path. That handle is closed and the
                // key is reopened writable for the write, and finally closes whichever handle
                // regkey last held.
                regkey = registryKey.CreateSubKey(subKey, RegistryKeyPermissionCheck.ReadWriteSubTree);
                regkey?.Close();

                regkey = registryKey.OpenSubKey(subKey, true);
                regkey?.SetValue(name, value, registryValueKind);
            }
            catch (Exception ex)
            {
                logManager.LogException(ex);
                return;
            }
            finally
            {
                regkey?.Close();
            }
        }

        /// <summary>
        /// These numbers are written as the DWORD data of the emulation value; Default (0) means no
        /// value should be present.
        /// </summary>
        private enum IEBrowserEmulationMode
        {
            Default = 0,
            IE7 = 7000,
            IE8 = 8000,
            IE9 = 9000,
            IE10 = 10000,
            IE11 = 11000,
            Edge = 11001
        }
    }
}
