/*
 * Draws diagram primitives onto a DrawingContextCanvas through a pen-style API.
 * DrawingUtilityHelper keeps a current pen position (X, Y) and an optional rectangular clip area.
 * MoveTo and LineTo update the pen, and rectangles, lines, polylines, dotted lines and text are
 * handed to the canvas; only the rectangle fill, MoveTo and LineTo apply the clip area.
 * DrawingUtility owns one helper and shares its Canvas, and it remembers the plot rectangle set by
 * SetSizeData. It builds grids, rectangular pulse outlines and voltage ticks from the helper's
 * primitives, so pulse drawing continues from wherever the pen was last left.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Drawing;
using Brush = System.Windows.Media.Brush;
using Pen = System.Windows.Media.Pen;
using Color = System.Windows.Media.Color;
using Telerik.Windows.Controls;
using OBRAZO;
using OBRAZO.DataModels;

namespace MyoPULSE32.Graph
{
    public class DrawingUtilityHelper
    {
        /// <summary>
        /// Null means no clipping; otherwise every comparison below treats X1/Y1 as the lower
        /// bounds and X2/Y2 as the upper bounds.
        /// </summary>
        private ClipArea _clipArea;

        public DrawingContextCanvas Canvas { get; set; }

        /// <summary>
        /// Outlines the rectangle with corners (x1,y1) and (x2,y2) as four LineTo calls, so the
        /// clip area applies to each side, then puts the pen back; with clipping active, MoveTo may
        /// clamp the restored X.
        /// </summary>
        public void DrawEdge(double x1, double y1, double x2, double y2, Color color)
        {
            double oldX = this.X;
            double oldY = this.Y;
            MoveTo(x1, y1);
            LineTo(x1, y2, color);
            LineTo(x2, y2, color);
            LineTo(x2, y1, color);
            LineTo(x1, y1, color);
            MoveTo(oldX, oldY);
        }

        public void FillSolidRect(double x, double y, double w, double h, Color color)
        {
            // A negative height draws upwards from y.
            if (h < 0)
            {
                // Example: y=50, h=-20 becomes y=30, h=20, covering the same rows.
                y += h;
                h = -h;
            }
            if (HasClipArea())
            {
                // Trims the rectangle to the clip area: with X1=10, x=5 and w=20, the left edge
                // moves to 10 and w shrinks to 15.
                if (x < _clipArea.X1)
                {
                    w -= _clipArea.X1 - x;
                    x = _clipArea.X1;
                }
                if (y < _clipArea.Y1)
                {
                    h -= _clipArea.Y1 - y;
                    y = _clipArea.Y1;
                }
                if (x + w > _clipArea.X2)
                    w = (_clipArea.X2 - x);
                if (y + h > _clipArea.Y2)
                    h = (_clipArea.Y2 - y);
            }
            // A rectangle lying wholly outside the clip area ends with zero or negative size here,
            // as does a negative width, so nothing is drawn.
            if ((w > 0) && (h > 0))
            {
                Canvas.AddBlock(x, y, w, h, color);
            }
        }

        public void DrawText(string text, double x, double y, Brush foreground, Typeface font, double fontSize)
        {
            Canvas.AddText(x, y, text, foreground, font, fontSize);
        }

        public void DrawFocusRect(double x, double y, double w, double h, System.Drawing.Brush brush)
        {
        }

        /// <summary>
        /// Only X is clamped into the clip range; Y is stored as given and LineTo does the vertical
        /// clipping.
        /// </summary>
        public void MoveTo(double x, double y)
        {
            if (HasClipArea())
            {
                if (x < _clipArea.X1)
                    x = _clipArea.X1;
                if (x > _clipArea.X2)
                    x = _clipArea.X2;
            }
            X = x;
            Y = y;
        }

        public void LineTo(double x, double y, Color color, int thickness = 1)
        {
            // Works on the bounding box of the segment from the pen to (x, y), so clipping is
            // exact for horizontal and vertical lines, which is what the callers shown here draw.
            double x0 = Math.Min(X, x);
            double y0 = Math.Min(Y, y);
            double w = Math.Abs(x - X);
            double h = Math.Abs(y - Y);
            if (HasClipArea())
            {
                // A segment wholly outside the clip area returns here without drawing and without
                // moving the pen.
                if (x0 > _clipArea.X2)
                    return;
                if (y0 > _clipArea.Y2)
                    return;
                if (x0 + w < _clipArea.X1)
                    return;
                if (y0 + h < _clipArea.Y1)
                    return;

                if (x0 < _clipArea.X1)
                {
                    w -= _clipArea.X1 - x0;
                    x0 = _clipArea.X1;
                }

                if (x0 + w > _clipArea.X2)
                    w = (_clipArea.X2 - x0);

                if (y0 < _clipArea.Y1)
                {
                    h -= _clipArea.Y1 - y0;
                    y0 = _clipArea.Y1;
                }

                if (y0 + h > _clipArea.Y2)
                    h = (_clipArea.Y2 - y0);
            }
            // The line runs from the clipped box's minimum corner to its maximum corner.
            Canvas.AddLine(x0, y0, x0 + w, y0 + h, color, thickness);
            // The pen lands on the clipped end in the direction of travel: from (0,5) to (50,5)
            // with X2=40, the line is drawn to 40 and X becomes 40, not 50.
            X = (x > X) ? (x0 + w) : (x0);
            Y = (y > Y) ? (y0 + h) : (y0);
        }

        public double X { get; set; }

        public double Y { get; set; }

        /// <summary>
        /// Later draws compare against these corners as given, so x1 and y1 are expected to be the
        /// smaller values.
        /// </summary>
        public void SetClipArea(double x1, double y1, double x2, double y2)
        {
            _clipArea = new ClipArea() { X1 = x1, Y1 = y1, X2 = x2, Y2 = y2 };
        }

        /// <summary>
        /// points is a flat x,y sequence whose last pair becomes the pen position; the points go to
        /// the canvas unchanged, without the clip area.
        /// </summary>
        public void AddPolyLine(double[] points, Color color)
        {
            int count = points.Length;
            if (count > 0)
            {
                double x = points[count - 2];
                double y = points[count - 1];
                Canvas.AddPolyLine(points, color);
                this.X = x;
                this.Y = y;
            }
        }

        /// <summary>
        /// Draws from the current pen to (x, y) without clipping, then moves the pen there.
        /// </summary>
        public void AddLineDotted(double x, double y, Color color, int dotSpace, int dotLength)
        {
            this.Canvas.AddLineDotted(this.X, this.Y, x, y, color, dotSpace, dotLength);
            this.X = x;
            this.Y = y;
        }

        public bool HasClipArea()
        {
            return _clipArea != null;
        }

        public void ClearClipArea()
        {
            _clipArea = null;
        }
    }
    public class DrawingUtility
    {
        /// <summary>
        /// Plot rectangle set by SetSizeData; DrawGrid and DrawTicks draw relative to it.
        /// </summary>
        public double fXStart { get; set; }
        public double fYStart { get; set; }
        public double fXWidth { get; set; }
        public double fYHeight { get; set; }

        public void SetSizeData(double x, double y, double w, double h)
        {
            fXStart = x;
            fYStart = y;
            fXWidth = w;
            fYHeight = h;
        }

        /// <summary>
        /// The single helper keeps the pen position and clip area across every call on this
        /// instance.
        /// </summary>
        DrawingUtilityHelper duh = new DrawingUtilityHelper();
        Color borderColor;

        public DrawingUtility()
        {
            borderColor = Windows11Palette.Palette.PrimaryBorderColor;
        }

        public DrawingContextCanvas Canvas
        {
            get { return duh.Canvas; }
            set { duh.Canvas = value; }
        }

        /// <summary>
        /// Throws when gridSize is below 1 or no Canvas is set. The border sits one unit outside
        /// the top-left of the plot rectangle and four units beyond its bottom-right.
        /// </summary>
        public void DrawGrid(double gridSize, Color color, bool backgroundOnly)
        {
            if (gridSize < 1)
                throw new ArgumentOutOfRangeException("gridSize < 1");

            if (Canvas == null)
                throw new NullReferenceException("Canvas is null");

            // Kanten
            duh.DrawEdge(fXStart - 1, fYStart - 1, fXStart + fXWidth + 4, fYStart + fYHeight + 4, borderColor);

            // Hintergrund
            duh.FillSolidRect(fXStart, fYStart, fXWidth, fYHeight, color);

            // Karo
            if (backgroundOnly)
                return;
            // Grid lines fall strictly inside the rectangle: fXStart=0, fXWidth=100, gridSize=25
            // gives vertical lines at 25, 50 and 75, and none at 100.
            for (double x = fXStart + gridSize; x < (fXStart + fXWidth); x += gridSize)
            {
                duh.MoveTo(x, fYStart);
                duh.LineTo(x, fYStart + fYHeight, borderColor, 1);
            }
            for (double y = fYStart + gridSize; y < (fYStart + fYHeight); y += gridSize)
            {
                duh.MoveTo(fXStart, y);
                duh.LineTo(fXStart + fXWidth, y, borderColor, 1);
            }
        }

        /// <summary>
        /// Draws one rectangular pulse from the current pen, which must already be at (xStart,
        /// yStart) on the baseline, moving yStep toward smaller y. Only xStart is returned (by
        /// ref). Example: xStart=10, yStart=100, high 20, low 60, yStep 30 draws to (10,70),
        /// (30,70), (30,100) and (90,100), leaving xStart at 90; with isLast the low stretch is
        /// skipped and xStart stays 30.
        /// </summary>
        public void DrawPositivePulse(ref double xStart, double yStart, double xHighStep, double xLowStep, double yStep, bool isLast, Color color)
        {
            yStart = yStart - yStep;
            duh.LineTo(xStart, yStart, color);
            xStart = xStart + xHighStep;
            duh.LineTo(xStart, yStart, color);
            yStart = yStart + yStep;
            duh.LineTo(xStart, yStart, color);
            if (!isLast)
            {
                xStart = xStart + xLowStep;
                duh.LineTo(xStart, yStart, color);
            }
        }

        /// <summary>
        /// Mirror of DrawPositivePulse: the pulse moves yStep toward larger y, and the same rules
        /// about the pen, xStart and isLast apply.
        /// </summary>
        public void DrawNegativePulse(ref double xStart, double yStart, double xHighStep, double xLowStep, double yStep, bool isLast, Color color)
        {

            yStart = yStart + yStep;
            duh.LineTo(xStart, yStart, color);
            xStart = xStart + xHighStep;
            duh.LineTo(xStart, yStart, color);
            yStart = yStart - yStep;
            duh.LineTo(xStart, yStart, color);
            if (!isLast)
            {
                xStart = xStart + xLowStep;
                duh.LineTo(xStart, yStart, color);
            }
        }

        /// <summary>
        /// Voltage scale: a short tick at the left edge every 10 V from the centre line up to
        /// maxVoltage, above it for positive pulses and below it for negative ones.
        /// </summary>
        public void DrawTicks(double yCenter, double height, double width, double vScale, PulseShape shape, double maxVoltage, Color color)
        {
            const double tickLength = 5.0;
            double oldX = duh.X;
            double oldY = duh.Y;
            // v runs 0, 10, 20 and so on while not above maxVoltage, so maxVoltage=25 gives three
            // levels, and v=0 puts a tick on the centre line. Any shape other than the two
            // monopolar ones gets ticks on both sides.
            for (double v = 0; v <= maxVoltage; v += 10.0)
            {
                if (shape != PulseShape.NegativeMonopolar)
                {
                    duh.MoveTo(fXStart, yCenter - v * vScale);
                    duh.LineTo(fXStart + tickLength, yCenter - v * vScale, color);
                }
                if (shape != PulseShape.PositiveMonopolar)
                {
                    duh.MoveTo(fXStart, yCenter + v * vScale);
                    duh.LineTo(fXStart + tickLength, yCenter + v * vScale, color);
                }
            }
            // Restores the pen so pulse drawing can continue after the ticks.
            duh.MoveTo(oldX, oldY);
        }

        /// <summary>
        /// This and the methods below forward to the helper, so they share its pen position and
        /// clip area.
        /// </summary>
        public void DrawText(string text, double x, double y, Brush foreground, Typeface font, double fontSize)
        {
            duh.DrawText(text, x, y, foreground, font, fontSize);
        }

        public void FillSolidRect(double x, double y, double w, double h, Color color)
        {
            duh.FillSolidRect(x, y, w, h, color);
        }

        public void MoveTo(double x, double y)
        {
            duh.MoveTo(x, y);
        }

        public void LineTo(double x, double y, Color color, int thickness = 1)
        {
            duh.LineTo(x, y, color, thickness);
        }

        public void DottedLineTo(double x, double y, Color color, int dotSpace, int dotLength)
        {
            duh.AddLineDotted(x, y, color, dotSpace, dotLength);
        }

        public void PolyLineTo(double[] points, Color color)
        {
            duh.AddPolyLine(points, color);
        }

        public void SetClipArea(double x1, double y1, double x2, double y2)
        {
            duh.SetClipArea(x1, y1, x2, y2);
        }

        public void ClearClipArea()
        {
            duh.ClearClipArea();
        }
    }
}
