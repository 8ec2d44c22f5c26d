/*
 * Declares the COM interface and parameter struct for configuring a camera source filter over HTTP
 * or RTSP. The caller fills VFIPHTTPFFMPEGFilterParams2 and passes it by value to SetParams, which
 * returns an HRESULT as an int; strings go as wide-character pointers.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

namespace PrideTo.IPRecord.Main.DShow {
    /// <summary>
    /// Unknown is 0, the default, so an unset Protocol field reaches the filter as Unknown.
    /// </summary>
    public enum VFIPHTTPCameraProtocol {
        Unknown,
        HTTPSync,
        HTTPAsync,
        RTSPTCP,
        RTSPUDP,
        RTSPHTTP
    }

    public delegate int VFFilterLogProc([In][MarshalAs(UnmanagedType.LPWStr)] string text);

    public struct VFIPHTTPFFMPEGFilterParams2 {
        // Logging
        [MarshalAs(UnmanagedType.Bool)]
        public bool LogToFile;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string LogFilename;

        // Receiver Settings
        [MarshalAs(UnmanagedType.LPWStr)]
        public string URL;

        public VFIPHTTPCameraProtocol Protocol;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string Username;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string Password;

        public int BufferFrames;

        // Decoder Settings
        public int VideoWidth;
        public int VideoHeight;

        /// <summary>
        /// Marshalled as a native function pointer; the delegate must stay referenced on the
        /// managed side while native code may call it, or the garbage collector can free it.
        /// </summary>
        [MarshalAs(UnmanagedType.FunctionPtr)]
        public VFFilterLogProc LogCallback;

        [MarshalAs(UnmanagedType.Bool)]
        public bool IsOnlyVideo;
        [MarshalAs(UnmanagedType.Bool)]
        public bool IsOnlyAudio;
    }

    [SuppressUnmanagedCodeSecurity]
    [ComImport]
    [Guid("44E1B67B-4BCD-481b-ABF7-67E680E740E0")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IVFIPHTTPFFMPEGSource {

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int SetParams([In] VFIPHTTPFFMPEGFilterParams2 FilterParams);
    }
}
