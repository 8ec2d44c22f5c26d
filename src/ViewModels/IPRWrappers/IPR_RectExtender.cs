namespace PrideTo.IPRecord.Main.ViewModels.IPRWrappers
{
    using System.Windows;
    using IPRecordTypes = IPRThrift.IPRecordTypes;
    using Commands;

    /// <summary>
    /// Расширение класса Rect - что дает возможность преобразовывать сторонние классы Rect к стандартному классу Rect.
    /// </summary>
    public static class IPR_RectExtender
    {
        /// <summary>
        /// A null record yields an empty Rect at the origin with zero size.
        /// </summary>
        public static Rect ToRect(this IPRecordTypes.IPR_Rect r)
        {
            if (r == null) return new Rect();

            return new Rect(r.X, r.Y, r.Width, r.Height);
        }

        public static void FromRect(this IPRecordTypes.IPR_Rect toR, Rect fromR)
        {
            // A null target is silently ignored, so nothing is written and no error is raised.
            if (toR == null) return;

            toR.X = fromR.Left;
            toR.Y = fromR.Top;

            toR.Width = fromR.Width;
            toR.Height = fromR.Height;
        }
    }
}
