/*
 * Builds the right SessionSettings subclass from a JSON object. The whole object is loaded first
 * and its SessionType member is read as a number or a name. The matching factory then makes an
 * empty instance, which must fit the type the caller asked for. Json.NET then fills it from the
 * same object.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Daldevel.Launcher.Api.Serialization
{
    /// <summary>
    /// Reads a SessionSettings object as the subclass its "SessionType" member names, given as
    /// the number or either name of the SessionType value, e.g.
    /// {"SessionType":"RDP","Hostname":"srv01","Username":"bob","Password":"secret"}.
    /// Member names match without regard to case. Writing is left to the default, which writes
    /// SessionType with the other members.
    /// </summary>
    public class SessionSettingsConverter : JsonConverter
    {
        /// <summary>
        /// Holds one factory per kind value. Alias names share a value, so "RDP" parses to FreeRdp
        /// and gets RdpSettings, and plain VNC gets a VncSettings told its kind. Kind 0 has no
        /// entry.
        /// </summary>
        private static readonly Dictionary<SessionType, Func<SessionSettings>> factories = new Dictionary<SessionType, Func<SessionSettings>>
        {
            { SessionType.FreeRdp, () => new RdpSettings() },
            { SessionType.FreeVnc, () => new VncSettings(SessionType.FreeVnc) },
            { SessionType.Ard, () => new ArdSettings() },
            { SessionType.Amt, () => new AmtSettings() },
            { SessionType.VMRC, () => new VmrcSettings() },
            { SessionType.Wayk, () => new WaykSettings() },
            { SessionType.SSH, () => new SshSettings() },
            { SessionType.Telnet, () => new TelnetSettings() },
            { SessionType.Tunnel, () => new SshTunnelSettings() },
            { SessionType.PortForward, () => new SshPortForwardSettings() },
            { SessionType.ProxyTunnel, () => new ProxyTunnelSettings() },
            { SessionType.Ftp, () => new FtpSettings() },
            { SessionType.Sftp, () => new SftpSettings() },
            { SessionType.Scp, () => new ScpSettings() },
            { SessionType.WebDav, () => new WebDavSettings() },
            { SessionType.Tftp, () => new TftpSettings() },
            { SessionType.WebBrowser, () => new WebBrowserSettings() },
            { SessionType.CommandLine, () => new CommandLineSettings() },
            { SessionType.TeamViewer, () => new TeamViewerSettings() },
        };

        /// <summary>
        /// With writing off, Json.NET writes settings with its default serializer and never calls
        /// WriteJson.
        /// </summary>
        public override bool CanWrite => false;

        public override bool CanConvert(Type objectType)
        {
            // Also true for the abstract base, so a member typed SessionSettings is read through
            // this converter as its concrete subclass.
            return typeof(SessionSettings).IsAssignableFrom(objectType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }

            // Loading the whole object first lets SessionType appear anywhere among the members,
            // even after all the others.
            var json = JObject.Load(reader);
            var typeToken = json.GetValue(nameof(SessionSettings.SessionType), StringComparison.OrdinalIgnoreCase);
            // A missing member, an unparsable name and a number with no factory, such as 0 or 20,
            // all end in the same error.
            if (!TryReadSessionType(typeToken, out var sessionType) || !factories.TryGetValue(sessionType, out var factory))
            {
                throw new JsonSerializationException($"Unknown session type '{typeToken}'.");
            }

            var settings = factory();
            // Example: asking for VmrcSettings with "SessionType":"VNC" builds a plain
            // VncSettings, which is not a VmrcSettings, so this throws.
            if (!objectType.IsInstanceOfType(settings))
            {
                throw new JsonSerializationException($"Session type {sessionType} is not a {objectType.Name}.");
            }

            // Populate sets the other members on the new instance. SessionType has only a getter,
            // so the kind the factory gave stays.
            using (var settingsReader = json.CreateReader())
            {
                serializer.Populate(settingsReader, settings);
            }

            return settings;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }

        private static bool TryReadSessionType(JToken token, out SessionType sessionType)
        {
            sessionType = default;
            switch (token?.Type)
            {
                case JTokenType.Integer:
                    // Any integer is accepted here; the caller checks whether a factory exists for
                    // it.
                    sessionType = (SessionType)token.Value<int>();
                    return true;
                case JTokenType.String:
                    // Ignores case and takes either alias, so "sftp" and "SFTP" both give Sftp
                    // (13).
                    return Enum.TryParse(token.Value<string>(), true, out sessionType);
                default:
                    return false;
            }
        }
    }
}
