/*
 * Plate reader alert settings: a list of per-type entries, each pairing a type ID with window,
 * sound and execute alert options, plus a flag forcing window alerts.
 */
using System.Collections.Generic;

namespace PrideTo.IPRecord.Main.ViewModels.PlateReader
{
    public class AccessListTypeAlertConfig
    {
        public string TypeID;
        public bool IsShowWindowAlert;

        public bool IsSoundAlert;
        public string SoundFile;

        public bool IsExecuteAlert;
        public string ExecuteFile;

    }
    public class PlateReaderConfig
    {
        public bool IsForceShowWindowAlert = false;
        public List<AccessListTypeAlertConfig> AlertConfigList;

        public PlateReaderConfig()
        {
            // Starts empty, so callers can add entries without a null check.
            AlertConfigList = new List<AccessListTypeAlertConfig>();
        }
    }
}
