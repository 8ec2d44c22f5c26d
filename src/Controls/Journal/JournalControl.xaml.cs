/*
 * Copies the journal records selected in listView1 to the clipboard as Unicode text, one record
 * per line, when the copy command runs; the command is always allowed to execute.
 */
using PrideTo.IPRecord.Main.ViewModels;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PrideTo.IPRecord.Main.Controls.Journal
{
  /// <summary>
  /// Interaction logic for JournalControl.xaml
  /// </summary>
  public partial class JournalControl : UserControl
  {
    public JournalControl()
    {
      InitializeComponent();
    }

    void CtrlCCopyCmdExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      StringBuilder sbuilder = new StringBuilder();

      foreach (JournalRecord record in listView1.SelectedItems)
      {
        sbuilder.Append(record.ToText());
        // Each record's text gets its own line break, so three selected records give three lines
        // and an empty selection copies an empty string.
        sbuilder.AppendLine();
      }

      Clipboard.SetData(DataFormats.UnicodeText, sbuilder.ToString());
    }

    void CtrlCCopyCmdCanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = true;
    }
  }
}
