/*
 * Holds the XML-serialized shape of the export settings: the last export path and the exported
 * files. Its public fields and parameterless constructor let XmlSerializer write and read it.
 */
using PrideTo.IPRecord.Main.Helpers;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Xml.Serialization;

namespace PrideTo.IPRecord.Main.ViewModels
{
    public class MainExportConfig
    {
        public string LastExportPath;
        public List<ExportFileInfo> ExportedVideoList;
        public MainExportConfig()
        {
                
        }
    }
}
