/*
 * Plays archive or live video from a custom DirectShow source filter as a WPF media player, or
 * exports that video to an MP4 file. OpenSource chooses the graph from FilterParam.mode. Live and
 * archive graphs run the source through a LAV video decoder to a video renderer and an audio
 * renderer, unless the flags say video only or audio only. The export graph instead feeds an MP4
 * muxer and a file writer, named from ExportPath, DeviceName and the start time. The filter
 * reports back through the IIPR_ArchiveViewCallback methods, which post most of their work to the
 * Dispatcher because the bindable properties call VerifyAccess. Seeks go through
 * SetPlayTimeOnGraph, which either seeks the filter or rebuilds the graph, and a poll timer copies
 * the filter's time, record number and frame count into properties.
 */
using DirectShowLib;
using PrideTo.IPRecord.Main.Helpers;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using WPFMediaKit.DirectShow.MediaPlayers;


namespace PrideTo.IPRecord.Main.DShow
{
    /// <summary>
    /// A simple media player with some basic features
    /// </summary>
    public class MediaArchivePlayer : MediaPlayerBase , IIPR_ArchiveViewCallback
    {
        //#region Constants
        protected const int E_FAIL = -2147467259;
        /// <summary>
        /// Friendly name of the DirectSound renderer. AudioRenderer falls back to it when given
        /// null or empty, and InsertAudioRenderer looks it up in the audio renderer category.
        /// </summary>
        const string DEFAULT_AUDIO_RENDERER_NAME = "Default DirectSound Device";

        //#region Delegates

        public delegate void EndRecordsDelegate(string exportfilename);

        /// <summary>
        /// Signature of RebuildTime, which passes on the time and record number the filter sent
        /// with its request to rebuild the graph.
        /// </summary>
        public delegate void RebuildTimeDelegate(long time, long number);

        //#region Events

        public event EndRecordsDelegate EndRecords;

        /// <summary>
        /// Copies the delegate to a local before the null check, so a handler removed on another
        /// thread between the check and the call cannot cause a null invocation. Each Invoke method
        /// declared in this class uses the same pattern. Raised from SetError with the current
        /// ExportFilename when the filter reports code 2.
        /// </summary>
        protected void InvokeEndRecords(EventArgs e, string exportfilename)
        {
            EndRecordsDelegate handler = this.EndRecords;

            if (handler != null)
                handler(exportfilename);
        }

        public event RebuildTimeDelegate RebuildTime;

        /// <summary>
        /// Raised directly on the thread that delivered SetRebuildTime, before the rebuild itself
        /// is posted to the Dispatcher.
        /// </summary>
        protected void InvokeRebuildTime(EventArgs e, long time, long number)
        {
            RebuildTimeDelegate handler = this.RebuildTime;

            if (handler != null)
                handler(time, number);
        }

        /// <summary>
        /// Path chosen for the output file of the last export graph, set in CreateExportGraph and
        /// reported through EndRecords. Unlike most properties here, it does not call VerifyAccess,
        /// and every assignment raises ExportFilenameChanged even when the value is unchanged.
        /// </summary>
        public string ExportFilename
        {
            get { return this._exportFilename; }
            protected set
            {
                this._exportFilename = value;

                this.InvokeExportFilenameChanged(null);
            }
        }

        private string _exportFilename;

        public event EventHandler ExportFilenameChanged;

        protected void InvokeExportFilenameChanged(EventArgs e)
        {
            var handler = this.ExportFilenameChanged;

            if (handler != null)
                handler(this, e);
        }


        /// <summary>
        /// Graph built by CreateArchiveOrLiveGraph or CreateExportGraph. FreeResources releases it
        /// and sets it back to null, and InsertAudioRenderer returns null while it is null.
        /// </summary>
        private IGraphBuilder m_graph = null;

        /// <summary>
        /// Filter callback; the value is divided by 100 before it is stored, so 2500 becomes 25.0.
        /// The assignment is posted to the Dispatcher because the CameraFps setter calls
        /// VerifyAccess, which throws when called off the Dispatcher thread.
        /// </summary>
        public void SetFPS([System.Runtime.InteropServices.In] int fps)
        {
            base.Dispatcher.BeginInvoke(new Action(() => { CameraFps = (double)(fps/100.0);}));
        }

        /// <summary>
        /// в фильтре сменился медиатип так, нужно пересоздание грaфа
        /// </summary>
        /// <param name="time"></param>
        /// <param name="number"></param>
        public void SetRebuildTime([System.Runtime.InteropServices.In] long time, [System.Runtime.InteropServices.In] long number)
        {
            // Subscribers hear of the request at once, on the calling thread, while the rebuild
            // below runs later on the Dispatcher thread.
            InvokeRebuildTime(null, time, number);

            // The rebuild sequence is posted because it reads and writes VerifyAccess-guarded
            // state and replaces the graph.
            base.Dispatcher.BeginInvoke(new Action(() =>
                                                            {
                                                                Log.Info(this.m_filterParam.camid + " сменился медиатип так, что необходимо пересоздание грaфа");
                                                                // DateTime rejects negative ticks, so a negative
                                                                // time is logged and treated as 0 before it is used.
                                                                if (time < 0)
                                                                {
                                                                    Log.Error(this.m_filterParam.camid + " при событии от фильтра на пересборку графа time<0 " + time);
                                                                    time = 0;
                                                                }
                                                                // Setting IsNeedRebuild and the record number first
                                                                // makes SetPlayTimeOnGraph call OpenSource, which
                                                                // tears down and rebuilds the whole graph at the
                                                                // given time. IsNeedRebuild is cleared only in the
                                                                // rewind branch, so after the other branches the
                                                                // next SetPlayTimeOnGraph rebuilds again unless a
                                                                // caller uses SetIsNeedRebuild(false).
                                                                IsNeedRebuild = true;
                                                                SetNumRecord = number;
                                                                // Time and number are .NET ticks from the filter; a
                                                                // negative time is logged and set to zero above,
                                                                // so new DateTime always accepts it here.
                                                                SetPlayTimeOnGraph(new DateTime(time));

                                                                // Rewind mode was set on the filter that OpenSource
                                                                // just released, so it is sent again to the new
                                                                // filter. The rebuild flag is then cleared and the
                                                                // filter is seeked to the same time and record
                                                                // before playback resumes.
                                                                if (this._isRewindModeInternal)
                                                                {
                                                                    this.SetRewindMode(true);
                                                                    IsNeedRebuild = false;
                                                                    SetTimeOnFilter(new DateTime(time), number);
                                                                    this.Play();
                                                                }
                                                                     else
                                                                     if (NextPrevFrameMode)
                                                                     {
                                                                         // In frame-step mode the filter is told to deliver 2
                                                                         // frames, then the graph is run and paused at once
                                                                         // through the base class. This bypasses this.Play,
                                                                         // which would reopen the source in live mode and
                                                                         // start the poll timer.
                                                                         SetFrameToPlay(2);
                                                                         base.Play();
                                                                         base.Pause();
                                                                     }
                                                                else
                                                                     {
                                                                         // Otherwise playback resumes through this.Play,
                                                                         // which also re-sends the rate and starts the poll
                                                                         // timer.
                                                                         this.Play();
                                                                     }
                                                            }));
        }

        /// <summary>
        /// Posted to the Dispatcher because the MediaInfo setter calls VerifyAccess; each call
        /// raises MediaInfoChanged.
        /// </summary>
        public void SetMediaInfo([System.Runtime.InteropServices.In] TFilterMediaInfo mediainfo)
        {
            base.Dispatcher.BeginInvoke(new Action(() => { this.MediaInfo = mediainfo; }));
        }

        /// <summary>
        /// Filter callback carrying a code and a message. Logging and status updates are posted to
        /// the Dispatcher, but the EndRecords event for code 2 is raised directly on the calling
        /// thread.
        /// </summary>
        public void SetError([System.Runtime.InteropServices.In] int error, [System.Runtime.InteropServices.In, MarshalAs(UnmanagedType.BStr)] string message)
        {
            base.Dispatcher.BeginInvoke(new Action(() => 
            {
                // Code 3 is logged at debug level; every other code is logged at error level.
                if (error == 3)//NO EME
                {
                    Log.Debug(this.m_filterParam.camid + " пришло событие от фильтра " + error + " " + message);
                }
                else
                    Log.Error(this.m_filterParam.camid + " пришло событие от фильтра " + error + " " + message);
            }));

            // Negative codes also set an error status. For codes from -1 to -99 the message is
            // shown as it is. For codes of -100 or below the message is parsed as a tick count and
            // shown as a TimeSpan, so a message of 600000000 appears as 00:01:00.
            if (error < 0)
            {
                if (error > -100) 
                    base.Dispatcher.BeginInvoke(new Action(() => { CurrentStatusMessage = new StatusMessage(StatusMessageState.Error, message); }));
                else
                    base.Dispatcher.BeginInvoke(new Action(() => { CurrentStatusMessage = new StatusMessage(StatusMessageState.Error, new TimeSpan(long.Parse(message)).ToString()); }));        
            }
           

            // Code 2 reports the end of the records. Subscribers get the current ExportFilename,
            // which is null if no export graph has been built.
            if (error == 2)
            {
                InvokeEndRecords(null, this.ExportFilename);
            }
        }

        //#region IPR_ArchiveViewCallback
        public void SetDownloadInfo(
            [System.Runtime.InteropServices.In] int videoSize,
            [System.Runtime.InteropServices.In] int videoCount,
            [System.Runtime.InteropServices.In] int audioSize,
            [System.Runtime.InteropServices.In] int audioCount,
            [System.Runtime.InteropServices.In] long time)
        {
            // Adds the video and audio sizes and divides by the time, read as ticks: 400000 +
            // 100000 over 5000000 ticks (0.5 s) gives 1000000 per second. The arithmetic is
            // double, so a time of 0 gives Infinity, or NaN when both sizes are 0, rather than an
            // exception.
            base.Dispatcher.BeginInvoke(new Action(() => { this.DownloadSpeed = ((double)(videoSize + audioSize) / new TimeSpan(time).TotalSeconds); }));
        }

        public void SetMotionInfo(
            [System.Runtime.InteropServices.In] TMotionInfo motionInfo)
        {
            // A new list is built from the filter's data on each call, so the MotionPacked
            // setter's reference check always sees a change and raises MotionPackedChanged.
            base.Dispatcher.BeginInvoke(new Action(() => { this.MotionPacked = new List<byte>(motionInfo.MotionPacked); }));
        }

        public void SetPlateInfo([System.Runtime.InteropServices.In] TPlateInfo plateInfo)
        {
            // PlateReceived is raised on the Dispatcher thread, with the filter's plate data
            // wrapped in PlateInfoEventArgs.
            base.Dispatcher.BeginInvoke(new Action(() => { this.InvokePlateReceived(new PlateInfoEventArgs(plateInfo)); }));
        }

        public event EventHandler<PlateInfoEventArgs> PlateReceived;
      
        protected void InvokePlateReceived(PlateInfoEventArgs e)
        {
            EventHandler<PlateInfoEventArgs> handler = this.PlateReceived;

            if (handler != null)
                handler(this, e);
        }

        /// <summary>
        /// Becomes true only when the audio RenderStream of the last build returned 0.
        /// FreeResources and the start of each audio branch reset it to false.
        /// </summary>
        public virtual bool HasAudio
        {
            get { return this.m_hasAudio; }
            protected set { this.m_hasAudio = value; }
        }

        private bool m_hasAudio = false;
        //#region Properties (mostly for data binding)
        IIPR_ArchiveView m_ArchiveViewControl = null;

        /// <summary>
        /// Connection and mode settings handed to the filter through SetParam when a graph is
        /// built. Its mode selects the graph type in OpenSource and Play, and its IsOnlyAudio and
        /// IsOnlyVideo flags skip the video or the audio branch of a build.
        /// </summary>
        TArchiveViewParam m_filterParam;
        public TArchiveViewParam FilterParam
        {
            get
            {
                this.VerifyAccess();
                return this.m_filterParam;
            }

            set
            {
                this.VerifyAccess();
                this.m_filterParam = value;
            }
        }

        /// <summary>
        /// True when the current graph exposes IMediaControl; set by SetupFilterGraph and cleared
        /// by FreeResources.
        /// </summary>
        public bool IsPlayEnabled
        {
            get
            {
                this.VerifyAccess();
                return this._isPlayEnabled;
            }

            protected set
            {
                this.VerifyAccess();

                // Assigning the same value raises no IsPlayEnabledChanged.
                if (this._isPlayEnabled == value)
                    return;

                this._isPlayEnabled = value;

                this.InvokeIsPlayEnabledChanged(null);
            }
        }
        private bool _isPlayEnabled = false;

        public event EventHandler IsPlayEnabledChanged;

        protected void InvokeIsPlayEnabledChanged(EventArgs e)
        {
            EventHandler handler = this.IsPlayEnabledChanged;

            if (handler != null)
                handler(this, e);
        }

        /// <summary>
        /// A friendly message representing the current status of the player.
        /// </summary>
        public StatusMessage CurrentStatusMessage
        {
            get
            {
                this.VerifyAccess();
                return _currentStatusMessage;
            }
            // Every assignment raises StatusMessageChanged, even when the message is unchanged.
            // Builds reset it to a None state, and failures set an Error state.
            protected set
            {
                this.VerifyAccess();
                this._currentStatusMessage = value;
                this.InvokeStatusMessageChanged(null);
            }
        }

        public event EventHandler StatusMessageChanged;

        protected void InvokeStatusMessageChanged(EventArgs e)
        {
            var handler = this.StatusMessageChanged;

            if (handler != null)
                handler(this, e);
        }

        StatusMessage _currentStatusMessage = new StatusMessage(StatusMessageState.None);

        /// <summary>
        /// Explains why audio is missing after a build: the renderer creation error, a fixed
        /// no-audio text when rendering returned E_FAIL, or the error text for another HRESULT. It
        /// is reset to null at the start of each build and raises no event.
        /// </summary>
        public string AudioErrorMessage
        {
            get
            {
                this.VerifyAccess();
                return this._audioErrorMessage;
            }
            protected set
            {
                this.VerifyAccess();
                this._audioErrorMessage = value;
            }
        }

        private string _audioErrorMessage;

        /// <summary>
        /// Filled from SetFPS and reset to 0 by FreeResources.
        /// </summary>
        public double CameraFps
        {
            get
            {
                this.VerifyAccess();
                return this._cameraFps;
            }
            protected set
            {
                this.VerifyAccess();

                // Exact double comparison; the event is raised only when the value actually
                // changes.
                if (this._cameraFps == value)
                    return;

                this._cameraFps = value;

                this.InvokeCameraFpsChanged(null);
            }
        }

        private double _cameraFps = 0;

        public event EventHandler CameraFpsChanged;

        protected void InvokeCameraFpsChanged(EventArgs e)
        {
            var handler = this.CameraFpsChanged;

            if (handler != null)
                handler(this, e);
        }

        /// <summary>
        /// Media description reported by the filter. Unlike the numeric properties, it raises
        /// MediaInfoChanged on every assignment.
        /// </summary>
        public TFilterMediaInfo MediaInfo
        {
            get
            {
                this.VerifyAccess();
                return this._mediaInfo;
            }
            protected set
            {
                this.VerifyAccess();
                this._mediaInfo = value;

                this.InvokeMediaInfoChanged(null);
            }
        }
        TFilterMediaInfo _mediaInfo;

        public event EventHandler MediaInfoChanged;

        protected void InvokeMediaInfoChanged(EventArgs e)
        {
            var handler = this.MediaInfoChanged;

            if (handler != null)
                handler(this, e);
        }

        /// <summary>
        /// Computed in SetDownloadInfo from the sizes and the time the filter reports.
        /// </summary>
        public double DownloadSpeed
        {
            get
            {
                this.VerifyAccess();
                return this._downloadSpeed;
            }
            protected set
            {
                this.VerifyAccess();

                // NaN never equals itself, so a NaN speed raises DownloadSpeedChanged on every
                // assignment.
                if (this._downloadSpeed == value)
                    return;

                this._downloadSpeed = value;

                this.InvokeDownloadSpeedChanged(null);
            }
        }

        private double _downloadSpeed = 0.0f;

        public event EventHandler DownloadSpeedChanged;

        protected void InvokeDownloadSpeedChanged(EventArgs e)
        {
            var handler = this.DownloadSpeedChanged;

            if (handler != null)
                handler(this, e);
        }

        /// <summary>
        /// Motion data last delivered by SetMotionInfo; starts as an empty list.
        /// </summary>
        public List<Byte> MotionPacked
        {
            get
            {
                this.VerifyAccess();
                return this._motionPacked;
            }
            protected set
            {
                this.VerifyAccess();

                // Reference comparison: assigning the same list instance raises nothing, while any
                // other instance raises MotionPackedChanged even when its contents are equal.
                if (this._motionPacked == value)
                    return;

                this._motionPacked = value;

                this.InvokeMotionPackedChanged(null);
            }
        }

        private List<Byte> _motionPacked = new List<byte>();

        public event EventHandler MotionPackedChanged;

        protected void InvokeMotionPackedChanged(EventArgs e)
        {
            var handler = this.MotionPackedChanged;

            if (handler != null)
                handler(this, e);
        }
        /// <summary>
        /// пересборка графа необходима
        /// </summary>

        public bool IsNeedRebuild
        {
            get
            {
                this.VerifyAccess();
                return this._isNeedRebuild;
            }
            protected set
            {
                this.VerifyAccess();
                this._isNeedRebuild = value;
            }
        }

        /// <summary>
        /// Public counterpart of the protected IsNeedRebuild setter. Passing false lets the next
        /// SetPlayTimeOnGraph seek the existing filter, provided video was rendered.
        /// </summary>
        public void SetIsNeedRebuild(bool value)
        {
            this.VerifyAccess();
            this._isNeedRebuild = value;
        }

        /// <summary>
        /// Starts true, so the first SetPlayTimeOnGraph builds a graph instead of seeking a filter
        /// that does not exist yet.
        /// </summary>
        private bool _isNeedRebuild = true;

        /// <summary>
        /// Record number that SetPlayTimeOnGraph passes to OpenSource or SetTimeOnFilter;
        /// SetRebuildTime sets it from the filter's request. The poll timer does not update it; it
        /// writes CurrentNumRecord instead.
        /// </summary>
        public long SetNumRecord
        {
            get
            {
                this.VerifyAccess();
                return this._setNumRecord; 
            }
            set 
            {
                this.VerifyAccess();
                this._setNumRecord = value; 
            }
        }
        private long _setNumRecord = 0;

        /// <summary>
        /// Record number last reported by the filter, refreshed by OnGraphTimerTick when the
        /// reported time changes. Its setter writes the field without raising
        /// CurrentNumRecordChanged.
        /// </summary>
        public long CurrentNumRecord
        {
            get
            {
                this.VerifyAccess();
                return this._currentNumRecord;
            }
            set
            {
                this.VerifyAccess();
                this._currentNumRecord = value;
            }
        }

        private long _currentNumRecord = 0;

        /// <summary>
        /// Reading returns the last time set or polled; assigning performs a seek rather than a
        /// plain store.
        /// </summary>
        public DateTime CurrentDateTime
        {
            get
            {
                this.VerifyAccess();
                return _currentDateTime;
            }
            // Goes through SetPlayTimeOnGraph, which stores the time, raises
            // CurrentDateTimeChanged and then seeks the filter or rebuilds the graph.
            set
            {
                this.VerifyAccess();
                this.SetPlayTimeOnGraph(value);
            }
        }

        private DateTime _currentDateTime;

        /// <summary>
        /// Moves playback to a given time, together with SetNumRecord. The field and event are
        /// updated before any graph work, so listeners see the new time even if the seek then
        /// fails.
        /// </summary>
        public virtual void SetPlayTimeOnGraph(DateTime current)
        {
                _currentDateTime = current;

                this.InvokeCurrentDateTimeChanged(null);
                try
                {
                    // A pending rebuild replaces the whole graph through OpenSource, which
                    // positions the new filter at this time, so no separate seek follows.
                    if (_isNeedRebuild)
                    {
                        OpenSource(current, _setNumRecord);
                        return;
                    }
                    else
                        if (this.HasVideo)
                        {
                            // With a working video graph, only the filter is seeked and the graph
                            // is kept.
                            this.SetTimeOnFilter(current, _setNumRecord);
                        }
                        else
                        {
                            // Without rendered video, the graph is rebuilt instead of seeked. This
                            // covers a failed build, since FreeResources clears HasVideo, and an
                            // audio-only graph.
                            OpenSource(current, _setNumRecord);
                            return;
                        }

                }
                catch (Exception ex)
                {
                    // Failures are only logged here; the build methods report their own failures
                    // through MediaFailed.
                    Log.Error(this.m_filterParam.camid + " SetPlayTimeOnGraph " + ex.Message);
                }
        }

        /// <summary>
        /// Sends a seek to the filter as ticks plus a record number, with 0 as the last argument;
        /// the build methods pass 1 there when they first position the filter. Does nothing when no
        /// filter exists.
        /// </summary>
        protected virtual void SetTimeOnFilter(DateTime dtime, long numrecord)
        {

            try
            {
                if (m_ArchiveViewControl != null)
                {
                    // DsError turns a failing HRESULT into an exception, so the catch below
                    // handles it like any thrown error.
                    DsError.ThrowExceptionForHR(m_ArchiveViewControl.SetTime(dtime.Ticks, numrecord, 0));
                }
            }
            catch (Exception ex)
            {
                // A failed seek is fatal: the status shows the error, the graph and filter are
                // released, and MediaFailed is raised.
                this.CurrentStatusMessage = new StatusMessage(StatusMessageState.Error, "Ошибка SetTimeOnFilter " + dtime.ToString() + " " + numrecord.ToString() + " " + ex.Message);
                Log.Error(this.m_filterParam.camid + " " + m_filterParam.host + ":" + m_filterParam.port + " " + dtime.ToString() + " " + numrecord.ToString() + " " +  ex.Message);
                FreeResources();
                base.InvokeMediaFailed(new MediaFailedEventArgs(ex.Message, ex));
                return;
            }
            
        }

        /// <summary>
        /// Kept even when there is no filter, so a rebuilt filter receives the same rate when the
        /// build code runs Rate = Rate.
        /// </summary>
        private double _rate = 1.0;

        public double Rate
        {
            get
            {
                this.VerifyAccess();
                return this._rate;
            }
            set
            {
                this.VerifyAccess();
                this.SetRate(value);
            }
        }

        /// <summary>
        /// Clamps small rates and forwards the value to the filter; a failure is logged instead of
        /// thrown.
        /// </summary>
        protected virtual void SetRate(double rate)
        {
            // Magnitudes below 0.3 keep their sign and become 0.3, so 0.1 becomes 0.3 and -0.2
            // becomes -0.3. Zero has sign 0 and so stays 0.
            if (Math.Abs(rate) < 0.3)
                rate = Math.Sign(rate) * 0.3;

            // Stored before the filter call, so the field holds the new rate even if that call
            // fails.
            this._rate = rate;

            try
            {
                if (m_ArchiveViewControl != null)
                {
                    m_ArchiveViewControl.SetRate(rate);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
            }
        }
    
        private int _currentFrameToPlay = (int)0;

        /// <summary>
        /// Frame count last read from the filter by OnGraphTimerTick. It has no setter; the count
        /// sent to the filter goes through SetFrameToPlay.
        /// </summary>
        public int CurrentFrameToPlay
        {
            get
            {
                this.VerifyAccess();
                return this._currentFrameToPlay;
            }
        }

        /// <summary>
        /// Forwards the count to the filter; SetRebuildTime calls it with 2 in frame-step mode.
        /// Errors are logged and swallowed, and nothing happens without a filter.
        /// </summary>
        public void SetFrameToPlay(int count)
        {
            this.VerifyAccess();
            try
            {
                if (m_ArchiveViewControl != null)
                {
                    m_ArchiveViewControl.SetFrameToPlay(count);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
            }
        }

        /// <summary>
        /// When set, a graph rebuilt by SetRebuildTime is run and paused for a frame step instead
        /// of played.
        /// </summary>
        public bool NextPrevFrameMode = false;
        /// <summary>
        /// Last rewind mode given to SetRewindMode; SetRebuildTime checks it to re-apply rewind
        /// mode after a rebuild.
        /// </summary>
        protected bool _isRewindModeInternal = false;

        /// <summary>
        /// Maps the flag to 1 or 0 for the filter.
        /// </summary>
        public void SetRewindMode(bool mode)
        {
            this.VerifyAccess();
            try
            {
                if (m_ArchiveViewControl != null)
                {
                    if (mode)
                        m_ArchiveViewControl.SetRewindMode((int)1);
                    else
                        m_ArchiveViewControl.SetRewindMode((int)0);
                }
                // Recorded even when no filter exists, so a rebuild through SetRebuildTime can
                // still apply it. It is not recorded if the filter call throws.
                _isRewindModeInternal = mode;
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
            }
        }

        /// <summary>
        /// Asks the filter to drop its buffered data. Errors are logged, and nothing happens
        /// without a filter.
        /// </summary>
        public void ClearBuffer()
        {
            this.VerifyAccess();
            try
            {
                if (m_ArchiveViewControl != null)
                {
                    m_ArchiveViewControl.ClearBuffer();
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
            }
        }

        /// <summary>
        /// Starts playback. In live mode each call first rebuilds the graph at tick 0 with record
        /// 0; build errors are logged and playback is still attempted.
        /// </summary>
        public override void Play()
        {
            this.VerifyAccess();
            if (this.FilterParam.mode == EFilterMode.E_FMLIVE)
            {
                try
                {
                    OpenSource(new DateTime(0L), 0L);
                }
                catch (Exception ex)
                {
                    Log.Error("OpenSource " + ex.Message);
                }
            }
            try
            {
                // Assigning Rate to itself re-sends the stored, already clamped rate to the
                // current filter before the graph runs.
                this.Rate = this.Rate;
                base.Play();
                // The poll timer drives OnGraphTimerTick, which keeps the time, record and frame
                // properties current.
                base.StartGraphPollTimer();
            }
            catch (Exception ex)
            {
                Log.Error("Play() " + ex.Message);
            }
        }

        /// <summary>
        /// Runs on each poll timer tick and copies the filter's position into properties before the
        /// base class does its own polling.
        /// </summary>
        protected override void OnGraphTimerTick()
        {
            if (m_ArchiveViewControl != null)
            {
                long ticks;
                long number;
                m_ArchiveViewControl.GetTime(out ticks, out number);
                // A pair of zeros means the filter has no position yet, so it is ignored.
                if ((ticks != 0) || (number != 0))
                {
                    // Record number and time are updated together, and only when the ticks differ
                    // from the stored time. The fields are written directly, so CurrentDateTime's
                    // setter, which would seek, is not triggered.
                    if (this._currentDateTime.Ticks != ticks)
                    {
                        this._currentNumRecord = number;
                        this.InvokeCurrentNumRecordChanged(null);
                        this._currentDateTime = new DateTime(ticks);
                        this.InvokeCurrentDateTimeChanged(null);
                    }
                }

                int frame;
                // CurrentFrameToPlayChanged is raised only when the frame count differs from the
                // last poll.
                m_ArchiveViewControl.GetFrameToPlay(out frame);
                if (_currentFrameToPlay !=frame)
                {
                    _currentFrameToPlay = frame;
                    InvokeCurrentFrameToPlayChanged(null);
                }
            }
            base.OnGraphTimerTick();
        }

        public event EventHandler CurrentDateTimeChanged;

        protected void InvokeCurrentDateTimeChanged(EventArgs e)
        {
            var handler = this.CurrentDateTimeChanged;

            if (handler != null)
                handler(this, e);
        }

        public event EventHandler CurrentNumRecordChanged;

        protected void InvokeCurrentNumRecordChanged(EventArgs e)
        {
            var handler = this.CurrentNumRecordChanged;

            if (handler != null)
                handler(this, e);
        }

        public event EventHandler CurrentFrameToPlayChanged;

        protected void InvokeCurrentFrameToPlayChanged(EventArgs e)
        {
            var handler = this.CurrentFrameToPlayChanged;

            if (handler != null)
                handler(this, e);
        }

        /// <summary>
        /// Name of the audio renderer that InsertAudioRenderer looks up; written through
        /// AudioRenderer.
        /// </summary>
        string m_audioRenderer = DEFAULT_AUDIO_RENDERER_NAME;

        /// <summary>
        /// Passed through HelperFunc.RemoveIllegalCharactersFromPathAndFilename and used as the
        /// start of the export file name.
        /// </summary>
        public string DeviceName { get; set; }

        /// <summary>
        /// Directory in which CreateExportGraph creates the export file.
        /// </summary>
        public string ExportPath { get; set; }

        /// <summary>
        /// Renderer type passed to CreateVideoRenderer; the VMR-9 type also gets its mixing
        /// preferences set.
        /// </summary>
        public VideoRendererType VideoRenderer { get; set; }

        public string AudioRenderer
        {
            get
            {
                this.VerifyAccess();
                return m_audioRenderer;
            }

            set
            {
                this.VerifyAccess();

                // Null or empty restores the default DirectSound device name, so
                // InsertAudioRenderer always has a name to look up.
                if (string.IsNullOrEmpty(value))
                    value = DEFAULT_AUDIO_RENDERER_NAME;

                m_audioRenderer = value;
            }
        }

        /// <summary>
        /// Mirrors FilterParam.IsOnlyVideo, which makes the build methods skip the audio branch.
        /// </summary>
        public bool IsOnlyVideo
        {
            get
            {
                return this.m_filterParam.IsOnlyVideo;
            }

            set
            {
            }
        }

        /// <summary>
        /// Mirrors FilterParam.IsOnlyAudio, which makes the build methods skip the video branch.
        /// </summary>
        public bool IsOnlyAudio
        {
            get
            {
                return this.m_filterParam.IsOnlyAudio;
            }

            set
            {
            }
        }

        public bool Loop { get; set; }

        private ulong Combine(uint high, uint low)
        {
            return 0L | (((ulong)high) << 32) | low;
        }

        private void InitLAVDecoder(LAVVideoDecoder decoder)
        {

        }


        /// <summary>
        /// Builds the graph for archive playback or live view: source filter, video renderer,
        /// LAV decoder and, unless video only, the audio renderer.
        /// </summary>
        protected virtual void CreateArchiveOrLiveGraph(DateTime dtime, long numrecord)
        {
            // The status and audio error are reset before the old graph is released, so a new
            // build does not keep showing a previous failure.
            Log.Info("CreateArchiveOrLiveGraph " + m_filterParam.camid + m_filterParam.host + ":" + m_filterParam.port + " " + dtime.ToString() + " " + numrecord.ToString() + ".");
            CurrentStatusMessage = new StatusMessage(StatusMessageState.None);
            AudioErrorMessage = null;

            // Stops and releases any existing graph and filter, and resets IsPlayEnabled,
            // CameraFps, HasVideo and HasAudio.
            FreeResources();

            try
            {
                int hr = 0;

                // In DirectShow the no-thread filter graph does not create its own worker thread
                // for graph events.
                this.m_graph = new FilterGraphNoThread() as IGraphBuilder;
                if (m_graph == null)
                    throw new Exception("Could not create a graph");

                // Archive playback clears the reference clock, so renderers show samples as they
                // arrive instead of waiting for presentation times. Live view keeps the default
                // clock.
                if (m_filterParam.mode == EFilterMode.E_FMARCHIVE)
                {
                    hr = (this.m_graph as IMediaFilter).SetSyncSource(null);
                    DsError.ThrowExceptionForHR(hr);
                }


                //for osmf
                if ((this.m_graph as IFilterGraph2) == null)
                    throw new Exception("Could not QueryInterface for the IFilterGraph2");


                IBaseFilter ArchiveViewControl;
                try
                {
                    // A failure to create or add the source filter ends the build with
                    // MediaFailed.
                    ArchiveViewControl = new IPR_ArchiveView_Filter() as IBaseFilter;

                    if (ArchiveViewControl != null)
                    {
                        hr = m_graph.AddFilter(ArchiveViewControl, "IPR_ArchiveView_Filter");
                    }

                    DsError.ThrowExceptionForHR(hr);//Если по какой-то причине не удалось добавить фильтр
                }
                catch (Exception ex)
                {
                    CurrentStatusMessage = new StatusMessage(StatusMessageState.Error, "Не удалось создать фильтр источник.");
                    Log.Error(this.m_filterParam.camid + " не удалось создать фильтр источник. " + m_filterParam.host + ":" + m_filterParam.port + " " + dtime.ToString() + " " + numrecord.ToString() + ". " + ex.Message);
                    FreeResources();
                    base.InvokeMediaFailed(new MediaFailedEventArgs(ex.Message, ex));
                    return;
                }

                // The same COM object is kept as IIPR_ArchiveView for seeking, rate and polling.
                // The cast throws if the interface is missing, and the outer catch then reports
                // the failure.
                m_ArchiveViewControl = (IIPR_ArchiveView)ArchiveViewControl;
                if (m_ArchiveViewControl != null)
                {
                    // Registers this object to receive the IIPR_ArchiveViewCallback calls; of
                    // these setup calls, only SetParam and SetTime have their results checked.
                    hr = m_ArchiveViewControl.SetCallback(this);

                    hr = m_ArchiveViewControl.SetParam(m_filterParam);
                    DsError.ThrowExceptionForHR(hr);

                    // Re-sends the stored rate to the new filter before it is first positioned.
                    this.Rate = this.Rate;
                    hr = m_ArchiveViewControl.SetTime(dtime.Ticks, numrecord, 1);
                    DsError.ThrowExceptionForHR(hr);
                }

                // The capture graph builder is used for RenderStream, which inserts whatever
                // intermediate filters are needed between two given filters.
                ICaptureGraphBuilder2 capGraph = new CaptureGraphBuilder2() as ICaptureGraphBuilder2;
                hr = capGraph.SetFiltergraph(m_graph);
                DsError.ThrowExceptionForHR(hr);

                IBaseFilter videoRenderer = null;

                // Audio-only sources skip the whole video branch, leaving videoRenderer null for
                // SetNativePixelSizes.
                if (!(m_filterParam.IsOnlyAudio))
                {
                    try
                    {
                        // Creates the renderer chosen by VideoRenderer for this graph; any
                        // exception ends the build.
                        videoRenderer = CreateVideoRenderer(this.VideoRenderer, m_graph, 1);

                        // For VMR-9, the render target bits are cleared and the RGB target is
                        // chosen, because enableMultiMonitorMode is false.
                        if (this.VideoRenderer == VideoRendererType.VideoMixingRenderer9)
                        {
                            var mixerControl = videoRenderer as IVMRMixerControl9;
                            bool enableMultiMonitorMode = false;

                            if (mixerControl != null)
                            {
                                VMR9MixerPrefs szMixerPrefs;
                                mixerControl.GetMixingPrefs(out szMixerPrefs);
                                // Многомониторная поддержка
                                szMixerPrefs &= ~VMR9MixerPrefs.RenderTargetMask;
                                // Многомониторная поддержка
                                if (enableMultiMonitorMode == false)
                                    szMixerPrefs |= VMR9MixerPrefs.RenderTargetRGB;
                                // Многомониторная поддержка
                                if (enableMultiMonitorMode == true)
                                {
                                    szMixerPrefs |= VMR9MixerPrefs.RenderTargetYUV;
                                    szMixerPrefs |= VMR9MixerPrefs.DynamicDecimateBy2;
                                }
                                // A failing SetMixingPrefs only logs a warning, and the build
                                // continues.
                                hr = mixerControl.SetMixingPrefs(szMixerPrefs);
                                if (hr < 0)
                                    Log.Warn(this.m_filterParam.camid + " SetMixingPrefs. " + DsError.GetErrorText(hr));
                            }

                        }
                    }
                    catch (Exception ex)
                    {
                        CurrentStatusMessage = new StatusMessage(StatusMessageState.Error, "Не удалось создать рендер." + ex.Message);
                        Log.Error(this.m_filterParam.camid + " не удалось создать рендер. " + m_filterParam.host + ":" + m_filterParam.port + " " + dtime.ToString() + " " + numrecord.ToString() + ". " + ex.Message);
                        FreeResources();
                        base.InvokeMediaFailed(new MediaFailedEventArgs(ex.Message, ex));
                        return;
                    }

                    IBaseFilter lav = null;
                    try
                    {
                        // The decoder is put in the graph so that RenderStream can route video
                        // through it. Only a thrown exception stops the build here.
                        lav = new LAVVideoDecoder() as IBaseFilter;
                        if (lav != null)
                        {
                            m_graph.AddFilter(lav, "LAVVideoDecoder");
                            this.InitLAVDecoder(lav as LAVVideoDecoder);
                        }
                    }
                    catch (Exception ex)
                    {
                        CurrentStatusMessage = new StatusMessage(StatusMessageState.Error, "Не удалось создать декодер. " + ex.Message);
                        Log.Error(this.m_filterParam.camid + " не удалось создать декодер. " + m_filterParam.host + ":" + m_filterParam.port + " " + dtime.ToString() + " " + numrecord.ToString() + ". " + ex.Message);
                        FreeResources();
                        base.InvokeMediaFailed(new MediaFailedEventArgs(ex.Message, ex));
                        return;
                    }

                    //RenderStreamEx2  MediaType.Video
                    try
                    {
                        // Connects the source's video output to the renderer; the capture graph
                        // builder picks the intermediate filters, such as the decoder already in
                        // the graph. A failure ends the build.
                        hr = capGraph.RenderStream(null, MediaType.Video, ArchiveViewControl, null, videoRenderer);
                        DsError.ThrowExceptionForHR(hr);
                        Log.Info("Отрендерили видео " + m_filterParam.camid + ".");
                        // HasVideo decides in SetPlayTimeOnGraph whether later time changes seek
                        // the filter or rebuild the graph.
                        HasVideo = true;
                    }
                    catch (Exception ex)
                    {
                        string error = ex.Message.Trim();
                        CurrentStatusMessage = new StatusMessage(StatusMessageState.Error, "Не удалось отрендерить видео. " + error);
                        Log.Error(this.m_filterParam.camid + " не удалось отрендерить видео. " + m_filterParam.host + ":" + m_filterParam.port + " " + dtime.ToString() + " " + numrecord.ToString() + ". " + error);
                        FreeResources();
                        base.InvokeMediaFailed(new MediaFailedEventArgs(error, ex));
                        return;
                    }
                }

                // Audio problems do not end the build. They are logged, HasAudio stays false, and
                // AudioErrorMessage explains why.
                if (!(m_filterParam.IsOnlyVideo))
                {

                    //create a audio renderer
                    HasAudio = false;
                    bool addSplitter = false;

                    IBaseFilter audioRendererFilter = null;
                    try
                    {
                        // Looks up the renderer named by AudioRenderer; an exception here skips
                        // audio rendering but lets the build go on.
                        audioRendererFilter = InsertAudioRenderer(this.AudioRenderer);
                        if (audioRendererFilter != null)
                            addSplitter = true;
                    }
                    catch (Exception ex)
                    {
                        Log.Error(this.m_filterParam.camid + " не удалось создать рендер аудио. " + m_filterParam.host + ":" + m_filterParam.port + " " + dtime.ToString() + " " + numrecord.ToString() + ". " + ex.Message);
                        this.AudioErrorMessage = ex.Message;
                    }

                    // addSplitter is true only when an audio renderer was found and added.
                    if (addSplitter)
                    {
                        hr = capGraph.RenderStream(null, MediaType.Audio, ArchiveViewControl, null, audioRendererFilter);

                        if (hr == 0)
                        {
                            HasAudio = true;
                            Log.Info("Отрендерили аудио " + m_filterParam.camid + ".");
                        }
                        else
                        {
                            string error = DsError.GetErrorText(hr).Trim();
                            HasAudio = false;
                            Log.Warn(this.m_filterParam.camid + " не отрендерилось аудио. " + m_filterParam.host + ":" + m_filterParam.port + " " + dtime.ToString() + " " + numrecord.ToString() + " " + error);
                            // E_FAIL is shown as a fixed no-audio text; any other code shows the
                            // DirectShow error text.
                            if (hr == E_FAIL)
                                this.AudioErrorMessage = "Аудио не найдено";
                            else
                                this.AudioErrorMessage = error;
                        }
                    }
                }
                // The capture graph builder is released once rendering is done; the graph keeps
                // the filters it connected.
                Marshal.ReleaseComObject(capGraph);

                // Hands the graph to the base player and sets IsPlayEnabled from its IMediaControl
                // support.
                SetupFilterGraph(this.m_graph);

                if ((this.m_graph as IMediaControl) == null)
                {
                    Log.Warn("(m_graph as IMediaControl) == null " + m_filterParam.camid + " .");
                }

                // Native sizes are taken from the video renderer, which is null for audio-only
                // graphs.
                this.SetNativePixelSizes(videoRenderer);

            }
            catch (Exception ex)
            {
                // Any error not caught above, including failing HRESULTs thrown by DsError,
                // releases the graph and raises MediaFailed.
                CurrentStatusMessage = new StatusMessage(StatusMessageState.Error, ex.Message);
                Log.Error(this.m_filterParam.camid + " " + m_filterParam.host + ":" + m_filterParam.port + " " + dtime.ToString() + " " + numrecord.ToString() + " " + ex.Message);
                FreeResources();
                base.InvokeMediaFailed(new MediaFailedEventArgs(ex.Message, ex));
            }

            // Reached after a successful build and also after the outer catch, so a failure caught
            // there is followed by MediaOpened; the inner failure handlers return before this
            // point.
            base.InvokeMediaOpened();
        }

        /// <summary>
        /// Builds a graph that writes the archive filter's streams to an MP4 file: source, MP4
        /// muxer, file writer and, for audio, an infinite pin tee, with no renderers. Setup of the
        /// source filter and the failure handling match CreateArchiveOrLiveGraph.
        /// </summary>
        protected virtual void CreateExportGraph(DateTime dtime, long numrecord)
        {
            Log.Info("CreateExportGraph " + m_filterParam.camid + m_filterParam.host + ":" + m_filterParam.port + " " + dtime.ToString() + " " + numrecord.ToString() + ".");
            CurrentStatusMessage = new StatusMessage(StatusMessageState.None);
            AudioErrorMessage = null;
            FreeResources();

            try
            {
                int hr = 0;

                this.m_graph = new FilterGraphNoThread() as IGraphBuilder;
                if (m_graph == null)
                    throw new Exception("Could not create a graph");

                // Export always runs without a reference clock, so samples are written as they
                // arrive rather than in real time.
                hr = (this.m_graph as IMediaFilter).SetSyncSource(null);
                DsError.ThrowExceptionForHR(hr);

                //for osmf
                if ((this.m_graph as IFilterGraph2) == null)
                    throw new Exception("Could not QueryInterface for the IFilterGraph2");


                IBaseFilter arhiveViewFilter;
                try
                {
                    arhiveViewFilter = new IPR_ArchiveView_Filter() as IBaseFilter;

                    if (arhiveViewFilter != null)
                    {
                        hr = m_graph.AddFilter(arhiveViewFilter, "IPR_ArchiveView_Filter");
                    }

                    DsError.ThrowExceptionForHR(hr);//Если по какой-то причине не удалось добавить фильтр
                }
                catch (Exception ex)
                {
                    CurrentStatusMessage = new StatusMessage(StatusMessageState.Error, "Не удалось создать фильтр источник.");
                    Log.Error(this.m_filterParam.camid + " не удалось создать фильтр источник. " + m_filterParam.host + ":" + m_filterParam.port + " " + dtime.ToString() + " " + numrecord.ToString() + ". " + ex.Message);
                    FreeResources();
                    base.InvokeMediaFailed(new MediaFailedEventArgs(ex.Message, ex));
                    return;
                }

                // Kept as IIPR_ArchiveView for polling and seeking during export, and passed back
                // as IBaseFilter to RenderStream below.
                m_ArchiveViewControl = (IIPR_ArchiveView)arhiveViewFilter;

                if (m_ArchiveViewControl != null)
                {
                    hr = m_ArchiveViewControl.SetCallback(this);

                    hr = m_ArchiveViewControl.SetParam(m_filterParam);
                    DsError.ThrowExceptionForHR(hr);

                    this.Rate = this.Rate;
                    hr = m_ArchiveViewControl.SetTime(dtime.Ticks, numrecord, 1);
                    DsError.ThrowExceptionForHR(hr);
                }

                ICaptureGraphBuilder2 capGraph = new CaptureGraphBuilder2() as ICaptureGraphBuilder2;
                hr = capGraph.SetFiltergraph(m_graph);
                DsError.ThrowExceptionForHR(hr);

                IBaseFilter mp4Mux = null;
                try
                {
                    // Only a thrown exception ends the build here; the muxer is then available as
                    // the target of every RenderStream call below.
                    mp4Mux = new GDCLmp4mux() as IBaseFilter;
                    if (mp4Mux != null)
                    {
                        m_graph.AddFilter(mp4Mux, "GDCLmp4mux");
                    }
                }
                catch (Exception ex)
                {
                    CurrentStatusMessage = new StatusMessage(StatusMessageState.Error, "Не удалось создать mp4Mux. " + ex.Message);
                    Log.Error(this.m_filterParam.camid + " не удалось создать mp4Mux. " + m_filterParam.host + ":" + m_filterParam.port + " " + dtime.ToString() + " " + numrecord.ToString() + ". " + ex.Message);
                    FreeResources();
                    base.InvokeMediaFailed(new MediaFailedEventArgs("Не удалось создать mp4Mux. " + ex.Message, ex));
                    return;
                }

                //Create the File Writer Filter
                var fileWriter = new FileWriter();

                // The name is ExportPath joined with the sanitized DeviceName, followed by an
                // underscore and the start time as year, abbreviated month name of the current
                // culture, day, hour, minute and second.
                var fileName = String.Format("{0}_{1:yyyy-MMM-dd_HH-mm-ss}", System.IO.Path.Combine(this.ExportPath, HelperFunc.RemoveIllegalCharactersFromPathAndFilename(DeviceName)), dtime);

                int unique = 1;
                // The helper gets the .mp4 extension separately and a counter starting at 1,
                // passed by reference; its result becomes the final name.
                fileName = HelperFunc.GetUniqueExistFileName(fileName, ".mp4", ref unique);

                // Set before the writer exists, so ExportFilenameChanged fires, and a later
                // EndRecords reports this name even if the build fails below.
                this.ExportFilename = fileName;

                try
                {
                    if (fileWriter != null)
                    {
                        // The writer filter is added under the file name and then told to write to
                        // that file; a failing SetFileName ends the build.
                        m_graph.AddFilter(fileWriter as IBaseFilter, fileName);

                        hr = (fileWriter as IFileSinkFilter).SetFileName(fileName, null);
                        DsError.ThrowExceptionForHR(hr);
                    }
                }
                catch (Exception ex)
                {
                    CurrentStatusMessage = new StatusMessage(StatusMessageState.Error, "Не удалось создать FileWriter. " + ex.Message);
                    Log.Error(this.m_filterParam.camid + " не удалось создать FileWriter. " + m_filterParam.host + ":" + m_filterParam.port + " " + dtime.ToString() + " " + numrecord.ToString() + ". " + ex.Message);
                    FreeResources();
                    base.InvokeMediaFailed(new MediaFailedEventArgs(ex.Message, ex));
                    return;
                }

                // The muxer output is connected to the writer before any stream is rendered into
                // the muxer; a failure here is handled by the outer catch.
                hr = capGraph.RenderStream(null, null, mp4Mux, null, fileWriter as IBaseFilter);
                DsError.ThrowExceptionForHR(hr);



                if (!(m_filterParam.IsOnlyAudio))
                {
                    //RenderStreamEx2  MediaType.Video
                    try
                    {
                        // Video from the archive filter is rendered into the muxer; a failure ends
                        // the build as in playback.
                        hr = capGraph.RenderStream(null, MediaType.Video, m_ArchiveViewControl as IBaseFilter, null, mp4Mux);
                        DsError.ThrowExceptionForHR(hr);
                        Log.Info("Отрендерили видео " + m_filterParam.camid + " в файл " + fileName);
                        HasVideo = true;
                    }
                    catch (Exception ex)
                    {
                        string error = ex.Message.Trim();
                        CurrentStatusMessage = new StatusMessage(StatusMessageState.Error, "Не удалось отрендерить видео. " + error);
                        Log.Error(this.m_filterParam.camid + " не удалось отрендерить видео. " + m_filterParam.host + ":" + m_filterParam.port + " " + dtime.ToString() + " " + numrecord.ToString() + ". " + error);
                        FreeResources();
                        base.InvokeMediaFailed(new MediaFailedEventArgs(error, ex));
                        return;
                    }
                }

                if (!(m_filterParam.IsOnlyVideo))
                {
                    HasAudio = false;

                    bool addSplitter = false;

                    //RenderStreamEx2  MediaType.Audio
                    try
                    {
                        // If the tee is added with a result of 0, audio passes through it into the
                        // muxer; otherwise audio goes straight to the muxer.
                        var inftee = new InfTee() as IBaseFilter;
                        if (inftee != null)
                        {
                            hr = m_graph.AddFilter(inftee, "InfTeeFilter");
                            addSplitter = (hr == 0);
                        }

                        if (addSplitter)
                        {
                            hr = capGraph.RenderStream(null, MediaType.Audio, m_ArchiveViewControl as IBaseFilter, inftee, mp4Mux);
                        }
                        else
                        {
                            hr = capGraph.RenderStream(null, MediaType.Audio, m_ArchiveViewControl as IBaseFilter, null, mp4Mux);
                        }

                        if (hr == 0)
                        {
                            HasAudio = true;
                            Log.Info("Отрендерили аудио " + m_filterParam.camid + ".");
                        }
                        else
                        {
                            string error = DsError.GetErrorText(hr).Trim();
                            HasAudio = false;
                            Log.Warn(this.m_filterParam.camid + " не отрендерилось аудио. " + m_filterParam.host + ":" + m_filterParam.port + " " + dtime.ToString() + " " + numrecord.ToString() + " " + error);
                            if (hr == E_FAIL)
                                this.AudioErrorMessage = "Аудио не найдено";
                            else
                                this.AudioErrorMessage = error;
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error(this.m_filterParam.camid + " не удалось отрендерить аудио. " + m_filterParam.host + ":" + m_filterParam.port + " " + dtime.ToString() + " " + numrecord.ToString() + ". " + ex.Message);
                        this.AudioErrorMessage = ex.Message;
                    }
                }
                Marshal.ReleaseComObject(capGraph);



                // No native pixel sizes are set, since an export graph has no video renderer.
                SetupFilterGraph(this.m_graph);

                if ((this.m_graph as IMediaControl) == null)
                {
                    Log.Warn("(m_graph as IMediaControl) == null " + m_filterParam.camid + " .");
                }

            }
            catch (Exception ex)
            {
                CurrentStatusMessage = new StatusMessage(StatusMessageState.Error, ex.Message);
                Log.Error(this.m_filterParam.camid + " " + m_filterParam.host + ":" + m_filterParam.port + " " + dtime.ToString() + " " + numrecord.ToString() + " " + ex.Message);
                FreeResources();
                base.InvokeMediaFailed(new MediaFailedEventArgs(ex.Message, ex));
            }

            // As in CreateArchiveOrLiveGraph, this point is also reached after the outer catch.
            base.InvokeMediaOpened();
        }

        /// <summary>
        /// Chooses the builder from FilterParam.mode: live and archive modes get the renderer
        /// graph, and export mode gets the MP4 graph. Any other mode builds nothing and leaves the
        /// existing graph in place.
        /// </summary>
        protected virtual void OpenSource(DateTime dtime, long numrecord)
        {
            if (m_filterParam.mode == EFilterMode.E_FMLIVE || m_filterParam.mode == EFilterMode.E_FMARCHIVE)
            {
                this.CreateArchiveOrLiveGraph(dtime, numrecord);
            }
            else
                if (m_filterParam.mode == EFilterMode.E_FMEXPORT)
                {
                    this.CreateExportGraph(dtime, numrecord);
                }
        }

        protected override void SetupFilterGraph(IFilterGraph graph)
        {
            base.SetupFilterGraph(graph);
            // Play is enabled only when the graph supports IMediaControl.
            this.IsPlayEnabled = (this.m_graph as IMediaControl) != null;
        }

        /// <summary>
        /// Returns null when no graph exists; otherwise the base helper adds the audio renderer
        /// with the given friendly name to the graph.
        /// </summary>
        protected virtual IBaseFilter InsertAudioRenderer(string audioDeviceName)
        {
            if (m_graph == null)
                return null;

            return MediaPlayerBase.AddFilterByName(m_graph, FilterCategory.AudioRendererCategory, audioDeviceName);
        }

        /// <summary>
        /// Releases everything a build created. Each build calls it first, and each fatal failure
        /// path calls it again.
        /// </summary>
        protected override void FreeResources()
        {
            // The graph is stopped before its COM objects are released.
            this.StopInternal();

            base.FreeResources();
            this.IsPlayEnabled = false;
            this.CameraFps = (double)0.0;

            this.HasVideo = false;
            this.HasAudio = false;

            // ReleaseComObject drops this wrapper's reference, and the field is set to null so
            // later calls see that no graph exists.
            if (m_graph != null)
            {
                Marshal.ReleaseComObject(m_graph); m_graph = null;
            }

            // The filter interface was kept as its own reference, so it is released separately
            // from the graph and its field is cleared.
            if (m_ArchiveViewControl != null)
            {
                Marshal.ReleaseComObject(m_ArchiveViewControl); m_ArchiveViewControl = null;
            }
        }

        /// <summary>
        /// Wraps the base StopInternal so an exception while stopping is logged and FreeResources
        /// continues.
        /// </summary>
        protected void StopInternal()
        {
            try
            {
                base.StopInternal();
            }
            catch (Exception ex)
            {
                Log.Error(this.m_filterParam.camid + "  " + ex.Message);
            }
        }
    }
}
