/*
 * Keeps one process-wide Settings object, loading it lazily from isolated storage and writing it
 * back on request. Current tries Settings.xml, then Settings.bak, then falls back to
 * Settings.Default, and patches null members on every read. Save writes the same object to both
 * files, so after a successful save the backup matches the main copy.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Runtime.Serialization;
using System.Threading;

namespace Snotify.Common.Services.SettingsStorageService
{
    public class SettingsStorageService
    {
        private const string SETTINGS_STORAGE_BACKUP_KEY = "Settings.bak";
        private const string SETTINGS_STORAGE_KEY = "Settings.xml";

        /// <summary>
        /// Cached instance returned by Current. It is null until the first read and is replaced by
        /// RestoreDefaults.
        /// </summary>
        private static Settings _settings;

        public static void Save()
        {
            Save(0);
        }

        /// <summary>
        /// Retries only on IsolatedStorageException: attempts 0 to 3 run, giving up to four tries
        /// 100 ms apart, after which the error is logged and dropped. Other exceptions reach the
        /// caller.
        /// </summary>
        private static void Save(int attempt)
        {
            try
            {
                using (var storage = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    using (var file = storage.OpenFile(SETTINGS_STORAGE_KEY, FileMode.Create))
                    {
                        var serializer = new DataContractSerializer(typeof(Settings));
                        // Reading Current here first loads settings from disk if nothing is cached
                        // yet.
                        serializer.WriteObject(file, Current);
                    }
                    using (var file = storage.OpenFile(SETTINGS_STORAGE_BACKUP_KEY, FileMode.Create))
                    {
                        var serializer = new DataContractSerializer(typeof(Settings));
                        serializer.WriteObject(file, Current);
                    }
                }
            }
            catch (IsolatedStorageException ex)
            {
                if (attempt >= 3)
                {
                    Log.Write(DeviceLogLevel.Error, ex);
                    return;
                }

                Thread.Sleep(100);
                Save(++attempt);
            }
        }

        /// <summary>
        /// Replaces only the cached object; nothing is written until Save runs. Services already
        /// holding the previous object keep using it.
        /// </summary>
        public static void RestoreDefaults()
        {
            _settings = Settings.Default;
        }

        public static Settings Current
        {
            get
            {
                if (_settings == null)
                {
                    _settings = TryLoadSettings();

                    if (_settings == null)
                    {
                        _settings = Settings.Default;
                    }
                }

                // Runs on every read, not just after loading, so members set to null later are
                // also replaced.
                _settings.EnsureReferences();
                return _settings;
            }
        }

        /// <summary>
        /// Makes up to ten rounds, each trying the main file and then the backup. A failure on the
        /// main file is logged and the backup is tried next. If the main file deserializes to
        /// something other than Settings, the loop ends at once and the backup is skipped. If
        /// neither file exists, all ten rounds do nothing and null is returned, which Current turns
        /// into defaults.
        /// </summary>
        private static Settings TryLoadSettings()
        {
            using (var storage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                var serializer = new DataContractSerializer(typeof(Settings));

                for (int i = 0; i < 10; i++)
                {
                    try
                    {
                        if (storage.FileExists(SETTINGS_STORAGE_KEY))
                        {
                            using (var file = storage.OpenFile(SETTINGS_STORAGE_KEY, FileMode.Open))
                            {
                                var loadedSettings = serializer.ReadObject(file) as Settings;
                                if (loadedSettings == null)
                                    break;

                                return loadedSettings;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Write(DeviceLogLevel.Error, ex);
                    }

                    try
                    {
                        if (storage.FileExists(SETTINGS_STORAGE_BACKUP_KEY))
                        {
                            Log.Write(DeviceLogLevel.Normal, "已找到备份设置!正在载入中...");
                            using (var file = storage.OpenFile(SETTINGS_STORAGE_BACKUP_KEY, FileMode.Open))
                            {
                                // A backup that deserializes to another type returns null here,
                                // which Current also turns into defaults.
                                return serializer.ReadObject(file) as Settings;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Write(DeviceLogLevel.Error, ex);
                    }
                }

                return null;
            }
        }
    }
}
