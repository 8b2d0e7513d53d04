/*
 * Tests the scheduling, support mail and browser helpers from outside: the schedule through the
 * stub's static action store, mail and browser through what their stub tasks print, captured by
 * Host.Output.
 */
using System;
using Microsoft.Phone.Scheduler;
using Snotify.Common;
using Snotify.Common.Services.SettingsStorageService;
using Snotify.Services;
using Xunit;

namespace Snotify.Tests
{
    public class AppServiceTests
    {
        [Fact]
        public void UpdateScheduleReplacesTwoTasksAndAReminderOutOfTextAndImQuietHours()
        {
            var settings = Settings.Default;
            settings.IM = new SilentHourSettings { Enabled = true, From = Host.Clock(-3600), To = Host.Clock(3600) };
            var service = new AgentScheduleService(settings);

            Assert.True(service.UpdateSchedule());
            // The second call has to replace the actions already held, since the stub's Add throws
            // on a name already scheduled.
            Assert.True(service.UpdateSchedule());

            Assert.IsType<PeriodicTask>(ScheduledActionService.Find("Snotify.Agent"));
            Assert.IsType<ResourceIntensiveTask>(ScheduledActionService.Find("Snotify.Agent.ResourceIntensive"));
            var reminder = Assert.IsType<Reminder>(ScheduledActionService.Find("Snotify.Agent.Reminder"));
            // The reminder is expected at the end of the IM quiet hours, an hour from now, and
            // within the next fourteen days.
            Assert.Equal(settings.IM.To, reminder.BeginTime.TimeOfDay);
            Assert.InRange(reminder.BeginTime, DateTime.Now, DateTime.Now.AddDays(14));
        }

        [Fact]
        public void ComposeEmailSendsTheBuildTagAndTheLogToSupport()
        {
            var tag = Guid.NewGuid().ToString("N");
            Log.Write(DeviceLogLevel.Error, tag);

            // The stub compose task prints recipient, subject and body, so the logged tag can only
            // appear through the body.
            var output = Host.Output(SupportHelper.ComposeEmail);

            Assert.Contains("To: Snotify@snotify-support.example", output);
            Assert.Contains(Properties.AssemblyTag.Info, output);
            Assert.Contains(tag, output);
        }

        [Fact]
        public void LaunchOpensTheBlog()
        {
            Assert.Contains("http://www.blog.example", Host.Output(() => WebBrowserUtility.Launch(WebPage.Blog)));
        }
    }
}
