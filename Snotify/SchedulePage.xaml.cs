/*
 * Edits one set of silent-hour settings, chosen by the Mode query value: Email, IM or Toast. On
 * navigation it picks the matching settings object and builds a fresh SchedulePageData as the data
 * context. It then copies the enabled flag, a description and the start and stop times into the
 * controls. Changes from the toggle and the time pickers are written back to that settings object
 * with ForceUpdate set. Time picker changes are ignored until the first setup finishes.
 */
using System;
using Microsoft.Phone.Controls;
using Snotify.Common;
using Snotify.Common.Services;
using Snotify.UserControls;

namespace Snotify
{
    public partial class SchedulePage : PhoneApplicationPage
    {
        /// <summary>
        /// False until SetControls has filled the controls once, so picker changes raised during
        /// setup are not written back.
        /// </summary>
        private bool _initialized;

        public SchedulePage()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // Skipped on back navigation so the page keeps its existing Settings and data context
            // instead of reloading them; a new instance after tombstoning has none, so it loads.
            if (e.NavigationMode != System.Windows.Navigation.NavigationMode.Back || Settings == null)
            {
                // Reading QueryString throws if Mode is absent, so the page must be opened with a
                // Mode value.
                pivotItem.Header = NavigationContext.QueryString["Mode"];

                if (NavigationContext.QueryString["Mode"] == "Email")
                {
                    Settings = Common.Services.SettingsStorageService.SettingsStorageService.Current.Email;
                }

                if (NavigationContext.QueryString["Mode"] == "IM")
                {
                    Settings = Common.Services.SettingsStorageService.SettingsStorageService.Current.IM;
                    pivotItem.Header = "Text + IM";
                }

                if (NavigationContext.QueryString["Mode"] == "Toast")
                {
                    Settings = Common.Services.SettingsStorageService.SettingsStorageService.Current.Toast;
                }

                Data = new SchedulePageData();
                DataContext = Data;

                SetControls();
                _initialized = true;
            }
        }

        private void SetControls()
        {
            tbEnabled.Checked = Settings.Enabled;

            if (Settings.Enabled)
            {
                Data.EnableDescription = "时间表已启用,通知声音将在下面定义的时间段间隔内被禁用.";
            }
            else
            {
                Data.EnableDescription = "时间表已禁用,这个应用程序将不再禁用通知声音.";
            }

            Data.SilentHourStart = GetDateTime(Settings.From);
            Data.SilentHourStop = GetDateTime(Settings.To);
        }

        public SchedulePageData Data { get; set; }
        public Common.Services.SettingsStorageService.SilentHourSettings Settings { get; set; }

        private void tbEnabled_CheckedChange(object sender, GenericEventArgs<bool> e)
        {
            // ForceUpdate is set on every change here, and SetControls then refreshes the
            // description for the new state.
            Settings.ForceUpdate = true;
            Settings.Enabled = e.Item;
            SetControls();
        }

        private void tpFrom_Changed(object sender, Microsoft.Phone.Controls.DateTimeValueChangedEventArgs e)
        {
            if (_initialized)
            {
                Settings.From = GetTimeSpan(e.NewDateTime);
                Settings.ForceUpdate = true;
            }
        }

        private void tpTo_Changed(object sender, Microsoft.Phone.Controls.DateTimeValueChangedEventArgs e)
        {
            if (_initialized)
            {
                Settings.To = GetTimeSpan(e.NewDateTime);
                Settings.ForceUpdate = true;
            }
        }

        /// <summary>
        /// Keeps only the time of day: 22:30 on any date gives 22:30:00, and null gives zero, which
        /// is midnight.
        /// </summary>
        private TimeSpan GetTimeSpan(DateTime? date)
        {
            if (date == null)
            {
                return new TimeSpan(0);
            }

            return (date.Value - date.Value.Date);
        }

        /// <summary>
        /// Places the span on today's date: 07:15 gives today at 07:15, and a span of 24 hours or
        /// more rolls into a later day.
        /// </summary>
        private DateTime GetDateTime(TimeSpan timeSpan)
        {
            return DateTime.Today.Add(timeSpan);
        }
    }
}
