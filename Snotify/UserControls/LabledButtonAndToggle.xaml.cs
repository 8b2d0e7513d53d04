/*
 * A user control that puts a label, a description, a button and a toggle switch together. The
 * child controls are bound to the control's own dependency properties, and their events are passed
 * on as the control's own events. The constructor wires up every binding and handler, so the
 * properties can be set from XAML.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Snotify.UserControls
{
	public partial class LabledButtonAndToggle
	{
		public LabledButtonAndToggle()
		{
			InitializeComponent();
			btn.Click += btn_Click;
			btnToggle.Checked += btnToggle_Checked;
			// Both Checked and Unchecked go to the same handler, so CheckedChange fires on every
			// change of the toggle.
			btnToggle.Unchecked += btnToggle_Checked;
			// A two-way binding keeps the Checked property and the switch in step in both
			// directions, whether the change comes from code or from the user.
			btnToggle.SetBinding(Microsoft.Phone.Controls.ToggleSwitch.IsCheckedProperty, new System.Windows.Data.Binding("Checked") { Source = this, Mode = System.Windows.Data.BindingMode.TwoWay });
			lblName.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding("LabelText") { Source = this, Mode = System.Windows.Data.BindingMode.OneWay });
			lblDescription.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding("DescriptionText") { Source = this, Mode = System.Windows.Data.BindingMode.OneWay });
			btn.SetBinding(ContentControl.ContentProperty, new System.Windows.Data.Binding("ButtonText") { Source = this, Mode = System.Windows.Data.BindingMode.OneWay });
		}

		void btnToggle_Checked(object sender, EventArgs e)
		{
			// The sender is this control, not the inner switch. Subscribers can read the new state
			// from Checked.
			if (CheckedChange != null)
				CheckedChange(this, new RoutedEventArgs());
		}

		void btn_Click(object sender, RoutedEventArgs e)
		{
			// Unlike CheckedChange, this forwards the inner button as the sender, together with
			// its original event args.
			if (Click != null)
				Click(sender, e);
		}

		/// <summary>
		/// The text properties default to an empty string and are typed object, so any content can
		/// be bound to them.
		/// </summary>
		public static readonly DependencyProperty LabelTextProperty = System.Windows.DependencyProperty.Register("LabelText", typeof(object), typeof(LabledButtonAndToggle), new System.Windows.PropertyMetadata(""));

		public static readonly DependencyProperty DescriptionTextProperty = System.Windows.DependencyProperty.Register("DescriptionText", typeof(object), typeof(LabledButtonAndToggle), new System.Windows.PropertyMetadata(""));

		public static readonly DependencyProperty ButtonTextProperty = System.Windows.DependencyProperty.Register("ButtonText", typeof(object), typeof(LabledButtonAndToggle), new System.Windows.PropertyMetadata(""));

		public static readonly DependencyProperty CheckedProperty = System.Windows.DependencyProperty.Register("Checked", typeof(bool), typeof(LabledButtonAndToggle), new System.Windows.PropertyMetadata(false));

		public object LabelText
		{
			get { return base.GetValue(LabelTextProperty); }
			set { base.SetValue(LabelTextProperty, value); }
		}

		public object DescriptionText
		{
			get { return base.GetValue(DescriptionTextProperty); }
			set { base.SetValue(DescriptionTextProperty, value); }
		}

		public object ButtonText
		{
			get { return base.GetValue(ButtonTextProperty); }
			set { base.SetValue(ButtonTextProperty, value); }
		}

		public object Checked
		{
			get { return base.GetValue(CheckedProperty); }
			set { base.SetValue(CheckedProperty, value); }
		}

		public event EventHandler<RoutedEventArgs> CheckedChange;

		public event EventHandler<RoutedEventArgs> Click;
	}
}
