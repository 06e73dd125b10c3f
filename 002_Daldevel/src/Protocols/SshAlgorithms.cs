using System;
using System.Collections.Generic;
using System.Linq;

namespace Daldevel.Protocols
{
    /// <summary>
    /// Provides list of SSH algorithms supported by Daldevel Protocols.
    /// </summary>
    public class SshAlgorithms
    {
        private readonly List<Item> cipherAlgos = null;
        private readonly List<Item> hostKeyAlgos = null;
        private readonly List<Item> kexAlgos = null;
        private readonly List<Item> macAlgos = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="SshAlgorithms"/> class.
        /// </summary>
        public SshAlgorithms()
        {
            this.kexAlgos = new List<Item>();
            // Each algorithm kind is read by index until native code returns a zero pointer; the
            // order returned is the order used later to build the preference list.
            for (int i = 0; ; i++)
            {
                bool status;
                IntPtr name = DsshNativeAPI.SupportedAlgoKex(i, out byte nativeStatus);
                if (name == IntPtr.Zero)
                {
                    break;
                }
                // Native status 0 means enabled; any other value means disabled.
                status = nativeStatus == 0 ? true : false;

                this.kexAlgos.Add(new Item(DaldevelProtocolsHelper.StringFromNativeUtf8(name), status));
            }

            this.hostKeyAlgos = new List<Item>();
            for (int i = 0; ; i++)
            {
                bool status;
                IntPtr name = DsshNativeAPI.SupportedAlgoHostKey(i, out byte nativeStatus);
                if (name == IntPtr.Zero)
                {
                    break;
                }
                status = nativeStatus == 0 ? true : false;

                this.hostKeyAlgos.Add(new Item(DaldevelProtocolsHelper.StringFromNativeUtf8(name), status));
            }

            this.cipherAlgos = new List<Item>();
            for (int i = 0; ; i++)
            {
                bool status;
                IntPtr name = DsshNativeAPI.SupportedAlgoCipher(i, out byte nativeStatus);
                if (name == IntPtr.Zero)
                {
                    break;
                }
                status = nativeStatus == 0 ? true : false;

                this.cipherAlgos.Add(new Item(DaldevelProtocolsHelper.StringFromNativeUtf8(name), status));
            }

            this.macAlgos = new List<Item>();
            for (int i = 0; ; i++)
            {
                bool status;
                IntPtr name = DsshNativeAPI.SupportedAlgoMac(i, out byte nativeStatus);
                if (name == IntPtr.Zero)
                {
                    break;
                }
                status = nativeStatus == 0 ? true : false;

                this.macAlgos.Add(new Item(DaldevelProtocolsHelper.StringFromNativeUtf8(name), status));
            }
        }

        /// <summary>
        /// Provides comprehensive information about an algorithm.
        /// </summary>
        public class Item
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="Item"/> class.
            /// </summary>
            /// <param name="name">Name.</param>
            /// <param name="isEnabled">Status.</param>
            public Item(string name, bool isEnabled)
            {
                this.SshName = name;
                this.DisplayName = MakeDisplayName(name);
                this.IsEnabled = isEnabled;
            }

            /// <summary>
            /// Gets user friendly name to be displayed in a UI.
            /// </summary>
            public string DisplayName { get; internal set; }

            /// <summary>
            /// Gets or sets a value indicating whether it is enabled.
            /// </summary>
            public bool IsEnabled { get; internal set; }

            /// <summary>
            /// Gets SSH protocol name.
            /// </summary>
            public string SshName { get; internal set; }
        }

        /// <summary>
        /// Gets a list of currently supported ciphers.
        /// </summary>
        /// <returns>List of algorithms.</returns>
        public Item[] GetCipherList()
        {
            return this.cipherAlgos.ToArray();
        }

        /// <summary>
        /// Gets a list of currently supported host keys.
        /// </summary>
        /// <returns>List of algorithms.</returns>
        public Item[] GetHostKeyList()
        {
            return this.hostKeyAlgos.ToArray();
        }

        /// <summary>
        /// Gets a list of currently supported key exchange methods.
        /// </summary>
        /// <returns>List of algorithms.</returns>
        public Item[] GetKexList()
        {
            return this.kexAlgos.ToArray();
        }

        /// <summary>
        /// Gets a list of currently supported message authentication codes.
        /// </summary>
        /// <returns>List of algorithms.</returns>
        public Item[] GetMacList()
        {
            return this.macAlgos.ToArray();
        }

        /// <summary>
        /// Enables or disables an algorithm.
        /// </summary>
        /// <param name="sshName">SSH name.</param>
        /// <param name="isEnabled">Enable or disable.</param>
        public void SetCipherEnable(string sshName, bool isEnabled)
        {
            foreach (Item item in this.cipherAlgos)
            {
                // Names are compared exactly, case included; an unknown name is ignored without an
                // error.
                if (sshName == item.SshName)
                {
                    item.IsEnabled = isEnabled;
                    break;
                }
            }
        }

        /// <summary>
        /// Enables or disables an algorithm.
        /// </summary>
        /// <param name="sshName">SSH name.</param>
        /// <param name="isEnabled">Enable or disable.</param>
        public void SetHostKeyEnable(string sshName, bool isEnabled)
        {
            foreach (Item item in this.hostKeyAlgos)
            {
                if (sshName == item.SshName)
                {
                    item.IsEnabled = isEnabled;
                    break;
                }
            }
        }

        /// <summary>
        /// Enables or disables an algorithm.
        /// </summary>
        /// <param name="sshName">SSH name.</param>
        /// <param name="isEnabled">Enable or disable.</param>
        public void SetKexEnable(string sshName, bool isEnabled)
        {
            foreach (Item item in this.kexAlgos)
            {
                if (sshName == item.SshName)
                {
                    item.IsEnabled = isEnabled;
                    break;
                }
            }
        }

        /// <summary>
        /// Enables or disables an algorithm.
        /// </summary>
        /// <param name="sshName">SSH name.</param>
        /// <param name="isEnabled">Enable or disable.</param>
        public void SetMacEnable(string sshName, bool isEnabled)
        {
            foreach (Item item in this.macAlgos)
            {
                if (sshName == item.SshName)
                {
                    item.IsEnabled = isEnabled;
                    break;
                }
            }
        }

        /// <summary>
        /// Builds a comma-separated list of enabled names in native UTF-8, for example "a,b" when
        /// the middle of a, x, b is disabled. If every entry is disabled the result is an empty
        /// string. The caller must free the returned pointer.
        /// </summary>
        internal IntPtr MakeSshKexList()
        {
            string algos = string.Empty;
            foreach (Item item in this.kexAlgos)
            {
                if (!item.IsEnabled)
                {
                    continue;
                }
                if (algos.Length > 0)
                {
                    algos += ",";
                }
                algos += item.SshName;
            }

            return DaldevelProtocolsHelper.NativeUtf8FromString(algos);
        }

        internal IntPtr MakeSshHostKeyList()
        {
            string algos = string.Empty;
            foreach (Item item in this.hostKeyAlgos)
            {
                if (!item.IsEnabled)
                {
                    continue;
                }
                if (algos.Length > 0)
                {
                    algos += ",";
                }
                algos += item.SshName;
            }

            return DaldevelProtocolsHelper.NativeUtf8FromString(algos);
        }

        internal IntPtr MakeSshCipherList()
        {
            string algos = string.Empty;
            foreach (Item item in this.cipherAlgos)
            {
                if (!item.IsEnabled)
                {
                    continue;
                }
                if (algos.Length > 0)
                {
                    algos += ",";
                }
                algos += item.SshName;
            }

            return DaldevelProtocolsHelper.NativeUtf8FromString(algos);
        }

        internal IntPtr MakeSshMacList()
        {
            string algos = string.Empty;
            foreach (Item item in this.macAlgos)
            {
                if (!item.IsEnabled)
                {
                    continue;
                }
                if (algos.Length > 0)
                {
                    algos += ",";
                }
                algos += item.SshName;
            }

            return DaldevelProtocolsHelper.NativeUtf8FromString(algos);
        }

        /// <summary>
        /// For example "aes128-ctr@x" becomes "Aes128 Ctr (x)". Text after a second '@' is dropped,
        /// and an empty segment such as the one in "a--b" makes Substring throw.
        /// </summary>
        static string MakeDisplayName(string algo)
        {
            var   splittedAt = algo.Split('@');
            var   splittedSeparator = splittedAt[0].Split('-');
            string displayAlgo = string.Empty;

            foreach (string item in splittedSeparator)
            {
                displayAlgo += item.Substring(0, 1).ToUpper() + item.Substring(1) + " ";
            }

            if (splittedAt.Length > 1)
            {
                displayAlgo += "(" + splittedAt[1] + ")";
            }

            return displayAlgo.TrimEnd();
        }
    }
}
