/*
 * Profile values for the signed-in user, including avatar URLs. Every string starts empty rather
 * than null.
 */
using System;

namespace Daldevel.Launcher.Sources.Hub.Entities
{
    public class CurrentUser
    {
        public string DefaultGravatarUrl { get; set; } = String.Empty;

        public string DisplayName { get; set; } = String.Empty;

        public string Email { get; set; } = String.Empty;

        public string GravatarUrl { get; set; } = String.Empty;
    }
}
