// Stand-in for the DirectShowLib COM interface declarations (Windows DirectShow, strmif.h): the members the client calls, in vtable order.
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace DirectShowLib
{
    /// <summary>
    /// This stub declares no methods on IReferenceClock, unlike DirectShowLib, where it carries
    /// GetTime, AdviseTime, AdvisePeriodic and Unadvise; here it serves only as a parameter type.
    /// </summary>
    [ComImport, Guid("56a86897-0ad4-11ce-b03a-0020af0ba770"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IReferenceClock
    {
    }

    // Slots before the called ones are kept only to hold the vtable order; a derived interface declares its base's slots again.
    [ComImport, Guid("56a86899-0ad4-11ce-b03a-0020af0ba770"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMediaFilter
    {
        /// <summary>
        /// These placeholders take no arguments and return void here, whereas DirectShowLib
        /// declares each with its real signature.
        /// </summary>
        void _GetClassID(); void _Stop(); void _Pause(); void _Run(); void _GetState();
        [PreserveSig] int SetSyncSource([In] IReferenceClock pClock);
    }

    [ComImport, Guid("56a86895-0ad4-11ce-b03a-0020af0ba770"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IBaseFilter
    {
        void _GetClassID(); void _Stop(); void _Pause(); void _Run(); void _GetState(); void _SetSyncSource(); void _GetSyncSource();
        [PreserveSig] int EnumPins(out IEnumPins ppEnum);
    }

    [ComImport, Guid("56a86892-0ad4-11ce-b03a-0020af0ba770"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IEnumPins
    {
        [PreserveSig] int Next([In] int cPins, [Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] IPin[] ppPins, [In] IntPtr pcFetched);
    }

    [ComImport, Guid("56a86891-0ad4-11ce-b03a-0020af0ba770"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPin
    {
        void _Connect(); void _ReceiveConnection(); void _Disconnect(); void _ConnectedTo();
        [PreserveSig] int ConnectionMediaType([Out, MarshalAs(UnmanagedType.LPStruct)] AMMediaType pmt);
    }

    /// <summary>
    /// Only AddFilter is declared here; DirectShowLib's IFilterGraph goes on with RemoveFilter,
    /// EnumFilters and the rest.
    /// </summary>
    [ComImport, Guid("56a8689f-0ad4-11ce-b03a-0020af0ba770"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IFilterGraph
    {
        [PreserveSig] int AddFilter([In] IBaseFilter pFilter, [In, MarshalAs(UnmanagedType.LPWStr)] string pName);
    }

    [ComImport, Guid("56a868a9-0ad4-11ce-b03a-0020af0ba770"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IGraphBuilder : IFilterGraph
    {
        [PreserveSig] new int AddFilter([In] IBaseFilter pFilter, [In, MarshalAs(UnmanagedType.LPWStr)] string pName);
        void _RemoveFilter(); void _EnumFilters(); void _FindFilterByName(); void _ConnectDirect(); void _Reconnect(); void _Disconnect();
        void _SetDefaultSyncSource(); void _Connect(); void _Render(); void _RenderFile();
        [PreserveSig] int AddSourceFilter([In, MarshalAs(UnmanagedType.LPWStr)] string lpcwstrFileName, [In, MarshalAs(UnmanagedType.LPWStr)] string lpcwstrFilterName, out IBaseFilter ppFilter);
    }

    /// <summary>
    /// This stub leaves IFilterGraph2 empty and based on no interface, whereas DirectShowLib's
    /// extends IGraphBuilder and adds AddSourceFilterForMoniker, ReconnectEx and RenderEx; here a
    /// cast to it only tests support.
    /// </summary>
    [ComImport, Guid("36b73882-c2c8-11cf-8b46-00805f6cef60"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IFilterGraph2
    {
    }

    [ComImport, Guid("56a868b1-0ad4-11ce-b03a-0020af0ba770"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IMediaControl
    {
        [PreserveSig] int Run();
        [PreserveSig] int Pause();
        [PreserveSig] int Stop();
    }

    [ComImport, Guid("56a868c0-0ad4-11ce-b03a-0020af0ba770"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IMediaEventEx
    {
        void _GetEventHandle();
        [PreserveSig] int GetEvent(out int lEventCode, out IntPtr lParam1, out IntPtr lParam2, [In] int msTimeout);
        void _WaitForCompletion(); void _CancelDefaultHandling(); void _RestoreDefaultHandling();
        [PreserveSig] int FreeEventParams([In] int lEventCode, [In] IntPtr lParam1, [In] IntPtr lParam2);
    }

    [ComImport, Guid("56a868b3-0ad4-11ce-b03a-0020af0ba770"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IBasicAudio
    {
        [PreserveSig] int put_Volume([In] int lVolume);
    }

    [ComImport, Guid("36b73880-c2c8-11cf-8b46-00805f6cef60"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMediaSeeking
    {
        void _GetCapabilities(); void _CheckCapabilities(); void _IsFormatSupported(); void _QueryPreferredFormat(); void _GetTimeFormat();
        void _IsUsingTimeFormat(); void _SetTimeFormat();
        [PreserveSig] int GetDuration(out long pDuration);
    }

    [ComImport, Guid("93e5a4e0-2d50-11d2-abfa-00a0c9c6e38d"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ICaptureGraphBuilder2
    {
        [PreserveSig] int SetFiltergraph([In] IGraphBuilder pfg);
        void _GetFiltergraph(); void _SetOutputFileName(); void _FindInterface();
        [PreserveSig] int RenderStream([In, MarshalAs(UnmanagedType.LPStruct)] DsGuid PinCategory, [In, MarshalAs(UnmanagedType.LPStruct)] DsGuid MediaType,
            [In, MarshalAs(UnmanagedType.IUnknown)] object pSource, [In] IBaseFilter pfCompressor, [In] IBaseFilter pfRenderer);
    }

    [ComImport, Guid("a2104830-7c70-11cf-8bce-00aa00a3f1a6"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IFileSinkFilter
    {
        [PreserveSig] int SetFileName([In, MarshalAs(UnmanagedType.LPWStr)] string pszFileName, [In, MarshalAs(UnmanagedType.LPStruct)] AMMediaType pmt);
    }

    [ComImport, Guid("1a777eaa-47c8-4930-b2c9-8fee1c1b0f3b"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IVMRMixerControl9
    {
        void _SetAlpha(); void _GetAlpha(); void _SetZOrder(); void _GetZOrder(); void _SetOutputRect(); void _GetOutputRect();
        void _SetBackgroundClr(); void _GetBackgroundClr();
        [PreserveSig] int SetMixingPrefs([In] VMR9MixerPrefs dwMixerPrefs);
        [PreserveSig] int GetMixingPrefs(out VMR9MixerPrefs pdwMixerPrefs);
    }

    [ComImport, Guid("29840822-5b84-11d0-bd3b-00a0c911ce86"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ICreateDevEnum
    {
        [PreserveSig] int CreateClassEnumerator([In, MarshalAs(UnmanagedType.LPStruct)] Guid pType, out IEnumMoniker ppEnumMoniker, [In] int dwFlags);
    }

    [ComImport, Guid("55272a00-42cb-11ce-8135-00aa004bb851"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPropertyBag
    {
        [PreserveSig] int Read([In, MarshalAs(UnmanagedType.LPWStr)] string pszPropName, [Out, MarshalAs(UnmanagedType.Struct)] out object pVar, [In] IntPtr pErrorLog);
    }
}
