using System.Globalization;

namespace Daldevel.Launcher.Localization
{
    /// <summary>
    /// A language the launcher offers, named by its culture, for example "en-US".
    /// </summary>
    public class Language
    {
        public Language(string cultureName)
        {
            Name = cultureName;
            CultureInfo = CultureInfo.GetCultureInfo(cultureName);
        }

        public string Name { get; }
        public CultureInfo CultureInfo { get; }
    }
}
