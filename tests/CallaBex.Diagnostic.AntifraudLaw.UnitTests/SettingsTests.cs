using System.IO;
using System.Reflection;
using CallaBex.Diagnostic.AntifraudLaw.BizRules;
using CallaBex.Diagnostic.AntifraudLaw.BizRules.Tools;
using Xunit;

namespace CallaBex.Diagnostic.AntifraudLaw.UnitTests
{
    public class SettingsTests
    {
        [Fact]
        public void SavedClientPathIsLoadedBackOnlyWhileItsFolderExists()
        {
            // A real folder, since the saved path is only given back while the folder exists.
            string terminal = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            Settings.SaveCurrentPaths(terminal);
            Settings.LoadSavedPaths(out string saved);
            Assert.Equal(terminal, saved);

            Directory.Delete(terminal);
            Settings.LoadSavedPaths(out saved);
            // Once the folder is gone, the path comes back as an empty string, not null.
            Assert.Equal("", saved);
        }

        [Fact]
        public void SetupFileGivesTheTerminalAndServerPaths()
        {
            string setupFile = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            // The root element has the name of the class that is returned. Only the two paths are
            // set.
            File.WriteAllText(setupFile, "<SettingsSetup><PathSage50Terminal>/s50/terminal</PathSage50Terminal><PathSage50Server>/s50/servidor</PathSage50Server></SettingsSetup>");
            SettingsSetup setup = Settings.LoadInstance(setupFile);
            Assert.Equal("/s50/terminal", setup.PathSage50Terminal);
            Assert.Equal("/s50/servidor", setup.PathSage50Server);
        }

        [Fact]
        public void VisualConfigurationIsCreatedForTheBusinessUnitOfTheAppSettings()
        {
            // A licence's unit does not replace the Canal of the app settings, even before the
            // unit was first read.
            typeof(ConfigFileManagerDeprecated).GetField("_selectedBusinessUnit", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            // "DPA" comes from a licence; the selected unit is still expected to stay Canal.
            ConfigFileManagerDeprecated.SetNewSelectedBusinessUnitFromHBLicense("DPA", "");
            // The file checked below must hold the Canal content after the current configuration
            // is deleted.
            ConfigFileManagerDeprecated.DeleteCurrentVisualConfig();
            Assert.Equal(ConfigFileManagerDeprecated.AvailableBusinessUnits.Canal, ConfigFileManagerDeprecated.selectedBusinessUnit);
            Assert.Equal("900 000 002", ConfigFileManagerDeprecated.currentVisualElements[ConfigFileManagerDeprecated.CustomizedVisualControls.Phone]);
            string file = Path.Combine(SavedResultsTests.BizRulesFolder, "VisualConfig_C.xml");
            Assert.Contains("UrlGuiaCanal.html", File.ReadAllText(file));
        }

        [Fact]
        public void ValidatedCompaniesAreRecordedInTheirFile()
        {
            // ValidatedCompanies.json is read by a relative path, so from the tests' working
            // directory.
            DiagnosticsValidatedCompanies.ValidateCompany("9999ZZ-01");
            Assert.True(DiagnosticsValidatedCompanies.IsCompanyValidated("9999ZZ-01"));
            Assert.False(DiagnosticsValidatedCompanies.IsCompanyValidated("9999ZZ-02"));
            // Each validated company is kept as a JSON key set to true.
            Assert.Contains("\"9999ZZ-01\":true", File.ReadAllText("ValidatedCompanies.json"));
        }
    }
}
