/*
 * Code-behind for the device-add page: it shows fixed and protocol-specific help text, and
 * forwards user input to the DeviceBaseVM held in DataContext. Pressing Enter in the search box
 * starts an asynchronous add. The protocol combo box chooses which help text fills onvifHelpText1.
 * The "for add" checkbox pushes its state to the server view model's found-device list. The file
 * button copies a chosen path into fileTextBox1. Every handler that uses DataContext first checks
 * its type and does nothing if it is not a DeviceBaseVM.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PrideTo.IPRecord.IPRThrift;
using PrideTo.IPRecord.IPRThrift.IPRecordTypes;
using PrideTo.IPRecord.Main.ViewModels;

namespace PrideTo.IPRecord.Main.Controls.PageControls
{
    /// <summary>
    /// Interaction logic for DeviceAddControl.xaml
    /// </summary>
    public partial class DeviceAddControl : UserControl
    {
        public DeviceAddControl()
        {
            InitializeComponent();

            // This general RTSP help is set once at construction and does not change with the
            // protocol selection, unlike onvifHelpText1 below.
            autoHelpText1.Text = @"Для успешного подключения камеры необходимо определить её RTSP ссылку:
1. Если камера поддерживает протокол ONVIF, сервер сам попытается получить RTSP ссылку у найденной камеры.
2. Если камера поддерживает ONVIF, но RTSP ссылка не определилась, возможно необходимо ввести корректные логин и пароль.
3. Если камера не поддерживает ONVIF или RTSP ссылка не определилась необходимо ввести ее в поле ""RTSP ссылка"".
Узнать RTSP ссылку можно либо в документации к камере, либо обратившись к производителю, либо найти в интернете.
RTSP ссылка вводится в виде rtsp://Логин:Пароль@IPАдрес:Порт/Путь_к_потоку.";
        }

        /// <summary>
        /// Only Return reacts; other keys pass through untouched, and with any other DataContext
        /// type the key press is ignored.
        /// </summary>
        private void Search_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return && DataContext is DeviceBaseVM)
            {
                (DataContext as DeviceBaseVM).AsyncAddDevice();
            }
        }

        private void comboBoxProtocol1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedItem can be null, for example before a selection is made or after the items
            // are cleared; the early return keeps the casts below from failing on null.
            if (comboBoxProtocol1.SelectedItem == null)
            {
                return;
            }

            // Each cast assumes the combo box items are IPR_ProtocolType values. The three checks
            // are independent, so any protocol other than ONVIF, RTSP or FILE leaves the previous
            // help text showing.
            if ((IPR_ProtocolType) comboBoxProtocol1.SelectedItem == IPR_ProtocolType.PT_ONVIF)
            {
                onvifHelpText1.Text = @"Для подключения камеры необходимо:
Либо ввести IP адрес камеры (например 192.168.1.10).
При этом, если камера поддерживает ONVIF, сервер сам попытается получить все необходимые данные.
Либо сразу ввести ONVIF ссылку для данной модели (можно узнать в документации к камере).
(например http://192.168.1.10:8899/onvif/device_service)
Если для подключения к камере по ONVIF требуется логин и пароль, то необходимо ввести их нажав ""Дополнительно"".
Так же можно задать RTSP ссылку вручную нажав ""Дополнительно"" в виде rtsp://Логин:Пароль@IPАдрес:Порт/Путь_к_потоку.";
            }

            if ((IPR_ProtocolType) comboBoxProtocol1.SelectedItem == IPR_ProtocolType.PT_RTSP)
            {
                onvifHelpText1.Text = @"Для подключения камеры необходимо:
1. Ввести RTSP ссылку для данной модели (например rtsp://192.168.1.250:554/h264).
Узнать ссылку можно либо в документации к камере, либо обратившись к производителю, либо найти в интернете.
2. Если для подключения к камере по RTSP требуется логин и пароль, 
то необходимо добавить их к RTSP ссылке в виде rtsp://Логин:Пароль@IPАдрес:Порт/Путь_к_потоку.";
            }

            if ((IPR_ProtocolType) comboBoxProtocol1.SelectedItem == IPR_ProtocolType.PT_FILE)
            {
                onvifHelpText1.Text = @"Может использоваться для тестирования системы при отсутствии камеры.
Для трансляции из видео файла необходимо задать полный путь к файлу расположенному на сервере.
Например C:\Video\test.avi
Так же в качестве источника можно использовать серию картинок (при этом в пути должны использоваться только латинские буквы!).
Например для серии картинок C:\Test\img_%02d.jpg (изображения соответственно должны быть вида img_01.jpg, img_02.jpg и т.д)
или для одной картинки C:\Test\img_01.jpg";
            }
        }

        /// <summary>
        /// Applies the checkbox state to every entry of the server's found-device list through
        /// FindedDeviceListIsForAddCheckUncheck.
        /// </summary>
        private void CheckBox_IsForAdd_Checked(object sender, RoutedEventArgs e)
        {
            if (!(DataContext is DeviceBaseVM))
            {
                return;
            }
            var cb = sender as CheckBox;

            // An indeterminate checkbox has IsChecked null, so it is passed on as false, the same
            // as unchecked.
            var isChecked = false;
            if (cb.IsChecked.HasValue)
            {
                isChecked = cb.IsChecked.Value;
            }

            (DataContext as DeviceBaseVM).Server.FindedDeviceListIsForAddCheckUncheck(isChecked);
        }

        private void ButtonOpenFile_Click(object sender, RoutedEventArgs e)
        {
            // WPF's OpenFileDialog is created here with no filter set, so any file type can be
            // picked.
            var dlg = new Microsoft.Win32.OpenFileDialog();

            var result = dlg.ShowDialog();

            // ShowDialog returns a nullable bool, and only an explicit true copies the path.
            // Cancel or null leaves the text box unchanged. The path goes into Text directly, so
            // any binding on the box carries it to the view model.
            if (result == true)
            {
                fileTextBox1.Text = dlg.FileName;
            }
        }
    }
}
