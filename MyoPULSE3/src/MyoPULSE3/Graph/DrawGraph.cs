/*
 * Canvas drawing helpers built from WPF shapes. DrawChannel writes a title TextBlock and offsets
 * the content area below it. Its pulse helpers emit connected black Line segments and advance a
 * PulseParams cursor passed by reference, so consecutive pulses join end to end.
 * PulseDrawingUtility keeps its own pen position, set by MoveTo and advanced by LineTo and
 * DashedLine, and fills a background and grid inside its Area on DrawingCanvas.
 * StimulatorDeviceProtocol clears a canvas and picks a drawing path depending on whether a data
 * model is assigned.
 */
using OBRAZO;
using OBRAZO.DataModels;
using OBRAZO.DataModels.Session;
using System;
using System.Windows.Controls;
using System.Windows.Shapes;
using Telerik.Windows.Controls;
using System.Windows.Media;

namespace MyoPULSE3.Graph
{
    public class DrawChannel
    {
        /// <summary>
        /// This field is assigned only in Draw, and LineTo adds to it, so Draw must run before any
        /// pulse drawing.
        /// </summary>
        private Canvas canvas;

        /// <summary>
        /// The title height is a fixed 15 and is not measured from the rendered text; Draw shifts
        /// the content down by this amount.
        /// </summary>
        private double DrawTitle(Canvas canvas, string title, double x, double y)
        {
            System.Windows.Controls.TextBlock t = new System.Windows.Controls.TextBlock();
            t.Text = title;
            t.Foreground = System.Windows.Media.Brushes.Black;
            Canvas.SetLeft(t, x);
            Canvas.SetTop(t, y);
            canvas.Children.Add(t);

            return 15;
        }
        private double DrawChannelContent(Canvas canvas, double x, double y, double w, double h)
        {
            DrawChannelOnCanvas(x, y, w, h, false);
            return h;
        }

        /// <summary>
        /// The canvas is stored before the content is drawn because the content helpers use the
        /// field. The return value is the content height only, without the title.
        /// </summary>
        public double Draw(Canvas canvas, double x, double y, double w, double h)
        {
            double titleHeight = DrawTitle(canvas, String.Format("Channel {0}", ""), x, y);
            y += titleHeight;
            this.canvas = canvas;
            return DrawChannelContent(canvas, x, y, w, h);
        }

        private double CalculatePulseTime()
        {
            double time = 0;
            return time;
        }

        /// <summary>
        /// Adds a 20-unit top margin and, for the three listed shapes, half the height, which
        /// places the baseline mid-area so pulses can rise or fall. Example: height 100 and ystart
        /// 10 give 80; any other shape gives 30.
        /// </summary>
        private double AdjustYStart(double height, double ystart, PulseGroup2 group)
        {
            ystart += 20;
            switch (group.SimplePulseShape)
            {
                case PulseShape.Bipolar:
                    ystart += height / 2;
                    break;
                case PulseShape.PositiveMonopolar:
                    ystart += height / 2;
                    break;
                case PulseShape.NegativeMonopolar:
                    ystart += height / 2;
                    break;
            }
            return ystart;
        }

        private double CalculateRunningTime()
        {
            double time = 0;
            return time;
        }

        private double[] GetCurrentGroupAndTimer()
        {
            double[] result = { 0, 0, 0 };
            return result;
        }

        private double IsCurrentTimePauseBetweenGroups(double timeMS)
        {
            double result = 0;
            return result;
        }

        private int GetTrainCount(int group)
        {
            int count = 0;
            return count;
        }

        private void DrawCompleteTrainPulse(double x, double y, double w, double h, bool voltageScale)
        {
        }

        private void FillSolidRect(double x, double y, double w, double h, int color)
        {
        }

        private void DrawChannelOnCanvas(double x, double y, double w, double h, bool voltageScale)
        {
        }

        /// <summary>
        /// Screen y grows downward, so this draws the pulse below the baseline: down by ystep,
        /// across by xhighstep, back up, and then a low stretch at the baseline unless it is the
        /// last pulse. Example: start (0,50), ystep 10, high 4, low 6 gives segments ending at
        /// (0,60), (4,60), (4,50) and (10,50).
        /// </summary>
        private void DrawNegativePulse(ref PulseParams pparams)
        {
            double x1 = pparams.xstart;
            double y1 = pparams.ystart;
            pparams.ystart += pparams.ystep;
            LineTo(x1, y1, pparams.xstart, pparams.ystart);

            x1 = pparams.xstart;
            y1 = pparams.ystart;
            pparams.xstart += pparams.xhighstep;
            LineTo(x1, y1, pparams.xstart, pparams.ystart);

            x1 = pparams.xstart;
            y1 = pparams.ystart;
            pparams.ystart -= pparams.ystep;
            LineTo(x1, y1, pparams.xstart, pparams.ystart);

            x1 = pparams.xstart;
            y1 = pparams.ystart;

            if (!pparams.islast)
            {
                pparams.xstart += pparams.xlowstep;
                LineTo(x1, y1, pparams.xstart, pparams.ystart);
            }
        }

        /// <summary>
        /// This mirrors the negative pulse, drawing above the baseline by subtracting ystep first.
        /// For a last pulse the cursor stops right after the falling edge.
        /// </summary>
        private void DrawPositivePulse(ref PulseParams pparams)
        {
            double x1 = pparams.xstart;
            double y1 = pparams.ystart;
            pparams.ystart -= pparams.ystep;
            LineTo(x1, y1, pparams.xstart, pparams.ystart);

            x1 = pparams.xstart;
            y1 = pparams.ystart;
            pparams.xstart += pparams.xhighstep;
            LineTo(x1, y1, pparams.xstart, pparams.ystart);

            x1 = pparams.xstart;
            y1 = pparams.ystart;
            pparams.ystart += pparams.ystep;
            LineTo(x1, y1, pparams.xstart, pparams.ystart);

            x1 = pparams.xstart;
            y1 = pparams.ystart;

            if (!pparams.islast)
            {
                pparams.xstart += pparams.xlowstep;
                LineTo(x1, y1, pparams.xstart, pparams.ystart);
            }
        }

        /// <summary>
        /// Lines use the black brush and the default thickness and go onto the canvas stored by
        /// Draw.
        /// </summary>
        private void LineTo(double x1, double y1, double x2, double y2)
        {
            Line line = new Line();
            line.Stroke = System.Windows.Media.Brushes.Black;
            line.X1 = x1;
            line.Y1 = y1;
            line.X2 = x2;
            line.Y2 = y2;
            canvas.Children.Add(line);
        }
    }

    /// <summary>
    /// Because this is a struct, code reading Area gets a copy, and assigning Area.x directly does
    /// not compile; a whole new Rect must be assigned. Inside this namespace the name Rect refers
    /// to this type.
    /// </summary>
    public struct Rect
    {
        public double x; // top left
        public double y; // top left
        public double w; // width
        public double h; // height
        public Rect(double x, double y, double w, double h)
        {
            this.x = x;
            this.y = y;
            this.w = w;
            this.h = h;
        }
    }
    public class PulseDrawingUtility
    {
        /// <summary>
        /// The current pen position is shared by MoveTo, LineTo and DashedLine, and each line
        /// starts from it.
        /// </summary>
        private double _curx;
        private double _cury;
        private System.Windows.Controls.Canvas _canvas;

        public Rect Area
        {
            get;
            set;
        }

        public System.Windows.Controls.Canvas DrawingCanvas
        {
            get
            {
                return _canvas;
            }
            set
            {
                _canvas = value;
            }
        }

        /// <summary>
        /// Input outside 0.1 to 80 volts, or with a zero time, is ignored. The vertical step maps
        /// 80 to half the area height, and the horizontal step fits nine periods of two highs plus
        /// one low. Example: height 160 gives 1 per unit; width 900 with high 1 and low 8 gives 10.
        /// </summary>
        public void DrawSinglePulse(PulseShape shape, double voltage, double highPulseTime, double lowPulseTime)
        {
            if (voltage < 0.1 || voltage > 80.0 || highPulseTime == 0 || lowPulseTime == 0)
                return;

            double vstep = this.Area.h / 80.0 / 2;
            double hstep = this.Area.w / ((2 * highPulseTime + lowPulseTime) * 9);
        }

        public void DrawContinuingPulse(PulseShape shape, double voltage, double highPulseTime, double lowPulseTime)
        {
        }

        /// <summary>
        /// A grid size below 1 returns early, since a zero step would never advance the loops. The
        /// background is added before the lines so that the lines sit on top. Lines start one step
        /// in from the left and top and stop before the far edges; for example, x 0, width 50 and
        /// step 20 put vertical lines at 20 and 40.
        /// </summary>
        public void DrawGrid(double gridSize, Brush brush, bool backgroundOnly = false)
        {
            if (gridSize < 1)
                return;

            DrawEdge(this.Area.x - 1, this.Area.y - 1, this.Area.x + this.Area.w + 4, this.Area.y + this.Area.h + 4);
            FillSolidRect(this.Area.x, this.Area.y, this.Area.w, this.Area.h, brush);
            if (backgroundOnly == false)
            {
                System.Windows.Media.Pen p = new System.Windows.Media.Pen(System.Windows.Media.Brushes.Gray, 2);
                double right = this.Area.x + this.Area.w;
                for (double x = this.Area.x + gridSize; x < right; x += gridSize)
                {
                    MoveTo(x, this.Area.y);
                    LineTo(x, this.Area.y + this.Area.h, p.Brush, 2);
                }
                double bottom = this.Area.y + this.Area.h;
                for (double y = this.Area.y + gridSize; y < bottom; y += gridSize)
                {
                    MoveTo(this.Area.x, y);
                    LineTo(this.Area.x + this.Area.w, y, p.Brush, 2);
                }
            }
        }

        /// <summary>
        /// The dash pattern is 2 on, 2 off, in multiples of the thickness. The pen moves to the end
        /// point, like LineTo.
        /// </summary>
        public void DashedLine(double x, double y, Brush brush, double thickness)
        {
            Line line = new Line();
            line.Stroke = brush;
            line.StrokeDashArray = new System.Windows.Media.DoubleCollection { 2, 2 };
            line.StrokeThickness = thickness;
            line.X1 = this._curx;
            line.Y1 = this._cury;
            line.X2 = x;
            line.Y2 = y;
            this._curx = x;
            this._cury = y;
            this._canvas.Children.Add(line);
        }

        /// <summary>
        /// Each call draws from the current pen position and then moves the pen there, so
        /// successive calls form a polyline; MoveTo sets the start point.
        /// </summary>
        public void LineTo(double x, double y, Brush brush, double thickness)
        {
            Line line = new Line();
            line.Stroke = brush;
            line.StrokeThickness = thickness;
            line.X1 = this._curx;
            line.Y1 = this._cury;
            line.X2 = x;
            line.Y2 = y;
            this._curx = x;
            this._cury = y;
            this._canvas.Children.Add(line);
        }

        public void MoveTo(double x, double y)
        {
            this._curx = x;
            this._cury = y;
        }

        public void DrawEdge(double x1, double y1, double x2, double y2)
        {
        }

        /// <summary>
        /// Stroke and fill share the brush, so the edge does not show. The rectangle is placed with
        /// Canvas attached properties, so DrawingCanvas must be set first.
        /// </summary>
        public void FillSolidRect(double x, double y, double w, double h, Brush brush)
        {
            System.Windows.Shapes.Rectangle rect = new System.Windows.Shapes.Rectangle();
            rect.Stroke = brush;
            rect.Fill = brush;
            rect.Width = w;
            rect.Height = h;
            Canvas.SetLeft(rect, x);
            Canvas.SetTop(rect, y);
            this._canvas.Children.Add(rect);
        }

        /// <summary>
        /// Color.FromRgb sets alpha to 255, so the brush is always opaque.
        /// </summary>
        public Brush CreateBrushFromRGB(byte r, byte g, byte b)
        {
            System.Windows.Media.Color c = System.Windows.Media.Color.FromRgb(r, g, b);
            System.Windows.Media.SolidColorBrush brush = new System.Windows.Media.SolidColorBrush(c);
            return brush;
        }
    }

    public class StimulatorDeviceProtocol
    {
        private ViewModels.StimulatorMainViewModel _datamodel;

        public ViewModels.StimulatorMainViewModel DataModel
        {
            get
            {
                return _datamodel;
            }
            set
            {
                _datamodel = value;
            }
        }

        private void DrawModelContent(Canvas canvas)
        {
        }

        private void DrawNoModelContent(Canvas canvas)
        {
        }
        /// <summary>
        /// Clearing first makes each call a full redraw instead of stacking shapes on the earlier
        /// ones.
        /// </summary>
        public void Draw(Canvas canvas)
        {
            canvas.Children.Clear();
            if (this._datamodel == null)
            {
                DrawNoModelContent(canvas);
            }
            else
            {
                DrawModelContent(canvas);
            }
        }
    }
}
