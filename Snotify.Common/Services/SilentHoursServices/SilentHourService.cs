/*
 * Switches notification sounds on and off around the configured silent windows. The public Run
 * starts one thread for each notification kind. Each thread compares the stored Silent flag with
 * the window now and at the end of maxWaitTime, waits for a coming boundary if needed, and then
 * calls an action that sets the matching SoundService property to the opposite of Silent. Silent
 * and ForceUpdate are changed on the shared Settings object but are not saved here.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Snotify.Common.Services.SettingsStorageService;
using Snotify.Common.Services.SounceServices;

namespace Snotify.Common.Services.SilentHoursServices
{
    public class SilentHourService
    {
        private readonly Settings _settings;
        private readonly SoundService _soundService;

        public SilentHourService(Settings settings, SoundService soundService)
        {
            _settings = settings;
            _soundService = soundService;
        }

        /// <summary>
        /// Blocks until all three threads end, checking IsAlive every 100 ms. Each thread works on
        /// its own SilentHourSettings and its own SoundService property, so the threads share no
        /// mutable state.
        /// </summary>
        public void Run(TimeSpan maxWaitTime)
        {
            Log.Write(DeviceLogLevel.Normal, "SilentHourService.Run() - Started");

            var allThreads = new List<Thread>();
            var emailThread = new Thread(x =>
            {
                Run("Email", maxWaitTime, _settings.Email, y =>
                {
                    // Sound is enabled exactly when the category is not silent.
                    _soundService.Email = !y;
                    Log.Write(DeviceLogLevel.Normal, "已更改电子邮件通知状态到 " + (y ? "静音" : "声音提醒"));
                });
            });
            var imThread = new Thread(x =>
            {
                Run("IM", maxWaitTime, _settings.IM, y =>
                {
                    _soundService.IMandText = !y;
                    Log.Write(DeviceLogLevel.Normal, "已更改短信/即时通讯通知状态到 " + (y ? "静音" : "声音提醒"));
                });
            });
            var toastThread = new Thread(x =>
            {
                Run("Toast", maxWaitTime, _settings.Toast, y =>
                {
                    _soundService.Toast = !y;
                    Log.Write(DeviceLogLevel.Normal, "已更改 Toast 通知状态到 " + (y ? "静音" : "声音提醒"));
                });
            });

            emailThread.Start();
            imThread.Start();
            toastThread.Start();

            allThreads.Add(emailThread);
            allThreads.Add(imThread);
            allThreads.Add(toastThread);

            while (true)
            {
                var running = false;
                foreach (Thread thread in allThreads)
                {
                    if (thread.IsAlive)
                        running = true;
                }
                if (!running)
                    break;

                Thread.Sleep(100);
            }

            Log.Write(DeviceLogLevel.Normal, "SilentHourService.Run() - Completed");
        }

        /// <summary>
        /// Handles three cases. If the stored flag differs from the window right now, it adopts the
        /// current state at once. If the flag matches now but differs at now plus maxWaitTime, a
        /// boundary lies ahead, so it waits for it and then adopts the later state. Otherwise
        /// nothing changes unless ForceUpdate is set. A disabled window, or one where From equals
        /// To, is skipped before any of this.
        /// </summary>
        private static void Run(string tag, TimeSpan maxWaitTime, SilentHourSettings settings, Action<bool> changeStateAction)
        {
            var changeState = false;
            if (settings.Enabled && settings.From != settings.To)
            {
                var currentSilent = settings.Silent;
                var silentNow = settings.IsSilentHour(DateTime.Now);
                var silentAfter = settings.IsSilentHour(DateTime.Now.Add(maxWaitTime));
                Log.Write(DeviceLogLevel.Normal,
                          string.Format(tag +
                                        ": S.Silent={0}, S.Enabled={1}, S.From={2}, S.To={3}, SilentNow={4}, SilentAfter={5}, MaxWait={6}",
                                        settings.Silent, settings.Enabled,
                                        settings.From, settings.To, silentNow, silentAfter, maxWaitTime));

                if (currentSilent != silentNow)
                {
                    settings.Silent = silentNow;
                    changeState = true;
                }
                else if (currentSilent != silentAfter)
                {
                    var now = DateTime.Now - DateTime.Today;
                    // The coming change is the start at From, or the end at To when silentAfter is
                    // false.
                    var waitUntill = (silentAfter ? settings.From : settings.To) - now;
                    // A negative value means the boundary time falls tomorrow. With From 00:00 and
                    // now 23:50, 00:00 − 23:50 gives −23:50, and adding 24 h gives 00:10.
                    if (waitUntill < TimeSpan.Zero)
                        waitUntill = TimeSpan.FromHours(24) + waitUntill;
                    // Capped to the run window.
                    if (waitUntill > maxWaitTime)
                    {
                        Log.Write(DeviceLogLevel.Error, tag + ": " + waitUntill + " 长于 " + maxWaitTime);
                        waitUntill = maxWaitTime;
                    }

                    var endWait = DateTime.Now.Add(waitUntill);
                    Log.Write(DeviceLogLevel.Normal,
                              tag + ": 等待 " + waitUntill + " 之前更改静音设置 (完成于 " + endWait + ")");

                    // Polls the clock every 100 ms instead of sleeping for the whole interval,
                    // logging a progress line about every 30 s.
                    var nextDIagnostics = DateTime.Now.AddSeconds(30);
                    while (true)
                    {
                        if (DateTime.Now > endWait)
                            break;

                        if (DateTime.Now > nextDIagnostics)
                        {
                            Log.Write(DeviceLogLevel.Normal, tag + ": 等待...");
                            nextDIagnostics = DateTime.Now.AddSeconds(30);
                        }

                        Thread.Sleep(100);
                    }

                    Log.Write(DeviceLogLevel.Normal, tag + ": 等待完成!");
                    // The state computed before waiting is applied; the window is not checked
                    // again.
                    settings.Silent = silentAfter;
                    changeState = true;
                }
            }
            else
            {
                Log.Write(DeviceLogLevel.Normal,
                          tag + ": 忽略 (Enabled=" + settings.Enabled + ", From=" + settings.From + ", To=" + settings.To + ")");
                return;
            }

            // ForceUpdate reapplies the stored state even when nothing changed. It is cleared only
            // after the action returns normally, so an apply that throws is attempted again on the
            // next run.
            if (changeState || settings.ForceUpdate)
            {
                try
                {
                    changeStateAction.Invoke(settings.Silent);
                    settings.ForceUpdate = false;
                }
                catch (Exception ex)
                {
                    Log.Write(DeviceLogLevel.Error, tag + ": " + ex);
                }
            }
            else
            {
                Log.Write(DeviceLogLevel.Normal, tag + ": 状态未更改,正在忽略更新");
            }
        }
    }
}
