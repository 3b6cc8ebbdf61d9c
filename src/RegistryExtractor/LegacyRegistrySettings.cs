/*
 * Reads settings from a fixed set of keys under HKEY_LOCAL_MACHINE and exposes each one as a
 * read-only property, so a JSON serializer can turn the whole object into one document.
 * SetupRegistryKeys must run first: it opens the root key and four subkeys and keeps them in
 * fields that the getters read from on demand. Each getter goes through typed helpers that return
 * a default when the key or value is missing or doesn't parse. That way a partly filled registry
 * still yields a full set of properties. Port settings are collected into BaseStation objects
 * keyed by port number.
 */
using System;
using System.Collections.Generic;
using Microsoft.VisualBasic;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace RegistryExtractor
{
    public class LegacyRegistrySettings
    {
        /// <summary>
        /// Whether this root key exists is the sole test for whether legacy settings exist; the
        /// other four paths sit below it.
        /// </summary>
        private const string OP_ROOT_KEY = "SOFTWARE\\BravoDex";
        private const string OP_KEY = "SOFTWARE\\BravoDex\\OptionPower";
        private const string OP_DB_KEY = "SOFTWARE\\BravoDex\\Databases";
        private const string OP_DIALOGS_KEY = "SOFTWARE\\BravoDex\\OptionPower\\Dialogs";
        private const string OP_GAMES_KEY = "SOFTWARE\\BravoDex\\OptionPower\\Games";

        /// <summary>
        /// All five fields stay null until SetupRegistryKeys runs. Any of the four subkeys can stay
        /// null if it is absent, and getters that read from it then return their defaults.
        /// </summary>
        private RegistryKey m_rootKey;
        private RegistryKey m_opKey;
        private RegistryKey m_dbKey;
        private RegistryKey m_dialogsKey;
        private RegistryKey m_gamesKey;

        /// <summary>
        /// Kept out of the JSON so the output holds only registry-derived values. It is true only
        /// after SetupRegistryKeys has found the root key.
        /// </summary>
        [JsonIgnore]
        public bool LegacySettingsExist
        {
            get { return m_rootKey != null; }
        }
        public string LegacyRootDirectory
        {
            // Returns an empty string when InstallDir is missing. GetLegacyRootDirectory throws in
            // that case instead.
            get { return GetStringValue(m_opKey, "InstallDir"); }
        }
        public string DBServer
        {
            get { return GetStringValue(m_dbKey, "DBServer", "(local)\\OTI_SQL2K5"); }
        }
        public string InvalidKeypadMsg
        {
            get { return GetStringValue(m_opKey, "InvalidKeypadMsg", "Can't vote yet"); }
        }
        public string InvalidResponseMsg
        {
            get { return GetStringValue(m_opKey, "InvalidResponseMsg", "Invalid Vote"); }
        }
        public string MessagingSettings
        {
            get { return GetStringValue(m_opKey, "MessagingSettings"); }
        }
        public bool ShowDBDeleteMsg
        {
            get { return GetBooleanValue(m_dialogsKey, "ShowDBDeleteMsg"); }
        }
        public bool ShowRosterMsg
        {
            get { return GetBooleanValue(m_dialogsKey, "ShowRosterMsg", true); }
        }
        public string AddedToQueueMsg
        {
            get { return GetStringValue(m_opKey, "AddedToQueueMsg", "Added to queue"); }
        }
        public string RemovedFromQueueMsg
        {
            get { return GetStringValue(m_opKey, "RemovedFromQueueMsg", "Removed from queue"); }
        }
        public bool SpeakerQueueEnabled
        {
            get { return GetBooleanValue(m_opKey, "SpeakerQueueEnabled"); }
        }
        public string SpeakerQueue
        {
            get { return GetStringValue(m_opKey, "SpeakerQueue"); }
        }
        public string VBEmail
        {
            get { return GetStringValue(m_opKey, "VBEmail"); }
        }
        public string VBPassword
        {
            // Written to the JSON as VBPassword, although the registry value it reads is named
            // VBPass.
            get { return GetStringValue(m_opKey, "VBPass"); }
        }
        public string VBInfoUrl
        {
            get { return GetStringValue(m_opKey, "VBInfoUrl"); }
        }
        public string VBSurveyUrl
        {
            get { return GetStringValue(m_opKey, "VBSurveyUrl"); }
        }
        public bool VBNonOpScreenshotsEnabled
        {
            get { return GetBooleanValue(m_opKey, "VBNonOpScreenshotsEnabled"); }
        }
        public bool VBResultScreenshotsEnabled
        {
            get { return GetBooleanValue(m_opKey, "VBResultScreenshotsEnabled"); }
        }
        public bool VBRequireLogin
        {
            get { return GetBooleanValue(m_opKey, "VBRequireLogin"); }
        }
        public string VBLogins
        {
            get { return GetStringValue(m_opKey, "VBLogins"); }
        }
        public bool VBQuestionsEnabled
        {
            get { return GetBooleanValue(m_opKey, "VBQuestionsEnabled"); }
        }
        public string VBSession
        {
            get { return GetStringValue(m_opKey, "VBSession"); }
        }
        public string HardwarePlatforms
        {
            get { return GetStringValue(m_opKey, "HardwarePlatforms", "3,4,5"); }
        }
        /// <summary>
        /// Only reports the stored value; ReadBaseSettings scans a fixed 32 ports no matter what
        /// this returns.
        /// </summary>
        public int MaxPorts
        {
            get { return GetIntegerValue(m_opKey, "MaxPorts", 32); }
        }
        /// <summary>
        /// Rebuilt from the registry on every get. It is null if reading any port throws.
        /// </summary>
        public Dictionary<int, BaseStation> BaseStations
        {
            get { return ReadBaseSettings(); }
        }
        public string DefaultG3Settings
        {
            get { return GetStringValue(m_opKey, "G3Default", "1,-1,0,-1,0,0,0,0,0,5,0,-1,True"); }
        }
        public bool LargeKeypadUniverse
        {
            get { return GetBooleanValue(m_opKey, "LargeKeyUniverse"); }
        }
        public int ActiveRoster
        {
            get { return GetIntegerValue(m_opKey, "ActiveRoster"); }
        }
        public bool AdvanceOnTimeout
        {
            get { return GetBooleanValue(m_opKey, "AdvanceOnTimeout"); }
        }
        public bool AdvanceOnPollPercent
        {
            get { return GetBooleanValue(m_opKey, "AdvOnPollPercent"); }
        }
        public int AdvancePollPercentage
        {
            get { return GetIntegerValue(m_opKey, "AdvPollPercent", 100); }
        }
        public int Capacity
        {
            get { return GetIntegerValue(m_opKey, "Capacity"); }
        }
        public int DefaultPresenter
        {
            get { return GetIntegerValue(m_opKey, "DefaultPresenter"); }
        }
        public bool KeypadListManagement
        {
            get { return GetBooleanValue(m_opKey, "KeypadListManagement"); }
        }
        public bool Login
        {
            get { return GetBooleanValue(m_opKey, "Login"); }
        }
        public int NonRespThreshold
        {
            get { return GetIntegerValue(m_opKey, "NonRespThresh", 10); }
        }
        public int PollUpdateFrequency
        {
            get { return GetIntegerValue(m_opKey, "PollUpdateFrequency"); }
        }
        /// <summary>
        /// RecordAttacks, MSGraphConversion and UpdateRoster return a constant false and read
        /// nothing, so the JSON always carries false for them.
        /// </summary>
        public bool RecordAttacks
        {
            get { return false; }
        }
        public bool ShowChart
        {
            get { return GetBooleanValue(m_opKey, "ShowChart", true); }
        }
        public int TimerInterval
        {
            get { return GetIntegerValue(m_opKey, "TimerInterval", 30); }
        }
        public string VerbalPrompt
        {
            get { return GetStringValue(m_opKey, "VerbalPrompt", "Please Respond Now ..."); }
        }
        public string VerbalTemplate
        {
            get { return GetStringValue(m_opKey, "VerbalTemplate", "VerbalQuestion.pot"); }
        }
        public bool AccumAcrossExercises
        {
            get { return GetBooleanValue(m_gamesKey, "AccumAcrossExercises"); }
        }
        public bool AccumAcrossSessions
        {
            get { return GetBooleanValue(m_gamesKey, "AccumAcrossSessions"); }
        }
        public bool CalculateAtReview
        {
            get { return GetBooleanValue(m_gamesKey, "CalculateAtReview", true); }
        }
        public int SourceType
        {
            // Read from the root key itself rather than a subkey, so it finds its value whenever
            // LegacySettingsExist is true and the value is set.
            get { return GetIntegerValue(m_rootKey, "SourceType", 1); }
        }
        public bool MSGraphConversion
        {
            get { return false; }
        }
        public bool AutoActivate
        {
            get { return GetBooleanValue(m_opKey, "WelcomeStationAutoActivate"); }
        }
        public bool WSEnabled
        {
            get { return GetBooleanValue(m_opKey, "WelcomeStationEnabled"); }
        }
        public bool ImportNames
        {
            get { return GetBooleanValue(m_opKey, "WelcomeStationImportNames"); }
        }
        public string RosterName
        {
            get { return GetStringValue(m_opKey, "WelcomeStationRosterName"); }
        }
        public string ServerName
        {
            get { return GetStringValue(m_opKey, "WelcomeStationServerName"); }
        }
        public bool UpdateRoster
        {
            get { return false; }
        }


        /// <summary>
        /// Opens the root key read-only and, only if it exists, the four subkeys; OpenSubKey
        /// without a writable flag is also read-only. A missing subkey leaves its field null
        /// without changing the result. An exception, such as denied access, shows a message box
        /// and yields READ_ERROR. Calling this again replaces the stored keys.
        /// </summary>
        public LegacyRegistryStates SetupRegistryKeys()
        {
            LegacyRegistryStates answer;
            try
            {
                m_rootKey = Registry.LocalMachine.OpenSubKey(OP_ROOT_KEY, false);
                if (m_rootKey != null)
                {
                    m_opKey = Registry.LocalMachine.OpenSubKey(OP_KEY);
                    m_dbKey = Registry.LocalMachine.OpenSubKey(OP_DB_KEY);
                    m_dialogsKey = Registry.LocalMachine.OpenSubKey(OP_DIALOGS_KEY);
                    m_gamesKey = Registry.LocalMachine.OpenSubKey(OP_GAMES_KEY);
                    answer = LegacyRegistryStates.EXISTS;
                }
                else
                {
                    answer = LegacyRegistryStates.NOT_EXISTS;
                }
            }
            catch (Exception ex)
            {
                Interaction.MsgBox("Unable to read legacy registry. (#New)" + Constants.vbCrLf + ex.Message, MsgBoxStyle.Critical, "Error Reading Registry");
                answer = LegacyRegistryStates.READ_ERROR;
            }
            return answer;
        }
        /// <summary>
        /// Throws NullReferenceException if m_opKey is null or InstallDir is absent. The
        /// LegacyRootDirectory property returns an empty string in those cases.
        /// </summary>
        public string GetLegacyRootDirectory()
        {
            return m_opKey.GetValue("InstallDir").ToString();
        }
        /// <summary>
        /// Reassigns m_rootKey from a fresh read-only open, then deletes the whole root tree,
        /// including all four subkeys. The result is true on every path, including when
        /// DeleteSubKeyTree throws.
        /// </summary>
        public bool DeleteLegacyRegistry()
        {
            m_rootKey = Registry.LocalMachine.OpenSubKey(OP_ROOT_KEY, false);
            try
            {
                if (m_rootKey != null) Registry.LocalMachine.DeleteSubKeyTree(OP_ROOT_KEY);
                return true;
            }
            catch (Exception)
            {
                return true;
            }
        }

        /// <summary>
        /// Turns any stored kind into text with ToString, so a DWORD 5 comes back as "5".
        /// defaultValue is returned only when the raw value is null.
        /// </summary>
        private string GetStringValue(RegistryKey key, string value, string defaultValue = "")
        {
            object val = GetRawValue(key, value);
            if (val == null) return defaultValue;
            return val.ToString();
        }
        /// <summary>
        /// Parses the text form instead of casting, so a DWORD and a numeric string both work.
        /// GetValue returns a DWORD 0xFFFFFFFF as int -1, which parses to -1, while a stored "abc"
        /// gives defaultValue.
        /// </summary>
        private int GetIntegerValue(RegistryKey key, string value, int defaultValue = 0)
        {
            object val = GetRawValue(key, value);
            if (val == null) return defaultValue;
            int parsedValue;
            if (int.TryParse(val.ToString(), out parsedValue)) return parsedValue;
            return defaultValue;
        }
        /// <summary>
        /// The stored text must be something bool.TryParse accepts, such as "True" or "false". A
        /// DWORD 1 becomes "1", which fails to parse, so ShowChart would return its default of
        /// true.
        /// </summary>
        private bool GetBooleanValue(RegistryKey key, string value, bool defaultValue = false)
        {
            object val = GetRawValue(key, value);
            if (val == null) return defaultValue;
            bool parsedValue;
            if (bool.TryParse(val.ToString(), out parsedValue)) return parsedValue;
            return defaultValue;
        }
        /// <summary>
        /// A null key throws inside the try and comes back as null, so every missing subkey or
        /// value maps to the caller's default. Any other read failure is also returned as null.
        /// </summary>
        private object GetRawValue(RegistryKey key, string value)
        {
            try
            {
                return key.GetValue(value);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Scans subkeys Port1 through Port32 of the options key. A port is included only if its
        /// Use value reads as -1, and its dictionary key is the port number. A missing port subkey
        /// gives a null key whose Use reads as 0, so that port is skipped. Any exception, including
        /// one from a null options key, drops the ports already read and returns null.
        /// </summary>
        private Dictionary<int, BaseStation> ReadBaseSettings()
        {
            var answer = new Dictionary<int, BaseStation>();
            try
            {
                for (int i = 1; i <= 32; i++)
                {
                    var bs = new BaseStation();
                    string node = "Port" + i.ToString();
                    RegistryKey key = m_opKey.OpenSubKey(node);
                    int isUsed = GetIntegerValue(key, "Use");
                    if (isUsed == -1)
                    {
                        bs.Use = true;
                        // Active falls back to true, and BaseType and Channel fall back to 12 and
                        // 2. The other fields fall back to 0 or an empty string.
                        bs.Active = GetBooleanValue(key, "Active", true);
                        bs.BaseConnectionType = GetIntegerValue(key, "BaseConnectionType");
                        bs.BaseGroup = GetIntegerValue(key, "BaseGroup");
                        bs.BaseIPAddress = GetStringValue(key, "BaseIPAddress");
                        bs.BaseSettings = GetStringValue(key, "BaseSettings");
                        bs.BaseType = GetIntegerValue(key, "BaseType", 12);
                        bs.Channel = GetIntegerValue(key, "Channel", 2);
                        bs.COMPort = GetIntegerValue(key, "COMPort");
                        bs.EndKeypad = GetIntegerValue(key, "EndKeypad");
                        bs.SerialNum = GetStringValue(key, "SerialNum");
                        bs.SessionName = GetStringValue(key, "SessionName");
                        bs.StartKeypad = GetIntegerValue(key, "StartKeypad");
                        answer.Add(i, bs);
                    }
                    // Runs for every port, used or not. A null key here means that port's subkey
                    // doesn't exist.
                    if (key != null) key.Close();
                }
                return answer;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
