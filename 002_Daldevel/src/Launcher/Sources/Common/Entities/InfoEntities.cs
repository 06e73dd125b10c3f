/*
 * Result types built on BaseResultEntity. SaveInfoEntity starts as Unknown with an empty message,
 * and its generic subclasses add one value or an array of values. SaveInfoItem records the outcome
 * and save mode for one ID. TwoFactorInfo carries a Duo device and capability choice or a
 * validation code, and can render itself as XML.
 */
using Daldevel.Launcher.Sources.Common.Enums;
using Daldevel.Launcher.Sources.Dps.Enums;
using System;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace Daldevel.Launcher.Sources.Common.Entities
{
    public class InfoDataEntity<T> : SaveInfoEntity
    {
        public InfoDataEntity()
        {
        }

        /// <summary>
        /// Passing only data marks the result Success; the parameterless constructor leaves it
        /// Unknown and Data at its default.
        /// </summary>
        public InfoDataEntity(T data)
            : this(data, SaveResult.Success)
        {
        }

        public InfoDataEntity(SaveResult result)
            : this()
        {
            Result = result;
        }

        public InfoDataEntity(T data, SaveResult result)
            : this()
        {
            Data = data;
            Result = result;
        }
        public T Data { get; set; }
    }

    public class InfoMultipleDataEntity<T> : SaveInfoEntity
    {
        public InfoMultipleDataEntity()
        {
        }

        public InfoMultipleDataEntity(T[] data, SaveResult result)
            : this()
        {
            // A null array becomes an empty one, so Data set through this constructor is never
            // null; the parameterless constructor leaves it null.
            if (data == null)
            {
                data = new T[0];
            }

            Data = data;
            Result = result;
        }

        public InfoMultipleDataEntity(T[] data)
            : this(data, SaveResult.Success)
        {
        }
        public T[] Data { get; set; }
    }

    /// <summary>
    /// Used by function to return information to the caller.
    /// </summary>
    [Serializable]
    public class SaveInfoEntity : BaseResultEntity
    {
        public SaveInfoEntity()
        {
            ErrorMessage = string.Empty;
            Result = SaveResult.Unknown;
        }

        /// <summary>
        /// A message alone implies an Error result.
        /// </summary>
        public SaveInfoEntity(string errorMessage)
            : this()
        {
            Result = SaveResult.Error;
            ErrorMessage = errorMessage;
        }

        public SaveInfoEntity(SaveResult result)
            : this()
        {
            Result = result;
        }

        public SaveInfoEntity(SaveResult result, string errorMessage)
            : this()
        {
            Result = result;
            ErrorMessage = errorMessage;
        }

        /// <summary>
        /// Sets the existence flag together with the outcome; the other constructors leave Exists
        /// null.
        /// </summary>
        public SaveInfoEntity(SaveResult result, bool? exists)
            : this()
        {
            Result = result;
            Exists = exists;
        }
    }

    [Serializable]
    public class SaveInfoItem
    {
        /// <summary>
        /// A new item defaults to a successful edit, matching the DefaultValue attributes below.
        /// </summary>
        public SaveInfoItem()
        {
            Result = SaveResult.Success;
            SaveMode = SaveMode.Edit;
        }

        public Guid ID { get; set; }

        [DefaultValue(SaveResult.Success)]
        public SaveResult Result { get; set; }

        [DefaultValue(SaveMode.Edit)]
        public SaveMode SaveMode { get; set; }
    }

    [Serializable]
    public class TwoFactorInfo
    {
        public DuoCapability DuoSelectedCapability { get; set; }

        public string DuoSelectedDeviceID { get; set; }

        public string ValidationCode { get; set; }

        /// <summary>
        /// Serializes with XmlSerializer into memory and decodes the bytes as UTF-8; a null value
        /// throws ArgumentNullException.
        /// </summary>
        public string ToXml()
        {
            return SaveObjectToString(this);
        }
        private static string SaveObjectToString(object value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            XmlSerializer serializer = new XmlSerializer(value.GetType());
            XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
            // Mapping the empty prefix to the empty namespace stops the serializer from adding its
            // default xsi and xsd declarations to the root element.
            ns.Add("", "");

            using (MemoryStream ms = new MemoryStream())
            {
                serializer.Serialize(ms, value, ns);
                return Encoding.UTF8.GetString(ms.ToArray());
            }
        }
    }
}
