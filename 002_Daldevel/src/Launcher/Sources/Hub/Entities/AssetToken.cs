/*
 * Token returned by login. After a successful post, HubWebClient keeps its ID as TokenId.
 */
using System;

namespace Daldevel.Launcher.Sources.Hub.Entities
{
    public class AssetToken
    {
        public Guid ID { get; set; }

        public ServerLoginResult LoginResult { get; set; }

        public AssetUserAccount UserAccount { get; set; }

        public string Version { get; set; }
    }
}
