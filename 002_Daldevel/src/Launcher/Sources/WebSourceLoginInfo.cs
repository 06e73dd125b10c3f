using Daldevel.Launcher.Sources.Authentication;

namespace Daldevel.Launcher.Sources
{
    /// <summary>
    /// Who is signed in to a web source, where, and how.
    /// </summary>
    public class WebSourceLoginInfo
    {
        public WebSourceLoginInfo(string url, string profileImageUrl, string username, LoginMethod loginMethod)
        {
            Url = url;
            ProfileImageUrl = profileImageUrl;
            Username = username;
            LoginMethod = loginMethod;
        }

        public string Url { get; }
        public string ProfileImageUrl { get; }
        public string Username { get; }
        public LoginMethod LoginMethod { get; }
    }
}
