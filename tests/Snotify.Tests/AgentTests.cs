/*
 * Runs the agent in-process as the scheduler would, with email quiet hours spanning now but a
 * stored state still saying not silent, and expects it to mute email, report completion and save
 * the new state.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Runtime.Serialization;
using Microsoft.Phone.Scheduler;
using Snotify.Agent;
using Snotify.Common.Services.SettingsStorageService;
using Snotify.Common.Services.SounceServices;
using Xunit;

namespace Snotify.Tests
{
    public class AgentTests
    {
        [Fact]
        public void PeriodicRunMutesAChannelInItsQuietHoursSavesAndCompletes()
        {
            var current = SettingsStorageService.Current;
            current.Email = SilentHourTests.EmailHours(-3600, 3600, false).Email;
            current.IM = new SilentHourSettings();
            new SoundService().Email = true;

            // True only if the agent calls NotifyComplete within the 25 seconds the stub waits; an
            // exception escaping OnInvoke gives false.
            var completed = new ScheduledAgent().Invoke(new PeriodicTask("Snotify.Agent"), TimeSpan.FromSeconds(25));

            Assert.True(completed);
            Assert.False(new SoundService().Email);
            using (var storage = IsolatedStorageFile.GetUserStoreForApplication())
            using (var file = storage.OpenFile("Settings.xml", FileMode.Open))
            {
                var saved = (Settings)new DataContractSerializer(typeof(Settings)).ReadObject(file);
                Assert.True(saved.Email.Silent);
            }
        }
    }
}
