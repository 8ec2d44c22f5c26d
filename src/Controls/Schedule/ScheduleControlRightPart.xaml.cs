/*
 * Lets the user paint a weekly grid of record states with the mouse. Three toggle buttons act as a
 * radio group that picks NO, MDET or ALWAYS into selectedRecordState. Left-click or left-drag over
 * hour cells sets them to that state, and right-click or right-drag sets them to NO.
 * Double-clicking a button writes its state into every cell of the week. recordStateChecked tracks
 * which button is checked so that exactly one stays on.
 */
using PrideTo.IPRecord.IPRThrift.IPRecordTypes;
using PrideTo.IPRecord.Main.Helpers.DragAndDrop;
using PrideTo.IPRecord.Main.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;


namespace PrideTo.IPRecord.Main.Controls.Schedule
{
  /// <summary>
  /// Interaction logic for ScheduleControlRightPart.xaml
  /// </summary>
  public partial class ScheduleControlRightPart : UserControl
  {

    ToggleButton recordStateChecked;

    IPR_RecordState selectedRecordState;

    public ScheduleControlRightPart()
    {
      InitializeComponent();

      // ALWAYS starts checked so that the checked button and selectedRecordState agree before any
      // click.
      RecordStateButtonAlways.IsChecked = true;

      recordStateChecked = RecordStateButtonAlways;
      selectedRecordState = IPR_RecordState.IPR_RECORD_STATE_ALWAYS;
    }

     /// <summary>
     /// A click on the already checked button would toggle it off, so it is forced back on.
     /// Otherwise the previous button is unchecked and the clicked one checked.
     /// </summary>
     void CheckUncheckRecordState(object sender, RoutedEventArgs e)
    {
      if (Equals(recordStateChecked, e.Source))
      {
        if (e.Source is ToggleButton)
        {
          (e.Source as ToggleButton).IsChecked = true;
        }
        return;
      }
      if (recordStateChecked != null)
      {
        recordStateChecked.IsChecked = false;
      }      
      recordStateChecked = e.Source as ToggleButton;
      if (recordStateChecked != null)
      {
        recordStateChecked.IsChecked = true;
      }
    }
    
    private void RecordStateButton_Click(object sender, RoutedEventArgs e)
    {
      CheckUncheckRecordState(sender, e);

      // If the sender is none of the three buttons, the previous selection is kept.
      if (sender == RecordStateButtonNo)
      {
        selectedRecordState = IPR_RecordState.IPR_RECORD_STATE_NO;
      }
      else if (sender == RecordStateButtonMDetector)
      {
        selectedRecordState = IPR_RecordState.IPR_RECORD_STATE_MDET;
      }
      else if (sender == RecordStateButtonAlways)
      {
        selectedRecordState = IPR_RecordState.IPR_RECORD_STATE_ALWAYS;
      }
    }

    private void RecordStateButton_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
      // NO is the fallback when the sender matches none of the buttons.
      IPR_RecordState recst = IPR_RecordState.IPR_RECORD_STATE_NO;
      if (sender == RecordStateButtonNo)
      {
        recst = IPR_RecordState.IPR_RECORD_STATE_NO;
      }
      else if (sender == RecordStateButtonMDetector)
      {
        recst = IPR_RecordState.IPR_RECORD_STATE_MDET;
      }
      else if (sender == RecordStateButtonAlways)
      {
        recst = IPR_RecordState.IPR_RECORD_STATE_ALWAYS;
      }

      (sheduleItemsControl.DataContext as ScheduleVM).Week.Items.ForEach(day => 
      {
        day.Day.ForEach(hour =>
        {
          hour.Hour.ForEach(st =>
          {
            st.State = recst;
          });
        });
      });
    }

    private void sheduleItemsControlHour_PreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
      var rstate = selectedRecordState;

      // The left button keeps the selected state, the right button erases to NO, and with neither
      // pressed nothing changes.
      if (e.LeftButton == MouseButtonState.Pressed)
      {
      }
      else if (e.RightButton == MouseButtonState.Pressed)
      {
        rstate = IPR_RecordState.IPR_RECORD_STATE_NO;
      }
      else
      {
        return;
      }

      var ic = (ItemsControl)sender;
      var p = e.GetPosition(ic);
      // Resolves the data item under the pointer. Only IPR_RecordStateVM cells are updated, so a
      // press on anything else is ignored.
      var o = Helper.GetDataObjectFromItemsControl(ic, p);
      if (o is IPR_RecordStateVM)
      {
        (o as IPR_RecordStateVM).State = rstate;
      }
    }

    /// <summary>
    /// Repeats the press logic on every move while a button is held, so a drag paints each cell it
    /// passes over.
    /// </summary>
    private void sheduleItemsControlHour_PreviewMouseMove(object sender, MouseEventArgs e)
    {
      var rstate = selectedRecordState;

      if (e.LeftButton == MouseButtonState.Pressed)
      {
      }
      else if (e.RightButton == MouseButtonState.Pressed)
      {
        rstate = IPR_RecordState.IPR_RECORD_STATE_NO;
      }
      else
      {
        return;
      }

      var ic = (ItemsControl)sender;
      var p = e.GetPosition(ic);
      var o = Helper.GetDataObjectFromItemsControl(ic, p);
      if (o is IPR_RecordStateVM)
      {
        (o as IPR_RecordStateVM).State = rstate;
      }
    }

  }
}
