using System;

namespace PrideTo.IPRecord.Main.ViewModels
{
    /// <summary>
    /// Один из основных сервис файлов настроек программмы 
    /// </summary>
    public class GeneralConfig
    {
        /// <summary>
        /// Выбранный шаблон отображения на основном окне.
        /// </summary>
        public Guid SelectedGridTemplateID;
        public bool IsEnabled;
        public bool IsFullScreen;
        /// <summary>Высота тайлов</summary>
        public string LastPlateRowHeight;
    }
}
