namespace Daldevel.Cryptography
{
    /// <summary>
    /// An asymmetric key pair, each key in its encoded form.
    /// </summary>
    public class KeyPair
    {
        public byte[] PublicKey { get; set; }
        public byte[] PrivateKey { get; set; }
    }
}
