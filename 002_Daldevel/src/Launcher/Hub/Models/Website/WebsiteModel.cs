/*
 * Models a website login asset: a URL and a browser-extension flag kept as hub properties, plus
 * the entry's name and credentials. ToLauncherModel assembles these into WebBrowserSettings and
 * turns the password into a SecureString.
 */
using Daldevel.Hub.Interoperability.Common;
using Daldevel.Launcher.Api;
using Daldevel.Launcher.Hub.Attributes;
using Newtonsoft.Json;
using Daldevel.Hub.Interoperability.Common;

namespace Daldevel.Launcher.Hub.Models.Website
{
    /// <summary>
    /// Pairs the definition key "!WebLogin" with the web-browser session type.
    /// </summary>
    [EntryDefinitionKey("!WebLogin", SessionType.WebBrowser)]
    public class WebsiteModel : BaseHubModel
    {
        readonly string urlKey = "!Url";
        readonly string enableWebBrowserExtensionKey = "!ExtEnabled";


        public WebsiteModel(AssetEntry entry) : base(entry) { }

        public string Url
        {
            get
            {
                var property = GetProperty(urlKey);

                if (property == null || property.StringValues.Length == 0)
                    return string.Empty;

                return property.StringValues[0];
            }
            set
            {
                this.SetProperty(urlKey, value, AssetPropertyType.HostnameIPAddress);
            }
        }


        public bool EnableWebBrowserExtension
        {
            get
            {
                var property = GetProperty(enableWebBrowserExtensionKey);
                // False when the property is missing or empty; otherwise the first stored boolean.
                return property != null && property.BooleanValues.Length != 0 && property.BooleanValues[0];
            }
            set { this.SetProperty(enableWebBrowserExtensionKey, value, AssetPropertyType.YesNo); }
        }

        public override Api.SessionSettings ToLauncherModel()
        {
            var websiteSettings = new WebBrowserSettings();
            // Reads Entry and Credentials directly, which relies on the only constructor taking an
            // AssetEntry; Credentials is null when that entry is null.
            websiteSettings.Name = this.Entry.Name;
            websiteSettings.Url = Url;
            websiteSettings.Username = this.Credentials.Username;
            websiteSettings.Password = Api.SecureStringHelper.FromString(this.Credentials.Password);
            return websiteSettings;
        }
    }
}
