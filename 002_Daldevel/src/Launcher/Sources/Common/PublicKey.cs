/*
 * Holds an RSA-style public key as two text parts, an exponent and a modulus, both starting as
 * empty strings.
 */
namespace Daldevel.Launcher.Sources.Common
{
    public class PublicKey
    {
        public PublicKey()
        {
            Exponent = string.Empty;
            Modulus = string.Empty;
        }

        public string Exponent { get; set; }
        public string Modulus { get; set; }
    }
}
