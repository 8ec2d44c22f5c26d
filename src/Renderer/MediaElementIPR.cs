using System;
using System.Windows;
using WPFMediaKit.DirectShow.Controls;
using WPFMediaKit.DirectShow.MediaPlayers;

namespace PrideTo.IPRecord.Main.Renderer
{
    /// <summary>
    /// Элемент для проигрывания файла видео (Source) через MediaPlayerIPR.
    /// </summary>
    public class MediaElementIPR : MediaElementBase
    {
        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.Register("Source", typeof(Uri), typeof(MediaElementIPR),
                new FrameworkPropertyMetadata(null, (d, e) => ((MediaElementIPR)d).PlayerSetSource()));

        public static readonly DependencyProperty VideoRendererProperty =
            DependencyProperty.Register("VideoRenderer", typeof(VideoRendererType), typeof(MediaElementIPR),
                new FrameworkPropertyMetadata(VideoRendererType.VideoMixingRenderer9));

        public MediaPlayerIPR MediaPlayerIPR => (MediaPlayerIPR)MediaPlayerBase;

        public Uri Source
        {
            get { return (Uri)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        public VideoRendererType VideoRenderer
        {
            get { return (VideoRendererType)GetValue(VideoRendererProperty); }
            set { SetValue(VideoRendererProperty, value); }
        }

        /// <summary>
        /// Длительность открытого файла в мс, 0 - неизвестна
        /// </summary>
        public long MediaDuration { get; private set; }

        public bool HasAudio { get; private set; }

        protected override MediaPlayerBase OnRequestMediaPlayer()
        {
            return new MediaPlayerIPR();
        }

        /// <summary>
        /// The file is opened on the player thread with the renderer chosen at that moment.
        /// </summary>
        private void PlayerSetSource()
        {
            var source = Source;
            var renderer = VideoRenderer;
            var player = MediaPlayerIPR;
            EnsurePlayerThread();
            player.Dispatcher.BeginInvoke(new Action(() =>
            {
                player.VideoRenderer = renderer;
                player.Source = source;
            }));
        }

        /// <summary>
        /// Duration and audio are taken on the player thread and set before MediaOpened is raised.
        /// </summary>
        protected override void OnMediaPlayerOpened()
        {
            var duration = MediaPlayerIPR.Duration;
            var hasAudio = MediaPlayerIPR.HasAudio;
            Dispatcher.BeginInvoke(new Action(() =>
            {
                MediaDuration = duration;
                HasAudio = hasAudio;
            }));
            base.OnMediaPlayerOpened();
        }
    }
}
