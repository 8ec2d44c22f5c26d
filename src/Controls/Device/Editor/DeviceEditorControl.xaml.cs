/*
 * Keeps a device editor panel in step with its device view model. Loading, unloading and
 * data-context changes set or clear the model's edit-visibility and forced second-stream flags.
 * Tab changes switch off edit modes that belong to tabs no longer shown, and a hidden selected tab
 * hands the selection to the first visible one. Mouse-wheel handlers step slider values within the
 * slider range, and the plate size handlers keep the minimum no greater than the maximum.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PrideTo.IPRecord.Main.ViewModels;

namespace PrideTo.IPRecord.Main.Controls.Device.Editor
{
    /// <summary>
    /// Interaction logic for DeviceEditorControl.xaml
    /// </summary>
    public partial class DeviceEditorControl : UserControl
    {
        public DeviceEditorControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Set by tabControl1_SelectionChanged to whether the plate reader tab is selected;
        /// defaults to false.
        /// </summary>
        public static readonly DependencyProperty IsInPlateReaderSettingsProperty = DependencyProperty.Register(nameof(IsInPlateReaderSettings), typeof(bool), typeof(DeviceEditorControl), new PropertyMetadata(false));

        public bool IsInPlateReaderSettings
        {
            get => (bool)GetValue(IsInPlateReaderSettingsProperty);
            set => SetValue(IsInPlateReaderSettingsProperty, value);
        }

        /// <summary>
        /// Passes the edit-visibility flag from the old context to the new one. The old value loses
        /// it, along with its forced second-stream request, only if it is a DeviceVM. The new value
        /// gains it if it is any DeviceBaseVM.
        /// </summary>
        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is DeviceVM device)
            {
                device.IsVisibleInDeviceEdit = false;
                device.IsSecondStreamViewRequestForce = false;
            }
            if (DataContext is DeviceBaseVM vm)
            {
                vm.IsVisibleInDeviceEdit = true;
            }
        }

        /// <summary>
        /// Clears the same flags as a context change away from a DeviceVM, so the device stops
        /// counting as shown in the editor once the panel is unloaded.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (DataContext is DeviceVM device)
            {
                device.IsVisibleInDeviceEdit = false;
                device.IsSecondStreamViewRequestForce = false;
            }
        }

        /// <summary>
        /// Sets the visibility flag again when the control is reloaded after Unloaded cleared it.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (DataContext is DeviceBaseVM deviceBase)
            {
                deviceBase.IsVisibleInDeviceEdit = true;
            }
        }

        /// <summary>
        /// Both loops cast every item to TabItem, so the tab control must hold TabItem objects
        /// directly.
        /// </summary>
        private void TabControl_OnLoaded(object sender, RoutedEventArgs e)
        {
            var tabControl = (TabControl)sender;
            foreach (TabItem item in tabControl.Items)
            {
                // The lambda captures tabControl so the static handler knows which tab control to
                // change the selection in.
                item.IsVisibleChanged += (mSender, ev) => item_IsVisibleChanged(mSender, ev, tabControl);
            }

            // If nothing is selected, or the selected tab is hidden, the first visible tab becomes
            // selected; if no tab is visible the selection stays as it is.
            if (tabControl.SelectedItem == null || ((TabItem)tabControl.SelectedItem).IsVisible == false)
            {
                foreach (TabItem item in tabControl.Items)
                {
                    if (item.IsVisible)
                    {
                        tabControl.SelectedItem = item;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Only the selected tab matters here. When it becomes hidden (NewValue false), the
        /// selection moves to the first tab that is still visible. A sender that is not a TabItem
        /// skips the first check.
        /// </summary>
        private static void item_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e, TabControl tabControl)
        {
            if (sender is TabItem itemSender && !itemSender.IsSelected)
            {
                return;
            }

            if (e.NewValue.Equals(false))
            {
                if (tabControl == null)
                {
                    return;
                }

                foreach (UIElement item in tabControl.Items)
                {
                    if (item.IsVisible)
                    {
                        tabControl.SelectedItem = item;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// SelectionChanged is a routed event, so it can also arrive from selectors inside the
        /// tabs. The handler only reads the current tab states, so every call gives the same
        /// result. Leaving the connection tab drops the forced second-stream request, leaving the
        /// motion tab ends mask editing, and leaving the plate reader tab ends rectangle editing.
        /// </summary>
        private void tabControl1_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (!(DataContext is DeviceBaseVM))
            {
                return;
            }
            var deviceVM = DataContext as DeviceVM;
            if (!tabItemConnection1.IsSelected && deviceVM != null)
            {
                deviceVM.IsSecondStreamViewRequestForce = false;
            }
            if (!tabitemMotion1.IsSelected && (deviceVM != null) && deviceVM.DeviceMotionDetectVM != null)
            {
                deviceVM.DeviceMotionDetectVM.IsEditMaskMode = false;
            }
            IsInPlateReaderSettings = tabitemPlateReader1.IsSelected;
            if (!tabitemPlateReader1.IsSelected && (deviceVM != null) && deviceVM.DevicePlateDetectVM != null)
            {
                deviceVM.DevicePlateDetectVM.IsEditRectMode = false;
            }
        }


        /// <summary>
        /// Steps the detector slider by a fixed 1 per wheel event and clamps at the range ends. For
        /// example, with Value 99.5 and Maximum 100, 100.5 is above the maximum, so Value becomes
        /// 100. Marking the event handled stops the wheel from also scrolling a parent.
        /// </summary>
        private void Slider_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            const double changeValue = 1;
            if (e.Delta > 0) //mouse wheel was scrolled up.
            {
                if (sliderDetectorPorog1.Value + changeValue <= sliderDetectorPorog1.Maximum)
                {
                    sliderDetectorPorog1.Value += changeValue;
                }
                else
                {
                    sliderDetectorPorog1.Value = sliderDetectorPorog1.Maximum;
                }
            }
            else //mouse wheel was scrolled down.
            if (sliderDetectorPorog1.Value - changeValue >= sliderDetectorPorog1.Minimum)
            {
                sliderDetectorPorog1.Value -= changeValue;
            }
            else
            {
                sliderDetectorPorog1.Value = sliderDetectorPorog1.Minimum;
            }

            e.Handled = true;
        }

        /// <summary>
        /// Keeps NewMaxPlateSize at least as large as the new minimum. Moving this slider to 50
        /// while the maximum is 40 raises the maximum to 50. Returns without a change unless the
        /// DataContext is a DeviceVM with a DevicePlateDetectVM.
        /// </summary>
        private void sliderMinPlateSize1_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!(DataContext is DeviceBaseVM))
            {
                return;
            }
            if (!(DataContext is DeviceVM deviceVM))
            {
                return;
            }

            if (deviceVM.DevicePlateDetectVM == null)
            {
                return;
            }

            if (e.NewValue > deviceVM.DevicePlateDetectVM.NewMaxPlateSize)
            {
                deviceVM.DevicePlateDetectVM.NewMaxPlateSize = e.NewValue;
            }

            e.Handled = true;
        }

        /// <summary>
        /// Mirrors the minimum handler: a new maximum below NewMinPlateSize pulls the minimum down
        /// to it. For example, a maximum of 20 with a minimum of 30 sets the minimum to 20.
        /// </summary>
        private void sliderNewMaxPlateSize1_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!(DataContext is DeviceBaseVM))
            {
                return;
            }
            if (!(DataContext is DeviceVM deviceVM))
            {
                return;
            }

            if (deviceVM.DevicePlateDetectVM == null)
            {
                return;
            }
            if (e.NewValue < deviceVM.DevicePlateDetectVM.NewMinPlateSize)
            {
                deviceVM.DevicePlateDetectVM.NewMinPlateSize = e.NewValue;
            }

            e.Handled = true;
        }

        /// <summary>
        /// Uses the same clamped wheel stepping as Slider_MouseWheel, but the step is the slider's
        /// SmallChange. A Delta of zero counts as scrolling down.
        /// </summary>
        private void sliderNewMinPlateSize1_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            var changeValue = sliderNewMinPlateSize1.SmallChange;
            if (e.Delta > 0) //mouse wheel was scrolled up.
            {
                if (sliderNewMinPlateSize1.Value + changeValue <= sliderNewMinPlateSize1.Maximum)
                {
                    sliderNewMinPlateSize1.Value += changeValue;
                }
                else
                {
                    sliderNewMinPlateSize1.Value = sliderNewMinPlateSize1.Maximum;
                }
            }
            else //mouse wheel was scrolled down.
            if (sliderNewMinPlateSize1.Value - changeValue >= sliderNewMinPlateSize1.Minimum)
            {
                sliderNewMinPlateSize1.Value -= changeValue;
            }
            else
            {
                sliderNewMinPlateSize1.Value = sliderNewMinPlateSize1.Minimum;
            }

            e.Handled = true;
        }

        /// <summary>
        /// Applies the same wheel stepping to the maximum slider, using its own SmallChange and
        /// clamping at its own Minimum and Maximum.
        /// </summary>
        private void sliderNewMaxPlateSize1_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            var changeValue = sliderNewMaxPlateSize1.SmallChange;
            if (e.Delta > 0) //mouse wheel was scrolled up.
            {
                if (sliderNewMaxPlateSize1.Value + changeValue <= sliderNewMaxPlateSize1.Maximum)
                {
                    sliderNewMaxPlateSize1.Value += changeValue;
                }
                else
                {
                    sliderNewMaxPlateSize1.Value = sliderNewMaxPlateSize1.Maximum;
                }
            }
            else //mouse wheel was scrolled down.
            if (sliderNewMaxPlateSize1.Value - changeValue >= sliderNewMaxPlateSize1.Minimum)
            {
                sliderNewMaxPlateSize1.Value -= changeValue;
            }
            else
            {
                sliderNewMaxPlateSize1.Value = sliderNewMaxPlateSize1.Minimum;
            }

            e.Handled = true;
        }
    }
}
