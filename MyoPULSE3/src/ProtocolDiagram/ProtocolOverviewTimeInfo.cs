/*
 * Lays out and draws two kinds of annotation onto the Canvas held by Pdu. The first is time labels
 * with dashed markers at given x positions. The second is voltage and frequency labels set into
 * horizontal group spans, with small pulse-shape glyphs on either side. Callers queue entries with
 * Add or AddGroupInfo, which only record positions, then call Draw or DrawGroupInfo. Each draw
 * method first builds the FormattedText for every queued entry and then places paths using those
 * measured sizes. Fonts, size and brushes are read at draw time, and entries are never removed, so
 * another draw call adds a fresh set of paths for all of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Globalization;
using System.IO;
using OBRAZO.Graphics;
using OBRAZO.DataModels;
using Telerik.Windows.Controls;

namespace ProtocolDiagram
{
    public class ProtocolOverviewTimeInfo
    {
        /// <summary>
        /// One time label: x, y is where its marker starts, z is reassigned in Draw from list
        /// position, and ft holds the text measured in Draw.
        /// </summary>
        public class Info
        {
            public double         x;     
            public double         y;      
            public int            z;      
            public double         textx;
            public double         texty;
            public double         textw;
            public double         texth;
            public string         Text;
            public System.Windows.Media.FormattedText ft;
        }

        /// <summary>
        /// One group span along baseline y from startx to endx. DrawGroupInfo fills ft with the
        /// two-line monospaced label that is drawn, and ft2 with a one-line form such as "5v
        /// 200Hz".
        /// </summary>
        public class GroupInfo
        {
            public double                 startx;     
            public double                 endx;      
            public double                 y;      
            public int                    z;   
            public PulseGroup2            group;
            public System.Windows.Media.FormattedText ft;
            public System.Windows.Media.FormattedText ft2;
        }

        /// <summary>
        /// Receives every drawing call and owns the Canvas that label paths are added to; it must
        /// be set before Draw or DrawGroupInfo reach their first entry.
        /// </summary>
        public PulseDrawingUtility          Pdu { get; set; }

        public string FontFamily { get; set; } = "Verdana";
        /// <summary>
        /// Used for the group labels so the space-padded number columns line up.
        /// </summary>
        public string FontMonoFamily { get; set; } = "Lucida Console";
        public double FontSize { get; set; } = 12;
        /// <summary>
        /// When true, Draw renders the final queued time label ultra-bold and the rest thin; when
        /// false, all are thin.
        /// </summary>
        public bool   WriteLastInfoAsBold { get; set; } = true;

        /// <summary>
        /// Passed to every FormattedText and used for the time markers' dashed lines. The visible
        /// label glyphs are filled with the palette foreground brush instead, because only the text
        /// geometry is drawn.
        /// </summary>
        public System.Windows.Media.Brush TextBrush { get; set; } = Brushes.Gray;

        private List<Info>                       infos;
        private List<GroupInfo>                  groupinfo;

        public ProtocolOverviewTimeInfo()
        {
            infos = new List<Info>();
            groupinfo = new List<GroupInfo>();
        }

        /// <summary>
        /// Queues a label without measuring or drawing it; the z of 1 is overwritten when Draw
        /// runs.
        /// </summary>
        public void Add(string text, double x, double y)
        {
            infos.Add(new Info()
            {
                x = x,
                y = y,
                z = 1,
                textx = 0,
                texty = 0,
                textw = 0,
                texth = 0,
                Text = text
            });
        }

        /// <summary>
        /// Treats time as milliseconds and picks the shortest form for its size: 999 stays "999",
        /// 1500 gives "1.500", 75123 gives "1:15.123", and 3723004 gives "1:02:03.004".
        /// </summary>
        public void Add(UInt64 time, double x, double y)
        {
            string tstr = "";
            UInt64 value = time;

            if (value < 1000)
            {
                tstr = String.Format("{0}", value);
            }
            else if (value < 60 * 1000)
            {
                tstr = String.Format("{0}.{1:D3}", value / 1000, value % 1000);
            }
            else if (value < 60 * 60 * 1000)
            {
                UInt64 minutes = value / 1000 / 60;
                UInt64 seconds = (value / 1000) % 60;
                UInt64 ms =  (value) % 1000;

                tstr = String.Format("{0}:{1:D2}.{2:D3}", minutes, seconds, ms);
            }
            else
            {
                // Hours are not capped at a day, so 90000000 gives "25:00:00.000".
                UInt64 v = value / 1000;
                UInt64 hours = v / 3600;
                UInt64 minutes = (v % 3600) / 60;
                UInt64 seconds = ((v % 3600) % 60);
                UInt64 ms = (value) % 1000;

                tstr = String.Format("{0}:{1:D2}:{2:D2}.{3:D3}", hours, minutes, seconds, ms);
            }

            Add(tstr, x, y);
        }

        /// <summary>
        /// The first pass measures every label so the second can place each one using its width and
        /// height.
        /// </summary>
        public void Draw()
        {
            for (int i = 0; i < infos.Count; i++)
            {
                bool lb = WriteLastInfoAsBold && i == infos.Count - 1;

                var tinfo = infos[i];
                // Earlier entries get the larger value: with three labels, z is 3, 2 and 1.
                tinfo.z = infos.Count - i;
                tinfo.ft = new FormattedText(tinfo.Text,
                                          CultureInfo.GetCultureInfo("en-us"),
                                          FlowDirection.LeftToRight,
                                          new Typeface(FontFamily),
                                          FontSize,
                                          TextBrush);
                        tinfo.ft.SetFontWeight(lb?FontWeights.UltraBold:FontWeights.Thin);                              
            }

            // previous_right is the right edge, plus 4 padding, of the last placed label;
            // cummulative_height_delta is how far the current label is pushed down to clear it.
            double previous_right = 0;
            double cummulative_height_delta = 0;

            SolidColorBrush                 scb = new SolidColorBrush(Windows11Palette.Palette.PrimaryForegroundColor);
            scb.Freeze();

            foreach (var info in infos)
            {                
                double starty = info.y;

                Pdu.MoveTo(info.x, starty);

                // Labels sit left of their x. If this label's left edge would reach the previous
                // label's right edge, it drops one text height, and repeated overlaps keep
                // stacking; one clear gap resets it to the top row. Example: a 40-wide label at
                // x=100 leaves previous_right at 100, so a 40-wide label at x=120 would start at
                // 76 and moves down one height. The first label skips the test because
                // previous_right is still 0.
                if (previous_right > 0)
                {
                    if (info.x-info.ft.Width-4.0 <= previous_right)
                    {
                        cummulative_height_delta += info.ft.Height;                        
                    }
                    else
                    {
                        cummulative_height_delta = 0;
                    }
                }

                // The marker ends at x, level with the bottom of the label's possibly lowered row.
                Pdu.DashedLine(info.x, starty + cummulative_height_delta + info.ft.Height, TextBrush, 1, info.z);

                // Shifts only the text 4 down; the marker was already drawn to y plus delta plus
                // height.
                starty += 4;

                // The text becomes glyph geometry at origin 0,0 and is positioned afterwards with
                // Canvas.SetLeft and SetTop.
                var geo = info.ft.BuildGeometry(new Point(0,0));
                var path = new System.Windows.Shapes.Path
                {
                    Stroke = scb,
                    StrokeThickness = 0.5,
                    Fill = scb,
                    Data = geo
                };

                // The label's right edge sits 4 left of x; a label that would start left of the
                // canvas is pinned at left 4.
                double left = info.x - info.ft.Width - 4.0;
                if (left < 0)
                    left = 4;

                Canvas.SetLeft(path, left);
                Canvas.SetTop(path, starty + cummulative_height_delta);

                Pdu.DrawingCanvas.Children.Add(path);

                // Uses the pinned left, so a pinned label's right edge is width plus 8 rather than
                // x.
                previous_right = left + info.ft.Width + 4.0;
            }
        }

        /// <summary>
        /// Like Draw, this first measures every queued group, then lays each out. text_x and text_y
        /// carry over between iterations, and text_x = 0 means the group gets no label, brackets or
        /// glyphs.
        /// </summary>
        public void DrawGroupInfo()
        {
            foreach (var ginfo in groupinfo)
            {
                double voltage = ginfo.group.SimplePulseVoltage;
                // The period is low plus high time, and 1000 divided by it, rounded, is shown as
                // Hz: 2 + 3 gives 200. Floating-point division means a zero period gives infinity
                // instead of an exception.
                double frequency = Math.Round(1000.0/(ginfo.group.SimpleLowPulseTime + ginfo.group.SimpleHighPulseTime));

                string ss_voltage = string.Format("{0}",voltage);
                string ss_frequency  = string.Format("{0}",frequency);
                // ss is the character count of the longer number and serves as the right-alignment
                // width in the composite format, so both numbers end in the same column. With 5
                // and 200 it is 3, and the label reads "  5 v" above "200 Hz".
                string ss = string.Format("{0}",Math.Max(ss_voltage.Length, ss_frequency.Length));

                string s = string.Format("{0,"+ss+"} v\n{1,"+ss+"} Hz", voltage, frequency);
                string s2 = string.Format("{0}v {1}Hz", voltage, frequency);

                ginfo.ft = new FormattedText(s,
                                          CultureInfo.GetCultureInfo("en-us"),
                                          FlowDirection.LeftToRight,
                                          new Typeface(FontMonoFamily),
                                 FontSize,
                                 TextBrush);
                ginfo.ft2 = new FormattedText(s2,
                                          CultureInfo.GetCultureInfo("en-us"),
                                          FlowDirection.LeftToRight,
                                          new Typeface(FontFamily),
                                 FontSize,
                                 TextBrush);
            }

            double text_x = 0;
            double text_y = 0;

            SolidColorBrush scb = new SolidColorBrush(Windows11Palette.Palette.PrimaryForegroundColor);
            scb.Freeze();

            for (int i = 0; i < groupinfo.Count; i++)
            {
                var ginfo = groupinfo[i];

                double length = ginfo.endx - ginfo.startx;
                // The label is placed centred on the span.
                double center = ginfo.startx + (ginfo.endx-ginfo.startx)/2;

                // This holds exactly when the label is wider than the span, because only then is
                // center minus half the width below startx. Such groups end with text_x = 0 and
                // are skipped.
                if (center - ginfo.ft.Width/2 < ginfo.startx)
                {
                    if (ginfo.ft.Width <= length - 8)
                    {
                        text_x = ginfo.startx + 4;
                        text_y = ginfo.y-ginfo.ft.Height/2;
                    }
                    else
                    {
                        text_x = 0;
                    }
                }
                else
                {
                    text_x = center-ginfo.ft.Width/2;
                    text_y = ginfo.y-ginfo.ft.Height/2;
                }

                // Also skips a centred label whose left edge is at or before x = 0.
                if (text_x > 0)
                {
                    // Everything drawn for a group uses z 2.
                    int z = 2;
                    var geo = ginfo.ft.BuildGeometry(new Point(0, 0));
                    var path = new System.Windows.Shapes.Path
                    {
                        HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                        Stroke = scb,
                        StrokeThickness = 0.5,
                        Fill = scb,
                        Data = geo
                    };

                    Canvas.SetLeft(path, text_x);
                    Canvas.SetTop(path, text_y);
                    Panel.SetZIndex(path, z);

                    Pdu.DrawingCanvas.Children.Add(path);

                    // Draws the baseline from startx to 4 left of the label, and from 4 right of
                    // it to endx. Each segment is closed by a vertical bar as tall as the label,
                    // so the text sits in a bracketed gap.
                    Pdu.MoveTo(ginfo.startx, ginfo.y);
                    Pdu.LineTo(text_x-4, ginfo.y, scb, 1, z);

                    Pdu.MoveTo(text_x-4, text_y);
                    Pdu.LineTo(text_x-4, text_y + ginfo.ft.Height, scb, 1, z);

                    Pdu.MoveTo(text_x+ginfo.ft.Width+4, ginfo.y);
                    Pdu.LineTo(ginfo.endx, ginfo.y, scb, 1, z);

                    Pdu.MoveTo(text_x+ginfo.ft.Width+4, text_y);
                    Pdu.LineTo(text_x+ginfo.ft.Width+4, text_y + ginfo.ft.Height, scb, 1, z);

                    // small_height is both the glyph width and, as small_height2, its height.
                    // small_hstep is the gap between glyphs: a 40th of the span but at least 5, so
                    // a 400-wide span gives 10.
                    double small_height = 5;
                    double small_hstep  = Math.Max(small_height, (ginfo.endx-ginfo.startx)/40.0);
                    double small_step   = small_hstep;
                    double small_height2 = small_height;

                    // A bipolar cycle is a positive and a negative glyph, so it needs twice the
                    // room before any are drawn.
                    if (ginfo.group.SimplePulseShape == PulseShape.Bipolar)
                    {
                        small_step = small_hstep*2;
                    }

                    // Only the left gap is tested, but the label is centred, so the right gap has
                    // the same width and both sides get glyphs or neither does.
                    if (Math.Abs(text_x-4 - ginfo.startx) > small_step)
                    {
                        double save_text_x = text_x;

                        text_x -= 4;

                        // Glyph outlines use half the thickness of the bracket lines.
                        SolidColorBrush pathClr =  scb;
                        double pathThickness = 0.5;

                        // Walks leftwards from the left bracket. A break inside the switch leaves
                        // only the switch; the while test then ends the walk because text_x has
                        // passed startx.
                        Pdu.MoveTo(text_x, ginfo.y);

                        while (text_x > ginfo.startx)
                        {
                            switch (ginfo.group.SimplePulseShape) 
                            {
                                // Each pass draws an upward glyph, a gap, a downward glyph and
                                // another gap.
                                case PulseShape.Bipolar:

                                    Pdu.LineTo(text_x, ginfo.y-     small_height2, pathClr, pathThickness, z);
                                    text_x -= small_height;
                                    if (text_x < ginfo.startx)
                                        break;
                                    Pdu.LineTo(text_x, ginfo.y - small_height2, pathClr, pathThickness, z);
                                    Pdu.LineTo(text_x, ginfo.y, pathClr, pathThickness, z);
                                    text_x -= small_hstep;

                                    if (text_x < ginfo.startx)
                                        break;
                                    Pdu.MoveTo(text_x, ginfo.y);
                                    Pdu.LineTo(text_x, ginfo.y + small_height2, pathClr, pathThickness, z);
                                    text_x -= small_height;
                                    if (text_x < ginfo.startx)
                                        break;
                                    Pdu.LineTo(text_x, ginfo.y + small_height2, pathClr, pathThickness, z);
                                    Pdu.LineTo(text_x, ginfo.y, pathClr, pathThickness, z);
                                    text_x -= small_hstep;
                                    if (text_x < ginfo.startx)
                                        break;
                                    Pdu.MoveTo(text_x, ginfo.y);
                                    break;

                                // Rises to y minus the height, which is upward on the canvas, runs
                                // small_height left and drops back. It then skips small_hstep with
                                // MoveTo, so only the baseline drawn earlier shows in the gap.
                                case PulseShape.PositiveMonopolar:
                                    Pdu.LineTo(text_x, ginfo.y - small_height2, pathClr, pathThickness, z);
                                    text_x -= small_height;
                                    if (text_x < ginfo.startx)
                                        break;
                                    Pdu.LineTo(text_x, ginfo.y - small_height2, pathClr, pathThickness, z);
                                    Pdu.LineTo(text_x, ginfo.y, pathClr, pathThickness, z);
                                    text_x -= small_hstep;

                                    if (text_x < ginfo.startx)
                                        break;
                                    Pdu.MoveTo(text_x, ginfo.y);
                                    break;

                                // Same steps as the positive case, but below the baseline.
                                case PulseShape.NegativeMonopolar:
                                    Pdu.LineTo(text_x, ginfo.y + small_height2, pathClr, pathThickness, z);
                                    text_x -= small_height;
                                    if (text_x < ginfo.startx)
                                        break;
                                    Pdu.LineTo(text_x, ginfo.y + small_height2, pathClr, pathThickness, z);
                                    Pdu.LineTo(text_x, ginfo.y, pathClr, pathThickness, z);
                                    text_x -= small_hstep;

                                    if (text_x < ginfo.startx)
                                        break;
                                    Pdu.MoveTo(text_x, ginfo.y);
                                    break;
                            }
                        }

                        // Restarts at the right bracket and mirrors the walk towards endx,
                        // stopping once text_x is past it.
                        text_x = save_text_x + ginfo.ft.Width + 4;

                        Pdu.MoveTo(text_x, ginfo.y);

                        while (text_x < ginfo.endx)
                        {
                            switch (ginfo.group.SimplePulseShape)
                            {
                                case PulseShape.Bipolar:
                                    Pdu.LineTo(text_x, ginfo.y - small_height2, pathClr, pathThickness, z);
                                    text_x += small_height;
                                    if (text_x > ginfo.endx)
                                        break;
                                    Pdu.LineTo(text_x, ginfo.y - small_height2, pathClr, pathThickness, z);
                                    Pdu.LineTo(text_x, ginfo.y, pathClr, pathThickness, z);
                                    text_x += small_hstep;

                                    if (text_x > ginfo.endx)
                                        break;
                                    Pdu.MoveTo(text_x, ginfo.y);
                                    Pdu.LineTo(text_x, ginfo.y + small_height2, pathClr, pathThickness, z);
                                    text_x += small_height;
                                    if (text_x > ginfo.endx)
                                        break;
                                    Pdu.LineTo(text_x, ginfo.y + small_height2, pathClr, pathThickness, z);
                                    Pdu.LineTo(text_x, ginfo.y, pathClr, pathThickness, z);
                                    text_x += small_hstep;
                                    if (text_x > ginfo.endx)
                                        break;
                                    Pdu.MoveTo(text_x, ginfo.y);
                                    break;

                                case PulseShape.PositiveMonopolar:
                                    Pdu.LineTo(text_x, ginfo.y - small_height2, pathClr, pathThickness, z);
                                    text_x += small_height;
                                    if (text_x > ginfo.endx)
                                        break;
                                    Pdu.LineTo(text_x, ginfo.y - small_height2, pathClr, pathThickness, z);
                                    Pdu.LineTo(text_x, ginfo.y, pathClr, pathThickness, z);
                                    text_x += small_hstep;

                                    if (text_x > ginfo.endx)
                                        break;
                                    Pdu.MoveTo(text_x, ginfo.y);
                                    break;

                                case PulseShape.NegativeMonopolar:
                                    Pdu.LineTo(text_x, ginfo.y + small_height2, pathClr, pathThickness, z);
                                    text_x += small_height;
                                    if (text_x > ginfo.endx)
                                        break;
                                    Pdu.LineTo(text_x, ginfo.y + small_height2, pathClr, pathThickness, z);
                                    Pdu.LineTo(text_x, ginfo.y, pathClr, pathThickness, z);
                                    text_x += small_hstep;

                                    if (text_x > ginfo.endx)
                                        break;
                                    Pdu.MoveTo(text_x, ginfo.y);
                                    break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only records the span; the label text is computed from the group's values when
        /// DrawGroupInfo runs.
        /// </summary>
        public void AddGroupInfo(PulseGroup2 group, double startx, double endx, double y)
        {
            groupinfo.Add(new GroupInfo()
            {
                startx = startx,
                endx = endx,
                group = group,
                y = y,
                z = 1
            });
        }
    }
}
