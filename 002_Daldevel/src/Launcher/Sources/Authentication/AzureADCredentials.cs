/*
 * Immutable pair of a user name and a bearer token, both set once in the constructor.
 */
namespace Daldevel.Launcher.Sources.Authentication
{
    public class AzureADCredentials
    {
        public AzureADCredentials(string username, string bearerToken)
        {
            Username = username;
            BearerToken = bearerToken;
        }

        public string Username { get; }
        public string BearerToken { get; }
    }
}
