// Stand-in for the DirectShowLib data types and GUID tables (Windows DirectShow, strmif.h and uuids.h) that the client uses.
using System;
using System.Runtime.InteropServices;

namespace DirectShowLib
{
    [StructLayout(LayoutKind.Explicit)]
    public class DsGuid
    {
        [FieldOffset(0)] Guid _guid;

        public DsGuid(Guid guid)
        {
            _guid = guid;
        }

        public static implicit operator DsGuid(Guid guid) => new DsGuid(guid);
    }

    [StructLayout(LayoutKind.Sequential)]
    public class AMMediaType
    {
        public Guid majorType;
        public Guid subType;
        [MarshalAs(UnmanagedType.Bool)] public bool fixedSizeSamples;
        [MarshalAs(UnmanagedType.Bool)] public bool temporalCompression;
        public int sampleSize;
        public Guid formatType;
        public IntPtr unkPtr;
        public int formatSize;
        public IntPtr formatPtr;
    }

    [Flags]
    public enum VMR9MixerPrefs
    {
        RenderTargetRGB = 0x1000,
        RenderTargetYUV = 0x2000,
        RenderTargetMask = 0xff000,
        DynamicDecimateBy2 = 0x200000
    }

    public static class MediaType
    {
        public static readonly Guid Video = new Guid("73646976-0000-0010-8000-00aa00389b71");
        public static readonly Guid Audio = new Guid("73647561-0000-0010-8000-00aa00389b71");
    }

    public static class FormatType
    {
        public static readonly Guid VideoInfo = new Guid("05589f80-c356-11ce-bf01-00aa0055595a");
        public static readonly Guid VideoInfo2 = new Guid("f72a76a0-eb0a-11d0-ace4-0000c0cc16ba");
    }

    public static class FilterCategory
    {
        public static readonly Guid AudioRendererCategory = new Guid("e0f158e1-cb04-11d0-bd4e-00a0c911ce86");
    }

    public static class DsError
    {
        public static void ThrowExceptionForHR(int hr)
        {
            if (hr < 0) Marshal.ThrowExceptionForHR(hr);
        }

        /// <summary>
        /// Here the text comes from Marshal.GetExceptionForHR and is empty for a success code,
        /// whereas DirectShowLib asks DirectShow's AMGetErrorText.
        /// </summary>
        public static string GetErrorText(int hr) => Marshal.GetExceptionForHR(hr)?.Message ?? "";
    }
}
