/*
 * Holds the recipient, secret key and user ID used when requesting a validation code.
 */
using System;

namespace Daldevel.Launcher.Sources.Dps.Models
{
    public class ValidationCodeParameters
    {
        public string Receipient { get; set; }
        public string SecretKey { get; set; }
        public Guid UserID { get; set; }
    }

}
