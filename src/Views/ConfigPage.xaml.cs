/*
 * Code-behind for the configuration page, which shows one tab of TabControlObj at a time and uses
 * a row of toggle buttons that behave like radio buttons over those tabs. itemChecked remembers
 * the pressed button: ButtonTab_Click switches the tab, and CheckUncheck then moves the pressed
 * state. PageNavigate lets other code open the tab for a given view model and either select that
 * model in the server tree or hand it to a child control. When the tree loads with nothing
 * selected, the first server is selected.
 */
using PrideTo.IPRecord.Main.ViewModels;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using PrideTo.IPRecord.Main.ViewModels.Other;
using PrideTo.IPRecord.Main.Helpers;

namespace PrideTo.IPRecord.Main.Views
{
    /// <summary>
    /// Логика взаимодействия для ConfigPage.xaml
    /// </summary>
    public partial class ConfigPage : Page 
    {
        protected object ExtraData;
        private ToggleButton itemChecked;

        public ConfigPage()
        {
            InitializeComponent();
            // Starts with ToggleButtonOborudovanie treated as the pressed button, so the first
            // click on another button unchecks it.
            itemChecked = ToggleButtonOborudovanie;
        }

        private void SelectTreeViewItemIfNotSelected()
        {
            if (this.TreeServerList.SelectedItem == null && this.DataContext is GeneralViewModel)
            {
                List<object> layer = new List<object>();
                var mainVM = (this.DataContext as GeneralViewModel).MainVM;
                // The list is locked while its first element is read and unlocked in finally, so
                // an exception cannot leave it locked. If the list is empty, FirstOrDefault puts
                // null into the one-level path passed to SelectTreeViewItem.
                mainVM.ServerClientList.Lock();
                try
                {
                    layer.Add(mainVM.ServerClientList.FirstOrDefault<ServerClientBaseVM>());
                }
                finally
                {
                    mainVM.ServerClientList.Unlock();
                }
                HelperFunc.SelectTreeViewItem(this.TreeServerList, layer);
            }
        }

        //Обработка нажатия кнопок навигации по закладкам
        private void ButtonTab_Click(object sender, RoutedEventArgs e)
        {
            //Переход на нужную закладку
            this.TabControlObj.SelectedIndex = (sender as ToggleButton).TabIndex;

            // Runs after the tab switch, and that switch takes its index from the button's
            // TabIndex, so each button's TabIndex must match its tab's position.
            this.CheckUncheck(sender, e);
        }

        //Закрытие-открытие кнопок навигации по закладкам
        private void CheckUncheck(object sender, RoutedEventArgs e)
        {
            //Если не переключилась на нужную кнопочку и она всё ещё нажата - игнорируем
            if (itemChecked == e.Source)
            {
                (e.Source as ToggleButton).IsChecked = true;
                // A click on the already pressed button unchecks it, so the code forces it back on
                // and stops here, which keeps one button checked.
                return;
            }

            //Отключим предыдущую нажатую кнопку, если она есть
            if (itemChecked != null)
                itemChecked.IsChecked = false;

            //Сохраняем нажатую кнопку
            itemChecked = (e.Source as ToggleButton);
            // Works from e.Source rather than sender, which is why PageNavigate builds
            // RoutedEventArgs with the button as the source.
            itemChecked.IsChecked = true;
        }

        public void PageNavigate(object destObj)
        {
            // The checks are separate ifs, not else-if, so an object matching more than one type
            // runs every matching branch. Null or an unlisted type changes nothing. Device objects
            // select a two-level path, server first and then device.
            if(destObj is DeviceVM)
            {
                ButtonTab_Click(ToggleButtonOborudovanie,
                        new RoutedEventArgs(null, ToggleButtonOborudovanie));

                var camera = destObj as DeviceVM;

                List<object> layerDest = new List<object>();
                layerDest.Add(camera.Server);
                layerDest.Add(camera);
                HelperFunc.SelectTreeViewItem(this.TreeServerList, layerDest);
            }
            if (destObj is DeviceBaseVM)
            {
                ButtonTab_Click(ToggleButtonOborudovanie,
                        new RoutedEventArgs(null, ToggleButtonOborudovanie));

                var camera = destObj as DeviceBaseVM;

                List<object> layerDest = new List<object>();
                layerDest.Add(camera.Server);
                layerDest.Add(camera);
                HelperFunc.SelectTreeViewItem(this.TreeServerList, layerDest);
            }
            if (destObj is ServerClientVM)
            {
                ButtonTab_Click(ToggleButtonOborudovanie,
                        new RoutedEventArgs(null, ToggleButtonOborudovanie));

                var server = destObj as ServerClientVM;

                List<object> layerDest = new List<object>();
                layerDest.Add(server);
                HelperFunc.SelectTreeViewItem(this.TreeServerList, layerDest);
            }
            if(destObj is GridTemplateVM)
            {
                ButtonTab_Click(ToggleButtonVideoSurveillance,
                        new RoutedEventArgs(null, ToggleButtonVideoSurveillance));
                this.videoSurveillanceConfigControl1.SelectedGridTemplate = destObj as GridTemplateVM;
            }
            if(destObj is MainViewModel)
            {
                ButtonTab_Click(ToggleButtonOborudovanie,
                        new RoutedEventArgs(null, ToggleButtonOborudovanie));

                var server = destObj as MainViewModel;

                List<object> layerDest = new List<object>();
                // Selects whatever GetServerBaseAdd returns as a top-level tree item.
                layerDest.Add(server.GetServerBaseAdd());
                HelperFunc.SelectTreeViewItem(this.TreeServerList, layerDest);
            }
            if (destObj is TreeViewItemVM)
            {
                ButtonTab_Click(ToggleButtoPlateRcognition,
                        new RoutedEventArgs(null, ToggleButtoPlateRcognition));
                plateReaderConfigControlControl1.PageNavigate(destObj);
            }
            
        }

        private void TreeServerList_Loaded(object sender, RoutedEventArgs e)
        {
            this.SelectTreeViewItemIfNotSelected();
        }

        private void HelpButton1_Click(object sender, RoutedEventArgs e)
        {
            ShowHttpHelpClass.ShowHome();
        }
    }
}
