/*
 * Lets Json.NET read a SecureString member from a JSON string through
 * SecureStringHelper.FromString, and write it back as plain text through
 * SecureStringHelper.ToString. LauncherSerializer registers it, so members such as ProxyPassword
 * and PrivateKeyData are filled this way.
 */
using System;
using System.Security;
using Newtonsoft.Json;

namespace Daldevel.Launcher.Api.Serialization
{
    /// <summary>
    /// A SecureString travels in JSON as a plain string; null stays null.
    /// </summary>
    public class SecureStringConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(SecureString);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            switch (reader.TokenType)
            {
                case JsonToken.Null:
                    return null;
                case JsonToken.String:
                    return SecureStringHelper.FromString((string)reader.Value);
                default:
                    // Numbers, booleans, objects and arrays are refused rather than turned into
                    // text.
                    throw new JsonSerializationException($"Expected a string for a SecureString, got {reader.TokenType}.");
            }
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // A null value becomes a null string, which the writer emits as JSON null.
            writer.WriteValue(SecureStringHelper.ToString((SecureString)value));
        }
    }
}
