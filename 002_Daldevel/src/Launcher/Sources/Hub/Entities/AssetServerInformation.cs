/*
 * Describes the server as read from its information endpoint. LoginAsync wraps the session key
 * with PublicKey.
 */
using System;
using Daldevel.Launcher.Sources.Common;

namespace Daldevel.Launcher.Sources.Hub.Entities
{
    public class AssetServerInformation
    {
        public bool IsEnabled { get; set; }

        public PublicKey PublicKey { get; set; }

        public string Version { get; set; }

    }
}
