// Stand-in for the DirectShowLib COM class declarations (Windows DirectShow components, uuids.h) that the client creates.
using System.Runtime.InteropServices;

namespace DirectShowLib
{
    [ComImport, Guid("e436ebb8-524f-11ce-9f53-0020af0ba770")]
    public class FilterGraphNoThread
    {
    }

    [ComImport, Guid("bf87b6e1-8c27-11d0-b3f0-00aa003761c5")]
    public class CaptureGraphBuilder2
    {
    }

    [ComImport, Guid("8596e5f0-0da5-11d0-bd21-00a0c911ce86")]
    public class FileWriter
    {
    }

    [ComImport, Guid("f8388a40-d5bb-11d0-be5a-0080c706568e")]
    public class InfTee
    {
    }

    [ComImport, Guid("c1f400a4-3f08-11d3-9f0b-006008039e37")]
    public class NullRenderer
    {
    }

    [ComImport, Guid("62be5d10-60eb-11d0-bd3b-00a0c911ce86")]
    public class CreateDevEnum
    {
    }
}
