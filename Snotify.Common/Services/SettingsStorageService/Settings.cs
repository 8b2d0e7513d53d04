/*
 * Holds the persisted settings, serialized with DataContractSerializer: one SilentHourSettings for
 * each notification kind, plus schedule timestamps and a warning interval.
 */
using System;
using System.Runtime.Serialization;

namespace Snotify.Common.Services.SettingsStorageService
{
    [DataContract]
    public class Settings
    {
        public Settings()
        {
            EnsureReferences();
        }

        /// <summary>
        /// DataContractSerializer does not run this constructor, so members missing from stored
        /// data stay null after loading. SettingsStorageService.Current calls this on every read to
        /// replace them with new SilentHourSettings whose Enabled is false.
        /// </summary>
        public void EnsureReferences()
        {
            Email = Email ?? new SilentHourSettings();
            IM = IM ?? new SilentHourSettings();
            Toast = Toast ?? new SilentHourSettings();
        }

        [DataMember]
        public SilentHourSettings Email { get; set; }
        [DataMember]
        public SilentHourSettings IM { get; set; }
        [DataMember]
        public SilentHourSettings Toast { get; set; }

        [DataMember]
        public DateTime LastSchedule { get; set; }
        [DataMember]
        public DateTime LastScheduleWarning { get; set; }
        [DataMember]
        public TimeSpan RescheduleWarning { get; set; }



        /// <summary>
        /// Builds a fresh object on each access. Its three SilentHourSettings come from the
        /// constructor, disabled, not from SilentHourSettings.Default.
        /// </summary>
        public static Settings Default
        {
            get
            {
                return new Settings()
                {
                    RescheduleWarning = TimeSpan.FromDays(Constants.AGENT_MAX_SCHEDUE - 1) // warn 1 day before finish
                };
            }
        }
    }
}
