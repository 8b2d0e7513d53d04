// Stand-in for the third-party root-access SDK (WP7RootToolsSDK), which no registry serves: only
// the members that Snotify calls. The device registry is kept in memory for the process.
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace WP7RootToolsSDK
{
    public enum RegistryHyve
    {
        CurrentUser
    }

    public static class Registry
    {
        private static readonly ConcurrentDictionary<string, uint> _values = new ConcurrentDictionary<string, uint>();

        /// <summary>
        /// Fails for a value never written, as reading a missing registry value does.
        /// </summary>
        public static uint GetDWordValue(RegistryHyve hive, string key, string name)
        {
            uint value;
            if (!_values.TryGetValue(hive + "\\" + key + "\\" + name, out value))
                throw new KeyNotFoundException("Registry value not found: " + key + "\\" + name);
            return value;
        }

        public static void SetDWordValue(RegistryHyve hive, string key, string name, uint value)
        {
            _values[hive + "\\" + key + "\\" + name] = value;
        }
    }

    public static class Environment
    {
        /// <summary>
        /// This stand-in device is rooted.
        /// </summary>
        public static bool HasRootAccess()
        {
            return true;
        }
    }
}
