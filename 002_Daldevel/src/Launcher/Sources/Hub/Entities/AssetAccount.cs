/*
 * Holds a user's account email, which starts as an empty string.
 */
namespace Daldevel.Launcher.Sources.Hub.Entities
{
    public class AssetAccount
    {
        public AssetAccount()
        {
            Email = string.Empty;
        }

        public string Email { get; set; }
    }
}
