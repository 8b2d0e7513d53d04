/*
 * Runs the main settings page. On each load it applies the silence service, saves settings, and
 * copies the email, text and IM, and toast sound states reported by SoundService into three
 * labelled toggles. The toggles are enabled only when root access was found. Root access,
 * background agent support and agent scheduling are checked once per page instance, on the first
 * load. The CheckedChange handlers write a toggle's state back through SoundService, update the
 * labels and save. The click handlers open SchedulePage with a Mode value naming the settings to
 * edit, and the other handlers open Marketplace, browser and support email tasks.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Notification;
using Snotify.Common.Services;
using Microsoft.Phone.Scheduler;
using Snotify.Common;
using WP7RootToolsSDK;
using Snotify.Common.Services.SettingsStorageService;
using Snotify.Common.Services.SounceServices;
using Snotify.Services;

namespace Snotify
{
    public partial class MainPage : PhoneApplicationPage
    {
        /// <summary>
        /// Loaded fires again whenever the page is shown after navigating back, so this limits the
        /// root, agent-support and scheduling checks and their message boxes to the first load.
        /// </summary>
        private bool _initialized = false;
        /// <summary>
        /// Kept so that later loads, which skip the root check, still know whether to enable the
        /// toggles.
        /// </summary>
        private bool _rootAccess = false;

        public MainPage()
        {
            InitializeComponent();

            progress.IsVisible = true;

            DataContext = Settings = SettingsStorageService.Current;
            Loaded += new RoutedEventHandler(MainPage_Loaded);
            // Toggles stay disabled until MainPage_Loaded finds root access.
            SetControlState(false);

            tbVersion.Text = "构建 " + Properties.AssemblyTag.Info;
        }

        public Settings Settings { get; set; }

        private void SetControlState(bool enabled)
        {
            tbIm.IsEnabled = enabled;
            tbEmail.IsEnabled = enabled;
            tbToast.IsEnabled = enabled;
        }

        private void MainPage_Loaded(object sender, RoutedEventArgs e)
        {
            SetControlState(false);

            Settings settings = SettingsStorageService.Current;

            if (!_initialized)
            {
                //check root status
                _rootAccess = WP7RootToolsSDK.Environment.HasRootAccess();

                //alert user that the app do not have root access but will still work
                if (!_rootAccess)
                {
                    MessageBox.Show("看来这个应用程序并没有被授权Root的访问权限.请访问 www.wp7roottools.com 阅读有关的如何启用Root访问权限的信息.\n\n汉化制作：示例译者-bbs.translator.example", "没有取得Root访问的权限", MessageBoxButton.OK);
                }

                if (!AgentScheduleService.DeviceSupportAgents())
                {
                    MessageBox.Show("看来您的设备不支持后台代理,这个应用程序需要使用后台任务才能正常工作.\n\n汉化制作：示例译者-bbs.translator.example", "设备不支持", MessageBoxButton.OK);
                }

                AgentScheduleService schedular = new AgentScheduleService(settings);
                // A false result means the agent could not be scheduled, and the user is sent to
                // the phone's background task settings.
                if (!schedular.UpdateSchedule())
                {
                    MessageBox.Show("无法按照时间表排定后台代理.请转到手机系统中的 设置 -> 应用程序 -> 后台任务 选项并确保您已重新排定 Snotify 应用程序的后台代理.", "后台任务", MessageBoxButton.OK);
                }

                _initialized = true;
            }

            // Runs on every load, so the silence service is applied and settings are saved again
            // each time the page reappears, for example after editing a schedule.
            RunService();

            SoundService soundService = new SoundService();

            tbEmail.Checked = soundService.Email;
            tbIm.Checked = soundService.IMandText;
            tbToast.Checked = soundService.Toast;

            // Without root access the toggles keep their default labels and stay disabled.
            if (_rootAccess)
            {
                SetLabels();
                SetControlState(true);
            }

            progress.IsVisible = false;
        }

        /// <summary>
        /// Checked is typed object and is unboxed here, so only bool values may be assigned to it.
        /// Each label reads enabled when its toggle is checked and muted when it is not.
        /// </summary>
        private void SetLabels()
        {
            if ((bool)tbEmail.Checked)
            {
                tbEmail.LabelText = "电子邮件 - 消息声音通知已启用";
            }
            else
            {
                tbEmail.LabelText = "电子邮件 - 消息声音通知已静音";
            }

            if ((bool)tbIm.Checked)
            {
                tbIm.LabelText = "短信 + 即时通讯 - 消息声音通知已启用";
            }
            else
            {
                tbIm.LabelText = "短信 + 即时通讯 - 消息声音通知已静音";
            }

            if ((bool)tbToast.Checked)
            {
                tbToast.LabelText = "Toast - 消息声音通知已启用";
            }
            else
            {
                tbToast.LabelText = "Toast - 消息声音通知已静音";
            }
        }

        private void RunService()
        {
            // Applies the silence service with a zero TimeSpan, then saves settings.
            var service = ServiceFactory.SilenceService();
            service.Run(new TimeSpan());
            SettingsStorageService.Save();
        }

        private void btnStartAgent_Click(object sender, RoutedEventArgs e)
        {
            // Settings are saved before the test launch so the agent's run starts from the
            // persisted state. TimeSpan.Zero asks the OS to run the named agent as soon as it can.
            SettingsStorageService.Save();
            ScheduledActionService.LaunchForTest(Constants.PERIODIC_AGENT_NAME, TimeSpan.Zero);
        }

        private void btnStartResourceIntAgent_Click(object sender, RoutedEventArgs e)
        {
            SettingsStorageService.Save();
            ScheduledActionService.LaunchForTest(Constants.RESOURCE_INTENSIVE_AGENT_NAME, TimeSpan.Zero);
        }

        private void tbEmail_Click(object sender, RoutedEventArgs e)
        {
            // Mode tells SchedulePage which silent-hour settings to edit and must be a value it
            // recognizes: Email, IM or Toast.
            NavigationService.Navigate(new Uri("/SchedulePage.xaml?Mode=Email", UriKind.Relative));
        }

        private void btToast_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new Uri("/SchedulePage.xaml?Mode=Toast", UriKind.Relative));
        }

        /// <summary>
        /// Each toggle handler writes the new state through a new SoundService, refreshes all three
        /// labels and saves. Convert.ToBoolean turns a null Checked into false.
        /// </summary>
        private void btToast_CheckedChange(object sender, RoutedEventArgs e)
        {
            SoundService service = new SoundService();
            service.Toast = Convert.ToBoolean(tbToast.Checked);
            SetLabels();
            SettingsStorageService.Save();
        }

        private void tbEmail_CheckedChange(object sender, RoutedEventArgs e)
        {
            SoundService service = new SoundService();
            service.Email = Convert.ToBoolean(tbEmail.Checked);
            SetLabels();
            SettingsStorageService.Save();
        }

        private void btIm_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new Uri("/SchedulePage.xaml?Mode=IM", UriKind.Relative));
        }

        private void btIm_CheckedChange(object sender, RoutedEventArgs e)
        {
            SoundService service = new SoundService();
            service.IMandText = Convert.ToBoolean(tbIm.Checked);
            SetLabels();
            SettingsStorageService.Save();
        }

        private void lnkZaldanoSoftware_Click(object sender, RoutedEventArgs e)
        {
            WebBrowserUtility.Launch(WebPage.Blog);
        }

        private void btnBlog_Click(object sender, RoutedEventArgs e)
        {
            WebBrowserUtility.Launch(WebPage.Blog);
        }

        private void btnBrowse_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Any exception from a Marketplace task is logged rather than reaching the
                // application's unhandled exception handler.
                Microsoft.Phone.Tasks.MarketplaceSearchTask task =
                    new Microsoft.Phone.Tasks.MarketplaceSearchTask();
                task.SearchTerms = "ZALDANO Software";
                task.ContentType = Microsoft.Phone.Tasks.MarketplaceContentType.Applications;
                task.Show();
            }
            catch (Exception error)
            {
                Log.Write(DeviceLogLevel.Error, error);
            }
        }

        private void btnPingy_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Opens another application's Marketplace details page by its content identifier.
                Microsoft.Phone.Tasks.MarketplaceDetailTask task = 
                    new Microsoft.Phone.Tasks.MarketplaceDetailTask();
                task.ContentIdentifier = "<PINGY_APP_ID>";
                task.ContentType = Microsoft.Phone.Tasks.MarketplaceContentType.Applications;
                task.Show();
            }
            catch (Exception error)
            {
                Log.Write(DeviceLogLevel.Error, error);
            }
        }

        private void btnMarathon_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Microsoft.Phone.Tasks.MarketplaceDetailTask task =
                    new Microsoft.Phone.Tasks.MarketplaceDetailTask();
                task.ContentIdentifier = "<MARATHON_APP_ID>";
                task.ContentType = Microsoft.Phone.Tasks.MarketplaceContentType.Applications;
                task.Show();
            }
            catch (Exception error)
            {
                Log.Write(DeviceLogLevel.Error, error);
            }
        }
        
        private void btnSupport_Click(object sender, RoutedEventArgs e)
        {
            SupportHelper.ComposeEmail();
        }
    }
}
