/*
 * These tests check that a language saved in the settings is applied by
 * LocalizationManager.PreInitializeAsync, so that resource strings come back translated. The
 * finally block resets the resource cultures and the thread cultures, so later tests see the
 * neutral texts.
 */
using System.Globalization;
using System.Threading.Tasks;
using Daldevel.Launcher;
using Daldevel.Launcher.Managers;
using Xunit;

namespace Daldevel.Tests.Core
{
    /// <summary>
    /// The language changes the culture of every thread, so these tests run alone.
    /// </summary>
    [CollectionDefinition(Name, DisableParallelization = true)]
    public class CultureCollection
    {
        public const string Name = "CultureInfo.DefaultThreadCurrentCulture";
    }

    [Collection(CultureCollection.Name)]
    public class LocalizationTests
    {
        [Fact]
        public async Task TheSavedLanguageGivesTheTextsInThatLanguage()
        {
            var settingsManager = new MemorySettingsManager();
            var localizationManager = new LocalizationManager(settingsManager);
            // The language is set after the settings manager's first stage and before the
            // localization manager's first stage.
            await settingsManager.PreInitializeAsync();
            settingsManager.Settings.Language = LocalizationManager.Deutsch.Name;

            try
            {
                await localizationManager.PreInitializeAsync();

                Assert.Equal("Getrennt", UIResources.lblDisconnected);
            }
            finally
            {
                // Clearing each resource class's Culture makes its lookups follow the current UI
                // culture again.
                UIResources.Culture = MsgResources.Culture = BusinessResources.Culture = null;
                CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = null;
                CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = CultureInfo.InvariantCulture;
            }
        }
    }
}
