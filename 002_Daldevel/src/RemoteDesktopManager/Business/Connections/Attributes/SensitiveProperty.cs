namespace Daldevel.RemoteDesktopManager.Business.Connections.Attributes
{
    /// <summary>
    /// A secret as an entry stores it: its cipher text (Base64) and which of the entry's keys
    /// opens it. A Property is opened with the entry's sensitive key, any other type with its
    /// password key.
    /// </summary>
    public class SensitiveProperty
    {
        public SensitiveProperty(string data, SensitivePropertyType type)
        {
            Data = data;
            Type = type;
        }

        public string Data { get; }

        public SensitivePropertyType Type { get; }
    }

    public enum SensitivePropertyType
    {
        Property = 0
    }
}
