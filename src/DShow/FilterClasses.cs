// COM declarations of the DirectShow filters the player creates; IPR_ArchiveView_Filter is a stand-in declaration.
using System.Runtime.InteropServices;

namespace PrideTo.IPRecord.Main.DShow
{
    /// <summary>
    /// LAV Video Decoder (LAV Filters), вставляется в граф перед рендером.
    /// </summary>
    [ComImport]
    [Guid("EE30215D-164F-4A92-A4EB-9D4C13390F9F")]
    public class LAVVideoDecoder {
    }

    /// <summary>
    /// GDCL MP4 Multiplexor, пишет экспорт в mp4.
    /// </summary>
    [ComImport]
    [Guid("5FD85181-E542-4E52-8D9D-5D613C30131B")]
    public class GDCLmp4mux {
    }

    /// <summary>
    /// The server's archive/live source filter; its class ID is not in these files, so this one is the project's own.
    /// </summary>
    [ComImport]
    [Guid("05D3B633-E796-4E2F-AFC7-090135902DE5")]
    public class IPR_ArchiveView_Filter {
    }
}
