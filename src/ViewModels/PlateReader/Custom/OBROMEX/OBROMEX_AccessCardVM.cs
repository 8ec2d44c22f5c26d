using System;
using System.Globalization;
using System.Text;
using System.Windows.Media;
using PrideTo.IPRecord.IPRThrift.IPRecordTypes;

namespace PrideTo.IPRecord.Main.ViewModels.PlateReader.Custom.OBROMEX
{
    /// <summary>
    /// Класс-модель инкапсулирует в себе логику доступа по карточке доступа.
    /// </summary>
    public class OBROMEX_AccessCardVM : ViewModelBaseNoDisposable
    {
        /// <summary>
        /// Родительская модель.
        /// </summary>
        protected PlateItemVM _parent;

        /// <summary>
        /// Источник данных для модели.
        /// </summary>
        protected OBROMEX_AccessCard _ipr;

        /// <summary>
        /// Дата актуального доступа.
        /// </summary>
        protected DateTime _actualDateTime;

        public OBROMEX_AccessCardVM(OBROMEX_AccessCard accessCard, PlateItemVM parent)
        {
            if (accessCard == null) throw new ArgumentNullException("accessCard");
            if (parent == null) throw new ArgumentNullException("parent");

            this._parent = parent;
            this._ipr = accessCard;

            // Without a permit, ActualDateTime stays at DateTime.MinValue.
            if (this.IsHavePermit)
            {
                // A date that fails to parse also gives MinValue, so the permit then counts as
                // expired against any plate time.
                this.ActualDateTime = this.TryParseActual(accessCard.Permit.Actual);
            }

            // The color is computed only here, so later changes to the access data do not update
            // it.
            this.UpdateBrushColor();
        }

        /// <summary>
        /// Доступ разрешён.
        /// </summary>
        public bool Access
        {
            get { return this._ipr.Access; }
        }

        /// <summary>
        /// Доступ в виде строки, что разрешён, что запрещён.
        /// </summary>
        public string AccessToString
        {
            get
            {
                if (this._ipr.Access)
                {
                    return "Доступ разрешён!";
                }
                return "Доступ запрещён!";
            }
        }

        /// <summary>
        /// Дата актуального доступа, в DateTime.
        /// </summary>
        public DateTime ActualDateTime
        {
            get
            {
                return this._actualDateTime;
            }
            set
            {
                if (this._actualDateTime == value)
                {
                    return;
                }

                this._actualDateTime = value;

                this.OnPropertyChanged("ActualDateTime");
                // IsExpiredActual depends on this date, so it is notified together with it.
                this.OnPropertyChanged("IsExpiredActual");
            }
        }

        /// <summary>
        /// Дата актуального доступа, в строковом виде.
        /// </summary>
        public string Actual
        {
            get 
            {
                if (this._ipr.Permit != null)
                {
                    return this._ipr.Permit.Actual;
                }
                return "Не задан";
            }
        }

        /// <summary>
        /// Содержится ли в несущей модели карточка доступа с пропуском.
        /// </summary>
        public bool IsHavePermit
        {
            get
            {
                return this._ipr.Permit != null;
            }
        }

        /// <summary>
        /// Истёк ли пропуск.
        /// </summary>
        public bool IsExpiredActual
        {
            get
            {
                // Expiry is judged against the time the plate was recognised, not the current
                // time.
                return this._parent.Time - this.ActualDateTime >= TimeSpan.FromDays(1);
            }
        }
        
        /// <summary>
        /// Номер пропуска, в строковом виде.
        /// </summary>
        public string Number
        {
            get 
            {
                if (this._ipr.Permit != null)
                {
                    return this._ipr.Permit.Number;
                }
                return "Не задан"; 
            }
        }

        /// <summary>
        /// Фамилия владельца пропуска, в строковом виде.
        /// </summary>
        public string Owner
        {
            get
            {
                if (this._ipr.Permit != null)
                {
                    return this._ipr.Permit.Owner;
                }
                return "Не задан";
            }
        }

        /// <summary>
        /// Краткое представление доступа в одной строке.
        /// </summary>
        public string OneLineString
        {
            get
            {
                StringBuilder sb = new StringBuilder(this.AccessToString);
                if (this.IsHavePermit)
                {
                    sb.Append(" [пропуск ");
                    sb.Append(this.Number);

                    if (this.IsExpiredActual)
                    {
                        sb.Append(", просрочен!");
                    }

                    sb.Append("]");
                }
                else
                {
                    sb.Append(" [нет пропуска]");
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// Хранение цвета в модели, при привязке к цвету в модели виджет работает не корректно.
        /// </summary>
        public Color _color = Colors.Black;

        /// <summary>
        /// Цвет для привязки.
        /// </summary>
        public Color Color
        {
            get { return this._color; }

            protected set
            {
                if (value == this._color)
                {
                    return;
                }

                this._color = value;

                this.OnPropertyChanged("Color");
                // BrushColor creates a new brush from Color, so it must be notified whenever Color
                // changes.
                this.OnPropertyChanged("BrushColor");
            }
        }

        /// <summary>
        /// Цвет для привязки.
        /// </summary>
        public SolidColorBrush BrushColor
        {
            get { return new SolidColorBrush(this.Color); }

            protected set
            {
                // Only the color is kept; the brush instance passed in is discarded.
                if (value.Color == this._color)
                {
                    return;
                }

                this._color = value.Color;

                this.OnPropertyChanged("BrushColor");
            }
        }

        /// <summary>
        /// Попытка получения даты из строкового представления.
        /// </summary>
        /// <param name="str">Дата в виде dd.MM.yyyy.</param>
        /// <returns>Возвращаемая дата или минимальная дата при провале попытки.</returns>
        protected DateTime TryParseActual(string str)
        {
            DateTime dt = new DateTime();

            try
            {
                // The current culture is used, but the fixed "dd.MM.yyyy" pattern with '.'
                // separators ignores the culture's own date separator.
                dt = DateTime.ParseExact(str, "dd.MM.yyyy", CultureInfo.CurrentCulture);
            }
            catch (Exception ex)
            {
                this.Log.Warn(ex.Message);
            }

            return dt;
        }

        protected void UpdateBrushColor()
        {
            // Чтобы заранее не задавать изменение цвета модели, только при запросах о доступе.

            if (!this.Access && !this.IsHavePermit)
            {
                this.Color = Colors.Red;
                return;
            }

            if (!this.Access)
            {
                // Тёмно-жёлтый цвет.
                this.Color = (Color)ColorConverter.ConvertFromString("#FF916D00");
                return;
            }

            if (this.Access && !this.IsHavePermit)
            {
                this.Color = (Color)ColorConverter.ConvertFromString("#FF916D00"); 
                return;
            }

            // Green requires access, a permit and a date no earlier than the plate's day.
            if (this.Access && this.IsHavePermit && !this.IsExpiredActual)
            {
                this.Color = Colors.Green;
                return;
            }

            if (this.Access && this.IsHavePermit && this.IsExpiredActual)
            {
                this.Color = (Color)ColorConverter.ConvertFromString("#FF916D00"); 
                return;
            }

        }
    }
}
