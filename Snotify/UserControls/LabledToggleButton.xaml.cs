/*
 * Pairs a toggle switch with name and description text, exposed as the Checked, LabelText and
 * DescriptionText dependency properties. The constructor binds the inner controls to those
 * properties on this control. Both the switch's Checked and Unchecked events raise CheckedChange
 * with the new state.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Data;
using Microsoft.Phone.Controls;

namespace Snotify.UserControls
{
    public partial class LabledToggleButton : UserControl
    {
        public LabledToggleButton()
        {
            InitializeComponent();

            // Source is this control, so the bindings do not depend on the inherited data context.
            // Two-way mode lets flipping the switch update Checked as well.
            btnToggle.SetBinding(ToggleSwitch.IsCheckedProperty, new Binding("Checked") { Source = this, Mode = BindingMode.TwoWay });
            lblName.SetBinding(TextBlock.TextProperty, new Binding("LabelText") { Source = this, Mode = BindingMode.OneWay });
            lblDescription.SetBinding(TextBlock.TextProperty, new Binding("DescriptionText") { Source = this, Mode = BindingMode.OneWay });

            btnToggle.Checked += new EventHandler<RoutedEventArgs>(btnToggle_Checked);
            btnToggle.Unchecked += new EventHandler<RoutedEventArgs>(btnToggle_Checked);
        }

        private void btnToggle_Checked(object sender, RoutedEventArgs e)
        {
            if (CheckedChange != null)
            {
                // IsChecked is a nullable bool, and comparing it with true reports null as false.
                CheckedChange(this, new GenericEventArgs<bool>(btnToggle.IsChecked == true));
            }
        }

        public event EventHandler<GenericEventArgs<bool>> CheckedChange;

        public object LabelText
        {
            get { return GetValue(LabelTextProperty); }
            set { SetValue(LabelTextProperty, value); }
        }

        public static readonly DependencyProperty LabelTextProperty =
            DependencyProperty.Register("LabelText", typeof(object), typeof(LabledToggleButton), new PropertyMetadata(""));

        public object DescriptionText
        {
            get { return GetValue(DescriptionTextProperty); }
            set { SetValue(DescriptionTextProperty, value); }
        }

        public static readonly DependencyProperty DescriptionTextProperty =
            DependencyProperty.Register("DescriptionText", typeof(object), typeof(LabledToggleButton), new PropertyMetadata(""));

        public static readonly DependencyProperty CheckedProperty =
            DependencyProperty.Register("Checked", typeof(bool), typeof(LabledToggleButton), new PropertyMetadata(false));

        /// <summary>
        /// Exposed as object although registered as bool, so any value assigned must be a bool.
        /// </summary>
        public object Checked
        {
            get { return GetValue(CheckedProperty); }
            set { SetValue(CheckedProperty, value); }
        }
    }
}
