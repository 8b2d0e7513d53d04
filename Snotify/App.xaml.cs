using System;
using System.Windows;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.Diagnostics;
using Snotify.UserControls;
using Microsoft.Phone.Tasks;
using Snotify.Common;
using Microsoft.Phone.Info;
using Snotify.Common.Services.SettingsStorageService;
using Snotify.Services;

namespace Snotify
{
    public partial class App : Application
    {
        /// <summary>
        /// Provides easy access to the root frame of the Phone Application.
        /// </summary>
        /// <returns>The root frame of the Phone Application.</returns>
        public PhoneApplicationFrame RootFrame { get; private set; }

        /// <summary>
        /// Constructor for the Application object.
        /// </summary>
        public App()
        {
            // Global handler for uncaught exceptions. 
            UnhandledException += Application_UnhandledException;

            // Standard Silverlight initialization
            InitializeComponent();

            // Phone-specific initialization
            InitializePhoneApplication();

            // Show graphics profiling information while debugging.
            if (System.Diagnostics.Debugger.IsAttached)
            {
                // Display the current frame rate counters.
                Application.Current.Host.Settings.EnableFrameRateCounter = true;

                // Prevent the screen from turning off while under the debugger by disabling
                // the application's idle detection.
                // Caution:- Use this under debug mode only. Application that disables user idle detection will continue to run
                // and consume battery power when the user is not using the phone.
                PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Disabled;
            }
        }

        // Code to execute when the application is launching (eg, from Start)
        // This code will not execute when the application is reactivated
        void Application_Launching(object sender, LaunchingEventArgs e)
        {
            Log.Write(DeviceLogLevel.Debug, "启动中");
        }

        // Code to execute when the application is activated (brought to foreground)
        // This code will not execute when the application is first launched
        void Application_Activated(object sender, ActivatedEventArgs e)
        {
            Log.Write(DeviceLogLevel.Debug, "Activated");
        }

        // Code to execute when the application is deactivated (sent to background)
        // This code will not execute when the application is closing
        void Application_Deactivated(object sender, DeactivatedEventArgs e)
        {
            // Deactivation may end in the process being killed, so the settings are saved here as
            // well as on closing.
            SettingsStorageService.Save();
            
            Log.Write(DeviceLogLevel.Debug, "Deactivated");
        }

        // Code to execute when the application is closing (eg, user hit Back)
        // This code will not execute when the application is deactivated
        void Application_Closing(object sender, ClosingEventArgs e)
        {
            SettingsStorageService.Save();
            
            Log.Write(DeviceLogLevel.Debug, "Closing");
        }

        // Code to execute if a navigation fails
        private void RootFrame_NavigationFailed(object sender, System.Windows.Navigation.NavigationFailedEventArgs e)
        {
            if (System.Diagnostics.Debugger.IsAttached)
            {
                // A navigation has failed; break into the debugger
                System.Diagnostics.Debugger.Break();
            }
        }

        // Code to execute on Unhandled Exceptions
        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            if (System.Diagnostics.Debugger.IsAttached)
            {
                // An unhandled exception has occurred; break into the debugger
                System.Diagnostics.Debugger.Break();
            }

            // Runs after the debugger break, so crashes also reach the log and the email prompt
            // while debugging.
            HandleCrash(e.ExceptionObject);
        }

        /// <summary>
        /// Logs the exception and peak memory before asking the user to send the log, so the email
        /// includes both.
        /// </summary>
        private void HandleCrash(Exception e)
        {
            Log.Write(DeviceLogLevel.Debug, "正在停止: " + e);
            Log.Write(DeviceLogLevel.Debug, MemUsage());

            // Only OK opens the email composer; Cancel leaves the exception unhandled.
            if(MessageBox.Show("应用程序已崩溃,请发送崩溃记录给我们,以帮助我们修复这个错误.", "哎 呀!", 
                MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                SupportHelper.ComposeEmail();
            }
        }

        private static string MemUsage()
        {
            // Bytes divided twice by 1024 give megabytes, e.g. 31457280 bytes becomes 30MB.
            return DeviceStatus.ApplicationPeakMemoryUsage / 1024D / 1024D + "MB";
        }

        #region Phone application initialization

        // Avoid double-initialization
        private bool phoneApplicationInitialized;

        // Do not add any additional code to this method
        private void InitializePhoneApplication()
        {
            // Guards against a second call creating another frame and attaching its handlers
            // twice.
            if (phoneApplicationInitialized)
                return;

            // Create the frame but don't set it as RootVisual yet; this allows the splash
            // screen to remain active until the application is ready to render.
            RootFrame = new TransitionFrame();
            // RootVisual is set on the first navigation, so the splash screen stays until the
            // first page is ready.
            RootFrame.Navigated += CompleteInitializePhoneApplication;

            // Handle navigation failures
            RootFrame.NavigationFailed += RootFrame_NavigationFailed;

            // Ensure we don't initialize again
            phoneApplicationInitialized = true;
        }

        // Do not add any additional code to this method
        private void CompleteInitializePhoneApplication(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            // Set the root visual to allow the application to render
            if (RootVisual != RootFrame)
                RootVisual = RootFrame;

            // Remove this handler since it is no longer needed
            RootFrame.Navigated -= CompleteInitializePhoneApplication;
        }

        #endregion
    }
}
