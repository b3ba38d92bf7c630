/*
 * Draws pulse graphics onto a WPF Canvas by adding Line, Rectangle and Border children at absolute
 * positions, each with an explicit z-index. A current pen position is set by MoveTo and advanced
 * by LineTo and DashedLine, so successive line calls chain into a polyline. FillRect also draws
 * from that same position. DrawingCanvas must be assigned before any drawing call, and Area must
 * be set before DrawGrid, which fills the area and then rules lines across it.
 */
using MyoPULSE3;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace OBRAZO.Graphics {
    /// <summary>
    /// Rectangle given by its top-left corner and size; X2 and Y2 expose the far edges.
    /// </summary>
    public struct Rect {
        public double x;
        public double y;
        public double w;
        public double h;

        public Rect(double x, double y, double w, double h) {
            this.x = x;
            this.y = y;
            this.w = w;
            this.h = h;
        }

        public double X1 { get => x; set => x = value; }
        public double Y1 { get => y; set => y = value; }
        /// <summary>
        /// Setting X2 keeps the left edge and changes the width: with x 10 and w 5, X2 reads 15,
        /// and setting X2 to 20 makes w 10.
        /// </summary>
        public double X2 { get => X1 + w; set => w = value - X1; }
        public double Y2 { get => Y1 + h; set => h = value - Y1; }
    }


    public class PulseDrawingUtility {
        private Brush brushUsedOnBackground;
        /// <summary>
        /// Current pen position shared by MoveTo, LineTo, DashedLine and FillRect.
        /// </summary>
        private double _curx;
        private double _cury;

        public Graphics.Rect Area { get; set; }
        private Canvas _canvas;

        public Canvas DrawingCanvas {
            get => _canvas;
            set {
                _canvas = value;
            }
        }

        public void FillRect(double w, double h, Brush brush, int zindex = 1) {
            FillSolidRect(_curx, _cury, w, h, brush, zindex);
        }
        public void DrawGrid(double gridSize, Brush brush, bool backgroundOnly = false, int zindex = 1) {

            // Sizes below one return before anything is drawn, including the background fill, and
            // a zero step can never reach the loops below.
            if (gridSize < 1)
                return;

            DrawEdge(Area.x - 1, Area.y - 1, Area.x + Area.w + 4, Area.y + Area.h + 4);
            FillSolidRect(Area.x, Area.y, Area.w, Area.h, brush, zindex);

            if (!backgroundOnly) {
                Pen pen = new Pen(Brushes.Gray, 2);

                // Lines start one step in from the left edge and stop short of the right edge.
                // With Area x 0, w 100 and gridSize 25, lines fall at 25, 50 and 75 but not at
                // 100.
                for (double right = Area.x + Area.w, gridX = Area.x + gridSize; gridX < right; gridX += gridSize) {
                    MoveTo(gridX, Area.y);
                    LineTo(gridX, Area.y + Area.h, pen.Brush, 2, zindex);
                }

                for (double bottom = Area.y + Area.h, gridY = Area.y + gridSize; gridY < bottom; gridY += gridSize) {
                    MoveTo(Area.x, gridY);
                    LineTo(Area.x + Area.w, gridY, pen.Brush, 2, zindex);
                }
            }
        }

        public void DashedLine(double x, double y, Brush brush, double thickness, int zindex = 1) {
            var line = new Line { Stroke = brush,
                StrokeDashArray = new System.Windows.Media.DoubleCollection() { 2, 2 },
                StrokeThickness = thickness, X1 = _curx, Y1 = _cury, X2 = x, Y2 = y };
            // Moving the current point to the line's end lets the next LineTo or DashedLine
            // continue from here.
            _curx = x;
            _cury = y;
            Panel.SetZIndex(line, zindex);
            _canvas.Children.Add(line);
        }


        public void LineTo(double x, double y, Brush brush, double thickness, int zindex = 1) {
            var line = new Line
            {
                Stroke = brush,
                StrokeThickness = thickness,
                X1 = _curx,
                Y1 = _cury,
                X2 = x,
                Y2 = y
            };
            _curx = x;
            _cury = y;
            Panel.SetZIndex(line, zindex);
            _canvas.Children.Add(line);
        }

        public void MoveTo(double x, double y) {
            _curx = x;
            _cury = y;
        }

        public void DrawEdge(double x1, double y1, double x2, double y2) {
        }

        /// <summary>
        /// Stroke and fill use the same brush, and placement comes from the Canvas Left and Top
        /// attached properties. A negative height draws upwards from y.
        /// </summary>
        public void FillSolidRect(double x, double y, double w, double h, Brush brush, int zindex = 1) {
            if (h < 0) {
                y += h;
                h = -h;
            }
            var r = new Rectangle
            {
                Stroke = brush,
                Fill = brush,
                Width = w,
                Height = h
            };
            Canvas.SetLeft(r, x);
            Canvas.SetTop(r, y);
            Panel.SetZIndex(r, zindex);
            _canvas.Children.Add(r);
        }
        public Brush CreateBrushFromRGB(byte r, byte g, byte b) {
            return new SolidColorBrush(Color.FromRgb(r, g, b));
        }
        public void SetBackground(Brush brush) {
            brushUsedOnBackground = brush;
        }
        public void ClearBackground() {
            brushUsedOnBackground = null;
        }
        public void DrawBorder(double x, double y, double w, double h) {
            // Nothing is added unless SetBackground has supplied a brush. Z-index 0 keeps the
            // border beneath shapes drawn with the default z-index of 1.
            if(brushUsedOnBackground != null) {
                var border = new Border();
                border.Background = brushUsedOnBackground;
                border.Width = w;
                border.Height = h;
                Canvas.SetTop(border, y);
                Canvas.SetLeft(border, x);
                Panel.SetZIndex(border, 0);

                _canvas.Children.Add(border);
            }
        }
    }
}
