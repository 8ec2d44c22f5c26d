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
}
