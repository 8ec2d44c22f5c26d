/*
 * Makes the label text and width of one tick on the archive time scale. The constructor picks a
 * date format from the span: milliseconds and seconds show only that field, minute and hour both
 * show hours and minutes, day and month both show the day with a Russian month abbreviation, and
 * year shows four digits.
 */
using System;

namespace PrideTo.IPRecord.Main.Controls.Archive {
    public enum ScaleTickSpan {
        Milliseconds,
        Seconds,
        Minute,
        Hour,
        Day,
        Month,
        Year
    }

    public class ScaleTickBase {

        public ScaleTickBase(DateTime date, double width, ScaleTickSpan scalespan) {
            // A span value outside the enum matches no case and leaves Text null.
            switch (scalespan) {
                case ScaleTickSpan.Milliseconds:
                    Text = date.ToString("fff");
                    break;
                case ScaleTickSpan.Seconds:
                    Text = date.ToString("ss");
                    break;
                case ScaleTickSpan.Minute:
                    Text = date.ToString("HH:mm");
                    break;
                case ScaleTickSpan.Hour:
                    Text = date.ToString("HH:mm");
                    break;
                case ScaleTickSpan.Day:
                    Text = DateToDayMonthText(date);
                    break;
                case ScaleTickSpan.Month:
                    Text = DateToDayMonthText(date);
                    break;
                case ScaleTickSpan.Year:
                    Text = date.ToString("yyyy");
                    break;
            }
            Width = width;
        }

        public double Width { get; set; }
        public string Text { get; set; }

        /// <summary>
        /// Maps Month 1 to 12 to a three-letter abbreviation; a DateTime month is always in that
        /// range, so the default branch is not reached.
        /// </summary>
        protected string DateToMonthText(DateTime date) {
            switch(date.Month) {
                case 1: return "янв";
                case 2: return "фев";
                case 3: return "мар";
                case 4: return "апр";
                case 5: return "май";
                case 6: return "июн";
                case 7: return "июл";
                case 8: return "авг";
                case 9: return "сен";
                case 10: return "окт";
                case 11: return "ноя";
                case 12: return "дек";
                default: return "нзв";
            }
        }
        /// <summary>
        /// Example: 5 March gives "5 мар", with no zero padding on the day.
        /// </summary>
        protected string DateToDayMonthText(DateTime date) {
            return date.Day + " " + DateToMonthText(date);
        }
    }
}
