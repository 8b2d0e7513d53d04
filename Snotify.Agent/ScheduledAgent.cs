/*
 * Runs a background scheduled task: it picks a time budget from the task type, tags the log with
 * the task kind and hands the budget to the silent-hours service. The constructor attaches a
 * process-wide unhandled-exception logger once, through the UI dispatcher. A failure inside the
 * run is logged, not rethrown. Either way, settings are then saved and NotifyComplete is called.
 */
using Microsoft.Phone.Scheduler;
using System;
using System.Windows;
using Microsoft.Phone.Info;
using Snotify.Common.Services;
using System.IO.IsolatedStorage;
using Snotify.Common;
using Snotify.Common.Services.SilentHoursServices;
using Snotify.Common.Services.SettingsStorageService;

namespace Snotify.Agent
{
    public class ScheduledAgent : ScheduledTaskAgent
    {
        #region Constructor
        /// <summary>
        /// Static, so the handler is attached only once per process even if several agent instances
        /// are constructed.
        /// </summary>
        static volatile bool _classInitialized;

        public ScheduledAgent()
        {
            if (!_classInitialized)
            {
                _classInitialized = true;
                Deployment.Current.Dispatcher.BeginInvoke(delegate
                {
                    Application.Current.UnhandledException += ScheduledAgent_UnhandledException;
                });
            }
        }

        private void ScheduledAgent_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            if (System.Diagnostics.Debugger.IsAttached)
            {
                System.Diagnostics.Debugger.Break();
            }
            Log.Write(DeviceLogLevel.Development, "TERMINATING: " + e.ExceptionObject);
            Log.Write(DeviceLogLevel.Development, MemUsage());
        }

        #endregion

        protected override void OnInvoke(ScheduledTask task)
        {
            try
            {
                var runToken = "_Agent";
                // Default budget, kept for periodic tasks and for any other task type.
                var runtime = TimeSpan.FromSeconds(23);

                if (task is PeriodicTask)
                {
                    runToken = "_Periodic" + runToken;
                }
                else if (task is ResourceIntensiveTask)
                {
                    runToken = "_ResourceIntensive" + runToken;
                    // The budget is two seconds under the constant, since saving and completion
                    // still run after Run returns.
                    runtime = TimeSpan.FromSeconds(Constants.RESOURCE_INTENSIVE_AGENT_MAX_RUNTIME - 2);
                }

                Log.Identifier = runToken;

                Log.Write(DeviceLogLevel.Development, "Launching Agent");

                SilentHourService service = ServiceFactory.SilenceService();
                service.Run(runtime);                
            }
            catch (Exception ex)
            {
                Log.Write(DeviceLogLevel.Error, ex);
            }

            // Outside the try, so settings are saved even when the run threw.
            SettingsStorageService.Save();
            Log.Write(DeviceLogLevel.Development, "Shutting down agent");
            NotifyComplete();
        }

        private static string MemUsage()
        {
            // Peak bytes divided by 1024 twice gives megabytes as a double, e.g. 10485760 becomes
            // "10MB".
            return DeviceStatus.ApplicationPeakMemoryUsage / 1024d / 1024d + "MB";
        }

    }
}
