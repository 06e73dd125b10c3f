// Stand-in for the Hub server: its data file (users, vaults and their entries), read once at start.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace HubStandIn
{
    public class HubData
    {
        public string HubVersion { get; set; }

        /// <summary>
        /// The client IDs the sign-in service knows.
        /// </summary>
        public List<string> ClientIds { get; set; } = new List<string>();

        public int AccessTokenMinutes { get; set; } = 60;
        public int DeviceCodeMinutes { get; set; } = 10;
        public int PollingIntervalSeconds { get; set; } = 2;
        public List<HubUser> Users { get; set; } = new List<HubUser>();
        public List<HubVault> Vaults { get; set; } = new List<HubVault>();

        public static HubData Load(string file)
        {
            return JsonConvert.DeserializeObject<HubData>(File.ReadAllText(file));
        }
    }

    /// <summary>
    /// A user; the flags say why the Hub refuses the user's sign-in, if it does.
    /// </summary>
    public class HubUser
    {
        public string Email { get; set; }
        public string Name { get; set; }
        public bool Disabled { get; set; }
        public bool InvitationPending { get; set; }
        public bool WebSetupPending { get; set; }
        public bool TwoFactorMissing { get; set; }
    }

    /// <summary>
    /// A vault, its members (emails) and its entries. An entry is the launcher's Connection JSON
    /// with its "ID"; a secret is written {"Data": "the plain secret", "Type": 0 or 1} and kept
    /// encrypted with the entry's sensitive key (Type 0) or password key (any other type).
    /// </summary>
    public class HubVault
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public List<string> Members { get; set; } = new List<string>();
        public List<JObject> Entries { get; set; } = new List<JObject>();
    }
}
