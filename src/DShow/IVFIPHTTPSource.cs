/*
 * Declares a second COM interface, with its own GUID, that takes the same
 * VFIPHTTPFFMPEGFilterParams2 struct through SetParams and returns an HRESULT as an int.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

namespace PrideTo.IPRecord.Main.DShow {
    [SuppressUnmanagedCodeSecurity]
    [ComImport]
    [Guid("473F35BF-259B-4e0d-B04D-C6CF061314BC")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IVFIPHTTPSource {

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int SetParams([In]VFIPHTTPFFMPEGFilterParams2 FilterParams);
    }
}
