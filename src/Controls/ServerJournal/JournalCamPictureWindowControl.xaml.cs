/*
 * A WPF user control that shows a server journal event's picture in a zoom box and pages through a
 * list of events. The IntItemsList dependency property holds that list; when it is replaced, the
 * next button is shown only if the list has more than one SJET_CAM_PICTURE event. The next and
 * previous handlers find the current DataContext in the list, step the index, update the button
 * flags and assign the neighbouring item as the new DataContext. Each DataContext change then sets
 * the parent window's title and calls GetPicture on the event. Zoom box and paging errors are
 * traced as warnings, not rethrown.
 */
namespace PrideTo.IPRecord.Main.Controls.ServerJournal
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using PrideTo.IPRecord.IPRThrift;
    using PrideTo.IPRecord.Main.ViewModels.ServerJournal;
    using Xceed.Wpf.Toolkit.Core.Input;

    /// <summary>
    ///     Логика взаимодействия для JournalCamPictureWindowControl.xaml
    /// </summary>
    public partial class JournalCamPictureWindowControl
    {
        /// <summary>
        /// Gets the same value as IsShowNextButton each time the list is replaced: true only when
        /// the list has more than one camera-picture event.
        /// </summary>
        protected bool _isFewSJET_CAM_PICTURE;

        public JournalCamPictureWindowControl()
        {
            this.InitializeComponent();
        }

        public List<ServerJournalEventVM> IntItemsList
        {
            get
            {
                return (List<ServerJournalEventVM>)this.GetValue(IntItemsListProperty);
            }

            set
            {
                this.SetValue(IntItemsListProperty, value);
            }
        }

        /// <summary>
        /// The default is null. The change callback runs only when a different value is assigned,
        /// so adding items to the same list instance does not recount the events.
        /// </summary>
        public static readonly DependencyProperty IntItemsListProperty = DependencyProperty.Register(
            "IntItemsList",
            typeof(List<ServerJournalEventVM>),
            typeof(JournalCamPictureWindowControl),
            new FrameworkPropertyMetadata(null, OnIntItemsListChanged));


        /// <summary>
        /// Forwards the static dependency property callback to the virtual instance handler so
        /// subclasses can override the reaction.
        /// </summary>
        private static void OnIntItemsListChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((JournalCamPictureWindowControl)d).OnIntItemsListChanged(e);
        }


        protected virtual void OnIntItemsListChanged(DependencyPropertyChangedEventArgs e)
        {
            // Only camera-picture events are counted, but paging steps through every item. For
            // example, three events with two SJET_CAM_PICTURE give a count of 2, so the next
            // button shows; a null list gives false.
            this.IsShowNextButton = this._isFewSJET_CAM_PICTURE = this.IntItemsList != null && this.IntItemsList.Where(ev => ev.Type == IPRecordTypes.IPR_ServerJournalEventType.SJET_CAM_PICTURE).Count() > 1;
        }
        
        /// <summary>
        /// Defaults to false, so the previous button starts hidden. Only the click handlers change
        /// it.
        /// </summary>
        public static readonly DependencyProperty IsShowPrewButtonProperty = DependencyProperty.Register(
            "IsShowPrewButton",
            typeof(bool),
            typeof(JournalCamPictureWindowControl),
            new FrameworkPropertyMetadata(false));

        public bool IsShowPrewButton
        {
            get
            {
                return (bool)this.GetValue(IsShowPrewButtonProperty);
            }

            set
            {
                this.SetValue(IsShowPrewButtonProperty, value);
            }
        }

        public static readonly DependencyProperty IsShowNextButtonProperty = DependencyProperty.Register(
            "IsShowNextButton",
            typeof(bool),
            typeof(JournalCamPictureWindowControl),
            new FrameworkPropertyMetadata(false));

        public bool IsShowNextButton
        {
            get
            {
                return (bool)this.GetValue(IsShowNextButtonProperty);
            }

            set
            {
                this.SetValue(IsShowNextButtonProperty, value);
            }
        }

        #region eventHndler

        /// <summary>
        /// Fits the picture on load. Plain zoom and zoom-to-selection are blocked, while relative
        /// zoom and dragging need no modifier key.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                this.zoomBox1.FitToBounds();
                zoomBox1.ZoomModifiers.Clear();

                zoomBox1.ZoomModifiers.Add(KeyModifier.Blocked);

                zoomBox1.ZoomToSelectionModifiers.Clear();
                zoomBox1.ZoomToSelectionModifiers.Add(KeyModifier.Blocked);

                zoomBox1.RelativeZoomModifiers.Clear();
                zoomBox1.RelativeZoomModifiers.Add(KeyModifier.None);

                zoomBox1.DragModifiers.Clear();
                zoomBox1.DragModifiers.Add(KeyModifier.None);
            }
            catch (Exception ex)
            {
                Trace.TraceWarning(ex.Message);
            }
        }

        private void zoomBox1_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // At a scale of exactly 1, a double-click zooms to 2 around the clicked point; at
                // any other scale it fits back to the bounds.
                if (this.zoomBox1.Scale == 1d)
                {
                    this.zoomBox1.Zoom(2, e.GetPosition(this.zoomBox1));
                }
                else
                {
                    this.zoomBox1.FitToBounds();
                }
            }
            catch (Exception ex)
            {
                Trace.TraceWarning(ex.Message);
            }
        }


        private void ButtonNext_Click(object sender, RoutedEventArgs e)
        {
            if (this.IntItemsList == null)
            {
                return;
            }

            var currEvModel = this.DataContext as ServerJournalEventVM;

            try
            {
                // IndexOf gives -1 when the current DataContext is not in the list, so the index
                // becomes 0 and the first item is shown. The previous button is turned on before
                // the range checks run.
                var index = this.IntItemsList.IndexOf(currEvModel);
                index++;

                this.IsShowPrewButton = true;
                if (index < 0)
                {
                    return;
                }

                // Past the end, the DataContext stays unchanged. Example: with 3 items and the
                // current item at 1, the index becomes 2, which equals Count - 1, so the next
                // button hides and item 2 is shown.
                if (index >= this.IntItemsList.Count())
                {
                    return;
                }

                if (index == this.IntItemsList.Count() - 1)
                {
                    this.IsShowNextButton = false;
                }

                var newItem = this.IntItemsList.ElementAtOrDefault(index);
                this.DataContext = newItem;
            }
            catch (Exception ex)
            {
                Trace.TraceWarning(ex.Message);
            }
        }

        private void ButtonPrew_Click(object sender, RoutedEventArgs e)
        {
            if (this.IntItemsList == null)
            {
                return;
            }

            var currEvModel = this.DataContext as ServerJournalEventVM;
            try
            {
                // An item missing from the list gives -2, which returns without a change, although
                // the next button has already been turned on. Example: moving from index 1 to 0
                // hides the previous button and shows item 0.
                var index = this.IntItemsList.IndexOf(currEvModel);
                index--;

                this.IsShowNextButton = true;
                if (index < 0)
                {
                    return;
                }

                if (index == 0)
                {
                    this.IsShowPrewButton = false;
                }
                if (index >= this.IntItemsList.Count())
                {
                    return;
                }

                var newItem = this.IntItemsList.ElementAtOrDefault(index);
                this.DataContext = newItem;
            }
            catch (Exception ex)
            {
                Trace.TraceWarning(ex.Message);
            }
        }

        /// <summary>
        /// This runs both for the paging handlers' assignments and for any outside DataContext
        /// change. A DataContext that is not a ServerJournalEventVM is ignored.
        /// </summary>
        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var currEvModel = this.DataContext as ServerJournalEventVM;
            if (currEvModel == null)
            {
                return;
            }

            // The title is set only when this control is the direct content of a Window.
            var win = this.Parent as Window;
            if (win != null)
            {
                win.Title = currEvModel.Message;
            }

            currEvModel.GetPicture();
        }

        #endregion
    }
}
