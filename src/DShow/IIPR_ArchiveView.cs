/*
 * Declares the COM interop surface of an archive-viewing filter. A caller fills TArchiveViewParam
 * and passes it to SetParam, then drives playback through the time, rate, frame-count and rewind
 * methods. It registers an IIPR_ArchiveViewCallback through SetCallback so the native side can
 * report FPS, rebuild time, media info, errors, download counts, motion and plate data. The
 * structs use the default sequential layout of C# structs, so field order defines the native
 * layout.
 */
using PrideTo.IPRecord.IPRThrift;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using PrideTo.IPRecord.IPRThrift.IPRecordTypes;

namespace PrideTo.IPRecord.Main.DShow {
    public enum EFilterMode {
        E_FMARCHIVE = 0,
        E_FMLIVE = 1,
        E_FMEXPORT = 2
    }

    /// <summary>
    /// Passed by value to SetParam; LPStr fields marshal as ANSI char pointers and Bool fields as
    /// 4-byte Win32 BOOL values, so changing a field's type or position changes what the filter
    /// reads.
    /// </summary>
    public struct TArchiveViewParam {
        public EFilterMode mode;
        [MarshalAs(UnmanagedType.LPStr)]
        public string host;
        public int port;
        [MarshalAs(UnmanagedType.LPStr)]
        public string authid;
        [MarshalAs(UnmanagedType.LPStr)]
        public string camid;
        [MarshalAs(UnmanagedType.Bool)]
        public Boolean IsOnlyVideo;
        [MarshalAs(UnmanagedType.Bool)]
        public Boolean IsOnlyAudio;
        public int BufferFrames;
        [MarshalAs(UnmanagedType.LPStr)]
        public string Archive_viewer_id;
        [MarshalAs(UnmanagedType.Bool)]
        public Boolean IsUseInternalDecoder;
        [MarshalAs(UnmanagedType.Bool)]
        public Boolean IsSecondStream;
    }

    public struct TFilterVideoInfo {
        public IPR_VideoCodecType codec;
        public int width;
        public int height;
        public int fps;
    }

    public struct TFilterAudioInfo {
        public IPR_VideoCodecType codec;
    }

    public struct TFilterMediaInfo {
        public TFilterVideoInfo video;
        public TFilterAudioInfo audio;
    }

    /// <summary>
    /// Both fields are forced to 8-byte integers, the same time and number pair that SetTime,
    /// GetTime and SetRebuildTime pass as separate arguments.
    /// </summary>
    public struct TTimeNumber {
        [MarshalAs(UnmanagedType.I8)]
        public Int64 time;
        [MarshalAs(UnmanagedType.I8)]
        public Int64 number;
    }

    /// <summary>
    /// ByValArray embeds a fixed 512-byte inline array in the struct rather than a pointer to one.
    /// </summary>
    public struct TMotionInfo {
        [MarshalAs(UnmanagedType.I8)]
        public Int64 NumberHeader;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 512)]
        public byte[] MotionPacked;
    }

    /// <summary>
    /// Number is an inline buffer of 10 characters including the terminator, so at most 9
    /// characters come through; the four geometry fields are 2-byte unsigned values.
    /// </summary>
    public struct TPlateInfo {
        [MarshalAs(UnmanagedType.I8)]
        public Int64 NumberHeader;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 10)]
        public string Number;
        [MarshalAs(UnmanagedType.U2)]
        public UInt16 Width;
        [MarshalAs(UnmanagedType.U2)]
        public UInt16 Height;
        [MarshalAs(UnmanagedType.U2)]
        public UInt16 X;
        [MarshalAs(UnmanagedType.U2)]
        public UInt16 Y;
    }

    /// <summary>
    /// SuppressUnmanagedCodeSecurity skips the per-call security stack walk, and PreserveSig on
    /// each method returns the HRESULT as an int instead of throwing, so callers must check the
    /// result themselves.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [ComImport]
    [Guid("0e303a12-5ca7-4e0b-a832-e7a7c38546c1")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IIPR_ArchiveView {
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int SetParam([In]TArchiveViewParam filterParam);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int SetTime([In]Int64 time, [In]Int64 number, [In]int rebuild);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int GetTime(out Int64 time, out Int64 number);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int SetRate([In]double param);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int GetRate(out double param);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int SetFrameToPlay([In]int count);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int GetFrameToPlay(out int count);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int SetRewindMode([In]int mode);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int SetCallback([In] IIPR_ArchiveViewCallback callbackInterface);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int ClearBuffer();
    }

    public enum StatusMessageState {
        None,
        Info,
        Warning,
        Error
    }


    /// <summary>
    /// Implemented on the managed side and called by the native filter; without PreserveSig, an
    /// exception thrown in an implementation is turned into a failure HRESULT for the native
    /// caller.
    /// </summary>
    [ComImport]
    [Guid("D32240D0-F6A1-42CF-83E7-119F265A67CC")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IIPR_ArchiveViewCallback {
        void SetFPS([In]int fps);
        void SetRebuildTime([In]Int64 time, [In]Int64 number);
        void SetMediaInfo([In]TFilterMediaInfo mediainfo);
        /// <summary>
        /// message arrives as a BSTR, a length-prefixed COM string.
        /// </summary>
        void SetError([In]int error, [In][MarshalAs(UnmanagedType.BStr)]String message);
        void SetDownloadInfo([In]int videoSize, [In]int videoCount, [In]int audioSize, [In]int audioCount, [In]Int64 time);
        void SetMotionInfo([In]TMotionInfo motionInfo);
        void SetPlateInfo([In]TPlateInfo plateInfo);
    }
}
