/*
 * Reads and writes the launcher's settings as indented JSON at the option file path that
 * FileManager gives. It also supplies the open-source license list and a fresh Windows settings
 * object to the base manager. LoadSettings replaces Settings with the file's contents. When the
 * file does not exist, it writes the current settings out instead, so the first run creates the
 * file. Load and save both log any exception and report failure as false rather than throwing.
 */
using Daldevel.Launcher.DependencyServices;
using Daldevel.Launcher.Misc;
using Daldevel.Launcher.Settings;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.IO;

namespace Daldevel.Launcher.Managers
{
    [DependencyService(typeof(ApplicationSettingsManager))]
    [DependencyService(typeof(WindowsApplicationSettingsManager))]
    public class WindowsApplicationSettingsManager : ApplicationSettingsManager
    {
        /// <summary>
        /// Include writes null members. Members missing from the file keep the values the
        /// settings class gives them. Indented keeps the file hand-editable.
        /// </summary>
        private readonly JsonSerializerSettings serializerSettings = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Include,
            ContractResolver = new DefaultContractResolver(),
            Formatting = Formatting.Indented
        };

        private readonly LogManager logManager;
        private readonly FileManager fileManager;

        internal WindowsApplicationSettingsManager(LogManager logManager, FileManager fileManager)
        {
            this.logManager = logManager;
            this.fileManager = fileManager;

            // Enums are written as camel-case names, while AllowIntegerValues still accepts a
            // plain number for an enum member in a hand-edited file.
            this.serializerSettings.Converters.Add(new StringEnumConverter
            {
                NamingStrategy = new CamelCaseNamingStrategy(),
                AllowIntegerValues = true
            });
        }

        /// <summary>
        /// Hides the base property with a typed view; the getter returns null if the base holds
        /// some other ApplicationSettings type. Assigning null keeps the current object, so a file
        /// holding only the JSON literal null leaves the settings unchanged.
        /// </summary>
        public new WindowsApplicationSettings Settings
        {
            get => base.Settings as WindowsApplicationSettings;
            set => base.Settings = value ?? Settings;
        }

        public override bool LoadSettings()
        {
            try
            {
                Settings = JsonConvert.DeserializeObject<WindowsApplicationSettings>(File.ReadAllText(fileManager.OptionFilePath), serializerSettings);
                return true;
            }
            catch (FileNotFoundException ex)
            {
                // The missing-file error is still logged, then the in-memory settings are saved so
                // the file exists next time; the result is whatever SaveSettings returns.
                logManager.LogException(ex);
                return SaveSettings();
            }
            catch (Exception ex)
            {
                // Any other failure, such as malformed JSON or an unreadable file, happens before
                // the assignment, so the current settings stay and false is returned.
                logManager.LogException(ex);
                return false;
            }
        }

        public override bool SaveSettings()
        {
            try
            {
                var jsonString = JsonConvert.SerializeObject((object)this.Settings, serializerSettings);
                // WriteAllText replaces the whole file each time; a write error such as a missing
                // folder or a locked file is logged and reported as false.
                File.WriteAllText(fileManager.OptionFilePath, jsonString);
                return true;
            }
            catch (Exception ex)
            {
                logManager.LogException(ex);
                return false;
            }
        }

        /// <summary>
        /// Builds the fixed list of third-party components shown with their licenses; the first two
        /// version strings are read from the loaded assemblies at run time, the third is a fixed
        /// label.
        /// </summary>
        protected override OpenSourceLicense[] CreateOpenSourceItemList()
        {
            return new List<OpenSourceLicense>
            {
                new OpenSourceLicense("JSON.Net", typeof(JsonSerializer).Assembly.GetName().Version.ToString(), "MIT License", "Json.NET - License.txt", "https://www.newtonsoft.com/json", "https://github.com/JamesNK/Newtonsoft.Json"),
                new OpenSourceLicense("Microsoft Identity Model", typeof(Microsoft.IdentityModel.Clients.ActiveDirectory.AuthenticationContext).Assembly.GetName().Version.ToString(), "MIT License", "MIT.txt", "https://azure.microsoft.com/en-us/services/active-directory/", "https://github.com/AzureAD/azure-activedirectory-library-for-dotnet/"),
                new OpenSourceLicense("FreeRdp", "DaldevelRdp Branch", "Apache License v2.0", "Apache License v2.0.txt", "https://www.freerdp.com/", "https://github.com/FreeRDP/FreeRDP"),
            }.ToArray();
        }

        /// <summary>
        /// Returns the Windows settings type, which the typed Settings getter casts to; any other
        /// type would read back through that getter as null.
        /// </summary>
        protected override ApplicationSettings CreateSettings()
        {
            return new WindowsApplicationSettings();
        }
    }
}
