namespace Daldevel.Launcher.Helpers
{
    public static class Base64Images
    {
        /// <summary>
        /// The cursor shown when the RDP host asks for its default pointer: 32x32 ARGB pixels, all
        /// transparent (a blank cursor).
        /// </summary>
        public static readonly byte[] DefaultRdpCursor = new byte[32 * 32 * 4];
    }
}
