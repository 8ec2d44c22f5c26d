/*
 * Maps a codec enum value to the short label shown in WPF bindings, and only in that one
 * direction.
 */
using System;
using System.Windows.Data;
using System.Windows.Markup;
using PrideTo.IPRecord.IPRThrift.IPRecordTypes;

namespace PrideTo.IPRecord.Main.ViewModels
{
    public class IPR_VideoCodecTypeToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A boxed IPR_VideoCodecType is matched by type. Null or a value of any other type
            // skips the switch and yields the string "error".
            if (value is IPR_VideoCodecType)
            {
                switch ((IPR_VideoCodecType)value)
                {
                    case IPR_VideoCodecType.IPR_UNKNOWN:
                        return "Неизвестный";
                    // IPR_NONE yields an empty string, so no label is shown for it.
                    case IPR_VideoCodecType.IPR_NONE:
                        return "";
                    case IPR_VideoCodecType.IPR_VIDEO_H264:
                        return "H264";
                    case IPR_VideoCodecType.IPR_VIDEO_MPEG4:
                        return "MPEG4";
                    case IPR_VideoCodecType.IPR_VIDEO_MJPEG:
                        return "MJPEG";
                    case IPR_VideoCodecType.IPR_VIDEO_3GP:
                        return "3GP";
                    case IPR_VideoCodecType.IPR_VIDEO_RGB24:
                        return "RGB24";
                    case IPR_VideoCodecType.IPR_VIDEO_YV12:
                        return "YV12";
                    case IPR_VideoCodecType.IPR_AUDIO_PCMU:
                        return "PCMU";
                    case IPR_VideoCodecType.IPR_AUDIO_PCMA:
                        return "PCMA";
                    case IPR_VideoCodecType.IPR_AUDIO_AAC:
                        return "AAC";
                    case IPR_VideoCodecType.IPR_AUDIO_MP3:
                        return "MP3";
                    case IPR_VideoCodecType.IPR_AUDIO_PCM:
                        return "PCM";
                    // An enum value that matches none of the cases above, such as a number cast
                    // into the enum, falls through to "default".
                    default:
                        return "default";
                }
            }

            return "error";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Targets must be bound one way, because any attempt to write a value back throws
            // NotSupportedException.
            throw new NotSupportedException();
        }
    }
}
