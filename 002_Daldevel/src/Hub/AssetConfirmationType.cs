/*
 * Declares a one-member enum, Email, tagged for Angular model generation.
 */
using Daldevel.Hub.Interoperability.Common.Attributes;

namespace Daldevel.Hub
{
    [AngularModelGenerator(Includes = new[]
    {
        4,
    })]
    public enum AssetConfirmationType
    {
        Email,
    }
}
