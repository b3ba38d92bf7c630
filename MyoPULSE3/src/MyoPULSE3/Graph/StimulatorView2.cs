/*
 * Renders one horizontal strip per stimulator channel onto a DrawingContextCanvas. Draw stores the
 * canvas, the rectangle and the session taken from GraphModel. OnDraw then checks that state,
 * decides which channels to show and splits the height into equal bands. For each shown channel it
 * draws a grid, passes the band to a single-pulse, continuous-pulse or train-sequence renderer
 * according to the pulse type, and adds a label. The renderers turn pulse times into pixels
 * through an xStep and voltages through a yStep, and place the zero line with AdjustYStart. OnDraw
 * relies on Canvas, Rect and Session being set beforehand, which Draw does.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using OBRAZO;
using OBRAZO.DataModels;
using OBRAZO.DataModels.Session;
using Telerik.Windows.Controls;
using MyoPULSE3.StimulatorViewModels;
using MyoPULSE32.Graph;


namespace MyoPULSE3.Graph
{
    /// <summary>
    /// Keeps the canvas, target rectangle and session between calls, so the drawing methods read
    /// them from properties instead of taking them as parameters.
    /// </summary>
    public class StimulatorView2 
    {
        /// <summary>
        /// Vertical pixels reserved above each channel band, where the channel label is drawn.
        /// </summary>
        private const int HEADER_SPACE = 10;
        /// <summary>
        /// Axis ticks are drawn only when a band's usable height, after RIGHT_BORDER is taken off,
        /// is at least this many pixels.
        /// </summary>
        private const double MINIMUM_TICK_HEIGHT = 50.0;
        /// <summary>
        /// Pixels taken off a band's height before voltage scaling. Pause fills and cursor lines in
        /// the train renderer extend back over this strip.
        /// </summary>
        private const double RIGHT_BORDER = 30.0;

        /// <summary>
        /// Number of channels considered in the current pass: the smaller of the session's value
        /// count and the licensed channel count.
        /// </summary>
        private int _channels;
        /// <summary>
        /// Number of channels that actually get a band. It starts at _channels and is lowered once
        /// for each channel that is deselected.
        /// </summary>
        private int _realchannels;
        public Rect		                        Rect {get; set;}
        public DrawingContextCanvas             Canvas { get; set; }
        public GraphModel GraphModel {get;set;}
		public StimulatorSession Session {get;set;}
 		/// <summary>
 		/// Used by OnDraw to derive the grid spacing as width / (Seconds + 1).
 		/// </summary>
 		public int Seconds { get; set; } // Zeitinterval in Sekunden-> vertikale Linien
        /// <summary>
        /// Counts up by one per OnDraw call until it reaches 5. A channel whose status is above
        /// STATUS_NOPULSE resets it to 0 first, so after such a call it reads 1.
        /// </summary>
        public int RedrawDelay { get; set; }
        public bool VoltageScale { get; set; }
        /// <summary>
        /// Width of the time window in the renderer's time units. Each renderer overwrites it
        /// before computing xStep, so the initial 10.0 matters only until the first draw.
        /// </summary>
        public double WindowSize { get; set; } = 10.0;
		#region Basic Stuff

        /// <summary>
        /// A rectangle with zero or negative width or height is ignored entirely, so the stored
        /// Canvas, Rect and Session keep their previous values.
        /// </summary>
        public void Draw(DrawingContextCanvas canvas, Rect rect)
	    {
	        if (rect.w > 0 && rect.h > 0)
	        {
	            Canvas		= canvas;
	            Rect		= rect;
	            // The session is re-read from GraphModel on every draw, so a session replaced in
	            // the model is picked up on the next frame.
	            Session		= GraphModel.StimulatorSession;
	            canvas.SizeOfCanvas = rect;
	            try
	            {
	                // The precondition failures that OnDraw throws are all
	                // InvalidOperationException and are swallowed here, so a not-yet-ready model
	                // just produces no drawing. Any other exception type propagates to the caller.
	                OnDraw();
	            }
	            catch (InvalidOperationException)
	            {
	            }
	        }
	    }


        /// <summary>
        /// Returns 0 after drawing, -1 when the session is still loading from a file, and -2 when
        /// the channel count is outside 1 to STIMULATOR_CHANNELS. Missing canvas, model, periodic
        /// info, session or an empty rectangle are reported by throwing instead of by return code.
        /// </summary>
        public int OnDraw()
        {
            int ret = 0;

            if (Canvas == null)
            {
                throw new InvalidOperationException("Canvas is null");
            }

            if (GraphModel == null)
            {
                throw new InvalidOperationException("GraphModel is null");
            }

            if (GraphModel.PeriodicUpdateStimulatorInfo == null)
            {
                throw new InvalidOperationException("GraphModel.PeriodicUpdateStimulatorInfo  is null");
            }

            if (Session == null)
            {
                throw new InvalidOperationException("Session is null");
            }

            if (Rect.h == 0 || Rect.w == 0)
            {
                throw new InvalidOperationException("Rect is null");
            }

            // Skipped before CreateBitmap, so a session that is loading leaves the canvas bitmap
            // untouched.
            if (Session.IsLoadingFromFile)
            {
                return -1;
            }
           
            Canvas.CreateBitmap();
            // Capped by the license, so channels beyond the licensed count are never drawn even if
            // the session holds values for them.
            _channels = Math.Min(Session.Values.Count, MyoPULSE3.SharedConfig.Instance().License.NumberOfChannels);

            if (_channels < 1 || _channels > OBRAZO.Constants.STIMULATOR_CHANNELS)
            {
                return (-2);
            }
            _realchannels = _channels;

            // Every channel starts selected; the loop below clears the flag for channels that
            // should not get a band.
            bool[] channelSelected = new bool[_channels];

            for (int i = 0; i < _channels; i++)
            {
                channelSelected[i] = true;
            }


            bool redraw = false;
            // Looks for any channel that is currently producing pulses; finding one restarts the
            // RedrawDelay count and stops the search.
            for (int i = 0; i < _channels; i++)
            {
                if (GraphModel.PeriodicUpdateStimulatorInfo.Channels[i].Status > StimulatorStatus.STATUS_NOPULSE)
                {
                    RedrawDelay = 0;
                    redraw = true;
                    break;
                }
            }

            redraw = false;
            if (!redraw && RedrawDelay < 5)
            {
                RedrawDelay++;
            }

            // Farben einstellen
            System.Windows.Media.Color foregroundColor = Telerik.Windows.Controls.Windows11Palette.Palette.PrimaryForegroundColor;
            System.Windows.Media.Color overlayColor = Telerik.Windows.Controls.Windows11Palette.Palette.OverlayColor;
            System.Windows.Media.SolidColorBrush labelForeground = new System.Windows.Media.SolidColorBrush(foregroundColor);
            // Freezing the brush makes it immutable, which WPF requires before a brush can be used
            // from a thread other than the one that created it.
            labelForeground.Freeze();

            for (int c = 0; c < _channels; c++)
            {
                StimulatorInfo info = GraphModel.PeriodicUpdateStimulatorInfo.Channels[c];

                // At this point redraw is false, so this condition holds for every channel and
                // selection depends only on the pulse type below.
                if (info.Status > StimulatorStatus.STATUS_NOPULSE || !redraw)
                {
                    // Pulse types ordered at or above SinglePulse keep the channel selected.
                    // Whatever the digital-input combination of the running group, each branch
                    // below sets the flag to true.
                    if (info.PulseType >= StimulatorPulseType.SinglePulse)
                    {
                        PulseGroupData currentGroup = Session.CurrentGroupWhenRunning[c];

                        if (currentGroup != null && !info.DigitalIn && currentGroup.DigitalInputSelect == DigitalIn.InputOff)
                        {
                            channelSelected[c] = true;
                        }
                        else if (currentGroup != null && info.DigitalIn && currentGroup.DigitalInputSelect != DigitalIn.InputOff)
                        {
                            channelSelected[c] = true;
                        }
                        else
                        {
                            channelSelected[c] = true;
                           
                        }

                    }
                    else
                    {
                        // Channels with a lower pulse type get no band, and the remaining bands
                        // share their height.
                        channelSelected[c] = false;
                        _realchannels--;
                    }

                }
                else
                {
                    channelSelected[c] = false;
                    _realchannels--;
                }
            }

            if (_realchannels > 0)
            {
                // Each shown channel gives up HEADER_SPACE + 1 pixels, and the rest is split
                // evenly. Example: a height of 400 with 2 channels gives (400 - 22) / 2 = 189
                // pixels per band.
                double channelheight = (Rect.h - (_realchannels * (HEADER_SPACE + 1.0))) / _realchannels;
                // The first band starts below the first header. With the 189-pixel example, the
                // bands begin at y = 10 and y = 209.
                double yTop = HEADER_SPACE;

                // One DrawingUtility is shared by all bands. Its clip and size area are reset for
                // each channel, and the clip is cleared at the end of each band.
                DrawingUtility du = new DrawingUtility();

                du.Canvas = Canvas;

                for (int c = 0; c < _channels; c++)
                {
                    if (channelSelected[c])
                    {
                        StimulatorInfo info = GraphModel.PeriodicUpdateStimulatorInfo.Channels[c];
                        double width = Rect.w;

                        // Clipping to the band keeps pulses that overshoot, such as the continuous
                        // renderer's last pulse, from spilling into the neighbouring channel.
                        du.SetClipArea(0, yTop, width, yTop + channelheight);
                        du.SetSizeData(0, yTop, width, channelheight);

                        du.MoveTo(0, yTop);
                        // The +1 keeps the divisor positive when Seconds is 0. Example: a width of
                        // 600 with Seconds = 5 gives a spacing of 100 pixels.
                        du.DrawGrid(width / (Seconds + 1), overlayColor,true);

                        // Pulse types without a case here still get the grid and the label but no
                        // waveform.
                        switch (info.PulseType)
                        {
                            case StimulatorPulseType.SinglePulse:
                                // Every renderer receives the band's full width and height and
                                // starts at x = 0. The renderers take RIGHT_BORDER off the height
                                // themselves, except DrawAllGroupTrainPulse.
                                DrawSinglePulse(ref du, c, 0, yTop, width, channelheight, VoltageScale);
                                break;

                            case StimulatorPulseType.ContinousPulse:
                                DrawContinousPulse(ref du, c, 0, yTop, width, channelheight, VoltageScale);
                                break;

                            case StimulatorPulseType.TrainPulse:
                                DrawAllGroupTrainPulse(ref du, c, 0, yTop, width, channelheight, VoltageScale);
                                break;
                        }
                    
                        
                        string label = string.Format("Channel {0}", c + 1);
                        du.DrawText(label, 12, yTop + 2, labelForeground, new System.Windows.Media.Typeface("Verdana"), 10);
                        // Advances by the band plus one header; this step is 1 pixel less per band
                        // than the height reserved in the channelheight formula.
                        yTop += channelheight + HEADER_SPACE;
                        du.ClearClipArea();
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Draws the whole pulse program of a channel across the width, group by group and train by
        /// train, with shaded pauses and a vertical line at the current timer position. While the
        /// channel is in a pause between groups, it instead shades the band and draws a progress
        /// line through the pause.
        /// </summary>
        void DrawCompleteTrainPulse(ref DrawingUtility du, int channel, double left, double top, double width, double height, bool voltageScale)
        {
            // The reduced height is used for voltage scaling. Pause fills and cursor lines add
            // RIGHT_BORDER back so they cover the full band.
            height -= RIGHT_BORDER;
            double running = GraphModel.CalculateRunningTime(channel);
            int groupCount = GraphModel.GetGroupCount(channel);

            if (groupCount >= 1)
            {
                System.Windows.Media.Color pauseColor = System.Windows.Media.Color.FromRgb(240, 240, 240);
                System.Windows.Media.Color pulseColor = System.Windows.Media.Colors.Black;
                ulong groupStartTime = 0, prevGroupStartTime = 0, groupIndex = 0;

                // Fills groupStartTime, groupIndex and prevGroupStartTime by reference; they are
                // used below both for the pause display and to pick the group that sets the
                // vertical scale.
                GraphModel.GetCurrentGroupAndTimer(channel, ref groupStartTime, ref groupIndex, ref prevGroupStartTime);

                ulong runningTime = Session.TimerValues[channel];
                ulong pauseEndTime = GraphModel.IsCurrentTimePauseBetweenGroups(channel, runningTime);

                // A non-zero pause end later than the channel's timer means the channel is between
                // groups.
                if (pauseEndTime > 0 && pauseEndTime > runningTime)
                {
                    GraphModel.GetPulseGroup(channel, (int)Math.Max(0L, (long)groupIndex - 1));
                    double remaining = groupStartTime - runningTime;
                    double pauseLength = groupStartTime - prevGroupStartTime;
                    double pauseWidth = width - left * 2;
                    // Fraction of the pause already elapsed, in pixels. Example: previous start
                    // 1000, next start 3000, timer at 2500 gives remaining 500 and length 2000, so
                    // the line sits at 0.75 of pauseWidth.
                    double posX = (pauseLength - remaining) / pauseLength * pauseWidth;

                    du.FillSolidRect(left, top, pauseWidth, height, pauseColor);
                    du.MoveTo(left + posX, top);
                    du.LineTo(left + posX, top + height + RIGHT_BORDER, pulseColor, 1);

                    // During a group pause only the pause shading and progress line are drawn, not
                    // the pulses.
                    return;
                }

                PulseGroupData group = GraphModel.GetPulseGroup(channel, (int)groupIndex);
                // Default vertical range in volts: 180 for bipolar, which needs room above and
                // below the zero line, and 90 for monopolar.
                double yHeight = (group.Shape == (int)PulseShape.Bipolar ? 180.0 : 90.0);
                double yVoltage = 80.0;
                int trainCount = GraphModel.GetTrainCount(channel, groupCount > 0 ? groupCount - 1 : groupCount);
                PulseTrainData lastTrain = GraphModel.GetPulseTrain(channel, groupCount > 0 ? groupCount - 1 : groupCount, trainCount > 0 ? trainCount - 1 : trainCount);

                // With voltage scaling, the range follows the last train of the last group instead
                // of the fixed 80 V. The voltage plus one is rounded up to a multiple of 5, with
                // 10 V of headroom. Example: 12 V becomes 13, then 15, giving yHeight 25, or 40
                // for bipolar.
                if (voltageScale && lastTrain.Voltage < 75.0)
                {
                    yVoltage = lastTrain.Voltage + 1.0;

                    while (yVoltage % 5 != 0.0)
                    {
                        yVoltage++;
                    }

                    yHeight = (group.Shape == (int)PulseShape.Bipolar ? yVoltage * 2.0 + 10.0 : yVoltage + 10.0);
                }

                // The window is set to the channel's full running time, so the whole program fits
                // into the width.
                WindowSize = running;


                double xStep = width / (float)WindowSize; // 1 msec
                double left1 = 0;
                double yStep = 1.0;
                double yStart = top;

                AdjustYStart(channel, height, ref yStart, (PulseShape)group.Shape);
                // Pixels per volt, computed after AdjustYStart, which only reads the height.
                yStep = height / yHeight;

                for (int i = 0; i < groupCount; i++)
                {
                    PulseGroupData currentGroup = GraphModel.GetPulseGroup(channel, i);
                    int trainC = GraphModel.GetTrainCount(channel, i);

                    for (int j = 0; j < trainC; j++)
                    {
                        PulseTrainData train = GraphModel.GetPulseTrain(channel, i, j);
                        double curLeft = left1;
                        double curH = train.Voltage * yStep;
                        double curHPW = train.HighPulseTime * xStep;
                        double curLPW = train.LowPulseTime * xStep;

                        du.MoveTo(curLeft, yStart);

                        // The shape of the channel's current group is used for every train of
                        // every group.
                        PulseShape pulseShape = GraphModel.GetCurrentGroup(channel, -1).SimplePulseShape;

                        if (curHPW < 0.5) // Falls zu wenig Platz zum darstellen vorhanden ist, dann einfaches Rechteck zeichnen
                        {
                            // The whole train is drawn as one filled block covering its train
                            // time, because individual pulses would be under half a pixel wide.
                            double curTT = train.TrainTime * xStep;

                            switch (GraphModel.GetCurrentGroup(channel, -1).SimplePulseShape)
                            {
                                case PulseShape.Bipolar:
                                    // Bipolar blocks span from +curH to -curH around the baseline.
                                    // Positive monopolar uses a negative height to extend upward,
                                    // matching the y-down convention used for positive pulses.
                                    du.FillSolidRect((int)curLeft, yStart + curH, curTT, -(2.0 * curH), System.Windows.Media.Colors.Black);
                                    break;

                                case PulseShape.PositiveMonopolar:
                                    du.FillSolidRect((int)curLeft, yStart, curTT, -curH, System.Windows.Media.Colors.Black);
                                    break;

                                case PulseShape.NegativeMonopolar:
                                    du.FillSolidRect((int)curLeft, yStart, curTT, curH, System.Windows.Media.Colors.Black);
                                    break;
                            }

                            curLeft += curTT;
                        }
                        else
                        {
                            for (ulong k = 0; k < train.PulseCount; k++)
                            {
                                // The last pulse of a train is flagged so the pulse helper can end
                                // it differently from pulses followed by a low phase.
                                bool end = (k == train.PulseCount - 1);

                                switch (pulseShape)
                                {
                                    case PulseShape.NegativeMonopolar:
                                        // The helpers advance curLeft by reference, which is how
                                        // consecutive pulses line up without explicit x
                                        // bookkeeping here.
                                        du.DrawNegativePulse(ref curLeft, yStart, curHPW, curLPW, curH, end, pulseColor);
                                        break;

                                    case PulseShape.PositiveMonopolar:
                                        du.DrawPositivePulse(ref curLeft, yStart, curHPW, curLPW, curH, end, pulseColor);
                                        break;

                                    case PulseShape.Bipolar:
                                        {
                                            // Bipolar trains alternate direction, with
                                            // even-indexed pulses positive and odd-indexed ones
                                            // negative, so a train always starts positive.
                                            if (k % 2 == 0)
                                            {
                                                du.DrawPositivePulse(ref curLeft, yStart, curHPW, curLPW, curH, end, pulseColor);
                                            }
                                            else
                                            {
                                                du.DrawNegativePulse(ref curLeft, yStart, curHPW, curLPW, curH, end, pulseColor);
                                            }
                                        }
                                        break;
                                }
                            }
                        }

                        // Pauses are drawn only between trains, never after the last train of a
                        // group.
                        if (j < trainC - 1) // pause training
                        {
                            double curPTP = train.PulseTrainPause * xStep;

                            // The pause shading covers the full band height including the
                            // RIGHT_BORDER strip, and the line afterwards returns the pen to the
                            // baseline at the pause end.
                            du.FillSolidRect(curLeft, top, curPTP, height + RIGHT_BORDER, pauseColor);
                            curLeft += curPTP;
                            du.LineTo(curLeft, yStart, pulseColor, 1);
                        }

                        // Carries the x position into the next train, or into the group pause
                        // below.
                        left1 = curLeft;
                    }

                    // As with trains, no pause follows the last group.
                    if (i < groupCount - 1) // pause group
                    {
                        double curPGP = currentGroup.PulseGroupPause * xStep;

                        du.FillSolidRect(left1, top, curPGP, height + RIGHT_BORDER, pauseColor);
                        left1 += curPGP;
                    }
                }

                if (height >= MINIMUM_TICK_HEIGHT)
                {
                    du.DrawTicks(yStart, height, width, yStep, (PulseShape)group.Shape, yVoltage, pulseColor);
                }

                // Current position marker: the channel's timer converted to pixels with the same
                // xStep as the pulses.
                double xPosition = Session.TimerValues[channel] * xStep;

                du.MoveTo(xPosition, top);
                du.LineTo(xPosition, top + height + RIGHT_BORDER, pulseColor, 1);
            }
        }

        /// <summary>
        /// Draws a channel's programmed sequence as a schematic polyline on a fixed-size baseline.
        /// Pulses are repeated per train, trains per repeat, and repeats per group, with shaded
        /// bars for the three kinds of pause. While the channel is active, dotted cursor lines
        /// follow its timer. Bands narrower than 200 pixels are left empty.
        /// </summary>
        public void DrawAllGroupTrainPulse(ref DrawingUtility du, int channel, double left, double top, double width, double height, bool voltageScale)
        {
            if (width < 200.0)
            {
                return;
            }

            double running = GraphModel.CalculateRunningTime(channel);
            // Baseline sits at the band's middle plus 14 pixels (10 - 1 + 5). Unlike the other
            // renderers, RIGHT_BORDER is not subtracted here.
            double yAxis = top + 10 - 1 + (height/2) + 5;
            double xStart= left;
            // Pixels per time unit chosen so the channel's full running time spans the width.
            // Example: a running time of 2000 on 800 pixels gives 0.4 pixels per unit.
            double xStep=width / running;


            // runningSum tracks elapsed program time separately from the pixel position xStart, so
            // drawing stops once the programmed running time is covered even if groups remain.
            double runningSum = 0.0;
            int groupIndex = 0;
            // pulseCount, trainCount and repeatCount are nested counters reset when the level
            // above them advances: pulses within a train, trains within a repeat, repeats within a
            // group.
            int pulseCount = 0;
            int trainCount=0;
            int repeatCount=0;

            int groupCount = GraphModel.GetGroupCount(channel);

            System.Windows.Media.Color pulseColor = Telerik.Windows.Controls.Windows11Palette.Palette.SecondaryForegroundColor; 
            System.Windows.Media.Color pauseColor = Telerik.Windows.Controls.Windows11Palette.Palette.AccentMouseOverColor;

            // Flat list of alternating x and y values that is handed to PolyLineTo when a train
            // ends.
            System.Collections.Generic.List<double> points = new List<double>();

            // Each pass draws exactly one pulse and then handles whatever pause or counter
            // rollover follows it.
            while (runningSum < running && groupIndex < groupCount)
            {
                PulseGroup2 group = GraphModel.GetCurrentGroup(channel, groupIndex);
                // The amplitude is in pixels, not volts. The voltage is rounded up and clamped to
                // 10 to 20 pixels, e.g. 3.2 V becomes 10 and 15.1 V becomes 16, so every pulse
                // stays visible but voltages above 20 look the same.
                double voltage=Math.Min(20.0, Math.Max(10.0, Math.Ceiling(group.SimplePulseVoltage)));               

                double curHPW = group.SimpleHighPulseTime*xStep;
                double curLPW = group.SimpleLowPulseTime*xStep;

                // A group with no trains or no pulses per train ends the whole drawing, so later
                // groups are not shown either.
                if(group.NumberOfTrains==0 ||  group.NumberOfPulsesInTrain==0)
                {
                    break;
                }

                du.MoveTo(xStart, yAxis);
                points.Add(xStart);
                points.Add(yAxis);

                // Upward pulses are drawn for positive monopolar and for even-indexed bipolar
                // pulses. Everything else, including negative monopolar and odd bipolar pulses,
                // goes downward below.
                if (group.SimplePulseShape == PulseShape.PositiveMonopolar || (pulseCount % 2 == 0 && group.SimplePulseShape == PulseShape.Bipolar))
                {

                    points.Add(xStart);
                    points.Add(yAxis - voltage);

                    xStart += curHPW;
                    points.Add(xStart);
                    points.Add(yAxis - voltage);

                    points.Add(xStart);
                    points.Add(yAxis);

                    // Only the high time is added here; the low time is added below only if
                    // another pulse follows in the same train.
                    runningSum += group.SimpleHighPulseTime;

                }
                else
                {
                    points.Add(xStart);
                    points.Add(yAxis + voltage);

                    xStart+= curHPW;
                    points.Add(xStart);
                    points.Add(yAxis + voltage);
                    
                    points.Add(xStart);
                    points.Add(yAxis);

                    runningSum += group.SimpleHighPulseTime;
                }

                pulseCount++;

                // Pulses before the last one are followed by a flat low phase. After the last
                // pulse, the polyline for the train is flushed and the train counter advances.
                if (pulseCount< group.NumberOfPulsesInTrain)
                {
                    runningSum+=group.SimpleLowPulseTime;
                    xStart += curLPW;
                    points.Add(xStart);
                    points.Add(yAxis);

                }
                else
                {
                    pulseCount = 0;
                    trainCount++;                    

                    du.PolyLineTo(points.ToArray(), pulseColor);
                    points.Clear();

                    // No pause bar after the final train of a repeat. A one-unit gap (xStep) is
                    // inserted before the bar but not added to runningSum.
                    if (trainCount != group.NumberOfTrains && group.PulseTrainPause > 0)
                    {
                        xStart += xStep;
                        double pauseBetweenTrains = group.PulseTrainPause * xStep;

                        // Pause bars are 20 pixels tall, centred on the baseline.
                        du.FillSolidRect(xStart, yAxis - 10.0, pauseBetweenTrains, 20.0, pauseColor);
                        xStart += pauseBetweenTrains;
                        runningSum += group.PulseTrainPause;
                    }
                    
                    if (trainCount == group.NumberOfTrains)
                    { 
                        trainCount = 0;
                        repeatCount++;                        

                        // Same rule one level up: no pause after the final repeat of a group.
                        if (repeatCount != group.RepeatGroupOfTrains && group.PauseBetweenTrainGroups > 0)
                        {
                            xStart += xStep;
                            double pauseBetweenTrainGroups = group.PauseBetweenTrainGroups * xStep;
                            runningSum += group.PauseBetweenTrainGroups;
                            du.FillSolidRect(xStart, yAxis-10.0, pauseBetweenTrainGroups, 20.0, pauseColor);
                            xStart += pauseBetweenTrainGroups;
                        }

                        // After the last repeat the next group is taken. Its pre-start pause is
                        // drawn whenever it is positive, including after the last group.
                        if (repeatCount == group.RepeatGroupOfTrains)
                        {
                            repeatCount = 0;
                            groupIndex++;

                            if (group.PauseBeforeStartOfNextGroup > 0)
                            {
                                xStart += xStep;
                                double startOfNextGroup = group.PauseBeforeStartOfNextGroup * xStep;

                                du.FillSolidRect(xStart, yAxis - 10.0, startOfNextGroup, 20.0, pauseColor);
                                xStart += startOfNextGroup;
                                runningSum += group.PauseBeforeStartOfNextGroup;
                            }
                        }
                    }
                }
            }

            // Flushes a train left unfinished when runningSum reached the running time mid-train.
            if(points.Count>0)
            {
                du.PolyLineTo(points.ToArray(), pulseColor);
                points.Clear();
            }

            // The cursor is shown only while the channel's status is above STATUS_NOPULSE.
            if (this.GraphModel.GetStimulatorChannelInfo(channel).Status > StimulatorStatus.STATUS_NOPULSE)
            {
                // Starts one time step before the timer position and draws three dotted lines one
                // pixel apart, giving a 3-pixel-wide marker.
                double xPosition = GraphModel.StimulatorSession.TimerValues[channel] * xStep - 1.0 * xStep;

                for (double i = xPosition; i < xPosition + 3; i++)
                {
                    du.MoveTo(i, top);
                    du.DottedLineTo(i, top + height, System.Windows.Media.Colors.Gray, 2, 4);
                }
            }

        }

        /// <summary>
        /// Draws one pulse, or one positive-negative pair for bipolar, centred horizontally on a
        /// baseline that runs across the whole band.
        /// </summary>
        void DrawSinglePulse(ref DrawingUtility du,int channel, double left, double top, double width, double height, bool voltageScale)
        {
            PulseGroup2 group = GraphModel.GetCurrentGroup(channel, -1);

            if (group == null)
            {
                // Thrown as NullReferenceException, which the catch in Draw does not handle, so it
                // reaches Draw's caller.
                throw new NullReferenceException("currentgroup is null");
            }

            height -= RIGHT_BORDER;

            double yHeight = (group.SimplePulseShape == PulseShape.Bipolar ? 180.0 : 90.0);
            double yVoltage =80.0;

            if (voltageScale && group.SimplePulseVoltage < 75)
            {
                // Flooring first makes the loop end on a whole multiple of 5. Example: 12.3 V
                // becomes 13, then 15, with yHeight 25, or 40 for bipolar. The result is always
                // above the voltage: 10 V gives 15.
                yVoltage = Math.Floor(group.SimplePulseVoltage) + 1.0;

                while (yVoltage % 5 != 0.0)
                {
                    yVoltage++;
                }

                yHeight = (group.SimplePulseShape == PulseShape.Bipolar ? yVoltage * 2.0 + 10.0 : yVoltage + 10.0);
            }

            System.Windows.Media.Color fore = Telerik.Windows.Controls.Windows11Palette.Palette.PrimaryForegroundColor;

            // With the window equal to the width, xStep is 1, so pulse times are drawn as one
            // pixel per time unit.
            WindowSize=width;
            double yStep = height / yHeight;
            double xStep = width / WindowSize;

            double left1 = 0.0 * xStep;
            double yStart=top;

            
            AdjustYStart(channel, height, ref yStart, group.SimplePulseShape);           

            du.MoveTo(left1, yStart);
            double curH = group.SimplePulseVoltage * yStep;
            double curHPW = group.SimpleHighPulseTime * xStep;
            double curLPW = group.SimpleLowPulseTime* xStep;

            if (group.SimplePulseShape == PulseShape.Bipolar)
            {
                // Centres the whole shape. Example: width 600, high 100, low 50: monopolar gives
                // 300 - 75 = 225, and bipolar gives 300 - 150 = 150.
                left1 = width / 2 - (curHPW + curLPW + curHPW + curLPW) / 2.0;
            }
            else
            {
                left1 = width / 2 - (curHPW + curLPW) / 2.0;
            }

            // Baseline from the left edge to where the pulse starts; the pulse helpers then
            // advance left1 past the pulse.
            du.LineTo(left1, yStart, fore, 1);

            switch (group.SimplePulseShape)
            {
                case PulseShape.Bipolar:
                    du.DrawPositivePulse(ref left1, yStart, curHPW, curLPW, curH, false, fore);
                    du.DrawNegativePulse(ref left1, yStart, curHPW, curLPW, curH, false, fore);
                    break;

                case PulseShape.NegativeMonopolar:
                    du.DrawNegativePulse(ref left1, yStart, curHPW, curLPW, curH, false, fore);
                    break;

                case PulseShape.PositiveMonopolar:
                    du.DrawPositivePulse(ref left1, yStart, curHPW, curLPW, curH, false, fore);                    
                    break;
            }

            du.LineTo(width, yStart, fore, 1);

            if (height >= MINIMUM_TICK_HEIGHT)
            {
                du.DrawTicks(yStart, height, width, yStep, group.SimplePulseShape, yVoltage, fore);
            }
        }

        /// <summary>
        /// Fills the band with a repeating pulse pattern from x = 0 until the pen passes the right
        /// edge, using the same vertical scaling as DrawSinglePulse.
        /// </summary>
        private void DrawContinousPulse(ref DrawingUtility du, int channel, double left, double top, double width, double height, bool voltageScale)
        {
            PulseGroup2 group = GraphModel.GetCurrentGroup(channel, -1);

            if(group==null)
            {
                throw new NullReferenceException("currentgroup is null");
            }

            height -= RIGHT_BORDER;

            double yHeight = (group.SimplePulseShape == PulseShape.Bipolar ? 180.0 : 90.0);
            double yVoltage = 80.0;

            if (voltageScale && group.SimplePulseVoltage < 75)
            {
                yVoltage = Math.Floor(group.SimplePulseVoltage) + 1.0;

                while (yVoltage % 5 != 0.0)
                {
                    yVoltage++;
                }

                yHeight = (group.SimplePulseShape == PulseShape.Bipolar ? yVoltage * 2.0 + 10.0 : yVoltage + 10.0);
            }

            double running = GraphModel.CalculatePulseTime(channel);
            
            WindowSize = width;
            double yStep = height / yHeight;
            // Again one pixel per time unit, because WindowSize equals the width.
            double xStep = width / WindowSize;

            double left1 = 0.0 * xStep;
            double yStart = top;
        
            AdjustYStart(channel, height, ref yStart, group.SimplePulseShape);
                
           du.MoveTo(left1, yStart);
            double curH = group.SimplePulseVoltage * yStep;
            // Half a pixel is added to both the high and low widths, so each pulse is drawn with a
            // non-zero width.
            double curHPW = group.SimpleHighPulseTime * xStep+0.5;
            double curLPW = group.SimpleLowPulseTime * xStep+0.5;

            System.Windows.Media.Color fore = Telerik.Windows.Controls.Windows11Palette.Palette.PrimaryForegroundColor;

            // Ends once left1, advanced by reference inside the pulse helpers, reaches the width.
            // The last pulse may overshoot and is cut off by the band's clip area.
            while (left1 < width)
            {

                switch (group.SimplePulseShape)
                {
                    case PulseShape.Bipolar:
                        du.DrawPositivePulse(ref left1, yStart, curHPW, curLPW, curH, false, fore);
                        du.DrawNegativePulse(ref left1, yStart, curHPW, curLPW, curH, false, fore);
                        break;

                    case PulseShape.NegativeMonopolar:
                        du.DrawNegativePulse(ref left1, yStart, curHPW, curLPW, curH, false, fore);
                        break;

                    case PulseShape.PositiveMonopolar:
                        du.DrawPositivePulse(ref left1, yStart, curHPW, curLPW, curH, false, fore);                        
                        break;
                }
            }

            if (height >= MINIMUM_TICK_HEIGHT)
            {
                du.DrawTicks(yStart, height, width, yStep, group.SimplePulseShape, yVoltage, fore);
            }
        }

        private void AdjustYStart(int channel, double height,ref double yStart,PulseShape shape)
        {
            yStart = yStart + 20;
            switch (shape)
            {
                case PulseShape.Bipolar:
                    yStart = yStart + height/2;
                    break;

                case PulseShape.PositiveMonopolar:
                    yStart += height/2;
                    break;

                case PulseShape.NegativeMonopolar:
                    yStart += height/2;
                    break;
            }
        }        

        #endregion
    }
}
