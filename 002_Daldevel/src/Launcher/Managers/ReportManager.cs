using System;
using System.Net;
using System.Threading.Tasks;
using Daldevel.Launcher.DependencyServices;
using Daldevel.Launcher.Sources.Dps.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Daldevel.Launcher.Managers
{
    /// <summary>
    /// Sends error reports as JSON to the address in Settings.ErrorReportUrl, with the e-mail and
    /// company saved in the settings.
    /// </summary>
    [DependencyService(typeof(ReportManager))]
    public class ReportManager : Manager
    {
        /// <summary>
        /// Camel-case names mean the JSON members go out as email, company, message, diagnostic and
        /// attachments.
        /// </summary>
        private static readonly JsonSerializerSettings serializerSettings = new JsonSerializerSettings
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver()
        };

        private readonly ApplicationSettingsManager applicationSettingsManager;
        private readonly LogManager logManager;

        internal ReportManager(ApplicationSettingsManager applicationSettingsManager, LogManager logManager)
        {
            this.applicationSettingsManager = applicationSettingsManager;
            this.logManager = logManager;
        }

        /// <summary>
        /// Sends the message with the diagnostic text; false when the report could not be sent.
        /// </summary>
        public bool SendErrorLog(string message, string diagnostic)
        {
            try
            {
                using (var webClient = CreateWebClient())
                {
                    // UploadString sends a POST and blocks the caller until the upload ends.
                    webClient.UploadString(this.applicationSettingsManager.Settings.ErrorReportUrl, CreateReport(message, diagnostic, null));
                }

                return true;
            }
            catch (Exception ex)
            {
                // Any failure, including a missing or malformed ErrorReportUrl, is logged and
                // returned as false rather than thrown.
                this.logManager.LogException(ex, true);
                return false;
            }
        }

        /// <summary>
        /// Sends the message with files attached (their bytes go as base64 in the JSON).
        /// </summary>
        public async Task<bool> SendErrorLogWithAttachementAsync(string message, LauncherEmailAttachment[] attachments)
        {
            try
            {
                using (var webClient = CreateWebClient())
                {
                    // The using wraps the await, so the WebClient is disposed only after the
                    // upload completes.
                    await webClient.UploadStringTaskAsync(this.applicationSettingsManager.Settings.ErrorReportUrl, CreateReport(message, null, attachments));
                }

                return true;
            }
            catch (Exception ex)
            {
                this.logManager.LogException(ex, true);
                return false;
            }
        }

        /// <summary>
        /// Callers set either diagnostic or attachments, never both; the unset one goes out as
        /// null. A null attachment list is sent as an empty array, never null.
        /// </summary>
        private string CreateReport(string message, string diagnostic, LauncherEmailAttachment[] attachments)
        {
            var settings = this.applicationSettingsManager.Settings;
            return JsonConvert.SerializeObject(new
            {
                Email = settings.ErrorEmail,
                Company = settings.ErrorCompany,
                Message = message,
                Diagnostic = diagnostic,
                Attachments = attachments ?? new LauncherEmailAttachment[0]
            }, serializerSettings);
        }

        /// <summary>
        /// A new client per report, since one WebClient does not support concurrent uploads.
        /// </summary>
        private static WebClient CreateWebClient()
        {
            var webClient = new WebClient();
            webClient.Headers[HttpRequestHeader.ContentType] = "application/json";
            // Sends the body as UTF-8 to match the JSON content type, so non-ASCII text in
            // messages survives.
            webClient.Encoding = System.Text.Encoding.UTF8;
            return webClient;
        }
    }
}
