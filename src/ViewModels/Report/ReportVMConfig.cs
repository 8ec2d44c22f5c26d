/*
 * Holds report export settings as public fields with defaults. The output folder defaults to the
 * user's Personal folder, a default document name is set, and the current date and time are
 * appended to the file name. A table heading is inserted and the document is opened after export.
 * ColumnList starts empty.
 */
using System;
using System.Collections.Generic;

namespace PrideTo.IPRecord.Main.ViewModels.Report
{
  public class ReportVMConfig
  {
    public string ReportPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
    public bool IsRusChars = true;
    public bool IsUpperCase;
    public string DocumentName = "Отчет";
    public bool IsAddDateTimeNowToFileName = true;
    public bool IsInsertTableHeading = true;
    public bool IsOpenDocumentAfterExport = true;
    public bool IsExportOnlySelected;
    public List<ColumnIsEnabledNameModel> ColumnList = new List<ColumnIsEnabledNameModel>();

    public ReportVMConfig()
    {
    }
  }
}
