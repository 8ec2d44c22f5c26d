/*
 * Wheel scrolling over a slider in the storage add view steps its value by LargeChange and clamps
 * the result to the slider's range.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace PrideTo.IPRecord.Main.Controls.Storage {
    public partial class StorageAddControl : UserControl {
        public StorageAddControl() {
            InitializeComponent();
        }

        /// <summary>
        /// Events from anything but a Slider are ignored, and a Delta of zero counts as a downward
        /// step.
        /// </summary>
        private void Slider_MouseWheel(object sender, MouseWheelEventArgs e) {
            if (!(sender is Slider)) {
                return;
            }

            Slider slider = (Slider) sender;

            if (e.Delta > 0) {
                if (slider.Value + slider.LargeChange > slider.Maximum) {
                    slider.Value = slider.Maximum;
                    return;
                }

                slider.Value = slider.Value + slider.LargeChange;
            }
            else {
                // For example, Value 2 with LargeChange 5 and Minimum 0 would give -3, so Value is
                // set to 0.
                if (slider.Value - slider.LargeChange < slider.Minimum) {
                    slider.Value = slider.Minimum;
                    return;
                }

                slider.Value = slider.Value - slider.LargeChange;
            }
        }
    }
}
