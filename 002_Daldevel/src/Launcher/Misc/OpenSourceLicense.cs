namespace Daldevel.Launcher.Misc
{
    /// <summary>
    /// One third-party component shown in the open-source licence list.
    /// </summary>
    public class OpenSourceLicense
    {
        public OpenSourceLicense(string name, string version, string license, string licenseFile, string webSite, string sourceUrl)
        {
            Name = name;
            Version = version;
            License = license;
            LicenseFile = licenseFile;
            WebSite = webSite;
            SourceUrl = sourceUrl;
        }

        public string Name { get; }
        public string Version { get; }
        public string License { get; }
        public string LicenseFile { get; }
        public string WebSite { get; }
        public string SourceUrl { get; }
    }
}
