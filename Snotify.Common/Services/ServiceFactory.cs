/*
 * Builds services on demand. Each call returns a fresh SoundService, and SilenceService wires a
 * new SilentHourService to the shared object returned by SettingsStorageService.Current.
 */
using Snotify.Common.Services.SilentHoursServices;
using Snotify.Common.Services.SettingsStorageService;
using Snotify.Common.Services.SounceServices;

namespace Snotify.Common.Services
{
    public class ServiceFactory
    {
        public static SilentHourService SilenceService()
        {
            return new SilentHourService(SettingsStorageService.SettingsStorageService.Current,
                                         SoundService());
        }

        public static SoundService SoundService()
        {
            return new SoundService();
        }
    }
}
