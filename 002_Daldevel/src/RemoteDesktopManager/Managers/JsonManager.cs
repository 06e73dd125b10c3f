/*
 * Turns a JSON string into an object of the requested type through Json.NET.
 */
using Newtonsoft.Json;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class JsonManager
    {
        public static T LoadObjectFromString<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
