/*
 * Draws graphics off screen into a WriteableBitmap and shows the finished image when WPF renders
 * the canvas. Callers set SizeOfCanvas, call CreateBitmap to allocate, lock and clear a working
 * bitmap, make the Add drawing calls, then call FinalizeBitmap, which unlocks it and hands it to
 * OnRender. _bitmapTemp is the image being drawn and _bitmap the last finished one, so the display
 * keeps the previous frame while a new one is built.
 */
using System;
using MyoPULSE3.Graph;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace MyoPULSE32.Graph
{
    public class DrawingContextCanvas : Canvas
    {
        private WriteableBitmap _bitmapTemp = null;
        private WriteableBitmap _bitmap = null;
        public MyoPULSE3.Graph.Rect SizeOfCanvas { get; set; }

        /// <summary>
        /// Zero width or height becomes 1 so the block still covers a pixel, and FillRectangle
        /// takes two corners, so the far corner is left plus width; left 10.7 with width 0 fills
        /// from x 10 to (int)11.7 = 11.
        /// </summary>
        public void AddBlock(double left, double top, double width, double height, System.Windows.Media.Color color)
        {
            if (width == 0)
                width = 1;
            if (height == 0)
                height = 1;


            _bitmapTemp?.FillRectangle((int)left, (int)top, (int)(left + width), (int)(top + height), color);
        }

        /// <summary>
        /// Needs the locked bitmap from CreateBitmap, since the GDI+ Bitmap below wraps its
        /// BackBuffer pointer and stride and DrawString writes straight into those pixels. Color
        /// comes from the palette's PrimaryForegroundColor, and the font is Verdana at fontsize
        /// truncated to an integer.
        /// </summary>
        public void AddText(double x, double y, string text, Brush foreground, Typeface font, double fontsize)
        {
            using (var bitmap = new System.Drawing.Bitmap
            (
                _bitmapTemp.PixelWidth,
                _bitmapTemp.PixelHeight,
                _bitmapTemp.BackBufferStride,
                System.Drawing.Imaging.PixelFormat.Format32bppPArgb,
                _bitmapTemp.BackBuffer
            ))
            {
                // Matching the WPF bitmap's DPI makes GDI+ convert point sizes to pixels at the
                // same resolution.
                bitmap.SetResolution((float)_bitmapTemp.DpiX, (float)_bitmapTemp.DpiY);

                using (System.Drawing.Graphics gfx = System.Drawing.Graphics.FromImage(bitmap))
                {
                    gfx.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                    gfx.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SystemDefault;

                    System.Drawing.PointF point = new System.Drawing.PointF
                    {
                        X = (float)x,
                        Y = (float)y
                    };

                    using System.Drawing.SolidBrush brush = new System.Drawing.SolidBrush(System.Drawing.ColorTranslator.FromHtml($"{Telerik.Windows.Controls.Windows11Palette.Palette.PrimaryForegroundColor}"));
                    using System.Drawing.Font ft = new System.Drawing.Font("Verdana", (int)fontsize);
                    gfx.DrawString(text, ft, brush, point);
                }


            }
        }

        public void AddLine(double x1, double y1, double x2, double y2, System.Windows.Media.Color color, int thickness)
        {
            _bitmapTemp?.DrawLine((int)x1, (int)y1, (int)x2, (int)y2, color);
        }
        public void AddLineDotted(double x1, double y1, double x2, double y2, System.Windows.Media.Color color, int dotSpace, int dotLength)
        {
            _bitmapTemp?.DrawLineDotted((int)x1, (int)y1, (int)x2, (int)y2, dotSpace, dotLength, color);
        }

        public void AddPolyLine(double[] points, System.Windows.Media.Color color)
        {
            // points is a flat x,y sequence (x0, y0, x1, y1, ...); each value is truncated toward
            // zero, so 3.9 becomes 3 and -0.5 becomes 0.
            int[] intPoints = Array.ConvertAll(points, item => (int)item);  // Convert to int
            _bitmapTemp?.DrawPolyline(intPoints, color);
        }

        /// <summary>
        /// Each call replaces the working bitmap; the lock taken here is held until FinalizeBitmap
        /// so the back buffer used by AddText stays valid. A width of 640.8 gives 640 pixels.
        /// </summary>
        public void CreateBitmap()
        {
            int w = (int)SizeOfCanvas.w;
            int h = (int)SizeOfCanvas.h;
            _bitmapTemp = BitmapFactory.New(w, h);
            _bitmapTemp.Lock();
            _bitmapTemp.Clear(Telerik.Windows.Controls.Windows11Palette.Palette.PrimaryBackgroundColor);
        }

        public void FinalizeBitmap()
        {
            if (_bitmapTemp != null)
            {
                // Marking the whole area dirty makes WPF refresh every pixel once the bitmap is
                // unlocked.
                _bitmapTemp.AddDirtyRect(new Int32Rect(0, 0, (int)_bitmapTemp.Width, (int)_bitmapTemp.Height));
                _bitmapTemp.Unlock();
                _bitmap = _bitmapTemp;
            }
        }

        /// <summary>
        /// Draws from the top-left using, per axis, the smaller of bitmap and control size; an
        /// 800x400 bitmap in a 600x500 control gives a 600x400 rect, and DrawImage fits the whole
        /// bitmap into it.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            if (_bitmap != null)
            {
                if (ActualWidth != double.NaN && ActualHeight != double.NaN)
                {
                    System.Windows.Rect theRect = new System.Windows.Rect
                    {
                        X = 0,
                        Y = 0,
                        Width = Math.Min(_bitmap.Width, ActualWidth),
                        Height = Math.Min(_bitmap.Height, ActualHeight)
                    };

                    dc.DrawImage(_bitmap, theRect);
                }
            }
        }
    }
}
