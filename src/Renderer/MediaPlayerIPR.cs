/*
 * Plays one local file through a DirectShow graph. Setting Source calls OpenSource, which frees
 * the previous graph and adds a source filter for the file's local path. It then connects the
 * video and audio streams to renderers through a capture graph builder, reads the duration and
 * raises MediaOpened. Any exception frees the graph again and raises MediaFailed.
 */
using System;
using System.Runtime.InteropServices;
using DirectShowLib;
using WPFMediaKit.DirectShow.MediaPlayers;

namespace PrideTo.IPRecord.Main.Renderer
{
    /// <summary>
    /// Проигрыватель файла видео: граф DirectShow из источника файла, видео и звука.
    /// </summary>
    public class MediaPlayerIPR : MediaPlayerBase
    {
        const string DEFAULT_AUDIO_RENDERER_NAME = "Default DirectSound Device";

        private IGraphBuilder m_graph;
        private Uri m_source;

        public VideoRendererType VideoRenderer { get; set; }

        public bool HasAudio { get; private set; }

        /// <summary>
        /// Длительность файла в мс, 0 - неизвестна
        /// </summary>
        public long Duration { get; private set; }

        /// <summary>
        /// Setting the file builds the graph and raises MediaOpened, or MediaFailed.
        /// </summary>
        public Uri Source
        {
            get
            {
                VerifyAccess();
                return m_source;
            }
            set
            {
                // VerifyAccess throws on any thread other than the one that owns the player, so
                // callers post to its dispatcher.
                VerifyAccess();
                m_source = value;
                OpenSource();
            }
        }

        protected void OpenSource()
        {
            FreeResources();
            // A null file leaves the player empty and raises neither event.
            if (m_source == null)
                return;
            try
            {
                m_graph = (IGraphBuilder)new FilterGraphNoThread();
                IBaseFilter source;
                DsError.ThrowExceptionForHR(m_graph.AddSourceFilter(m_source.LocalPath, "Source", out source));
                var capGraph = (ICaptureGraphBuilder2)new CaptureGraphBuilder2();
                try
                {
                    DsError.ThrowExceptionForHR(capGraph.SetFiltergraph(m_graph));
                    var videoRenderer = CreateVideoRenderer(VideoRenderer, m_graph, 1);
                    // RenderStream returns an HRESULT. A negative one, as for a file with no video
                    // stream, only clears HasVideo and does not stop the opening.
                    HasVideo = capGraph.RenderStream(null, MediaType.Video, source, null, videoRenderer) >= 0;
                    var audioRenderer = AddFilterByName(m_graph, FilterCategory.AudioRendererCategory, DEFAULT_AUDIO_RENDERER_NAME);
                    // When no audio renderer of that name is found, audio is not tried and
                    // HasAudio stays false.
                    HasAudio = audioRenderer != null && capGraph.RenderStream(null, MediaType.Audio, source, null, audioRenderer) >= 0;
                    SetNativePixelSizes(HasVideo ? videoRenderer : null);
                }
                finally
                {
                    Marshal.ReleaseComObject(capGraph);
                }
                // Example: 50,000,000 units give 5000 ms. A graph without IMediaSeeking, or a
                // failed call, leaves 0.
                long duration;
                // The graph gives the duration in 100 ns units.
                Duration = (m_graph as IMediaSeeking)?.GetDuration(out duration) == 0 ? duration / TimeSpan.TicksPerMillisecond : 0;
                SetupFilterGraph(m_graph);
                InvokeMediaOpened();
            }
            catch (Exception ex)
            {
                FreeResources();
                InvokeMediaFailed(new MediaFailedEventArgs(ex.Message, ex));
            }
        }

        protected override void FreeResources()
        {
            StopInternal();
            base.FreeResources();
            HasAudio = false;
            Duration = 0;
            if (m_graph != null)
            {
                Marshal.ReleaseComObject(m_graph);
                // Setting the graph to null means a second FreeResources, as after a failed open,
                // releases nothing twice.
                m_graph = null;
            }
        }
    }
}
