using System;
using System.Windows;
using System.Windows.Controls;

namespace PrideTo.IPRecord.Main.Controls.PlateReader
{
    /// <summary>
    /// Interaction logic for PlateReportWindowControl.xaml
    /// </summary>
    public partial class PlateReportWindowControl : UserControl
    {
        public PlateReportWindowControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The list whose Items the buttons step through. The item shown is the control's
        /// DataContext.
        /// </summary>
        public ItemsControl IntPlateList
        {
            get { return (ItemsControl)GetValue(IntPlateListProperty); }
            set { SetValue(IntPlateListProperty, value); }
        }

        // Using a DependencyProperty as the backing store for IntPlateList.
        //  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty IntPlateListProperty =
            DependencyProperty.Register("IntPlateList", typeof(ItemsControl), typeof(PlateReportWindowControl),
                                        new FrameworkPropertyMetadata((ItemsControl)null, OnIntPlateListChanged));

        /// <summary>
        /// Static callback required by the dependency property; it forwards to the virtual instance
        /// hook.
        /// </summary>
        private static void OnIntPlateListChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PlateReportWindowControl)d).OnIntPlateListChanged(e);
        }

        protected virtual void OnIntPlateListChanged(DependencyPropertyChangedEventArgs e)
        {
        }

        private void ButtonPrew_Click(object sender, RoutedEventArgs e)
        {
            var intPlateList = IntPlateList;
            if (intPlateList == null) return;
            try
            {
                // The report rows run oldest first, so the previous row is the one before. IndexOf
                // returns -1 when the DataContext is not in the list; the decrement gives -2, and
                // the method returns without changing anything.
                var index = intPlateList.Items.IndexOf(DataContext);
                index--;
                if (index < 0) return;
                if (index >= intPlateList.Items.Count)
                    return;
                var item = intPlateList.Items.GetItemAt(index);
                DataContext = item;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceWarning(ex.Message);
            }
        }

        private void ButtonNext_Click(object sender, RoutedEventArgs e)
        {
            var intPlateList = IntPlateList;
            if (intPlateList == null) return;

            try
            {
                // IndexOf returns -1 when the DataContext is not in the list, so after the
                // increment this step goes to the first item.
                var index = intPlateList.Items.IndexOf(DataContext);
                index++;
                if (index < 0) return;
                if (index >= intPlateList.Items.Count)
                    return;
                DataContext = intPlateList.Items.GetItemAt(index);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceWarning(ex.Message);
            }
        }
    }
}
