/*
 * Enumerates four email categories with explicit values from zero to three.
 */
namespace Daldevel.Hub
{
    public enum AssetEmailCategory
    {
        HUB_ERROR = 0,
        HUB_INVITE = 1,
        HUB_TWO_FACTOR = 2,
        HUB_INFO = 3
    }
}
