/*
 * Exposes a media info record's codecs, frame size and width-to-height ratio for binding. The
 * ratio is recomputed whenever the width or height changes. A zero dimension gives 16:9 at
 * construction but 1 from the setters. Codec and size setters skip equal values.
 */
using PrideTo.IPRecord.IPRThrift.IPRecordTypes;
using PrideTo.IPRecord.Main.DShow;
using System;

namespace PrideTo.IPRecord.Main.ViewModels
{
    public class TFilterMediaInfoVM : ViewModelBaseNoDisposable
    {
        protected TFilterMediaInfo _mediainfo;

        public TFilterMediaInfoVM(TFilterMediaInfo mediainfo)
        {
            _mediainfo = mediainfo;

            // Example: 1920 x 1080 gives 1920 / 1080 ≈ 1.778. When either side is 0, the
            // constructor falls back to 16/9.
            if (this.Height != 0 && this.Width != 0)
            {
                WtoHratio = (double)Width / (double)Height;
            }
            else
            {
                WtoHratio = (double)16 / (double)9;
            }
        }

        public IPR_VideoCodecType VideoCodec
        {
            get
            {
                return _mediainfo.video.codec;
            }
            protected set
            {
                if (value == _mediainfo.video.codec)
                    return;
                _mediainfo.video.codec = value;
                OnPropertyChanged("VideoCodec");
            }
        }

        /// <summary>
        /// The audio codec is stored in the same enum type as video, and the codec converter labels
        /// its audio members too.
        /// </summary>
        public IPR_VideoCodecType AudioCodec
        {
            get
            {
                return _mediainfo.audio.codec;
            }
            protected set
            {
                if (value == _mediainfo.audio.codec)
                    return;
                _mediainfo.audio.codec = value;
                OnPropertyChanged("AudioCodec");
            }
        }

        public int Width 
        {
            get
            {
                return _mediainfo.video.width;
            }
            protected set
            {
                if (value == _mediainfo.video.width)
                    return;
                _mediainfo.video.width = value;
                // The width is written before the ratio is recomputed, so the new value is used. A
                // zero side gives 1 here.
                if (this.Height != 0 && this.Width != 0)
                {
                    WtoHratio = (double)this.Width / this.Height;
                }
                else
                {
                    WtoHratio = 1;
                }
                OnPropertyChanged("Width");
            }
        }

        public int Height 
        {
            get
            {
                return _mediainfo.video.height;
            }
            protected set
            {
                if (value == _mediainfo.video.height)
                    return;
                _mediainfo.video.height = value;
                // The height is written before the ratio is recomputed, so the new value is used.
                // A zero side gives 1 here.
                if (this.Height != 0 && this.Width != 0)
                {
                    WtoHratio = (double)this.Width / this.Height;
                }
                else
                {
                    WtoHratio = 1;
                }
                OnPropertyChanged("Height");
            }
        }

        /// <summary>
        /// Starts at 1.0, and the constructor assigns it a real value.
        /// </summary>
        private double _wtoHratio = 1.0;
        public double WtoHratio
        {
            get
            {
                return _wtoHratio;
            }
            protected set
            {                
                // Changes under 0.0001 are ignored, so tiny rounding differences raise no
                // notification.
                if (Math.Abs(value - _wtoHratio) < 0.0001)
                    return;
                _wtoHratio = value;
                OnPropertyChanged("WtoHratio");
            }
        }
    }
}
