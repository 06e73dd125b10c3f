/*
 * Pairs an account with its user, as nested inside a login token.
 */
namespace Daldevel.Launcher.Sources.Hub.Entities
{
    public class AssetUserAccount
    {
        public AssetAccount Account { get; set; }
        
        public AssetUser User { get; set; }
    }
}
