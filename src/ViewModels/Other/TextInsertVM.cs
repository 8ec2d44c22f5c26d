namespace PrideTo.IPRecord.Main.ViewModels.Other
{
    /// <summary>
    /// Данные о возможных вставках для формата имени файлов видеозаписи.
    /// </summary>
    public class TextInsertVM : ViewModelBaseNoDisposable
    {
        /// <summary>
        /// Вставка подстановочных символов в текстовое поле.
        /// </summary>
        protected string _textInsert;

        /// <summary>
        /// Описание символов.
        /// </summary>
        protected string _textDescription;

        public TextInsertVM(string textinsert, string textdescription)
        {
            // The setter's change check runs here too, so a null argument raises no notification.
            this.TextInsert = textinsert;
            this.TextDescription = textdescription;
        }

        /// <summary>
        /// Вставка подстановочных символов в текстовое поле.
        /// </summary>
        public string TextInsert
        {
            get { return this._textInsert; }
            set
            {
                if (value == this._textInsert)
                {
                    return;
                }
                this._textInsert = value;
                this.OnPropertyChanged("TextInsert");
            }
        }

        /// <summary>
        /// Описание символов.
        /// </summary>
        public string TextDescription
        {
            get { return this._textDescription; }
            set
            {
                if (value == this._textDescription)
                {
                    return;
                }
                this._textDescription = value;
                this.OnPropertyChanged("TextDescription");
            }
        }
    }
}
