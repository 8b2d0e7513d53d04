/*
 * Bindable view model for the schedule page. Each property setter stores the value and raises
 * PropertyChanged with the property's name, so bound controls refresh.
 */
using System;
using System.ComponentModel;
using System.Windows;

namespace Snotify
{
    public class SchedulePageData : INotifyPropertyChanged
    {
        private string _header;
        private string _enableDescription;
        private DateTime _silentHourStart;
        private DateTime _silentHourStop;

        public string Header
        {
            get { return _header; }
            set
            {
                _header = value;
                PropChange("Header");
            }
        }

        public string EnableDescription
        {
            get { return _enableDescription; }
            set
            {
                _enableDescription = value;
                PropChange("EnableDescription");
            }
        }

        /// <summary>
        /// SchedulePage sets these from the stored spans placed on today's date.
        /// </summary>
        public DateTime SilentHourStart
        {
            get { return _silentHourStart; }
            set
            {
                _silentHourStart = value;
                PropChange("SilentHourStart");
            }
        }

        public DateTime SilentHourStop
        {
            get { return _silentHourStop; }
            set
            {
                _silentHourStop = value;
                PropChange("SilentHourStop");
            }
        }

        /// <summary>
        /// Raises the event even when the new value equals the old one, and raises nothing while no
        /// handler is attached.
        /// </summary>
        private void PropChange(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
