/*
 * Keeps the selectable languages keyed by name and resolves the active one from the stored setting
 * or the installed OS language. It applies that language to the thread cultures and to the
 * generated resource classes. During pre-initialization it waits for the settings manager and then
 * applies the resolved language. Later changes go through CurrentLanguage, which stores the name
 * and raises OnLanguageChanged. Text lookups search three ResourceManagers in a fixed order, and
 * enum values are translated through keys built from their type and value names.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Resources;
using System.Threading;
using System.Threading.Tasks;
using Daldevel.Launcher.DependencyServices;
using Daldevel.Launcher.Extensions;
using Daldevel.Launcher.Localization;

namespace Daldevel.Launcher.Managers
{
    [DependencyService(typeof(LocalizationManager))]
    public class LocalizationManager : Manager
    {
        // Fields
        public static readonly Language Deutsch = new Language("de-DE");

        public static readonly Language English = new Language("en-US");

        public static readonly Language French = new Language("fr-CA");

        private readonly ApplicationSettingsManager applicationSettingsManager;
        private readonly Dictionary<string, Language> languages = new Dictionary<string, Language>();
        /// <summary>
        /// GetTranslation searches these in insertion order, so a key in UIResources wins over the
        /// same key in MsgResources or BusinessResources.
        /// </summary>
        private readonly List<ResourceManager> resources = new List<ResourceManager>();

        public CultureInfo CurrentCulture => CultureInfo.CurrentCulture;

        public LocalizationManager(ApplicationSettingsManager applicationSettingsManager)
        {
            AddLanguages(English, Deutsch, French);

            resources.Add(UIResources.ResourceManager);
            resources.Add(MsgResources.ResourceManager);
            resources.Add(BusinessResources.ResourceManager);

            this.applicationSettingsManager = applicationSettingsManager;
        }

        // Events
        public event LanguageChangedEventHandler OnLanguageChanged;

        // Properties
        public Language CurrentLanguage
        {
            get
            {
                // With no stored language, the OS install language picks French for "fr", Deutsch
                // for "de" and English otherwise, regardless of the dictionary's contents.
                if (string.IsNullOrWhiteSpace(applicationSettingsManager.Settings.Language))
                {
                    switch (CultureInfo.InstalledUICulture.TwoLetterISOLanguageName)
                    {
                        case "fr":
                            return French;
                        case "de":
                            return Deutsch;
                        default:
                            return English;
                    }
                }

                // A stored name that is not in the dictionary, for example one removed through
                // RemoveLanguages, falls back to DefaultLanguage.
                if (!languages.TryGetValue(applicationSettingsManager.Settings.Language, out Language language))
                {
                    return DefaultLanguage;
                }

                return language;
            }
            set
            {
                // A null value clears the stored name, so the getter re-resolves from the OS
                // language and handlers receive that result. The culture itself is changed only by
                // SetLanguage.
                applicationSettingsManager.Settings.Language = value?.Name;
                OnLanguageChanged?.Invoke(CurrentLanguage);
            }
        }

        public virtual Language DefaultLanguage => English;

        public Language[] Languages => languages.Values.ToArray();

        protected override async Task PreInitializeCoreAsync()
        {
            await base.PreInitializeCoreAsync();
            // The stored language is read only after the settings manager's pre-initialization
            // phase has completed.
            await this.applicationSettingsManager.PreInitializeCompletionAsync();

            SetLanguage(CurrentLanguage);
        }

        protected void AddLanguages(params Language[] languages)
        {
            foreach (var language in languages)
            {
                this.languages.AddOrSet(language.Name, language);
            }
        }

        protected void RemoveLanguages(params Language[] languages)
        {
            foreach (var language in languages)
            {
                this.languages.Remove(language.Name);
            }
        }

        protected virtual void SetLanguage(Language language)
        {
            CultureInfo.CurrentCulture = language.CultureInfo;
            CultureInfo.CurrentUICulture = language.CultureInfo;
            // The DefaultThread values apply to threads created later, and the
            // Thread.CurrentThread lines apply to the calling thread.
            CultureInfo.DefaultThreadCurrentCulture = language.CultureInfo;
            CultureInfo.DefaultThreadCurrentUICulture = language.CultureInfo;
            Thread.CurrentThread.CurrentCulture = language.CultureInfo;
            Thread.CurrentThread.CurrentUICulture = language.CultureInfo;

            // Note: Do not forget to add generated resources here.
            UIResources.Culture = language.CultureInfo;
            MsgResources.Culture = language.CultureInfo;
            BusinessResources.Culture = language.CultureInfo;
        }

        public string GetEnumText<T>(T enumValue)
        {
            return GetEnumText(enumValue, typeof(T).Name);
        }

        public string GetEnumText<T>(T enumValue, string typeName)
        {
            // Hyphens become underscores in the key; for an enum Color with value Red the key is
            // "Color_Red".
            string enumName = enumValue.ToString().Replace("-", "_");

            string enumText = GetTranslation($"{typeName}_{enumName}");
            if (!string.IsNullOrEmpty(enumText))
            {
                return enumText;
            }
            else if (Nullable.GetUnderlyingType(typeof(T)) != null)
            {
                // For a nullable enum, typeof(T).Name is "Nullable`1", so the first lookup misses
                // and the key is rebuilt with the underlying enum's name.
                typeName = Nullable.GetUnderlyingType(typeof(T))?.Name;
                enumText = GetTranslation($"{typeName}_{enumName}");

                if (!string.IsNullOrEmpty(enumText))
                {
                    return enumText;
                }
            }

            // Without any translation, the raw ToString text is returned with its hyphens kept.
            enumText = enumValue.ToString();

            return enumText;
        }

        public string GetTranslation(string code)
        {
            // Null or empty codes come back unchanged. A code found in no resource returns null,
            // because GetString yields null for missing keys and empty values are skipped.
            if (string.IsNullOrEmpty(code))
            {
                return code;
            }

            foreach (var resource in this.resources)
            {
                var value = resource.GetString(code, CurrentCulture);

                if (!string.IsNullOrEmpty(value))
                {
                    return value;
                }
            }

            return null;
        }

        // Types
        public delegate void LanguageChangedEventHandler(Localization.Language language);
    }
}
