/*
 * Copies legacy settings from the local machine registry into an indented JSON file in a subfolder
 * of the common application data folder, at most once per machine. Main exits at once if that file
 * already exists. Otherwise it hooks an assembly resolver so the Json library loads from an
 * embedded resource, creates the folder, has LegacyRegistrySettings open its keys, and serializes
 * that object. The exit code is 0 on success, when the file already exists, or when there is no
 * legacy root key. It is 5001 when opening or saving fails, and those failures also show a
 * critical message box.
 */
using System;
using System.IO;
using Microsoft.VisualBasic;
using Newtonsoft.Json;

namespace RegistryExtractor
{
    internal static class Extractor
    {
        /// <summary>
        /// Both paths are set by SetupDataFolder, which Main runs before anything reads them.
        /// </summary>
        private static string m_programDataFolder;
        private static string m_fileName;
        /// <summary>
        /// Shared by the two extract methods: ExtractRegistrySettings opens its keys, and
        /// serializing it in SaveLegacySettings reads the values.
        /// </summary>
        private static LegacyRegistrySettings m_registry = new LegacyRegistrySettings();
        /// <summary>
        /// Caches the loaded library so repeated resolve requests get the same Assembly instance
        /// instead of a second load.
        /// </summary>
        private static System.Reflection.Assembly m_jsonAssembly;

        [STAThread]
        public static int Main()
        {
            // The output file acts as a completion marker: once it is written, later runs return 0
            // without touching the registry.
            if (File.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "BravoDex", "legacy_registry.json"))) return 0;
            // Attached before any code that uses JsonConvert runs, because the library comes from
            // an embedded resource rather than from disk.
            AppDomain.CurrentDomain.AssemblyResolve += Resolver;
            SetupDataFolder();
            if (!ExtractRegistrySettings()) return 5001;
            return 0;
        }

        /// <summary>
        /// This runs for every assembly that fails to resolve. It returns the embedded Json library,
        /// loaded on the first request, when Newtonsoft.Json is requested, and null for any other name.
        /// </summary>
        private static System.Reflection.Assembly Resolver(object sender, ResolveEventArgs args)
        {
            // Compares only the simple name, so a request for any version or culture of the
            // library gets the embedded copy.
            if (new System.Reflection.AssemblyName(args.Name).Name != "Newtonsoft.Json") return null;
            if (m_jsonAssembly != null) return m_jsonAssembly;
            using (Stream input = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("RegistryExtractor.Newtonsoft.Json.dll"))
            {
                // The checked cast throws OverflowException instead of allocating a truncated
                // buffer if the resource exceeds int.MaxValue bytes.
                byte[] buffer = new byte[checked((int)input.Length)];
                input.Read(buffer, 0, buffer.Length);
                m_jsonAssembly = System.Reflection.Assembly.Load(buffer);
            }
            return m_jsonAssembly;
        }

        private static void SetupDataFolder()
        {
            m_programDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "BravoDex");
            m_fileName = Path.Combine(m_programDataFolder, "legacy_registry.json");
            if (!Directory.Exists(m_programDataFolder)) Directory.CreateDirectory(m_programDataFolder);
        }

        private static bool ExtractRegistrySettings()
        {
            bool answer;
            try
            {
                // On READ_ERROR, SetupRegistryKeys has already shown its own message box, so this
                // only reports failure.
                if (m_registry.SetupRegistryKeys() == LegacyRegistryStates.READ_ERROR) return false;
                if (m_registry.LegacySettingsExist)
                {
                    answer = SaveLegacySettings();
                }
                else
                {
                    // With no legacy root key there is nothing to export. It counts as success but
                    // writes no file, so the next run checks the registry again.
                    answer = true;
                }
            }
            catch (Exception ex)
            {
                Interaction.MsgBox("Error extracting registry settings." + Constants.vbCrLf + ex.Message, MsgBoxStyle.Critical, "Registry Extraction Error");
                answer = false;
            }
            return answer;
        }

        private static bool SaveLegacySettings()
        {
            bool answer;
            try
            {
                // Serializing calls every public getter, so the registry values are read here, not
                // when the keys are opened.
                string json = JsonConvert.SerializeObject(m_registry, Formatting.Indented);
                // Overwrites any existing file at that path.
                File.WriteAllText(m_fileName, json);
                answer = true;
            }
            catch (Exception ex)
            {
                Interaction.MsgBox("Unable to save legacy registry settings." + Constants.vbCrLf + ex.Message, MsgBoxStyle.Critical, "Save Legacy Registry Error");
                answer = false;
            }
            return answer;
        }
    }
}
