/*
 * Wraps a hub asset record, either a top-level AssetEntry or an AssetEmbeddedEntry, and exposes
 * its AssetProperty array as a keyed store that subclasses read and write by definition key.
 * Whichever record the constructor received becomes the target of the Properties accessor, so
 * GetProperty and every SetProperty overload work on the same array. Writes go through
 * SetPropertyGeneral, which finds or appends the property, or drops it when the value is null. The
 * typed overload then fills the matching value array. Subclasses turn the stored values into
 * launcher session settings through ToLauncherModel.
 */
using Daldevel.Hub.Interoperability.Common;
using Newtonsoft.Json;
using System;
using System.Linq;
using Newtonsoft.Json;
using Daldevel.Hub.Interoperability.Common;
using Daldevel.Launcher.Api;

namespace Daldevel.Launcher.Hub.Models
{
    public abstract class BaseHubModel
    {
        [JsonIgnore]
        public AssetCredentials Credentials { get => Entry?.Credentials; }

        public Guid ID { get => Entry.ID; }

        /// <summary>
        /// Only one of EmbeddedEntry and Entry is set, by whichever constructor ran; the other
        /// stays null.
        /// </summary>
        protected AssetEmbeddedEntry EmbeddedEntry { get; private set; }

        protected AssetEntry Entry { get; private set;}

        [JsonIgnore]
        protected AssetProperty[] Properties {
            get
            {
                if (Entry == null)
                    return EmbeddedEntry.Properties;
                else
                    return Entry.Properties;
            }
            set
            {
                if (Entry != null)
                    Entry.Properties = value;
                else
                    EmbeddedEntry.Properties = value;
            }
        }

        public BaseHubModel(AssetEntry entry)
        {
            this.Entry = entry;
        }

        public BaseHubModel(AssetEmbeddedEntry embeddedEntry)
        {
            this.EmbeddedEntry = embeddedEntry;
        }

        public AssetProperty GetProperty(string keyname)
        {
            // Linear search by exact key match. Returns null when no property has the key, and the
            // first match if keys repeat.
            return Properties.FirstOrDefault(x => x.PropertyDefinitionKey == keyname);
        }

        public void SetProperty(string keyname, long value, AssetPropertyType? propertyType)
        {
            // Single values are wrapped in one-element arrays, so getters read index 0; for
            // example, SetProperty(key, 22L, type) stores IntegerValues = [22].
            SetPropertyGeneral(keyname, value, propertyType).IntegerValues = new long[] { value };
        }


        public void SetProperty(string keyname, long[] value, AssetPropertyType? propertyType)
        {
            SetPropertyGeneral(keyname, value, propertyType).IntegerValues = value;
        }

        public void SetProperty(string keyname, string value, AssetPropertyType? propertyType)
        {
            SetPropertyGeneral(keyname, value, propertyType).StringValues = new string[] { value };
        }


        public void SetProperty(string keyname, string[] value, AssetPropertyType? propertyType)
        {
            SetPropertyGeneral(keyname, value, propertyType).StringValues = value;
        }

        public void SetProperty(string keyname, bool value, AssetPropertyType? propertyType)
        {
            SetPropertyGeneral(keyname, value, propertyType).BooleanValues = new bool[] { value };
        }

        public void SetProperty(string keyname, bool[] value, AssetPropertyType? propertyType)
        {
            SetPropertyGeneral(keyname, value, propertyType).BooleanValues = value;
        }

        public void SetProperty(string keyname, DateTime value, AssetPropertyType? propertyType) 
        {
            SetPropertyGeneral(keyname, value, propertyType).DateValues = new DateTime[] { value };
        }

        public void SetProperty(string keyname, DateTime[] value, AssetPropertyType? propertyType)
        {
            SetPropertyGeneral(keyname, value, propertyType).DateValues = value;
        }

        /// <summary>
        /// Handles values with no typed overload. With no property type, the value is stored as one
        /// embedded entry, taken from a BaseHubModel's EmbeddedEntry or from the value itself when
        /// it is an AssetEmbeddedEntry. Otherwise Convert.ToInt64 turns it into a long, so enum or
        /// other convertible values land in IntegerValues.
        /// </summary>
        public void SetProperty<T>(string keyname, T value, AssetPropertyType? propertyType)
        {           
            var property = SetPropertyGeneral(keyname, value, propertyType);

            if (propertyType == null)
            {
                property.Entries = new AssetEmbeddedOrReferencedEntry[] { new AssetEmbeddedOrReferencedEntry() { EmbeddedEntry = (value as BaseHubModel)?.EmbeddedEntry ?? value as AssetEmbeddedEntry } };
            }
            else
            {
                property.IntegerValues = new long[] { Convert.ToInt64(value) };
            }
        }

        /// <summary>
        /// Each element becomes one embedded entry, in order. An element that is neither a model
        /// nor an AssetEmbeddedEntry yields an entry whose EmbeddedEntry is null.
        /// </summary>
        public void SetProperty<T>(string keyname, T[] value, AssetPropertyType? propertyType) where T : class
        {
            var property = SetPropertyGeneral(keyname, value, propertyType);

            if (propertyType == null)
            {
                property.Entries = value.Select(x => new AssetEmbeddedOrReferencedEntry() { EmbeddedEntry = (x as BaseHubModel)?.EmbeddedEntry ?? x as AssetEmbeddedEntry }).ToArray();
            }
            
        }

        /// <summary>
        /// Finds or creates the property for the key. A null value on an existing property removes
        /// it and returns a detached property, so the typed overloads' writes do not reach the entry.
        /// </summary>
        private AssetProperty SetPropertyGeneral<T>(string keyname, T value, AssetPropertyType? propertyType)
        {
            var property = this.GetProperty(keyname);
            if (property != null && value == null)
            {
                // Rebuilds the array without the key, removing every property that has it.
                this.Properties = Enumerable.ToArray(Properties.Where(x => x.PropertyDefinitionKey != keyname));
                return new AssetProperty() { PropertyDefinitionKey = keyname, PropertyTypeID = propertyType };
            }
            else if (property == null)
            {
                // A missing key is appended at the end even when value is null, so a null write to
                // an absent key still adds the property.
                property = new AssetProperty() { PropertyDefinitionKey = keyname, PropertyTypeID = propertyType };
                this.Properties = Properties.Concat(new AssetProperty[] { property }).ToArray();
            }

            if (value != null)
                return property;

            // Reached only for a newly added property with a null value. Clears the slot that fits
            // its kind: the entries for untyped properties, or all four value arrays for typed
            // ones.
            if (propertyType == null)
            {
                property.Entries = null;
            }
            else
            {
                property.IntegerValues = null;
                property.StringValues = null;
                property.BooleanValues = null;
                property.DateValues = null;
            }

            return property;
        }

        public abstract Api.SessionSettings ToLauncherModel();
    }
}
