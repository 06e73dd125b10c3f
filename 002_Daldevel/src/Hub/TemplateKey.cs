using System;
using System.Collections.Concurrent;
using static System.FormattableString;

namespace Daldevel.Hub
{
    /// <summary>
    /// Only the static instances below can exist, since the constructor is private, and with no
    /// Equals override two keys are equal only when they are the same instance.
    /// </summary>
    public sealed class TemplateKey
    {
        private readonly string name;

        private TemplateKey(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// Returns the hyphenated text given at construction, such as "invite-user" for InviteUser.
        /// </summary>
        public override string ToString()
        {
            return this.name;
        }

        public static readonly TemplateKey ErrorClient = new TemplateKey("error-client");
        public static readonly TemplateKey ErrorServer = new TemplateKey("error-server");
        public static readonly TemplateKey Google2FA = new TemplateKey("google-2fa");
        public static readonly TemplateKey InviteAdministrator = new TemplateKey("invite-administrator");
        public static readonly TemplateKey InviteUser = new TemplateKey("invite-user");
        public static readonly TemplateKey CreateElasticPool = new TemplateKey("create-elastic-pool");
    }
}
