/*
 * Runs RegistryExtractor against a scratch Mono registry under HKLM. Each test seeds values with
 * SetValues, then either starts the copied exe through RunExtractor and reads the JSON file it
 * writes, or calls LegacyRegistrySettings directly. The constructor and Dispose both remove that
 * file and the SOFTWARE\BravoDex tree, so each test starts from an empty store and leaves one
 * behind.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Xunit;

namespace RegistryExtractor.Tests
{
    /// <summary>
    /// The jobs of RegistryExtractor on a scratch Mono registry. Mono reads MONO_REGISTRY_PATH once
    /// per process, so it is set before the first registry call, and the exe started here inherits
    /// it. The tests of one class never run in parallel.
    /// </summary>
    public class ExtractorTests : IDisposable
    {
        private const string ROOT_KEY = "SOFTWARE\\BravoDex";
        private const string OP_KEY = "SOFTWARE\\BravoDex\\OptionPower";

        /// <summary>
        /// The exe writes this machine-wide file, and the tests read it. An existing copy makes the
        /// exe skip its work, as MigrationRunsOncePerMachine shows.
        /// </summary>
        private static readonly string m_outputFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "BravoDex", "legacy_registry.json");

        static ExtractorTests()
        {
            // The registry file sits in the temp folder and outlives a run, so the constructor's
            // cleanup is what clears stale keys.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), "RegistryExtractor.Tests.registry"));
        }

        public ExtractorTests()
        {
            // Clears leftovers from an earlier aborted run. With throwOnMissingSubKey false, a
            // missing tree is no error.
            Dispose();
        }

        public void Dispose()
        {
            File.Delete(m_outputFile);
            Registry.LocalMachine.DeleteSubKeyTree(ROOT_KEY, false);
        }

        /// <summary>
        /// Writes the values, name and value in turn, to the subkey and saves it to the store.
        /// </summary>
        private static void SetValues(string subKey, params object[] namesAndValues)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(subKey))
            {
                // Reads the arguments in pairs, so the count must be even and each name must be a
                // string. An int is stored as a DWORD.
                for (int i = 0; i < namesAndValues.Length; i += 2) key.SetValue((string)namesAndValues[i], namesAndValues[i + 1]);
                // Flushes so the separate mono process sees the values.
                key.Flush();
            }
        }

        /// <summary>
        /// Starts RegistryExtractor.exe with mono from a folder of its own, with no Newtonsoft.Json.dll
        /// beside it, and returns its exit code.
        /// </summary>
        private static int RunExtractor()
        {
            // The "N" format gives a fresh folder for each run.
            string folder = Path.Combine(Path.GetTempPath(), "RegistryExtractor.Run." + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string exe = Path.Combine(folder, "RegistryExtractor.exe");
            // Copies the assembly that holds LegacyRegistrySettings, which is the extractor
            // itself.
            File.Copy(typeof(LegacyRegistrySettings).Assembly.Location, exe);
            // The quotes keep a temp path with spaces as one argument. UseShellExecute false lets
            // the child inherit MONO_REGISTRY_PATH.
            var info = new ProcessStartInfo("mono", "\"" + exe + "\"") { UseShellExecute = false };
            using (Process process = Process.Start(info))
            {
                // Waits at most 120000 ms, two minutes. On timeout the assert throws and the
                // folder is left in place.
                Assert.True(process.WaitForExit(120000), "RegistryExtractor.exe did not exit");
                int answer = process.ExitCode;
                Directory.Delete(folder, true);
                return answer;
            }
        }

        [Fact]
        public void MigrationWritesSettingsAndPortsInUse()
        {
            SetValues(ROOT_KEY, "SourceType", 3);
            // NonRespThresh holds a non-numeric string, yet the JSON is expected to carry 10.
            SetValues(OP_KEY, "InstallDir", "C:\\OptionPower", "MaxPorts", 8, "NonRespThresh", "often");
            SetValues(OP_KEY + "\\Port1", "Use", -1);
            // Use is 1 here rather than -1, and this port is expected to be absent from the JSON.
            SetValues(OP_KEY + "\\Port2", "Use", 1);
            SetValues(OP_KEY + "\\Port4", "Use", -1, "SessionName", "Hall");

            Assert.Equal(0, RunExtractor());

            JObject json = JObject.Parse(File.ReadAllText(m_outputFile));
            Assert.Equal("C:\\OptionPower", (string)json["LegacyRootDirectory"]);
            Assert.Equal(8, (int)json["MaxPorts"]);
            // No timer value was seeded, but 30 is expected.
            Assert.Equal(30, (int)json["TimerInterval"]);
            Assert.Equal(10, (int)json["NonRespThreshold"]);
            Assert.Equal(3, (int)json["SourceType"]);
            Assert.Null(json["LegacySettingsExist"]);
            var ports = (JObject)json["BaseStations"];
            // Expects only ports 1 and 4, in that order.
            Assert.Equal(new[] { "1", "4" }, ports.Properties().Select(p => p.Name).ToArray());
            Assert.Equal("Hall", (string)ports["4"]["SessionName"]);
            Assert.True((bool)ports["1"]["Active"]);
            Assert.Equal(12, (int)ports["1"]["BaseType"]);
            Assert.Equal(2, (int)ports["1"]["Channel"]);
        }

        [Fact]
        public void MigrationRunsOncePerMachine()
        {
            SetValues(OP_KEY, "InstallDir", "C:\\OptionPower");
            Directory.CreateDirectory(Path.GetDirectoryName(m_outputFile));
            // A file already present stands for an earlier migration.
            File.WriteAllText(m_outputFile, "{}");

            Assert.Equal(0, RunExtractor());

            // The content is unchanged, so the exe exited 0 without rewriting the file.
            Assert.Equal("{}", File.ReadAllText(m_outputFile));
        }

        [Fact]
        public void NothingToMigrateWritesNoFile()
        {
            // The store is empty, yet the exit code is still expected to be 0.
            Assert.Equal(0, RunExtractor());

            Assert.False(File.Exists(m_outputFile));
        }

        [Fact]
        public void GetLegacyRootDirectoryReturnsInstallDirAndThrowsWithoutIt()
        {
            SetValues(OP_KEY, "InstallDir", "D:\\Legacy");
            var settings = new LegacyRegistrySettings();
            // SetupRegistryKeys must run before GetLegacyRootDirectory.
            Assert.Equal(LegacyRegistryStates.EXISTS, settings.SetupRegistryKeys());
            Assert.Equal("D:\\Legacy", settings.GetLegacyRootDirectory());

            // Removes only the value, so the OptionPower key still exists.
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(OP_KEY, true)) key.DeleteValue("InstallDir");
            settings = new LegacyRegistrySettings();
            settings.SetupRegistryKeys();
            // Accepts any exception type.
            Assert.ThrowsAny<Exception>(() => settings.GetLegacyRootDirectory());
        }

        [Fact]
        public void BaseStationsIsNullWithoutOptionPowerKey()
        {
            // Only the root key is created, with no OptionPower subkey.
            SetValues(ROOT_KEY, "SourceType", 1);
            var settings = new LegacyRegistrySettings();
            settings.SetupRegistryKeys();

            Assert.Null(settings.BaseStations);
        }

        [Fact]
        public void DeleteLegacyRegistryRemovesTheWholeTree()
        {
            SetValues(OP_KEY + "\\Port1", "Use", -1);
            SetValues(ROOT_KEY + "\\Databases", "DBServer", "db");
            var settings = new LegacyRegistrySettings();

            Assert.True(settings.DeleteLegacyRegistry());
            Assert.Null(Registry.LocalMachine.OpenSubKey(ROOT_KEY));
            // A second delete of a tree already gone still reports true.
            Assert.True(settings.DeleteLegacyRegistry());
        }
    }
}
