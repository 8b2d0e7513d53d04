/*
 * Exposes each notification sound as a bool backed by a DWORD named Disabled under a key for that
 * sound in the current-user registry hive, read and written through the Registry class from
 * WP7RootToolsSDK. Reading gives true when the value is 0; writing true stores 0 and writing false
 * stores 1. When a registry call throws, the exception is logged instead of passed on: getters
 * then report false and setters change nothing further.
 */
using System;
using WP7RootToolsSDK;

namespace Snotify.Common.Services.SounceServices
{
    public class SoundService
    {
        private const string EMAIL_KEY = "ControlPanel\\Sounds\\E-mail";
        private const string IM_KEY = "ControlPanel\\Sounds\\IM";
        private const string TEXT_KEY = "ControlPanel\\Sounds\\SMS";
        private const string TOAST_KEY = "ControlPanel\\Sounds\\NotificationToast";
        private const string DISABLED = "Disabled";

        public bool Email
        {
            get
            {
                try
                {
                    var disabled = Registry.GetDWordValue(
                                        RegistryHyve.CurrentUser,
                                        EMAIL_KEY,
                                        DISABLED);
                    // Any nonzero value reads as disabled, so 1 and 2 both give false.
                    return disabled == 0;
                }
                catch (Exception ex)
                {
                    Log.Write(DeviceLogLevel.Error, ex);
                    // A failed read reports the sound as off, the same result as a value of 1.
                    return false;
                }
            }
            set
            {
                try
                {
                    var disabled = (uint)(value ? 0 : 1);
                    Registry.SetDWordValue(
                                        RegistryHyve.CurrentUser,
                                        EMAIL_KEY,
                                        DISABLED,
                                        disabled);
                }
                catch (Exception ex)
                {
                    Log.Write(DeviceLogLevel.Error, ex);
                }
            }
        }

        public bool Toast
        {
            get
            {
                try
                {
                    var disabled = Registry.GetDWordValue(
                                        RegistryHyve.CurrentUser,
                                        TOAST_KEY,
                                        DISABLED);
                    // Same mapping as Email: only a stored 0 counts as enabled.
                    return disabled == 0;
                }
                catch (Exception ex)
                {
                    Log.Write(DeviceLogLevel.Error, ex);
                    return false;
                }
            }
            set
            {
                try
                {
                    var disabled = (uint)(value ? 0 : 1);
                    Registry.SetDWordValue(
                                        RegistryHyve.CurrentUser,
                                        TOAST_KEY,
                                        DISABLED,
                                        disabled);
                }
                catch (Exception ex)
                {
                    Log.Write(DeviceLogLevel.Error, ex);
                }
            }
        }

        /// <summary>
        /// One flag covers both instant messages and text messages. Writing sets both keys to the
        /// same value, but reading checks only the IM key, so the getter does not reflect the SMS
        /// key.
        /// </summary>
        public bool IMandText
        {
            get
            {
                try
                {
                    var disabled = Registry.GetDWordValue(
                                        RegistryHyve.CurrentUser,
                                        IM_KEY,
                                        DISABLED);
                    return disabled == 0;
                }
                catch (Exception ex)
                {
                    Log.Write(DeviceLogLevel.Error, ex);
                    return false;
                }
            }
            set
            {
                try
                {
                    var disabled = (uint)(value ? 0 : 1);
                    Registry.SetDWordValue(
                                        RegistryHyve.CurrentUser,
                                        IM_KEY,
                                        DISABLED,
                                        disabled);

                    // If the IM write throws, this SMS write is skipped and the two keys can
                    // disagree.
                    Registry.SetDWordValue(
                                        RegistryHyve.CurrentUser,
                                        TEXT_KEY,
                                        DISABLED,
                                        disabled);
                }
                catch (Exception ex)
                {
                    Log.Write(DeviceLogLevel.Error, ex);
                }
            }
        }
    }
}
