/*
 * Registers the app's background work with the phone scheduler: a periodic agent, a
 * resource-intensive agent and a reminder that asks the user to reopen the app before the agents
 * expire. UpdateSchedule first removes all three by name and then adds them again, so it can be
 * called repeatedly. The reminder time comes from the injected settings. LastExitReason and
 * IsEnabled only read the registered tasks back, and DeviceSupportAgents checks the device's
 * memory limit.
 */
using System;
using System.Windows;
using Microsoft.Phone.Scheduler;
using Snotify.Common;
using Snotify.Common.Services;

namespace Snotify.Services
{
	public class AgentScheduleService
	{
		private readonly Snotify.Common.Services.SettingsStorageService.Settings _settings;

		public AgentScheduleService(Snotify.Common.Services.SettingsStorageService.Settings settings)
		{
			_settings = settings;
		}

		/// <summary>
		/// Returns false if any step throws; steps that ran before the exception stay in effect.
		/// </summary>
		public bool UpdateSchedule()
		{
			// agents etc are well described at http://nsimpl.codeplex.com/sourcecontrol/latest#branches/WP7-Background/Source/Nsimpl.Shared/WPScheduledActionService.cs

			try
			{
				// The actions are found by fixed names, so the old ones must be removed before the
				// Adds below can register them again.
				ClearCurrentSchedules();

				PeriodicTask task = new PeriodicTask(Constants.PERIODIC_AGENT_NAME) { Description = "设置一个时间表,应用程序将在每天给定的时间段内自动关闭电子邮件和通知消息." };
				// Both agents expire AGENT_MAX_SCHEDUE days from now. The reminder set up by
				// UpdateReminder prompts the user to reopen the app and renew them.
				task.ExpirationTime = DateTime.Now.AddDays(Constants.AGENT_MAX_SCHEDUE);
				ScheduledActionService.Add(task);

				ResourceIntensiveTask resourceIntensiveTask = new ResourceIntensiveTask(Constants.RESOURCE_INTENSIVE_AGENT_NAME)
				{ Description = "设置一个时间表,应用程序将在每天给定的时间段自动转到电子邮件和通知消息." };
				resourceIntensiveTask.ExpirationTime = DateTime.Now.AddDays(Constants.AGENT_MAX_SCHEDUE);
				ScheduledActionService.Add(resourceIntensiveTask);

				UpdateReminder();

				Log.Write(DeviceLogLevel.Information, "Agent & Reminder upd.");
			}
			catch (Exception ex)
			{
				Log.Write(DeviceLogLevel.Error, this, ex);
				return false;
			}

			return true;
		}

		/// <summary>
		/// According to http://blogs.msdn.com/b/pilotstar/archive/2010/11/17/working-with-background-agent-and-managing-memory-usage-to-avoid-crash.aspx
		/// background agents can cause problems on some devices, though I never had an issue while using agents ...
		/// </summary>
		public static bool DeviceSupportAgents()
		{
			try
			{
				// If the device does not report this property, GetValue throws and the catch below
				// treats the device as supported.
				long appWorkingSetLimit = (long)Microsoft.Phone.Info.DeviceExtendedProperties.GetValue("ApplicationWorkingSetLimit");
				if (appWorkingSetLimit < 94371840) // 90 MB
					return false;
				return true;
			}
			catch (ArgumentOutOfRangeException)
			{
				return true;
			}
		}

		private void ClearCurrentSchedules()
		{
			if (ScheduledActionService.Find(Constants.PERIODIC_AGENT_NAME) != null)
				ScheduledActionService.Remove(Constants.PERIODIC_AGENT_NAME);

			if (ScheduledActionService.Find(Constants.RESOURCE_INTENSIVE_AGENT_NAME) != null)
				ScheduledActionService.Remove(Constants.RESOURCE_INTENSIVE_AGENT_NAME);

			if (ScheduledActionService.Find(Constants.AGENT_REMINDER_NAME) != null)
				ScheduledActionService.Remove(Constants.AGENT_REMINDER_NAME);

		}

		public AgentExitReason LastExitReason()
		{
			// The periodic agent's reason is the default result, and None if that agent is not
			// registered.
			PeriodicTask agent = ScheduledActionService.Find(Constants.PERIODIC_AGENT_NAME) as PeriodicTask;
			ResourceIntensiveTask agentResourceIntensive = ScheduledActionService.Find(Constants.RESOURCE_INTENSIVE_AGENT_NAME) as ResourceIntensiveTask;
			AgentExitReason lastExitReason = AgentExitReason.None;

			if (agent != null)
				lastExitReason = agent.LastExitReason;

			if (agentResourceIntensive != null)
			{
				AgentExitReason exitReason = agentResourceIntensive.LastExitReason;
				// The resource-intensive agent's reason replaces it only when it is something
				// other than Completed, None, Other or Terminated.
				if (exitReason != AgentExitReason.Completed &&
					exitReason != AgentExitReason.None &&
					exitReason != AgentExitReason.Other &&
					exitReason != AgentExitReason.Terminated)
					lastExitReason = agentResourceIntensive.LastExitReason;
			}

			return lastExitReason;
		}

		private void UpdateReminder()
		{
			Reminder reminder = new Reminder(Constants.AGENT_REMINDER_NAME);
			reminder.Title = "后台任务";
			reminder.Content = "点击这里启动 Snotify 应用程序.这需要重新排定后台代理.";

			// Example: at 22:30 with a one-hour warning, the time is 23:30. If silent hours run
			// 22:00–07:00 and IsSilentHour reports 23:30 inside them, the time moves to 07:00 on
			// the same date. That is earlier than now, so the step below pushes it to 07:00 the
			// next day.
			DateTime rescheduleTime = DateTime.Now.Add(_settings.RescheduleWarning);
			Snotify.Common.Services.SettingsStorageService.SilentHourSettings silentHours = _settings.IM;

			if (silentHours.IsSilentHour(rescheduleTime))
				rescheduleTime = rescheduleTime.Date.Add(silentHours.To);

			if (rescheduleTime < DateTime.Now)
				rescheduleTime = rescheduleTime.AddDays(1);

			reminder.BeginTime = rescheduleTime;
			reminder.ExpirationTime = rescheduleTime.AddHours(1);

			ScheduledActionService.Add(reminder);
		}

		public bool IsEnabled()
		{
			PeriodicTask agent = ScheduledActionService.Find(Constants.PERIODIC_AGENT_NAME) as PeriodicTask;
			ResourceIntensiveTask agentRessourceIntensive = ScheduledActionService.Find(Constants.RESOURCE_INTENSIVE_AGENT_NAME) as ResourceIntensiveTask;

			// Both agents must be registered and enabled; if either one is missing or disabled,
			// the result is false.
			return agent != null && agent.IsEnabled && agentRessourceIntensive != null && agentRessourceIntensive.IsEnabled;
		}
	}
}
