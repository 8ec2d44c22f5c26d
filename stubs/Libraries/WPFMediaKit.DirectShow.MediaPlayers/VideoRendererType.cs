// Stand-in for WPFMediaKit.DirectShow.MediaPlayers.VideoRendererType: the DirectShow video renderers a player may ask for.
namespace WPFMediaKit.DirectShow.MediaPlayers
{
    public enum VideoRendererType
    {
        VideoMixingRenderer9 = 0,
        EnhancedVideoRenderer
    }
}
