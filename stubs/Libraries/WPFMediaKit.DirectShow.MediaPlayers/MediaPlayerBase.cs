// Stand-in for WPFMediaKit.DirectShow.MediaPlayers.MediaPlayerBase: runs a DirectShow graph on its own thread; no display device, so video goes to a null renderer.
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Threading;
using DirectShowLib;
using WPFMediaKit.Threading;

namespace WPFMediaKit.DirectShow.MediaPlayers
{
    public abstract class MediaPlayerBase : WorkDispatcherObject
    {
        const int EC_COMPLETE = 1, EC_ERRORABORT = 3, DSHOW_VOLUME_SILENCE = -10000, POLL_MS = 33;

        IMediaControl _control;
        IMediaEventEx _events;
        IBasicAudio _audio;
        Timer _timer;
        bool _polling;
        double _volume = 1;

        public event Action MediaOpened;
        public event Action MediaClosed;
        public event Action MediaEnded;
        public event EventHandler<MediaFailedEventArgs> MediaFailed;

        public virtual bool HasVideo { get; protected set; }

        public virtual int NaturalVideoWidth { get; protected set; }

        public virtual int NaturalVideoHeight { get; protected set; }

        // 0 is silence and 1 full volume; kept for a graph built later.
        public virtual double Volume
        {
            get
            {
                VerifyAccess();
                return _volume;
            }
            set
            {
                VerifyAccess();
                _volume = Math.Max(0, Math.Min(1, value));
                _audio?.put_Volume((int)((1 - _volume) * DSHOW_VOLUME_SILENCE));
            }
        }

        protected void InvokeMediaOpened() => MediaOpened?.Invoke();

        protected void InvokeMediaClosed() => MediaClosed?.Invoke();

        protected void InvokeMediaEnded() => MediaEnded?.Invoke();

        protected void InvokeMediaFailed(MediaFailedEventArgs e) => MediaFailed?.Invoke(this, e);

        protected virtual void SetupFilterGraph(IFilterGraph graph)
        {
            _control = graph as IMediaControl;
            _events = graph as IMediaEventEx;
            _audio = graph as IBasicAudio;
            Volume = _volume;
        }

        public virtual void Play()
        {
            VerifyAccess();
            if (_control == null) return;
            _control.Run();
            StartGraphPollTimer();
        }

        public virtual void Pause()
        {
            VerifyAccess();
            _control?.Pause();
        }

        public virtual void Stop()
        {
            VerifyAccess();
            StopInternal();
        }

        protected void StopInternal()
        {
            StopGraphPollTimer();
            _control?.Stop();
        }

        public virtual void Close()
        {
            VerifyAccess();
            FreeResources();
            InvokeMediaClosed();
        }

        // Drops the graph interfaces; the graph itself is released by the player that built it.
        protected virtual void FreeResources()
        {
            StopGraphPollTimer();
            _control = null;
            _events = null;
            _audio = null;
            HasVideo = false;
            NaturalVideoWidth = NaturalVideoHeight = 0;
        }

        // The timer re-arms only after a tick has run on the player thread, so ticks never pile up.
        protected void StartGraphPollTimer()
        {
            if (_timer == null) _timer = new Timer(_ => Dispatcher.BeginInvoke(new Action(GraphTimerTick)));
            _polling = true;
            _timer.Change(POLL_MS, Timeout.Infinite);
        }

        protected void StopGraphPollTimer()
        {
            _polling = false;
            _timer?.Change(Timeout.Infinite, Timeout.Infinite);
        }

        void GraphTimerTick()
        {
            if (!_polling) return;
            OnGraphTimerTick();
            if (_polling) _timer.Change(POLL_MS, Timeout.Infinite);
        }

        // Reads the graph's events: the end of the media raises MediaEnded, an aborting error MediaFailed.
        protected virtual void OnGraphTimerTick()
        {
            int code;
            IntPtr p1, p2;
            while (_events != null && _events.GetEvent(out code, out p1, out p2, 0) == 0)
            {
                _events.FreeEventParams(code, p1, p2);
                if (code == EC_COMPLETE)
                {
                    StopInternal();
                    InvokeMediaEnded();
                }
                else if (code == EC_ERRORABORT)
                {
                    InvokeMediaFailed(new MediaFailedEventArgs(DsError.GetErrorText(p1.ToInt32()), null));
                }
            }
        }

        // There is no display device to render to, so any renderer type gets DirectShow's null renderer.
        protected virtual IBaseFilter CreateVideoRenderer(VideoRendererType rendererType, IGraphBuilder graph, int streamCount)
        {
            // Here rendererType and streamCount are ignored. WPFMediaKit's own MediaPlayerBase
            // instead builds the VMR9 or EVR renderer that rendererType names, set up for
            // streamCount input streams.
            var renderer = (IBaseFilter)new NullRenderer();
            DsError.ThrowExceptionForHR(graph.AddFilter(renderer, "Video Renderer"));
            return renderer;
        }

        // The video size is read from the format of the renderer's connected input pin.
        protected void SetNativePixelSizes(IBaseFilter renderer)
        {
            NaturalVideoWidth = NaturalVideoHeight = 0;
            IEnumPins pins;
            if (renderer == null || renderer.EnumPins(out pins) != 0) return;
            var pin = new IPin[1];
            var mt = new AMMediaType();
            try
            {
                if (pins.Next(1, pin, IntPtr.Zero) != 0 || pin[0].ConnectionMediaType(mt) != 0) return;
                int header = mt.formatType == FormatType.VideoInfo ? 48 : mt.formatType == FormatType.VideoInfo2 ? 72 : -1;
                if (header < 0 || mt.formatSize < header + 12) return;
                NaturalVideoWidth = Marshal.ReadInt32(mt.formatPtr, header + 4);
                NaturalVideoHeight = Math.Abs(Marshal.ReadInt32(mt.formatPtr, header + 8));
            }
            finally
            {
                if (mt.formatPtr != IntPtr.Zero) Marshal.FreeCoTaskMem(mt.formatPtr);
                if (mt.unkPtr != IntPtr.Zero) Marshal.Release(mt.unkPtr);
                if (pin[0] != null) Marshal.ReleaseComObject(pin[0]);
                Marshal.ReleaseComObject(pins);
            }
        }

        // Finds the device of the category by its friendly name and adds it to the graph; null when there is none.
        public static IBaseFilter AddFilterByName(IGraphBuilder graph, Guid deviceCategory, string friendlyName)
        {
            var devEnum = (ICreateDevEnum)new CreateDevEnum();
            IEnumMoniker monikers = null;
            try
            {
                if (devEnum.CreateClassEnumerator(deviceCategory, out monikers, 0) != 0 || monikers == null) return null;
                var moniker = new IMoniker[1];
                while (monikers.Next(1, moniker, IntPtr.Zero) == 0)
                {
                    try
                    {
                        object bag, name, filter;
                        var iid = typeof(IPropertyBag).GUID;
                        moniker[0].BindToStorage(null, null, ref iid, out bag);
                        bool found = ((IPropertyBag)bag).Read("FriendlyName", out name, IntPtr.Zero) == 0 && (name as string) == friendlyName;
                        Marshal.ReleaseComObject(bag);
                        if (!found) continue;
                        iid = typeof(IBaseFilter).GUID;
                        moniker[0].BindToObject(null, null, ref iid, out filter);
                        DsError.ThrowExceptionForHR(graph.AddFilter((IBaseFilter)filter, friendlyName));
                        return (IBaseFilter)filter;
                    }
                    finally
                    {
                        Marshal.ReleaseComObject(moniker[0]);
                    }
                }
                return null;
            }
            finally
            {
                if (monikers != null) Marshal.ReleaseComObject(monikers);
                Marshal.ReleaseComObject(devEnum);
            }
        }

        // Frees the graph on the player thread, then ends that thread.
        public void Dispose()
        {
            Dispatcher.BeginInvoke(new Action(FreeResources));
            Dispatcher.BeginInvokeShutdown();
        }
    }
}
