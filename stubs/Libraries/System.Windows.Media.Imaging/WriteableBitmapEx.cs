// Stand-in for WriteableBitmapEx (BitmapFactory, BitmapContext, WriteableBitmapExtensions): creates, clears and fills Pbgra32 bitmaps.
using System;
using System.Runtime.InteropServices;

namespace System.Windows.Media.Imaging
{
    public static class BitmapFactory
    {
        public static WriteableBitmap New(int pixelWidth, int pixelHeight) => new WriteableBitmap(pixelWidth, pixelHeight, 96, 96, PixelFormats.Pbgra32, null);
    }

    // Holds the bitmap's back buffer locked; on Dispose marks it all changed and unlocks it. Contexts may nest.
    public struct BitmapContext : IDisposable
    {
        readonly WriteableBitmap _bitmap;

        public BitmapContext(WriteableBitmap bitmap)
        {
            _bitmap = bitmap;
            _bitmap.Lock();
        }

        public void Dispose()
        {
            _bitmap.AddDirtyRect(new Int32Rect(0, 0, _bitmap.PixelWidth, _bitmap.PixelHeight));
            _bitmap.Unlock();
        }
    }

    public static class WriteableBitmapExtensions
    {
        public static BitmapContext GetBitmapContext(this WriteableBitmap bmp) => new BitmapContext(bmp);

        // Every pixel becomes transparent.
        public static void Clear(this WriteableBitmap bmp)
        {
            using (bmp.GetBitmapContext())
                Marshal.Copy(new byte[bmp.BackBufferStride * bmp.PixelHeight], 0, bmp.BackBuffer, bmp.BackBufferStride * bmp.PixelHeight);
        }

        // Fills x1..x2-1 by y1..y2-1, clipped to the bitmap.
        public static void FillRectangle(this WriteableBitmap bmp, int x1, int y1, int x2, int y2, Color color)
        {
            int a = color.A, pixel = (a << 24) | (color.R * a / 255 << 16) | (color.G * a / 255 << 8) | (color.B * a / 255);
            x1 = Math.Max(0, x1); y1 = Math.Max(0, y1); x2 = Math.Min(bmp.PixelWidth, x2); y2 = Math.Min(bmp.PixelHeight, y2);
            using (bmp.GetBitmapContext())
                for (int y = y1; y < y2; y++)
                    for (int x = x1; x < x2; x++)
                        Marshal.WriteInt32(bmp.BackBuffer, y * bmp.BackBufferStride + x * 4, pixel);
        }
    }
}
