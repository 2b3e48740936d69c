/*
 * Stores user settings groups in one JSON file, config.json under the folder given to
 * CreateInstance. Each group is keyed by its class's full name, alongside a SettingsVersion
 * number. The repository is a process-wide singleton, so CreateInstance must be called once before
 * Instance is read. On construction the whole file is read into JSON tokens, and older versions
 * are migrated and written back. Groups are bound lazily by GetSettingGroup and filled from their
 * token; their own Save, Reset and Reload methods need that binding.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace BrataTo.Core
{
    public abstract class UserSettingsGroup
    {
        internal UserSettingsRepository UserSettingsRepository;

        public void Save() => UserSettingsRepository.Save(this);

        public void Reset() => UserSettingsRepository.Reset(this);

        public void Reload() => UserSettingsRepository.Reload(this);
    }

    public sealed class UserSettingsRepository
    {
        private static UserSettingsRepository _instance;
        private readonly FileInfo _configFile;
        private readonly JsonSerializer _jsonSerializer;

        private const int CURRENT_SETTINGS_VERSION = 2;

        public static void CreateInstance(string configFolderPath)
        {
            if (_instance != null)
            {
                throw new InvalidOperationException("User settings instance already created.");
            }
            _instance = new UserSettingsRepository(configFolderPath);
        }

        public static UserSettingsRepository Instance
        {
            get
            {
                if (_instance == null)
                {
                    throw new InvalidOperationException("Instance not initialized.");
                }
                return _instance;
            }
        }

        private readonly Dictionary<Type, UserSettingsGroup> _boundGroups = new Dictionary<Type, UserSettingsGroup>();
        /// <summary>
        /// Raw JSON for each group name, plus the SettingsVersion entry. Saving writes this whole
        /// dictionary, so groups that were never bound are kept as read.
        /// </summary>
        private readonly Dictionary<string, JToken> _tokenizedGroups = new Dictionary<string, JToken>();

        private UserSettingsRepository(string settingsFolderpath)
        {
            var configFilepath = Path.Combine(settingsFolderpath, "config.json");
            _configFile = new FileInfo(configFilepath);

            // Ignore omits values equal to their default, which is the DefaultValue attribute when
            // present. ResetObject restores those same defaults before population, so omitted
            // values come back on load.
            var serializerSettings = new JsonSerializerSettings
            {
                DefaultValueHandling = DefaultValueHandling.Ignore,
                Formatting = Formatting.Indented,
            };
            _jsonSerializer = JsonSerializer.CreateDefault(serializerSettings);

            if (_configFile.Exists)
            {
                using (var sr = _configFile.OpenText())
                using (var reader = new JsonTextReader(sr))
                {
                    _jsonSerializer.Populate(reader, _tokenizedGroups);
                }

                // A file without SettingsVersion throws KeyNotFoundException here.
                var settingsVersion = _tokenizedGroups["SettingsVersion"].ToObject<int>();

                if (settingsVersion < CURRENT_SETTINGS_VERSION)
                {
                    // Each step migrates one version. For example, a version 1 file runs the
                    // V1-to-V2 step and is then written back as version 2.
                    if (settingsVersion < 2)
                    {
                        UpgradeSettingsV1ToV2();
                    }

                    Save();
                }

                // Only an older file reaches the migration branch, so a newer one is refused
                // without being rewritten.
                if (settingsVersion > CURRENT_SETTINGS_VERSION)
                {
                    throw new InvalidOperationException("Settings file version is newer than the current application version.");
                }
            }
            else
            {
                // A new file gets the current version, which is written only when a group is first
                // saved.
                _tokenizedGroups["SettingsVersion"] = CURRENT_SETTINGS_VERSION;
            }

        }

        public T GetSettingGroup<T>()
            where T : UserSettingsGroup, new()
        {
            // One cached instance per type, so every caller edits and saves the same object.
            if (_boundGroups.TryGetValue(typeof(T), out var settingsGroup))
            {
                return (T)settingsGroup;
            }
            else
            {
                var newSettingsGroup = new T();
                newSettingsGroup.UserSettingsRepository = this;
                PopulateObject(newSettingsGroup);
                _boundGroups.Add(newSettingsGroup.GetType(), newSettingsGroup);
                return newSettingsGroup;
            }
        }

        internal void Save(UserSettingsGroup group)
        {
            if (group == null)
            {
                throw new ArgumentNullException(nameof(group));
            }
            // Only the cached instance of its type may be saved. A second instance of the same
            // class is rejected, even if its values are equal.
            if (!(_boundGroups.TryGetValue(group.GetType(), out var settingsGroup) && settingsGroup == group))
            {
                throw new ArgumentException("Must pass a settings set that was retrieved from this repository.");
            }
            var tokenizedGroup = JToken.FromObject(group, _jsonSerializer);
            // Replaces this group's token, then rewrites the whole file with every group.
            _tokenizedGroups[group.GetType().FullName] = tokenizedGroup;

            // Creates the folder when missing, since a new repository may have neither the file
            // nor the folder yet.
            Directory.CreateDirectory(_configFile.DirectoryName);
            using (var sw = _configFile.CreateText())
            using (var writer = new JsonTextWriter(sw))
            {
                _jsonSerializer.Serialize(writer, _tokenizedGroups);
            }
        }

        private void Save()
        {
            using (var sw = _configFile.CreateText())
            using (var writer = new JsonTextWriter(sw))
            {
                _jsonSerializer.Serialize(writer, _tokenizedGroups);
            }
        }

        internal void Reload(UserSettingsGroup group)
        {
            if (group == null)
            {
                throw new ArgumentNullException(nameof(group));
            }
            // Resets and then reapplies the stored token, which drops unsaved changes. Properties
            // without a DefaultValue attribute that are absent from the token keep their current
            // value.
            PopulateObject(group);
        }

        internal void Reset(UserSettingsGroup group)
        {
            if (group == null)
            {
                throw new ArgumentNullException(nameof(group));
            }
            // Changes only the object; the file keeps its old values until Save.
            ResetObject(group);
        }

        private void PopulateObject(UserSettingsGroup group)
        {
            // Resetting first lets properties missing from the stored token take their attribute
            // defaults.
            ResetObject(group);

            var tokenName = group.GetType().FullName;
            if (_tokenizedGroups.TryGetValue(tokenName, out var tokenizedGroup))
            {
                using (var jreader = tokenizedGroup.CreateReader())
                {
                    _jsonSerializer.Populate(jreader, group);
                }
            }
        }

        private static void ResetObject(object obj)
        {
            var properties = obj.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);
            foreach (var property in properties)
            {
                var defaultValueAttribute = property.GetCustomAttribute<System.ComponentModel.DefaultValueAttribute>();
                if (defaultValueAttribute != null)
                {
                    property.SetValue(obj, defaultValueAttribute.Value);
                }
            }
        }

        private void UpgradeSettingsV1ToV2()
        {
            _tokenizedGroups["SettingsVersion"] = 2;

            // An absent group leaves its variable null, which each step below checks.
            _tokenizedGroups.TryGetValue("BrataTo.Common.ConfigurationSettings", out JToken CONFIGURATION_SETTINGS);
            _tokenizedGroups.TryGetValue("BrataTo.Common.TokenSettings", out JToken TOKEN_SETTINGS);
            _tokenizedGroups.TryGetValue("BrataTo.Common.SystemSettings", out JToken SYSTEM_SETTINGS);

            var licenseJwt = CONFIGURATION_SETTINGS?["LicenseJwt"];
            if (licenseJwt != null)
            {
                // Moves the value into the token settings group, created when absent.
                TOKEN_SETTINGS ??= _tokenizedGroups["BrataTo.Common.TokenSettings"] = new JObject();
                // Json.NET copies a token that already has a parent when it is assigned, so
                // licenseJwt still sits in the configuration group, and the next line removes it
                // from there.
                TOKEN_SETTINGS["LicenseJwt"] = licenseJwt;
                // The parent of a property value is its JProperty, so removing it deletes both key
                // and value from the object.
                licenseJwt.Parent.Remove();
            }

            if (CONFIGURATION_SETTINGS != null)
            {
                CONFIGURATION_SETTINGS["ConfigurationSummaries"]?.Parent.Remove();
            }

            if (TOKEN_SETTINGS != null)
            {
                TOKEN_SETTINGS["AccessJwt"]?.Parent.Remove();
            }

            if (SYSTEM_SETTINGS != null)
            {
                SYSTEM_SETTINGS["LicensePath"]?.Parent.Remove();
            }
            if (SYSTEM_SETTINGS != null)
            {
                SYSTEM_SETTINGS["AuthenticateWithAD"]?.Parent.Remove();
            }
            if (SYSTEM_SETTINGS != null)
            {
                SYSTEM_SETTINGS["LicenseStrategy"]?.Parent.Remove();
            }
        }
    }
}
