/*
 * Serializes an array of objects to JSON and, when asked, turns that JSON into CSV text.
 * BuildResponse always serializes first. For "csv" it flattens each top-level object into a
 * dictionary of string values, loads the result into a DataTable, and writes a header row followed
 * by one row per object. Any output name other than "json" or "csv" returns an empty string.
 */
using CsvHelper;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using System.Collections.Generic;
using System.IO;
using System.Linq;

using System.Data;

namespace Daldevel.Hub.Interoperability.Tool
{
    public static class Tool
    {
        public static string BuildResponse(object[] dataObjects, string output = "json")
        {
            // A null output falls back to the default. The match below is case-sensitive, so "CSV"
            // returns an empty string.
            if (output == null)
            {
                output = "json";
            }

            var json = BuildJSONResponse(dataObjects);

            switch (output)
            {
                case "json":
                    {
                        return json;
                    }
                case "csv":
                    {
                        return JsonToCSV(json);
                    }
            }

            return string.Empty;
        }

        private static string BuildJSONResponse(object data)
        {
            return  JsonConvert.SerializeObject(data);
        }

        private static string JsonToCSV(string jsonContent)
        {
            var flatJson = FlattenJSON(jsonContent);

            var converted = JsonConvert.DeserializeObject<DataTable>(flatJson);

            var writer = new StringWriter();

            // The text is read only after this block has closed the CsvWriter.
            using (var csv = new CsvWriter(writer))
            using (converted)
            {
                // Write columns
                foreach (DataColumn column in converted.Columns)
                {
                    csv.WriteField(column.ColumnName);
                }

                csv.NextRecord();

                // Write row values
                foreach (DataRow row in converted.Rows)
                {
                    // Fields are written by column index, so each row lines up with the header
                    // written above.
                    for (var i = 0; i < converted.Columns.Count; i++)
                    {
                        csv.WriteField(row[i]);
                    }
                    csv.NextRecord();
                }
            }

            return writer.ToString();
        }

        private static string FlattenJSON(string jsonContent)
        {   
            // The serialized input must be a JSON array. A null dataObjects serializes to "null",
            // which is not an array.
            var jArray = JArray.Parse(jsonContent);
            var flattenedJson = new List<Dictionary<string, string>>();

            foreach(var arrayToken in jArray)
            {
                // Numbers, strings and other non-object elements are skipped and produce no row.
                if (!(arrayToken is JObject jObject))
                {
                    continue;
                }              

                var jProperties = jObject.Properties();
                
                var pairs = jProperties.Aggregate(new Dictionary<string, string>(), (properties, jProperty) =>
                {                   
                    // Flattening goes one level deep. {"a":{"b":1,"c":{"d":2}}} yields "a.b" =
                    // "1", while "a.c" holds the inner object's JSON text.
                    switch (jProperty.Value.Type)
                    {
                        // Extract values of nested object properties using format : "jProperty.Name.PropertyName"
                        case JTokenType.Object:
                        {
                            var objectValue = jProperty.Value as JObject;
                            // All is used only to visit every property; the lambda always returns
                            // true, so it never stops early.
                            objectValue?.Properties().All(jp =>
                            {
                                // Dictionary.Add throws on a repeated key, for example a top-level
                                // property literally named "a.b" alongside a nested a.b.
                                properties.Add($"{jProperty.Name}.{jp.Name}", $"{jp.Value}");
                                return true;
                            });
                        }
                        break;

                        // Extract values of array properties using format : "jProperty.IndexValue.PropertyName"
                        case JTokenType.Array:
                        {
                            var arrayValue = jProperty.Value as JArray;
                            if (arrayValue != null)
                            {
                                for (var index = 0; index < arrayValue.Count; index++)
                                {
                                    // Array items that are not objects add no keys. The index is
                                    // joined to the name with no separator, so "items":[{"id":5}]
                                    // becomes "items0.id" = "5".
                                    var jObjectValue = arrayValue[index] as JObject;
                                    var arrayProperties = jObjectValue?.Properties();
                                    arrayProperties?.All(jp =>
                                    {
                                        properties.Add($"{jProperty.Name}{index}.{jp.Name}", $"{jp.Value}");
                                        return true;
                                    });
                                }

                            }
                        }
                        break;                                               
                        default:
                            properties.Add(jProperty.Name, $"{jProperty.Value}");
                            break;
                    }

                    return properties;
                });

                flattenedJson.Add(pairs);
            }

            return JsonConvert.SerializeObject(flattenedJson);
        }
    }
}
