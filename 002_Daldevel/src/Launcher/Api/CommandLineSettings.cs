/*
 * Describes a command run on this computer: what to launch and where, whether to wait for it and
 * capture its output, which account runs it, and five parameter slots, each with a data type,
 * default value and label. Besides the Hostname, Username and Password inherited from
 * BaseSettings, it has its own Host and a separate RunAs user, domain and password.
 */
using System.Security;

namespace Daldevel.Launcher.Api
{
    /// <summary>
    /// A command run on this computer. No session class opens it.
    /// </summary>
    public class CommandLineSettings : BaseSettings, IDomainSettings
    {
        public CommandLineSettings() : base(SessionType.CommandLine)
        { }

        /// <summary>
        /// Satisfies IDomainSettings; it is a separate value from RunAsDomain below.
        /// </summary>
        public string Domain { get; set; }
        public string Host { get; set; }
        public string Run { get; set; }
        public string ProcessName { get; set; }
        /// <summary>
        /// ExecutionMode, CaptureOutputMode and CredentialSource are plain ints with no enum here,
        /// so their type does not restrict which values are stored.
        /// </summary>
        public int ExecutionMode { get; set; }
        public bool Run64BitsMode { get; set; }
        public bool UseShellExecute { get; set; }
        public bool UseDefaultWorkingDirectory { get; set; }
        public string WorkingDirectory { get; set; }
        public bool CommandLineWaitForApplicationToExit { get; set; }
        public int EmbeddedWaitTime { get; set; }
        public int CaptureOutputMode { get; set; }
        public string CaptureOutputFilePath { get; set; }

        /// <summary>
        /// These RunAs values are kept apart from the inherited Username and Password, so the
        /// account that runs the command can differ from the connection credentials.
        /// </summary>
        public bool RunAsAdministrator { get; set; }
        public bool RunAsPromptForCredentials { get; set; }
        public string RunAsUserName { get; set; }
        public string RunAsDomain { get; set; }
        public SecureString RunAsPassword { get; set; }
        public bool NetOnly { get; set; }
        public int CredentialSource { get; set; }
        public string CredentialConnectionID { get; set; }
        public string PrivateVaultSearchString { get; set; }

        /// <summary>
        /// The five slots have identical shape and no collection holds them, so each slot is read
        /// and written through its own three numbered properties.
        /// </summary>
        public int Parameter1DataType { get; set; }
        public string Parameter1DefaultValue { get; set; }
        public string Parameter1Label { get; set; }
        public int Parameter2DataType { get; set; }
        public string Parameter2DefaultValue { get; set; }
        public string Parameter2Label { get; set; }
        public int Parameter3DataType { get; set; }
        public string Parameter3DefaultValue { get; set; }
        public string Parameter3Label { get; set; }
        public int Parameter4DataType { get; set; }
        public string Parameter4DefaultValue { get; set; }
        public string Parameter4Label { get; set; }
        public int Parameter5DataType { get; set; }
        public string Parameter5DefaultValue { get; set; }
        public string Parameter5Label { get; set; }
    }
}
