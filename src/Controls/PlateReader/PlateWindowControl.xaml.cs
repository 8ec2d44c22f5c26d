/*
 * Shows one recognized plate: its camera picture in a zoom box, extra pictures as selectable radio
 * buttons, and buttons to allow or deny passage. The DataContext is expected to be a PlateItemVM.
 * Each change of it reloads the picture and resets any countdown. Depending on the plate's
 * permission, it then starts a once-per-second countdown or asks the server's Main object to check
 * closing the alert window. The previous and next buttons step through IntPlateList and set the
 * chosen item on this control, or on ParentPlateReportWindowControl when one is given. Starting a
 * countdown and clicking a permission button both disable the three permission buttons; only the
 * 500 ms delay timer and a later DataContext change enable them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Diagnostics;


using PrideTo.IPRecord.IPRThrift;
using PrideTo.IPRecord.Main.ViewModels.PlateReader;


namespace PrideTo.IPRecord.Main.Controls.PlateReader {
    /// <summary>
    /// Логика взаимодействия для PlateWindowControl.xaml
    /// </summary>
    public partial class PlateWindowControl : UserControl {
        #region Так как мы будет биндиться на элементы в окне, то в ветке делегата событий надо не сам окно указывать, а родительский элемент типа Window!
        /// <summary>
        /// When this is set, the previous and next buttons look up and replace the DataContext of
        /// this report control instead of this control's own. The change callback forwards to a
        /// virtual hook that does nothing here.
        /// </summary>
        public static readonly DependencyProperty ParentPlateReportWindowControlProperty =
            System.Windows.DependencyProperty.Register("ParentPlateReportWindowControl",
                typeof(PlateReportWindowControl), typeof(PlateWindowControl),
                new FrameworkPropertyMetadata((PlateReportWindowControl)null,
                    new PropertyChangedCallback(OnParentPlateReportWindowControlChanged)));
        public PlateReportWindowControl ParentPlateReportWindowControl {
            get {
                return (PlateReportWindowControl)GetValue(ParentPlateReportWindowControlProperty);
            }
            set {
                SetValue(ParentPlateReportWindowControlProperty, value);
            }
        }
        private static void OnParentPlateReportWindowControlChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e) {
            ((PlateWindowControl)d).OnParentPlateReportWindowControlChanged(e);

        }
        protected virtual void OnParentPlateReportWindowControlChanged(DependencyPropertyChangedEventArgs e) {
        }
        #endregion

        #region
        /// <summary>
        /// The items control whose Items the previous and next buttons step through; while it is
        /// null, both buttons do nothing.
        /// </summary>
        public static readonly DependencyProperty IntPlateListProperty =
            System.Windows.DependencyProperty.Register("IntPlateList",
                typeof(System.Windows.Controls.ItemsControl), typeof(PlateWindowControl),
                new FrameworkPropertyMetadata((System.Windows.Controls.ItemsControl)null,
                    new PropertyChangedCallback(OnIntPlateListChanged)));
        public System.Windows.Controls.ItemsControl IntPlateList {
            get {
                return (System.Windows.Controls.ItemsControl)GetValue(IntPlateListProperty);
            }
            set {
                SetValue(IntPlateListProperty, value);
            }
        }
        private static void OnIntPlateListChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e) {
            ((PlateWindowControl)d).OnIntPlateListChanged(e);

        }
        protected virtual void OnIntPlateListChanged(DependencyPropertyChangedEventArgs e) {
        }
        #endregion

        #region
        public static readonly DependencyProperty IsShowPrewNextButtonProperty =
            System.Windows.DependencyProperty.Register("IsShowPrewNextButton",
                typeof(bool), typeof(PlateWindowControl),
                new FrameworkPropertyMetadata(true));
        public bool IsShowPrewNextButton {
            get { return (bool)GetValue(IsShowPrewNextButtonProperty); }
            set { SetValue(IsShowPrewNextButtonProperty, value); }
        }
        #endregion

        #region
        /// <summary>
        /// Defaults to false. When it is true, each DataContext change also refreshes the plate's
        /// linked gate list and retitles the parent, if the parent is a Window.
        /// </summary>
        public static readonly DependencyProperty IsShowPermissionButtonProperty =
            System.Windows.DependencyProperty.Register("IsShowPermissionButton",
                typeof(bool), typeof(PlateWindowControl),
                new FrameworkPropertyMetadata(false));
        public bool IsShowPermissionButton {
            get { return (bool)GetValue(IsShowPermissionButtonProperty); }
            set { SetValue(IsShowPermissionButtonProperty, value); }
        }
        #endregion

        #region
        /// <summary>
        /// Seconds left in the auto-permission countdown. The one-second timer decrements it and
        /// acts only when it equals exactly 0.
        /// </summary>
        public static readonly DependencyProperty CurrentAutoPermissionTimeoutCountProperty =
            System.Windows.DependencyProperty.Register("CurrentAutoPermissionTimeoutCount",
                typeof(int), typeof(PlateWindowControl),
                new FrameworkPropertyMetadata(0));
        public int CurrentAutoPermissionTimeoutCount {
            get { return (int)GetValue(CurrentAutoPermissionTimeoutCountProperty); }
            set { SetValue(CurrentAutoPermissionTimeoutCountProperty, value); }
        }
        #endregion

        #region
        /// <summary>
        /// Set true when a countdown starts, and false when the count reaches zero, on stop and on
        /// cancel.
        /// </summary>
        public static readonly DependencyProperty IsShowAutoPermissionTimeoutProperty =
            System.Windows.DependencyProperty.Register("IsShowAutoPermissionTimeout",
                typeof(bool), typeof(PlateWindowControl),
                new FrameworkPropertyMetadata(false));
        public bool IsShowAutoPermissionTimeout {
            get { return (bool)GetValue(IsShowAutoPermissionTimeoutProperty); }
            set { SetValue(IsShowAutoPermissionTimeoutProperty, value); }
        }
        #endregion



        /// <summary>
        /// Таймер задержки перед тем, как опять включить действия с кнопками
        /// </summary>
        private System.Windows.Threading.DispatcherTimer _disablePermissionButtonOnShowTimer;
        /// <summary>
        /// Таймер обратного отсчета
        /// </summary>
        protected readonly System.Windows.Threading.DispatcherTimer _autoPermissionTimeoutTimer =
            new System.Windows.Threading.DispatcherTimer();


        public PlateWindowControl() {
            InitializeComponent();

            // The permission buttons start disabled; the one-shot delay timer started below
            // enables them after 500 ms.
            buttonPermissionALLOW1.IsEnabled = false;
            buttonPermissionALLOWandGate1.IsEnabled = false;
            buttonPermissionDENY1.IsEnabled = false;

            _disablePermissionButtonOnShowTimer = new System.Windows.Threading.DispatcherTimer();
            _disablePermissionButtonOnShowTimer.Interval = TimeSpan.FromMilliseconds(500);
            _disablePermissionButtonOnShowTimer.Tick +=
                new EventHandler(disablePermissionButtonOnShowTimer_Tick);
            _disablePermissionButtonOnShowTimer.Start();


            // The countdown timer is only configured here. It starts in
            // StartAutoPermissionTimeoutTimer and ticks once a second.
            _autoPermissionTimeoutTimer.Interval = TimeSpan.FromMilliseconds(1000);
            _autoPermissionTimeoutTimer.Tick +=
                new EventHandler(autoPermissionTimeoutTimer_Tick);

        }


        #region Отдельно выключать кнопки разрешения

        private void disablePermissionButtonOnShowTimer_Tick(Object sender, EventArgs e) {
            // Stopping first makes this a one-shot delay. Its IsEnabled flag is what DataContext
            // changes check to tell whether the delay is over.
            _disablePermissionButtonOnShowTimer.Stop();
            buttonPermissionALLOW1.IsEnabled = true;
            buttonPermissionALLOWandGate1.IsEnabled = true;
            buttonPermissionDENY1.IsEnabled = true;
        }

        #endregion



        #region Worker Methods

        /// <summary>
        /// Обработчик события таймера
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void autoPermissionTimeoutTimer_Tick(Object sender, EventArgs e) {
            // Example: started with 5, the fifth tick brings the count to 0 and ends the
            // countdown. With a start value of 0 or below, the count goes negative and never
            // equals 0, so only stop or cancel halts the timer.
            CurrentAutoPermissionTimeoutCount--;
            // On zero, the panel is hidden, the timer is stopped, and the server's Main object is
            // asked to check closing the alert window for this plate. Each ?. step skips the call
            // when the view model, camera plate or server is missing.
            if (CurrentAutoPermissionTimeoutCount == 0) {
                //автоматически скрываем окно
                IsShowAutoPermissionTimeout = false;
                //Выключаем таймер
                _autoPermissionTimeoutTimer.Stop();

                (DataContext as PlateItemVM)?.CameraPlate?.Server?.Main.CheckCloseAlertWindow((DataContext as PlateItemVM), false);
            }
        }

        public void StartAutoPermissionTimeoutTimer(int value) {
            // A running countdown is left alone, so a second call neither resets the count nor
            // changes its value. The DataContext handler stops the timer first so that its start
            // takes effect.
            if (_autoPermissionTimeoutTimer.IsEnabled) {
                //таймер уже включен
                return;
            }
            CurrentAutoPermissionTimeoutCount = value;
            _autoPermissionTimeoutTimer.Start();

            IsShowAutoPermissionTimeout = true;

            // The buttons stay disabled for the rest of the countdown; stopping or cancelling does
            // not enable them again.
            buttonPermissionALLOW1.IsEnabled = false;
            buttonPermissionALLOWandGate1.IsEnabled = false;
            buttonPermissionDENY1.IsEnabled = false;

        }



        public void StopAutoPermissionTimeoutTimer() {

            // Unlike the start method, this leaves the count and the permission buttons as they
            // are.
            _autoPermissionTimeoutTimer.Stop();
            //Скрываем окно
            IsShowAutoPermissionTimeout = false;
        }

        /// <summary>
        /// Обработчик кнопки отмены принудительного скрытия окна
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonCancelAutoPermissionTimeoutTimerWait_Click(object sender,
            RoutedEventArgs e) {
            // Same effect as StopAutoPermissionTimeoutTimer: the countdown halts without calling
            // CheckCloseAlertWindow, so the window stays open.
            _autoPermissionTimeoutTimer.Stop();
            IsShowAutoPermissionTimeout = false;
        }

        #endregion

        //Обработчик события, обрабатывающий нажатие клавиши на клавиатуре
        private void TextBoxPlate_PreviewTextInput(object sender, TextCompositionEventArgs e) {
            // Typed text that PlateTransliteration rejects is marked handled, so it never reaches
            // the text box.
            if (!Helpers.PlateTransliteration.IsCorrectPlate(e.Text)) {
                e.Handled = true;

            }
        }
        // При нажатии пробела отменяем действие кнопки
        private void TextBoxPlate_PreviewKeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Space) {
                // Marking Space handled at key down keeps it out of the box apart from the text
                // filter above.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Событие загрузки = Вывод картинки
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e) {
            try {
                // Ctrl is required for zoom and zoom-to-selection, while relative zoom and
                // dragging need no modifier.
                zoomBox1.FitToBounds();
                zoomBox1.ZoomModifiers.Clear();
                zoomBox1.ZoomModifiers.Add(Xceed.Wpf.Toolkit.Core.Input.KeyModifier.Ctrl);

                zoomBox1.ZoomToSelectionModifiers.Clear();
                zoomBox1.ZoomToSelectionModifiers.Add(Xceed.Wpf.Toolkit.Core.Input.KeyModifier.Ctrl);

                zoomBox1.RelativeZoomModifiers.Clear();
                zoomBox1.RelativeZoomModifiers.Add(Xceed.Wpf.Toolkit.Core.Input.KeyModifier.None);

                zoomBox1.DragModifiers.Clear();
                zoomBox1.DragModifiers.Add(Xceed.Wpf.Toolkit.Core.Input.KeyModifier.None);

                // Loading draws the picture the same way a DataContext change does. Any exception
                // from zoom setup or drawing is traced and ignored.
                UpdateMainImage();

            } catch (Exception ex) {
                Trace.TraceWarning(ex.Message);
            }
        }

        //Выводим картинку
        private void UpdateMainImage() {
            //Если объект не типа PlateItemVM, то выходим из выполнения
            if (!(DataContext is PlateItemVM data)) {
                // The method returns quietly unless the context is a PlateItemVM whose
                // PlatePictureWeak target is a CamPictureVM with image bytes. In each early
                // return, the image and thumbnails already on screen stay.
                return;
            }
            //Если объект PlatePictureWeak не типа CamPictureVM, то выходим из выполнения
            if (!(data.PlatePictureWeak.Target is CamPictureVM source)) {
                return;
            }
            if (source.Image == null) {
                return;
            }
            //Настройка MainImage
            BitmapImage bi = new BitmapImage();
            bi.BeginInit();
            // The main image is replaced before the thumbnail list is touched, so a picture
            // without ExtraImages still shows, next to an emptied thumbnail list.
            bi.StreamSource = new MemoryStream(source.Image);
            bi.EndInit();
            MainImage.Source = bi;

            //Настройка Titles
            Titles.Children.Clear();
            // Titles was already cleared, so a picture with no extra images ends with no radio
            // buttons.
            if (source.ExtraImages == null) {
                return;
            }
            //получаем доступ к RadioButtonStyle
            Style button_style = Resources["RadioButtonPlateTemplate"] as Style;
            //Перебираем все элементы ExtraImages, заносим в Titles
            foreach (KeyValuePair<string, byte[]> kvp in source.ExtraImages) {
                // Each extra picture is decoded once, up front. Its radio button carries the
                // key/value pair as DataContext for the template style and swaps that bitmap into
                // MainImage when checked.
                BitmapImage bi1 = new BitmapImage();
                bi1.BeginInit();
                bi1.StreamSource = new MemoryStream(kvp.Value);
                bi1.EndInit();

                //вставляем элемент в Titles
                RadioButton rb = new RadioButton() {
                    DataContext = kvp,
                    Style = button_style
                };
                rb.Checked += (sender, e) => {
                    MainImage.Source = bi1;
                };
                Titles.Children.Add(rb);
                // Checking the entry keyed "first" after adding it fires Checked, which shows that
                // bitmap in place of the main picture. Radio buttons in the same panel form one
                // group, so only one stays checked.
                if (kvp.Key == "first") {
                    rb.IsChecked = true;
                }

            }
        }

        /// <summary>
        /// Нажали Предыдущий - Prev_Click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonPrew_Click(object sender, RoutedEventArgs e) {
            // This handler moves one index up the list. Example: with 3 items and the current at
            // index 1, item 2 is shown; at index 2 nothing happens. A current item not in the list
            // gives -1, which becomes 0, so the first item is shown.
            if (IntPlateList == null) {
                return;
            }
            try {
                if (ParentPlateReportWindowControl == null) {
                    int id = IntPlateList.Items.IndexOf(DataContext);
                    id++;
                    if (id < 0) {
                        return;
                    }
                    if (id >= IntPlateList.Items.Count) {
                        return;
                    }
                    object item = IntPlateList.Items.GetItemAt(id);
                    DataContext = item;
                    UpdateMainImage();
                } else {
                    // With a parent report control, the position is read from and written to that
                    // control's DataContext. UpdateMainImage still reads this control's own
                    // DataContext.
                    int id = IntPlateList.Items.IndexOf(ParentPlateReportWindowControl.DataContext);
                    id++;
                    if (id < 0) {
                        return;
                    }
                    if (id >= IntPlateList.Items.Count) {
                        return;
                    }
                    object item = IntPlateList.Items.GetItemAt(id);
                    ParentPlateReportWindowControl.DataContext = item;
                    UpdateMainImage();
                }

            } catch (Exception ex) {
                Trace.TraceWarning(ex.Message);
            }
        }
        /// <summary>
        /// Нажали Следующий - Next_Click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonNext_Click(object sender, RoutedEventArgs e) {
            // This handler moves one index down the list. Example: current at index 0 gives -1 and
            // nothing happens. A current item not in the list gives -2, which is also ignored.
            if (IntPlateList == null) {
                return;
            }
            try {
                if (ParentPlateReportWindowControl == null) {
                    int id = IntPlateList.Items.IndexOf(DataContext);
                    id--;
                    if (id < 0) {
                        return;
                    }
                    if (id >= IntPlateList.Items.Count) {
                        return;
                    }
                    object item = IntPlateList.Items.GetItemAt(id);
                    DataContext = item;
                    UpdateMainImage();
                } else {
                    int id = IntPlateList.Items.IndexOf(ParentPlateReportWindowControl.DataContext);
                    id--;
                    if (id < 0) {
                        return;
                    }
                    if (id >= IntPlateList.Items.Count) {
                        return;
                    }
                    object item = IntPlateList.Items.GetItemAt(id);
                    ParentPlateReportWindowControl.DataContext = item;
                    UpdateMainImage();
                }

            } catch (Exception ex) {
                Trace.TraceWarning(ex.Message);
            }

        }

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e) {
            try {
                // Runs on every DataContext change, including those made by the navigation
                // buttons. A context that is not a PlateItemVM leaves everything as it was.
                PlateItemVM data = DataContext as PlateItemVM;
                if (data == null) {
                    return;
                }
                // While the initial 500 ms delay is still running, the buttons stay disabled until
                // its tick enables them.
                if (!_disablePermissionButtonOnShowTimer.IsEnabled) {
                    //таймер уже выключен, можно обновлять кнопки разрешения
                    buttonPermissionALLOW1.IsEnabled = true;
                    buttonPermissionALLOWandGate1.IsEnabled = true;
                    buttonPermissionDENY1.IsEnabled = true;
                }
                if (IsShowPermissionButton) {
                    //выводим окно для подтверждения разрешения
                    data.UpdateLinkedTriggerGateList();
                    //окно это независимое от родительского окна!
                    if (Parent is Window) {
                        (Parent as Window).Title = data.CameraPlate?.DeviceDisplayName + " - Выберите разрешить или запретить проезд";
                    }
                }
                // GetPlatePicture is called on the view model first, and UpdateMainImage then
                // reads the picture through data.PlatePictureWeak.
                data.GetPlatePicture();
                UpdateMainImage();

                // OldValue is null only for the first context, so the zoom is refit when switching
                // plates; the first fit happens in Loaded. The countdown is then stopped, so every
                // plate starts without one.
                if (e.OldValue != null) {
                    zoomBox1.FitToBounds();
                }
                //выключить счетчик
                StopAutoPermissionTimeoutTimer();
                //если действие уже было выполнено, включить счетчик
                if (data.Permission == IPRecordTypes.IPR_PlatePermission.IPR_Plate_Permission_DenyN ||
                    data.Permission == IPRecordTypes.IPR_PlatePermission.IPR_Plate_Permission_DenyG) {
                    //данные с сервера уже были получены
                    if (data.CameraPlate?.Server != null) {
                        // A deny permission (DenyN or DenyG) starts a fresh countdown of the
                        // server's ShowAlertWindowAutoPermissionTimeout ticks, one per second.
                        // When the count reaches zero, the tick asks to close the window. Without
                        // a server, no countdown starts.
                        StartAutoPermissionTimeoutTimer(
                            data.CameraPlate.Server.Main.ShowAlertWindowAutoPermissionTimeout);
                    }
                } else {
                    // An allow permission (AllowG or AllowN) asks at once to check closing the
                    // alert window. Any other permission value leaves the window waiting for a
                    // button.
                    if (data.Permission == IPRecordTypes.IPR_PlatePermission.IPR_Plate_Permission_AllowG ||
                        data.Permission == IPRecordTypes.IPR_PlatePermission.IPR_Plate_Permission_AllowN) {
                        //данные с сервера уже были получены
                        data.CameraPlate?.Server?.Main.CheckCloseAlertWindow(data, false);
                    }
                }
            } catch (Exception ex) {
                Trace.TraceWarning(ex.Message);
            }
        }

        /// <summary>
        /// Двойной щелчок мыши: увеличение картинки или возврат к исходному размеру
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void zoomBox1_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
            try {

                // The scale is compared exactly with 1.0. Only an unzoomed picture is doubled
                // around the click point; any other scale, including a fitted one that is not 1,
                // is fitted back to bounds.
                if (zoomBox1.Scale == 1.0) {
                    zoomBox1.Zoom(2d, e.GetPosition(zoomBox1));
                } else {
                    zoomBox1.FitToBounds();
                }

            } catch (Exception ex) {
                Trace.TraceWarning(ex.Message);
            }
        }

        #region МЕТОДЫ, переделанные под события

        /// <summary>
        /// Нажали кнопку разрешения
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonPermission_Click(object sender, RoutedEventArgs e) {
            // Clicking any permission button disables all three until the next DataContext change
            // enables them again; this handler records no permission itself.
            buttonPermissionALLOW1.IsEnabled = false;
            buttonPermissionALLOWandGate1.IsEnabled = false;
            buttonPermissionDENY1.IsEnabled = false;
        }

        //Пропустить
        private void ButtonNextPlateOnWindow_Click(object sender, RoutedEventArgs e) {
            (this.DataContext as PlateItemVM)?.CameraPlate?.Server?.Main.CheckCloseAlertWindow((this.DataContext as PlateItemVM), false);
        }

        /// <summary>
        /// Событие выбора объекта с картинкой в RadioButton
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RB_Checked(object sender, RoutedEventArgs e) {
            // Shows the thumbnail's own image by finding MiniImage inside the button template's
            // bullet_decorator. If either part is missing from the template, MainImage is left
            // unchanged.
            RadioButton elem = sender as RadioButton;

            System.Windows.Controls.Primitives.BulletDecorator bdr = (System.Windows.Controls.Primitives.BulletDecorator)elem.Template.FindName("bullet_decorator",
                elem);
            if (bdr == null) {
                return;
            }
            var mi = bdr.FindName("MiniImage") as System.Windows.Controls.Image;
            if (mi == null) {
                return;
            }
            MainImage.Source = mi.Source;
        }

        #endregion
    }
}
