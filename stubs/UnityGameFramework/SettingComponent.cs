// Small replacement of UnityGameFramework.Runtime: SettingComponent (typed settings kept in settings.json under GAME_DATA_DIR, loaded in Awake).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using GameFramework;
using Newtonsoft.Json;
using UnityEngine;

namespace UnityGameFramework.Runtime
{
    public sealed class SettingComponent : GameFrameworkComponent
    {
        public const string DataDirectoryVariable = "GAME_DATA_DIR";

        private Dictionary<string, string> m_Settings = new Dictionary<string, string>(StringComparer.Ordinal);

        /// <summary>
        /// settings.json in the folder named by GAME_DATA_DIR, else &lt;AppContext.BaseDirectory&gt;/SaveData.
        /// </summary>
        public static string FilePath
        {
            get
            {
                // UnityGameFramework keeps its setting file under Application.persistentDataPath
                // in its own binary format; this stub reads and writes JSON in the folder chosen
                // here.
                string directory = Environment.GetEnvironmentVariable(DataDirectoryVariable);
                if (string.IsNullOrEmpty(directory))
                {
                    directory = Path.Combine(AppContext.BaseDirectory, "SaveData");
                }

                return Path.Combine(directory, "settings.json");
            }
        }

        protected override void Awake()
        {
            base.Awake();
            Load();
        }

        /// <summary>
        /// Replaces the settings in memory with those in the file (none when there is no file).
        /// </summary>
        public bool Load()
        {
            m_Settings = new Dictionary<string, string>(StringComparer.Ordinal);
            string filePath = FilePath;
            if (!File.Exists(filePath))
            {
                return false;
            }

            try
            {
                Dictionary<string, string> settings = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(filePath));
                if (settings != null)
                {
                    m_Settings = new Dictionary<string, string>(settings, StringComparer.Ordinal);
                }

                return true;
            }
            catch (Exception exception)
            {
                Debug.LogWarning(Utility.Text.Format("Can not load settings from '{0}': {1}", filePath, exception.Message));
                return false;
            }
        }

        public bool Save()
        {
            string filePath = FilePath;
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                File.WriteAllText(filePath, JsonConvert.SerializeObject(m_Settings, Formatting.Indented));
                return true;
            }
            catch (Exception exception)
            {
                Debug.LogWarning(Utility.Text.Format("Can not save settings to '{0}': {1}", filePath, exception.Message));
                return false;
            }
        }

        public bool GetBool(string settingName, bool defaultValue)
        {
            string value;
            bool result;
            return m_Settings.TryGetValue(settingName, out value) && bool.TryParse(value, out result) ? result : defaultValue;
        }

        public void SetBool(string settingName, bool value)
        {
            m_Settings[settingName] = value ? "true" : "false";
        }

        public int GetInt(string settingName, int defaultValue)
        {
            string value;
            int result;
            return m_Settings.TryGetValue(settingName, out value) && int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : defaultValue;
        }

        public void SetInt(string settingName, int value)
        {
            m_Settings[settingName] = value.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Null when the setting is not there.
        /// </summary>
        public string GetString(string settingName)
        {
            string value;
            return m_Settings.TryGetValue(settingName, out value) ? value : null;
        }

        public void SetString(string settingName, string value)
        {
            m_Settings[settingName] = value;
        }
    }
}
