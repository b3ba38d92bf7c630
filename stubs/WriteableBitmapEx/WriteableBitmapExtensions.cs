/*
 * Stand-in for the WriteableBitmapEx package: BitmapFactory.New and the WriteableBitmap drawing
 * extensions that MyoPULSE32/Graph/DrawingContextCanvas.cs calls. Each call writes premultiplied
 * Pbgra32 pixels straight into the back buffer, clipped to the bitmap, and marks what it touched
 * as dirty.
 */
using System;

namespace System.Windows.Media.Imaging
{
    public static class BitmapFactory
    {
        /// <summary>A blank Pbgra32 bitmap at 96 dpi; a size below one pixel is raised to one.</summary>
        public static WriteableBitmap New(int pixelWidth, int pixelHeight)
        {
            return new WriteableBitmap(Math.Max(1, pixelWidth), Math.Max(1, pixelHeight), 96, 96, PixelFormats.Pbgra32, null);
        }
    }

    public static unsafe class WriteableBitmapExtensions
    {
        public static void Clear(this WriteableBitmap bmp, Color color)
        {
            bmp.FillRectangle(0, 0, bmp.PixelWidth, bmp.PixelHeight, color);
        }

        /// <summary>Fills x1..x2-1 by y1..y2-1 (corners in either order).</summary>
        public static void FillRectangle(this WriteableBitmap bmp, int x1, int y1, int x2, int y2, Color color)
        {
            int left = Math.Max(0, Math.Min(x1, x2)), right = Math.Min(bmp.PixelWidth, Math.Max(x1, x2));
            int top = Math.Max(0, Math.Min(y1, y2)), bottom = Math.Min(bmp.PixelHeight, Math.Max(y1, y2));
            if (left >= right || top >= bottom)
                return;
            int c = ToPbgra(color), stride = bmp.BackBufferStride / 4;
            Write(bmp, new Int32Rect(left, top, right - left, bottom - top), p =>
            {
                for (int y = top; y < bottom; y++)
                    for (int x = left; x < right; x++)
                        p[y * stride + x] = c;
            });
        }

        public static void DrawLine(this WriteableBitmap bmp, int x1, int y1, int x2, int y2, Color color)
        {
            DrawLineDotted(bmp, x1, y1, x2, y2, 0, 1, color);
        }

        /// <summary>Along the line, dotLength pixels are set, then dotSpace pixels are skipped, and so on.</summary>
        public static void DrawLineDotted(this WriteableBitmap bmp, int x1, int y1, int x2, int y2, int dotSpace, int dotLength, Color color)
        {
            if (dotLength <= 0)
                return;
            int w = bmp.PixelWidth, h = bmp.PixelHeight, stride = bmp.BackBufferStride / 4, c = ToPbgra(color);
            // Liang-Barsky: only the part t0..t1 of the way from (x1, y1) to (x2, y2) lies on the bitmap.
            double dx = (double)x2 - x1, dy = (double)y2 - y1, t0 = 0, t1 = 1;
            double[] p = { -dx, dx, -dy, dy }, q = { x1, w - 1.0 - x1, y1, h - 1.0 - y1 };
            for (int i = 0; i < 4; i++)
            {
                if (p[i] == 0 && q[i] < 0)
                    return;
                if (p[i] < 0)
                    t0 = Math.Max(t0, q[i] / p[i]);
                else if (p[i] > 0)
                    t1 = Math.Min(t1, q[i] / p[i]);
            }
            if (t0 > t1)
                return;
            int ax = (int)Math.Round(x1 + t0 * dx), ay = (int)Math.Round(y1 + t0 * dy);
            int bx = (int)Math.Round(x1 + t1 * dx), by = (int)Math.Round(y1 + t1 * dy);
            int period = dotLength + Math.Max(0, dotSpace);
            // The steps cut off before (ax, ay), so the dots keep their places on the whole line.
            int first = (int)(Math.Max(Math.Abs(ax - (double)x1), Math.Abs(ay - (double)y1)) % period);
            Write(bmp, new Int32Rect(Math.Min(ax, bx), Math.Min(ay, by), Math.Abs(bx - ax) + 1, Math.Abs(by - ay) + 1), px =>
            {
                // Bresenham: one pixel a step from (ax, ay) to (bx, by), both ends included.
                int ddx = Math.Abs(bx - ax), sx = ax < bx ? 1 : -1;
                int ddy = -Math.Abs(by - ay), sy = ay < by ? 1 : -1;
                int err = ddx + ddy, x = ax, y = ay;
                for (int step = first; ; step++)
                {
                    if (step % period < dotLength && x >= 0 && x < w && y >= 0 && y < h)
                        px[y * stride + x] = c;
                    if (x == bx && y == by)
                        break;
                    int e2 = 2 * err;
                    if (e2 >= ddy) { err += ddy; x += sx; }
                    if (e2 <= ddx) { err += ddx; y += sy; }
                }
            });
        }

        /// <summary>points holds x0, y0, x1, y1, ...; a line joins each point to the next.</summary>
        public static void DrawPolyline(this WriteableBitmap bmp, int[] points, Color color)
        {
            for (int i = 0; i + 3 < points.Length; i += 2)
                bmp.DrawLine(points[i], points[i + 1], points[i + 2], points[i + 3], color);
        }

        static int ToPbgra(Color c)
        {
            return (c.A << 24) | (c.R * c.A / 255 << 16) | (c.G * c.A / 255 << 8) | (c.B * c.A / 255);
        }

        static void Write(WriteableBitmap bmp, Int32Rect dirty, PixelWriter draw)
        {
            bmp.Lock();
            try
            {
                draw((int*)bmp.BackBuffer);
                bmp.AddDirtyRect(dirty);
            }
            finally
            {
                bmp.Unlock();
            }
        }

        delegate void PixelWriter(int* pixels);
    }
}
