/*
 * Describes one silent window as two times of day, plus the Silent and ForceUpdate flags that
 * SilentHourService updates between runs.
 */
using System;
using System.Runtime.Serialization;

namespace Snotify.Common.Services.SettingsStorageService
{
    [DataContract]
    public class SilentHourSettings
    {
        [DataMember]
        public bool Enabled { get; set; }
        [DataMember]
        public bool Silent { get; set; }

        [DataMember]
        public bool ForceUpdate { get; set; }

        [DataMember]
        public TimeSpan From { get; set; }
        [DataMember]
        public TimeSpan To { get; set; }

        /// <summary>
        /// Enabled from 00:00 to 06:00. Settings does not use this when it fills in missing
        /// members.
        /// </summary>
        public static SilentHourSettings Default
        {
            get
            {
                return new SilentHourSettings()
                {
                    Enabled = true,
                    From = TimeSpan.FromHours(00),
                    To = TimeSpan.FromHours(06)
                };
            }
        }

        public bool IsSilentHour(DateTime time)
        {
            if (!Enabled)
                return false;

            // Example with From 22:00 and To 06:00, which wraps midnight: 23:30 is silent because
            // it is at or after From, and 12:00 is not. Both ends are inclusive, so when From
            // equals To only that exact instant counts.
            var wrapsMidnight = From > To;
            var timeOfDay = time - time.Date;

            // e.g. 22:00:00 - 06:00:00
            if (wrapsMidnight)
                return timeOfDay <= To || timeOfDay >= From;

            // e.g. 01:00:00 - 06:00:00
            return timeOfDay >= From && timeOfDay <= To;
        }
    }
}
