/*
 * Tests the shared services against the in-process stubs and, where a fresh process is needed,
 * against PhoneHost runs with their own store. Results are read back from the stub registry, the
 * Silent flags after Run, and the files left behind. The registry, settings, log level and store
 * persist across tests in the process, and tests run one at a time, so each test sets what it
 * depends on.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Runtime.Serialization;
using Snotify.Common;
using Snotify.Common.Services.SettingsStorageService;
using Snotify.Common.Services.SilentHoursServices;
using Snotify.Common.Services.SounceServices;
using WP7RootToolsSDK;
using Xunit;

namespace Snotify.Tests
{
    public class SoundServiceTests
    {
        [Fact]
        public void EachSwitchWritesItsValueAndTextAndImWritesBoth()
        {
            var sounds = new SoundService();
            // No other test touches the toast sound, so its value has never been written here.
            Assert.False(sounds.Toast);

            sounds.Toast = true;
            Assert.True(sounds.Toast);
            sounds.Email = false;
            Assert.False(sounds.Email);
            // Turning a sound off is expected to write Disabled = 1 under its key; turning it on
            // writes 0.
            Assert.Equal(1u, Registry.GetDWordValue(RegistryHyve.CurrentUser, "ControlPanel\\Sounds\\E-mail", "Disabled"));

            // The IM-and-text switch covers two keys, so both the SMS and IM values are checked.
            sounds.IMandText = false;
            Assert.False(sounds.IMandText);
            Assert.Equal(1u, Registry.GetDWordValue(RegistryHyve.CurrentUser, "ControlPanel\\Sounds\\SMS", "Disabled"));
            sounds.IMandText = true;
            Assert.Equal(0u, Registry.GetDWordValue(RegistryHyve.CurrentUser, "ControlPanel\\Sounds\\IM", "Disabled"));
            Assert.Equal(0u, Registry.GetDWordValue(RegistryHyve.CurrentUser, "ControlPanel\\Sounds\\SMS", "Disabled"));
        }
    }

    public class SilentHourTests
    {
        private static SilentHourSettings Hours(bool enabled, string from, string to)
        {
            return new SilentHourSettings { Enabled = enabled, From = TimeSpan.Parse(from), To = TimeSpan.Parse(to) };
        }

        [Fact]
        public void IsSilentHourWithinADayAcrossMidnightAndDisabled()
        {
            var day = new DateTime(2012, 4, 22);
            var inDay = Hours(true, "01:00", "06:00");
            // Both ends count as silent: 01:00 and 06:00 are inside, 06:30 is not.
            Assert.True(inDay.IsSilentHour(day.AddHours(1)));
            Assert.True(inDay.IsSilentHour(day.AddHours(6)));
            Assert.False(inDay.IsSilentHour(day.AddHours(6.5)));
            Assert.False(inDay.IsSilentHour(day.AddHours(23)));

            // A From later than its To wraps past midnight: 23:00 and 02:00 are inside, noon is
            // not.
            var overnight = Hours(true, "22:00", "06:00");
            Assert.True(overnight.IsSilentHour(day.AddHours(23)));
            Assert.True(overnight.IsSilentHour(day.AddHours(2)));
            Assert.False(overnight.IsSilentHour(day.AddHours(12)));

            // A disabled window is never silent, even at an hour it covers.
            Assert.False(Hours(false, "22:00", "06:00").IsSilentHour(day.AddHours(23)));
        }

        /// <summary>
        /// Builds settings with only email quiet hours, placed relative to now by Host.Clock; for
        /// example (-3600, 3600, false) gives a window from an hour ago to an hour ahead whose
        /// stored Silent flag still says the sound is on.
        /// </summary>
        internal static Settings EmailHours(double fromSeconds, double toSeconds, bool silent)
        {
            var settings = new Settings();
            settings.Email = new SilentHourSettings { Enabled = true, From = Host.Clock(fromSeconds), To = Host.Clock(toSeconds), Silent = silent };
            return settings;
        }

        [Fact]
        public void RunSwitchesAtOnceWhenTheStoredStateIsStale()
        {
            var sounds = new SoundService { Email = true };
            var settings = EmailHours(-3600, 3600, false);

            // With a zero wait budget Run acts on the present alone: now is inside the window but
            // Silent is false, so it mutes email and records Silent.
            new SilentHourService(settings, sounds).Run(TimeSpan.Zero);

            Assert.False(sounds.Email);
            Assert.True(settings.Email.Silent);
        }

        [Fact]
        public void RunWaitsForTheBoundaryInsideTheWindow()
        {
            var sounds = new SoundService { Email = true };
            // Quiet hours begin two seconds from now, so the switch needs a wait; the 1.5 to 8
            // second range shows Run waited for the boundary, not acting at once nor using the
            // whole 10-second budget.
            var settings = EmailHours(2, 3600, false);
            var watch = Stopwatch.StartNew();
            new SilentHourService(settings, sounds).Run(TimeSpan.FromSeconds(10));
            Assert.InRange(watch.Elapsed.TotalSeconds, 1.5, 8);
            Assert.False(sounds.Email);
            Assert.True(settings.Email.Silent);

            // At the end of the quiet hours the wait is toward To, not the next From.
            settings = EmailHours(-3600, 2, true);
            watch.Restart();
            new SilentHourService(settings, sounds).Run(TimeSpan.FromSeconds(10));
            Assert.InRange(watch.Elapsed.TotalSeconds, 1.5, 8);
            Assert.True(sounds.Email);
            Assert.False(settings.Email.Silent);
        }

        [Fact]
        public void RunLeavesADisabledChannelAloneAndRewritesOnForceUpdate()
        {
            var sounds = new SoundService { Email = true };
            var settings = EmailHours(-3600, 3600, false);
            // Disabled with ForceUpdate set, the switch stays on and Silent stays false:
            // ForceUpdate does not override Enabled.
            settings.Email.Enabled = false;
            settings.Email.ForceUpdate = true;
            new SilentHourService(settings, sounds).Run(TimeSpan.Zero);
            Assert.True(sounds.Email);
            Assert.False(settings.Email.Silent);

            // The stored state is current, but the switch was changed by hand.
            settings = EmailHours(-3600, 3600, true);
            // Without ForceUpdate, Run goes by the stored Silent and leaves the hand-set sound on.
            new SilentHourService(settings, sounds).Run(TimeSpan.Zero);
            Assert.True(sounds.Email);
            settings.Email.ForceUpdate = true;
            // ForceUpdate makes Run write the sound to match the window, then clear the flag.
            new SilentHourService(settings, sounds).Run(TimeSpan.Zero);
            Assert.False(sounds.Email);
            Assert.False(settings.Email.ForceUpdate);
        }
    }

    public class SettingsTests
    {
        [Fact]
        public void SaveWritesTheSettingsAndTheirBackup()
        {
            // A random minute from 1 to 1439, so the read-back can only match this save.
            var from = TimeSpan.FromMinutes(new Random().Next(1, 1440));
            SettingsStorageService.Current.Toast.From = from;

            SettingsStorageService.Save();

            using (var storage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                foreach (var name in new[] { "Settings.xml", "Settings.bak" })
                {
                    using (var file = storage.OpenFile(name, FileMode.Open))
                    {
                        var saved = (Settings)new DataContractSerializer(typeof(Settings)).ReadObject(file);
                        Assert.Equal(from, saved.Toast.From);
                    }
                }
            }
        }

        [Fact]
        public void LoadFallsBackToTheBackupWhenSettingsXmlIsUnreadable()
        {
            var dataHome = Host.NewFolder();
            // This run creates the store folder, which Host.Store finds by its Settings.xml; both
            // files in it are then replaced.
            Host.RunAgent(dataHome);
            var store = Host.Store(dataHome);
            File.WriteAllText(Path.Combine(store, "Settings.xml"), "not settings");
            var backup = SilentHourTests.EmailHours(-3600, 3600, false);
            using (var file = File.Create(Path.Combine(store, "Settings.bak")))
            {
                new DataContractSerializer(typeof(Settings)).WriteObject(file, backup);
            }

            var output = Host.RunAgent(dataHome);

            // Disabled = 1 means email was muted, as the backup's quiet hours, spanning now, call
            // for.
            Assert.Contains("ControlPanel\\Sounds\\E-mail\\Disabled = 1", output);
        }

        [Fact]
        public void RestoreDefaultsReplacesTheCurrentSettings()
        {
            SettingsStorageService.Current.Email.Enabled = true;
            SettingsStorageService.Current.RescheduleWarning = TimeSpan.Zero;

            SettingsStorageService.RestoreDefaults();

            Assert.False(SettingsStorageService.Current.Email.Enabled);
            // Thirteen days is the RescheduleWarning the defaults are expected to hold.
            Assert.Equal(TimeSpan.FromDays(13), SettingsStorageService.Current.RescheduleWarning);
        }
    }

    public class LogTests
    {
        [Fact]
        public void WriteKeepsOnlyLevelsAtOrBelowTheCurrentOne()
        {
            var tag = Guid.NewGuid().ToString("N");
            // At the starting level, Normal, Debug is kept and Verbose dropped; at Error, Normal
            // is dropped and Error kept.
            Log.Write(DeviceLogLevel.Debug, "debug " + tag);
            Log.Write(DeviceLogLevel.Verbose, "verbose " + tag);
            Log.CurrentDeviceLogLevel = DeviceLogLevel.Error;
            Log.Write(DeviceLogLevel.Normal, "normal " + tag);
            Log.Write(DeviceLogLevel.Error, "error " + tag);
            // The level is static, so it is set back for the tests that follow.
            Log.CurrentDeviceLogLevel = DeviceLogLevel.Normal;

            var content = string.Concat(Log.Get().GetLogFiles(int.MaxValue).Select(x => x.Content));
            Assert.Contains("debug " + tag, content);
            Assert.DoesNotContain("verbose " + tag, content);
            Assert.DoesNotContain("normal " + tag, content);
            Assert.Contains("error " + tag, content);
        }

        [Fact]
        public void DiagnosticMessageGivesTheNewestFileFirstWithinItsBudget()
        {
            // A 2000-character entry puts today's file alone at twice the 1000-character budget.
            Log.Write(DeviceLogLevel.Error, new string('x', 2000));
            using (var storage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                foreach (var name in new[] { "2000-01-01.log", "2000-01-02.log" })
                {
                    using (var writer = new StreamWriter(storage.OpenFile("Logs/" + name, FileMode.Create)))
                    {
                        writer.WriteLine("old " + name);
                    }
                }
            }

            var message = Log.Get().GetDiagnosticLogMessage(1000);

            var lines = message.Split('\n').Select(x => x.TrimEnd('\r')).ToList();
            // A file's header is the line just before a line of dashes: three are expected,
            // today's file first, then the two older files newest first.
            var files = lines.Where((x, i) => i + 1 < lines.Count && lines[i + 1] == "-----").ToList();
            Assert.Equal(3, files.Count);
            Assert.StartsWith(DateTime.Now.ToString("yyyy-MM-dd"), files[0]);
            Assert.Equal(new[] { "2000-01-02.log", "2000-01-01.log" }, files.Skip(1));
            Assert.Contains("old 2000-01-01.log", message);
            // Despite today's oversized entry, the oldest file's text is still present and the
            // whole message fits the budget.
            Assert.True(message.Length <= 1000);
        }

        [Fact]
        public void LaterStartsAppendToTheDaysFileAndKeepTenFiles()
        {
            var dataHome = Host.NewFolder();
            // This run creates the store and today's log before eleven older files are added
            // beside it.
            Host.RunAgent(dataHome);
            var logs = Path.Combine(Host.Store(dataHome), "Logs");
            for (var day = 1; day <= 11; day++)
            {
                File.WriteAllText(Path.Combine(logs, string.Format("2000-01-{0:00}.log", day)), "old");
            }

            Host.RunAgent(dataHome);

            var today = File.ReadAllText(Path.Combine(logs, DateTime.Now.ToString("yyyy-MM-dd") + "_Periodic_Agent.log"));
            // Splitting on the marker gives one more piece than it has occurrences: two runs, two
            // launches in one file.
            Assert.Equal(2, today.Split("Launching Agent").Length - 1);
            var files = Directory.GetFiles(logs).Select(Path.GetFileName).ToList();
            // At most ten files remain after the second run, with the oldest one removed and the
            // newest of the eleven kept.
            Assert.InRange(files.Count, 9, 10);
            Assert.DoesNotContain("2000-01-01.log", files);
            Assert.Contains("2000-01-11.log", files);
        }
    }
}
