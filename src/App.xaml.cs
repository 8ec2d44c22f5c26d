using System;
using System.Collections;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using PrideTo.IPRecord.Main.ViewModels;

namespace PrideTo.IPRecord.Main
{
    /// <summary>
    /// Start of the client: the MainViewModel and a window model for each monitor; the first window always opens.
    /// </summary>
    public partial class App : Application
    {
        public static string Product
        {
            get { return ((AssemblyProductAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyProductAttribute))).Product; }
        }

        public static string Version
        {
            get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); }
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            var mainVM = new MainViewModel();
            Exit += mainVM.ExitEventHandler;
            Exit += (s, a) => mainVM.Dispose();

            // The windows come after what the MainViewModel constructor queued on the dispatcher
            // (the plate lists they bind).
            Dispatcher.BeginInvoke(new Action(() =>
            {
                for (int id = 1; id <= System.Windows.Forms.Screen.AllScreens.Length; id++)
                {
                    var gvm = new GeneralViewModel(mainVM, id);
                    mainVM.GeneralViewModelList.Add(gvm);
                    gvm.LoadConfig();
                }

                mainVM.GeneralViewModelList[0].IsEnabled = true;
                mainVM.GeneralViewModelList[0].IsShow = true;
            }));
        }

        private bool _isSelectionSync;

        /// <summary>
        /// Style SelectionList: shows the collection bound to Tag as the list's selection.
        /// </summary>
        private void SelectionList_Sync(object sender, EventArgs e)
        {
            var listBox = (ListBox)sender;
            _isSelectionSync = true;
            listBox.SelectedItems.Clear();
            foreach (var item in (listBox.Tag as IEnumerable) ?? new object[0])
            {
                if (listBox.Items.Contains(item))
                    listBox.SelectedItems.Add(item);
            }
            _isSelectionSync = false;
        }

        /// <summary>
        /// Style SelectionList: writes the user's choice into the collection bound to Tag.
        /// </summary>
        private void SelectionList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var list = ((ListBox)sender).Tag as IList;
            if (_isSelectionSync || list == null)
                return;
            foreach (var item in e.RemovedItems)
                list.Remove(item);
            foreach (var item in e.AddedItems)
            {
                if (!list.Contains(item))
                    list.Add(item);
            }
        }
    }
}
