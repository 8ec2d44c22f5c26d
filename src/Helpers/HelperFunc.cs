using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Media;
using System.Runtime.InteropServices;
using System.Speech.Synthesis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace PrideTo.IPRecord.Main.Helpers
{
    /// <summary>
    /// Shared helpers: dispatcher calls, copies, comparisons, file names, pictures, sound and speech.
    /// </summary>
    public static class HelperFunc
    {
        private static SpeechSynthesizer _speech;

        public static void RunInDispatcher(Action action, DispatcherPriority priority = DispatcherPriority.Normal)
        {
            Application.Current.Dispatcher.BeginInvoke(action, priority);
        }

        public static void RunInDispatcherWait(Action action, DispatcherPriority priority = DispatcherPriority.Normal)
        {
            Application.Current.Dispatcher.Invoke(action, priority);
        }

        /// <summary>
        /// Deep copy of a Thrift structure through its generated DeepCopy.
        /// </summary>
        public static object CloneObj(object obj)
        {
            return obj.GetType().GetMethod("DeepCopy", Type.EmptyTypes).Invoke(obj, null);
        }

        public static T CloneNew<T>(this T obj)
        {
            return (T)CloneObj(obj);
        }

        /// <summary>
        /// Expands the tree along the path of items, root first, and selects the last one.
        /// </summary>
        public static void SelectTreeViewItem(TreeView tree, List<object> path)
        {
            ItemsControl parent = tree;
            TreeViewItem item = null;
            foreach (var obj in path)
            {
                parent.UpdateLayout();
                item = parent.ItemContainerGenerator.ContainerFromItem(obj) as TreeViewItem;
                if (item == null)
                    return;
                item.IsExpanded = true;
                parent = item;
            }
            if (item == null)
                return;
            item.IsSelected = true;
            item.BringIntoView();
        }

        /// <summary>
        /// True when both sequences hold the same items the same number of times, in any order.
        /// </summary>
        public static bool ScrambledEquals<T>(IEnumerable<T> list1, IEnumerable<T> list2)
        {
            var counts = new Dictionary<T, int>();
            foreach (var s in list1)
                counts[s] = counts.TryGetValue(s, out var n) ? n + 1 : 1;
            foreach (var s in list2)
            {
                if (!counts.TryGetValue(s, out var n))
                    return false;
                counts[s] = n - 1;
            }
            return counts.Values.All(c => c == 0);
        }

        /// <summary>
        /// Null and empty strings count as equal.
        /// </summary>
        public static bool EqualStringsNull(string a, string b)
        {
            return string.IsNullOrEmpty(a) ? string.IsNullOrEmpty(b) : a == b;
        }

        /// <summary>
        /// Removes the characters Windows allows in neither a path nor a file name.
        /// </summary>
        public static string RemoveIllegalCharactersFromPathAndFilename(string name)
        {
            return new string(name.Where(c => c >= ' ' && "\"<>|:*?\\/".IndexOf(c) < 0).ToArray());
        }

        /// <summary>
        /// Returns path + ext, or, when that file exists, path(count) + ext with the first count
        /// that gives no existing file; count is left one past the number used.
        /// </summary>
        public static string GetUniqueExistFileName(string path, string ext, ref int count)
        {
            var name = path + ext;
            while (File.Exists(name))
                name = path + "(" + count++ + ")" + ext;
            return name;
        }

        public static string BytesToString(long byteCount)
        {
            string[] suf = { "Б", "КБ", "МБ", "ГБ", "ТБ", "ПБ", "ЭБ" };
            int place = 0;
            double num = byteCount;
            while (Math.Abs(num) >= 1024 && place < suf.Length - 1)
            {
                num /= 1024;
                place++;
            }
            return Math.Round(num, 1) + " " + suf[place];
        }

        /// <summary>
        /// Parses hex digit pairs without separators, e.g. "0AFF" gives 0x0A 0xFF.
        /// </summary>
        public static byte[] HexStringToByteArray(this string hex)
        {
            if (hex.Length % 2 != 0)
                throw new FormatException("Нечетное число символов.");
            var bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
                bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            return bytes;
        }

        /// <summary>The last second of the given day's start, e.g. 01.03 00:00:00 gives 01.03 23:59:59.</summary>
        public static DateTime Add23H59M59Sec(this DateTime dt)
        {
            return dt.Add(new TimeSpan(23, 59, 59));
        }

        public static BitmapImage ByteToImage(this byte[] data, int decodeWidth = 0, int decodeHeight = 0)
        {
            var image = new BitmapImage();
            using (var ms = new MemoryStream(data))
            {
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.DecodePixelWidth = decodeWidth;
                image.DecodePixelHeight = decodeHeight;
                image.StreamSource = ms;
                image.EndInit();
            }
            image.Freeze();
            return image;
        }

        /// <summary>
        /// Saves what the element shows as a JPEG in the folder; returns the file, or "" when the
        /// element has no size to render.
        /// </summary>
        public static string SaveScreenshot(FrameworkElement element, string path, string fileName, bool isClipboard)
        {
            if (element.ActualWidth == 0 || element.ActualHeight == 0)
            {
                // A player shown only through a brush is never laid out: lay it out at its own size.
                element.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                element.Arrange(new Rect(element.DesiredSize));
            }
            int width = (int)element.ActualWidth, height = (int)element.ActualHeight;
            if (width == 0 || height == 0)
                return "";
            var bitmap = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(element);
            return SaveBitmap(bitmap, path, fileName, isClipboard);
        }

        /// <summary>
        /// Saves the picture (encoded image data) as a JPEG in the folder; returns the file, or ""
        /// when there is no data.
        /// </summary>
        public static string SaveImageToFile(this byte[] data, string path, string fileName, bool isClipboard)
        {
            if (data.Length == 0)
                return "";
            return SaveBitmap(data.ByteToImage(), path, fileName, isClipboard);
        }

        private static string SaveBitmap(BitmapSource bitmap, string path, string fileName, bool isClipboard)
        {
            int count = 1;
            var file = GetUniqueExistFileName(Path.Combine(path, RemoveIllegalCharactersFromPathAndFilename(fileName)), ".jpg", ref count);
            var encoder = new JpegBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            using (var stream = File.Create(file))
                encoder.Save(stream);
            if (isClipboard)
            {
                bitmap.Freeze();
                RunInDispatcher(() => Clipboard.SetImage(bitmap));
            }
            return file;
        }

        public static void SpeechSpeak(string text, string voiceName)
        {
            _speech = _speech ?? new SpeechSynthesizer();
            _speech.SelectVoice(voiceName);
            _speech.SpeakAsync(text);
        }

        public static void PlayLocalFileSound(string fileName)
        {
            new SoundPlayer(fileName).Play();
        }

        [DllImport("kernel32.dll")]
        private static extern uint SetThreadExecutionState(uint esFlags);

        /// <summary>
        /// Keeps the system and the display awake while the program runs.
        /// </summary>
        public static void PreventSleep()
        {
            const uint ES_CONTINUOUS = 0x80000000, ES_SYSTEM_REQUIRED = 0x1, ES_DISPLAY_REQUIRED = 0x2;
            SetThreadExecutionState(ES_CONTINUOUS | ES_SYSTEM_REQUIRED | ES_DISPLAY_REQUIRED);
        }
    }
}
