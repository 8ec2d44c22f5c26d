// Stand-in for WPFMediaKit.DirectShow.Controls.MediaElementBase: the WPF element that drives a MediaPlayerBase on the player's thread; shows no video.
using System;
using System.Threading;
using System.Windows;
using WPFMediaKit.DirectShow.MediaPlayers;

namespace WPFMediaKit.DirectShow.Controls
{
    /// <summary>
    /// Derives straight from FrameworkElement in this stub, whereas WPFMediaKit's MediaElementBase
    /// derives from D3DRenderer, which shows the player's Direct3D video surface.
    /// </summary>
    public abstract class MediaElementBase : FrameworkElement
    {
        public static readonly RoutedEvent MediaOpenedEvent = EventManager.RegisterRoutedEvent("MediaOpened", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MediaElementBase));
        public static readonly RoutedEvent MediaClosedEvent = EventManager.RegisterRoutedEvent("MediaClosed", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MediaElementBase));

        public static readonly DependencyProperty VolumeProperty = DependencyProperty.Register("Volume", typeof(double), typeof(MediaElementBase),
            new FrameworkPropertyMetadata(1.0, (d, e) => ((MediaElementBase)d).OnVolumeChanged()));

        static readonly DependencyPropertyKey IsPlayingPropertyKey = DependencyProperty.RegisterReadOnly("IsPlaying", typeof(bool), typeof(MediaElementBase), new FrameworkPropertyMetadata(false));
        public static readonly DependencyProperty IsPlayingProperty = IsPlayingPropertyKey.DependencyProperty;

        public static readonly DependencyProperty IsRenderingEnabledProperty = DependencyProperty.Register("IsRenderingEnabled", typeof(bool), typeof(MediaElementBase),
            new FrameworkPropertyMetadata(true));

        Size _videoSize;

        protected MediaElementBase()
        {
            InitializeMediaPlayer();
        }

        public event RoutedEventHandler MediaOpened
        {
            add { AddHandler(MediaOpenedEvent, value); }
            remove { RemoveHandler(MediaOpenedEvent, value); }
        }

        public event RoutedEventHandler MediaClosed
        {
            add { AddHandler(MediaClosedEvent, value); }
            remove { RemoveHandler(MediaClosedEvent, value); }
        }

        public event EventHandler<MediaFailedEventArgs> MediaFailed;

        public double Volume
        {
            get { return (double)GetValue(VolumeProperty); }
            set { SetValue(VolumeProperty, value); }
        }

        public bool IsPlaying => (bool)GetValue(IsPlayingProperty);

        // No frames are drawn here, so this only holds the setting.
        public bool IsRenderingEnabled
        {
            get { return (bool)GetValue(IsRenderingEnabledProperty); }
            set { SetValue(IsRenderingEnabledProperty, value); }
        }

        protected MediaPlayerBase MediaPlayerBase { get; private set; }

        protected bool HasInitialized { get; private set; }

        protected virtual ApartmentState DefaultApartmentState => ApartmentState.MTA;

        protected abstract MediaPlayerBase OnRequestMediaPlayer();

        // The player's events arrive on the player thread.
        protected virtual void InitializeMediaPlayer()
        {
            MediaPlayerBase = OnRequestMediaPlayer();
            MediaPlayerBase.MediaOpened += OnMediaPlayerOpened;
            MediaPlayerBase.MediaClosed += OnMediaPlayerClosed;
            MediaPlayerBase.MediaEnded += OnMediaPlayerEnded;
            MediaPlayerBase.MediaFailed += (s, e) => OnMediaPlayerFailed(e);
        }

        protected void EnsurePlayerThread()
        {
            MediaPlayerBase.EnsureThread(DefaultApartmentState);
        }

        public override void EndInit()
        {
            HasInitialized = true;
            base.EndInit();
        }

        void OnPlayer(Action<MediaPlayerBase> action, bool isPlaying)
        {
            EnsurePlayerThread();
            var player = MediaPlayerBase;
            player.Dispatcher.BeginInvoke(new Action(() => action(player)));
            SetIsPlaying(isPlaying);
        }

        public virtual void Play() => OnPlayer(p => p.Play(), true);

        public virtual void Pause() => OnPlayer(p => p.Pause(), false);

        public virtual void Stop() => OnPlayer(p => p.Stop(), false);

        public virtual void Close() => OnPlayer(p => p.Close(), false);

        protected void SetIsPlaying(bool value)
        {
            SetValue(IsPlayingPropertyKey, value);
        }

        void OnVolumeChanged()
        {
            var volume = Volume;
            var player = MediaPlayerBase;
            player.Dispatcher.BeginInvoke(new Action(() => player.Volume = volume));
        }

        protected virtual void OnMediaPlayerOpened()
        {
            var size = new Size(MediaPlayerBase.NaturalVideoWidth, MediaPlayerBase.NaturalVideoHeight);
            Dispatcher.BeginInvoke(new Action(() =>
            {
                _videoSize = size;
                InvalidateMeasure();
                RaiseEvent(new RoutedEventArgs(MediaOpenedEvent, this));
            }));
        }

        protected virtual void OnMediaPlayerClosed()
        {
            Dispatcher.BeginInvoke(new Action(() => RaiseEvent(new RoutedEventArgs(MediaClosedEvent, this))));
        }

        // A hook for derived elements; the end of the media raises nothing else here.
        protected virtual void OnMediaPlayerEnded()
        {
        }

        protected virtual void OnMediaPlayerFailed(MediaFailedEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() => MediaFailed?.Invoke(this, e)));
        }

        // The video's size, scaled down uniformly to fit the room given.
        protected override Size MeasureOverride(Size availableSize)
        {
            if (_videoSize.Width <= 0 || _videoSize.Height <= 0) return new Size();
            double scale = Math.Min(1, Math.Min(availableSize.Width / _videoSize.Width, availableSize.Height / _videoSize.Height));
            return new Size(_videoSize.Width * scale, _videoSize.Height * scale);
        }
    }
}
