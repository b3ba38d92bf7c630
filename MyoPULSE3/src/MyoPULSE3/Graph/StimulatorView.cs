/*
 * Renders stimulator pulse waveforms onto a WPF Canvas as one labelled strip per channel, stacked
 * top to bottom. Draw stores the canvas and calls OnDraw, which clears it, picks the channels to
 * plot from their status and pulse type, and splits the height among them. Continuous channels go
 * to DrawContinousPulse and train channels to DrawCompleteTrainPulse. Other methods render just
 * the current group, just the current train, or a compact whole-protocol strip. All of them read
 * groups, trains and timers from the GraphModel and draw through PulseDrawingUtility, with
 * DrawPositivePulse and DrawNegativePulse tracing single pulses and advancing x by reference. The
 * fWindowSize field carries a time span between calls: the current-group and current-train views
 * set it, and the continuous view scales by it.
 */
using OBRAZO.DataModels;
using OBRAZO.DataModels.Session;
using MyoPULSE3.Graph;
using MyoPULSE3.StimulatorViewModels;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MyoPULSE3.Graph
{
    public class StimulatorView
    {
        /// <summary>
        /// Pixel gap used above each channel label, between label and plot, and below each plot;
        /// OnDraw counts it twice per plotted channel when dividing the height.
        /// </summary>
        private const int HEADER_SPACE = 10;

        private const double MINIMUM_TICK_HEIGHT = 50;

        /// <summary>
        /// Time span of the complete train view, set by DrawCompleteTrainPulse to the channel's
        /// running time before pixels per time unit are derived from it.
        /// </summary>
        private double _windowSize;

        /// <summary>
        /// Lays out the text with the TextBlock's family, style, weight, stretch and size at 1
        /// pixel per DIP and returns its extent; OnDraw uses the height to reserve label space.
        /// </summary>
        private Size MeasureString(string candidate, TextBlock textBlock)
        {
            var formattedText = new FormattedText(
                candidate,
                CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                new Typeface(textBlock.FontFamily, textBlock.FontStyle, textBlock.FontWeight, textBlock.FontStretch),
                textBlock.FontSize,
                Brushes.Black,
                new NumberSubstitution(),
                1);

            return new Size(formattedText.Width, formattedText.Height);
        }

        /// <summary>
        /// Canvas from the latest Draw call; DrawCompleteTrainPulse draws onto this field instead
        /// of a parameter, so Draw must set it first.
        /// </summary>
        private Canvas _canvas;

        private GraphModel _graphModel;

        /// <summary>
        /// Pixels left free at the right: the train views divide (width - 4) by the window time, so
        /// the drawn time range ends 4 pixels short of the plot width.
        /// </summary>
        private const double RIGHT_BORDER = 4.0;

        private double _seconds = 10d;

        /// <summary>
        /// Time span shared across calls: DrawCurrentGroupTrainPulse and DrawCurrentTrainPulse
        /// overwrite it, and DrawContinousPulse divides its width by whatever it holds, starting at
        /// 10000.
        /// </summary>
        float fWindowSize = 10000;

        /// <summary>
        /// The model supplies the channel status, protocol groups, trains and timer values read by
        /// every drawing method.
        /// </summary>
        public StimulatorView(GraphModel graphModel)
        {
            _graphModel = graphModel;
        }


        public void Draw(Canvas canvas, Rect rect)
        {
            // A zero or negative size skips drawing, leaving both the canvas and _canvas
            // unchanged.
            if (rect.w > 0 && rect.h > 0)
            {
                // Set before OnDraw so that DrawCompleteTrainPulse, which reads the field, targets
                // this canvas.
                _canvas = canvas;
                OnDraw(canvas, rect);
            }
        }

        private void OnDraw(Canvas canvas, Rect rect)
        {
            int channels = _graphModel.NumberOfChannels;
            // Clearing comes before the range check, so an invalid channel count still leaves an
            // empty canvas.
            canvas.Children.Clear();
            if (channels < 1 || channels > OBRAZO.Constants.STIMULATOR_CHANNELS)
            {
                return;
            }

            // Starts at the full count and drops by one for each channel that gets no plot; the
            // result is how many strips share the height.
            int nRunning = channels;
            bool voltageScale = false;
            // The setting is copied out inside the using block, so the shared config lock is
            // disposed right after the read.
            using (SharedConfigLock sharedConfigLock = new SharedConfigLock())
            {
                voltageScale = sharedConfigLock.Instance.ZoomVoltageScale;
            }
            // Marks which channels receive a plot area.
            bool[] runningCh = new bool[channels];
            bool anyRunning = false;
            int redrawDelay = 0;
            // Any channel with status above STATUS_NOPULSE sets anyRunning; the scan stops at the
            // first one.
            for (int index = 0; index < channels; index++)
            {
                if (_graphModel.GetStimulatorChannelInfo(index).Status > StimulatorStatus.STATUS_NOPULSE)
                {
                    redrawDelay = 0;
                    anyRunning = true;
                    break;
                }
            }
            if (!anyRunning && redrawDelay < 5)
            {
                redrawDelay++;
            }
            for (int index = 0; index < channels; index++)
            {
                OBRAZO.DataModels.StimulatorInfo stimulatorChannelInfo = _graphModel.GetStimulatorChannelInfo(index);
                // When some channel is running, only running channels qualify; when none is, every
                // channel qualifies, so a stopped protocol is still shown.
                if (stimulatorChannelInfo.Status > StimulatorStatus.STATUS_NOPULSE || !anyRunning)
                {
                    // Only pulse types above SinglePulse get a plot; each path in this block marks
                    // the channel for drawing, whatever its digital-input setting.
                    if (stimulatorChannelInfo.PulseType > StimulatorPulseType.SinglePulse)
                    {
                        OBRAZO.DataModels.Session.PulseGroupData currentRunningGroup = _graphModel.GetCurrentRunningGroup(index);
                        if (currentRunningGroup != null && !stimulatorChannelInfo.DigitalIn && currentRunningGroup.DigitalInputSelect == 1)
                        {
                            runningCh[index] = true;
                            continue;
                        }
                        if (currentRunningGroup != null && stimulatorChannelInfo.DigitalIn && currentRunningGroup.DigitalInputSelect == 16)
                        {
                            runningCh[index] = true;
                            continue;
                        }
                        runningCh[index] = true;
                        continue;
                    }
                }
                // Channels that fail either test keep a label but get no plot area.
                runningCh[index] = false;
                nRunning--;
            }
            // With nothing to plot, the canvas stays cleared and no labels are drawn.
            if (nRunning <= 0)
            {
                return;
            }
            // One sample label is measured so every strip reserves the same label height.
            TextBlock textBlock = new TextBlock
            {
                Text = $"Channel 8",
                Foreground = Brushes.Black,
                FontSize = 10.0
            };
            double labelHeight = MeasureString("Channel 8", textBlock).Height;
            // Height left after each plotted channel's label and two gaps, split evenly; e.g.
            // rect.h 400, two plotted channels and a 13-pixel label give (400 - 2*33) / 2 = 167
            // each.
            double channelHeight = (rect.h - nRunning * (HEADER_SPACE + labelHeight + HEADER_SPACE)) / nRunning;
            double yTop = HEADER_SPACE;
            // Every channel gets a label and yTop moves past it, but only plotted channels also
            // advance by channelHeight plus HEADER_SPACE.
            for (int index = 0; index < channels; index++)
            {
                textBlock = new TextBlock
                {
                    Text = $"Channel {index + 1}",
                    Foreground = Brushes.Black,
                    FontSize = 10.0
                };
                textBlock.Foreground = Brushes.Black;
                Canvas.SetLeft(textBlock, 0.0);
                Canvas.SetTop(textBlock, yTop);
                canvas.Children.Add(textBlock);
                yTop += labelHeight + HEADER_SPACE;
                OBRAZO.DataModels.StimulatorInfo stimulatorChannelInfo2 = _graphModel.GetStimulatorChannelInfo(index);
                if (!runningCh[index])
                {
                    continue;
                }
                // Plots are 20 pixels narrower than the area.
                double width = rect.w - 20.0;
                // This utility goes to the continuous view; the train view builds its own on
                // _canvas.
                PulseDrawingUtility pdu = new PulseDrawingUtility();
                pdu.Area = new Rect
                {
                    x = 0.0,
                    y = yTop,
                    w = width,
                    h = channelHeight
                };
                pdu.DrawingCanvas = canvas;
                // Plotted channels of any other pulse type keep their reserved space but draw
                // nothing.
                if (stimulatorChannelInfo2.PulseType == StimulatorPulseType.ContinousPulse)
                {
                    DrawContinousPulse(pdu, index, 0.0, yTop, width, channelHeight, voltageScale, Brushes.Black, 1.0);
                }
                else if (stimulatorChannelInfo2.PulseType == StimulatorPulseType.TrainPulse)
                {
                    DrawCompleteTrainPulse(index, 0.0, yTop, width, channelHeight, voltageScale);
                }
                yTop += channelHeight + HEADER_SPACE;
            }
        }

        private void DrawCompleteTrainPulse(int channel, double x, double y, double width, double height, bool voltageScale)
        {
            // The bottom 30 pixels are kept out of the waveform scale; pause bands use height + 30
            // so they still cover the whole strip.
            height -= 30.0;
            // The channel's total running time becomes the window, so the whole protocol fits the
            // width.
            double totalTime = _graphModel.CalculateRunningTime(channel);
            int groupCount = _graphModel.GetGroupCount(channel);
            if (groupCount < 1)
            {
                return;
            }
            ulong groupStartTime = 0uL;
            ulong prevGroupStartTime = 0uL;
            ulong groupIndex = 0uL;
            // Fills the current group's start time, its index and the previous group's start time
            // through the ref arguments.
            _graphModel.GetCurrentGroupAndTimer(channel, ref groupStartTime, ref groupIndex, ref prevGroupStartTime);
            ulong runningElapsedTime = _graphModel.StimulatorSession.TimerValues[channel];
            ulong pauseEndTime = _graphModel.IsCurrentTimePauseBetweenGroups(channel, runningElapsedTime);
            PulseDrawingUtility pdu = new PulseDrawingUtility
            {
                Area = new Rect(x, y, width, height),
                DrawingCanvas = _canvas
            };
            // While the timer is inside a pause between groups, only a progress view is drawn: a
            // light grey band with a dashed marker.
            if (pauseEndTime > 0 && pauseEndTime > runningElapsedTime)
            {
                _graphModel.GetPulseGroup(channel, (int)Math.Max(0L, (long)groupIndex - 1));
                double remaining = groupStartTime - runningElapsedTime;
                double pauseLength = groupStartTime - prevGroupStartTime;
                double pauseWidth = width - x * 2.0;
                // Elapsed share of the pause times the band width; e.g. previous start 3000, next
                // start 5000 and timer 4500 give (2000 - 500) / 2000 = 0.75, so 300 pixels into a
                // 400-pixel band.
                double posX = (pauseLength - remaining) / pauseLength * pauseWidth;
                pdu.FillSolidRect(x, y, pauseWidth, height, pdu.CreateBrushFromRGB(240, 240, 240));
                pdu.MoveTo(x + posX, y);
                pdu.DashedLine(x + posX, y + height, Brushes.Black, 2.0);
            }
            else
            {
                OBRAZO.DataModels.Session.PulseGroupData group = _graphModel.GetPulseGroup(channel, (int)groupIndex);
                // Vertical range in voltage units: 180 for bipolar pulses, which need room on both
                // sides of the baseline, 90 otherwise.
                int yHeight = (group.Shape == (int)PulseShape.Bipolar) ? 180 : 90;
                int yVoltage = 80;
                int trainCount = _graphModel.GetTrainCount(channel, groupCount - 1);
                // The last train of the last group sets the scale; with no trains, index 0 is
                // requested instead of -1.
                OBRAZO.DataModels.Session.PulseTrainData lastTrain = _graphModel.GetPulseTrain(channel, groupCount - 1, trainCount - ((trainCount > 0) ? 1 : 0));
                // With scaling on and a voltage under 75, the range becomes the voltage rounded up
                // to a multiple of 5, plus 10: 12.3 gives 13, then 15, so 25 monopolar or 40
                // bipolar.
                if (voltageScale && lastTrain.Voltage < 75.0)
                {
                    yVoltage = (int)lastTrain.Voltage + 1;
                    while (yVoltage % 5 > 0)
                    {
                        yVoltage++;
                    }
                    yHeight = ((group.Shape == (int)PulseShape.Bipolar) ? (yVoltage * 2 + 10) : (yVoltage + 10));
                }
                _windowSize = totalTime;
                // Pixels per time unit; e.g. a 396-pixel plot and 1000 time units give 392 / 1000
                // = 0.392.
                double xStep = (width - RIGHT_BORDER) / _windowSize;
                int left = 0;
                double yStep = 1.0;
                double yStart = y;
                // Moves the baseline to the middle of the reduced height, 20 pixels lower.
                AdjustYStart(channel, height, ref yStart, (PulseShape)group.Shape);
                // Pixels per voltage unit, so a voltage of yHeight spans the whole reduced height.
                yStep = height / yHeight;
                // left carries x across all groups and trains and is truncated to whole pixels at
                // each train end.
                for (int i = 0; i < groupCount; i++)
                {
                    OBRAZO.DataModels.Session.PulseGroupData currentGroup = _graphModel.GetPulseGroup(channel, i);
                    for (int groupTrainCount = _graphModel.GetTrainCount(channel, i), j = 0; j < groupTrainCount; j++)
                    {
                        OBRAZO.DataModels.Session.PulseTrainData train = _graphModel.GetPulseTrain(channel, i, j);
                        double curLeft = left;
                        double curH = train.Voltage * yStep;
                        double curHPW = train.HighPulseTime * xStep;
                        double curLPW = train.LowPulseTime * xStep;
                        pdu.MoveTo(left, yStart);
                        // When one high phase would be under half a pixel, the train is drawn as a
                        // single solid block of its whole train time instead of separate pulses.
                        if (curHPW < 0.5)
                        {
                            double curTT = train.TrainTime * xStep;
                            if (currentGroup.Shape == (int)PulseShape.Bipolar)
                            {
                                // Bipolar blocks span curH on both sides of the baseline;
                                // monopolar blocks start at the baseline, with the height negated
                                // for the positive shape.
                                pdu.FillSolidRect(left, yStart + (curH + 0.5), curTT, -(2.0 * curH + 0.5), Brushes.Black);
                            }
                            else if (currentGroup.Shape == (int)PulseShape.NegativeMonopolar)
                            {
                                pdu.FillSolidRect(left, yStart, curTT, curH, Brushes.Black);
                            }
                            else if (currentGroup.Shape == (int)PulseShape.PositiveMonopolar)
                            {
                                pdu.FillSolidRect(left, yStart, curTT, -(curH + 0.5), Brushes.Black);
                            }
                            curLeft += curTT;
                        }
                        else
                        {
                            // Each pulse advances curLeft through the ref argument; isLast drops
                            // the low phase after the final pulse.
                            for (ulong k = 0uL; k < train.PulseCount; k++)
                            {
                                bool isLast = k == train.PulseCount - 1;
                                if (currentGroup.Shape == (int)PulseShape.NegativeMonopolar)
                                {
                                    DrawNegativePulse(pdu, ref curLeft, yStart, curHPW, curLPW, curH, isLast, Brushes.Black, 1.0);
                                }
                                else if (currentGroup.Shape == (int)PulseShape.PositiveMonopolar)
                                {
                                    DrawPositivePulse(pdu, ref curLeft, yStart, curHPW, curLPW, curH, isLast, Brushes.Black, 1.0);
                                }
                                else if (currentGroup.Shape == (int)PulseShape.Bipolar)
                                {
                                    // Bipolar trains alternate: positive on even pulse indexes,
                                    // negative on odd ones.
                                    if (k % 2 == 0)
                                    {
                                        DrawPositivePulse(pdu, ref curLeft, yStart, curHPW, curLPW, curH, isLast, Brushes.Black, 1.0);
                                    }
                                    else
                                    {
                                        DrawNegativePulse(pdu, ref curLeft, yStart, curHPW, curLPW, curH, isLast, Brushes.Black, 1.0);
                                    }
                                }
                            }
                        }
                        // Only gaps between trains of the same group get a pause band, with the
                        // baseline then drawn across it.
                        if (j < groupTrainCount - 1)
                        {
                            double curPTP = train.PulseTrainPause * xStep + 0.5;
                            pdu.FillSolidRect(curLeft + 0.5, y, curPTP, height + 30.0, pdu.CreateBrushFromRGB(240, 240, 240));
                            curLeft += curPTP;
                            pdu.LineTo(curLeft, yStart, Brushes.Black, 2.0);
                        }
                        // The next train starts at the truncated pixel position.
                        left = (int)curLeft;
                    }
                    // No group pause follows the last group.
                    if (i >= groupCount - 1)
                    {
                        continue;
                    }
                    // Group pause band, half a pixel wider than the scaled pause, added to left as
                    // whole pixels.
                    double curPGP = currentGroup.PulseGroupPause * xStep + 0.5;
                    pdu.FillSolidRect(left, y, curPGP, height + 30.0, pdu.CreateBrushFromRGB(240, 240, 240));
                    left += (int)curPGP;
                }
            }
        }

        /// <summary>
        /// Shifts the baseline 20 pixels down, plus half the height for the three known shapes; any
        /// other shape value gets only the 20 pixels.
        /// </summary>
        private void AdjustYStart(int channel, double height, ref double yStart, PulseShape shape)
        {
            yStart += 20.0;
            switch (shape)
            {
                case PulseShape.Bipolar:
                    yStart += height / 2.0;
                    break;
                case PulseShape.NegativeMonopolar:
                    yStart += height / 2.0;
                    break;
                case PulseShape.PositiveMonopolar:
                    yStart += height / 2.0;
                    break;
            }
        }

        /// <summary>
        /// Draws only the current group, scaled so its trains plus any following group pause fill
        /// the width, with a vertical cursor at the timer position.
        /// </summary>
        private void DrawCurrentGroupTrainPulse(PulseDrawingUtility pdu, int channel, double x, double y, double w, double h, bool voltageScale)
        {
            h -= 30.0;
            _graphModel.CalculateRunningTime(channel);
            ulong groupStartTime = 0uL;
            ulong prevGroupStartTime = 0uL;
            ulong groupIndex = 0uL;
            _graphModel.GetCurrentGroupAndTimer(channel, ref groupStartTime, ref groupIndex, ref prevGroupStartTime);
            ulong runningElapsedTime = _graphModel.StimulatorSession.TimerValues[channel];
            ulong pauseEndTime = _graphModel.IsCurrentTimePauseBetweenGroups(channel, runningElapsedTime);
            // Same pause progress view as the complete train view, but with a grey band and a
            // solid marker reaching the full strip height.
            if (pauseEndTime > 0 && pauseEndTime > runningElapsedTime)
            {
                _graphModel.GetPulseGroup(channel, (int)Math.Max(0L, (long)groupIndex - 1));
                double remaining = groupStartTime - runningElapsedTime;
                double pauseLength = groupStartTime - prevGroupStartTime;
                double pauseWidth = w - x * 2.0;
                double posX = (pauseLength - remaining) / pauseLength * pauseWidth;
                pdu.FillSolidRect(x, y, pauseWidth, h, Brushes.Gray);
                pdu.MoveTo(x + posX, y);
                pdu.LineTo(x + posX, y + h + 30.0, Brushes.Black, 1.0);
                return;
            }
            int groupCount = _graphModel.GetGroupCount(channel);
            // Returns when the group index is beyond the group count.
            if (groupCount < (int)groupIndex)
            {
                return;
            }
            OBRAZO.DataModels.Session.PulseGroupData group = _graphModel.GetPulseGroup(channel, (int)groupIndex);
            int yHeight = (group.Shape == (int)PulseShape.Bipolar) ? 180 : 90;
            int yVoltage = 80;
            // The last train of the current group sets the voltage scale.
            int trainCount = _graphModel.GetTrainCount(channel, (int)groupIndex);
            OBRAZO.DataModels.Session.PulseTrainData lastTrain = _graphModel.GetPulseTrain(channel, (int)groupIndex, trainCount - ((trainCount > 0) ? 1 : 0));
            if (voltageScale && lastTrain.Voltage < 75.0)
            {
                yVoltage = (int)lastTrain.Voltage + 1;
                while (yVoltage % 5 > 0)
                {
                    yVoltage++;
                }
                yHeight = ((group.Shape == (int)PulseShape.Bipolar) ? (yVoltage * 2 + 10) : (yVoltage + 10));
            }
            // Window is the group's own time, plus its pause when another group follows, so the
            // pause band fits at the right.
            fWindowSize = group.GroupTime;
            bool hasNextGroup = (int)groupIndex < groupCount - 1;
            if (hasNextGroup)
            {
                fWindowSize += group.PulseGroupPause;
            }
            double xStep = (w - RIGHT_BORDER) / fWindowSize;
            int groupTrainCount = _graphModel.GetTrainCount(channel, (int)groupIndex);
            int left = 0;
            double yStep = 1.0;
            double yStart = y;
            // Cursor x for the timer's offset into the group; e.g. start 2000, timer 2500 and
            // xStep 0.4 give 200.5.
            double xPosition = (_graphModel.StimulatorSession.TimerValues[channel] - group.StartTime) * xStep + 0.5;
            AdjustYStart(channel, h, ref yStart, (PulseShape)group.Shape);
            yStep = h / yHeight;
            for (int i = 0; i < groupTrainCount; i++)
            {
                OBRAZO.DataModels.Session.PulseTrainData train = _graphModel.GetPulseTrain(channel, (int)groupIndex, i);
                double curLeft = left;
                double curH = train.Voltage * yStep + 0.5;
                double curHPW = train.HighPulseTime * xStep;
                double curLPW = train.LowPulseTime * xStep;
                pdu.MoveTo(curLeft + 0.5, yStart);
                if (curHPW < 0.5)
                {
                    double curTT = train.TrainTime * xStep + 0.5;
                    switch ((PulseShape)group.Shape)
                    {
                        case PulseShape.Bipolar:
                            pdu.FillSolidRect(curLeft + 0.5, curH + 0.5, curTT, -(2.0 * curH + 0.5), Brushes.Black);
                            break;
                        case PulseShape.PositiveMonopolar:
                            pdu.FillSolidRect(curLeft + 0.5, curH + 0.5, curTT, -(curH + 0.5), Brushes.Black);
                            break;
                        case PulseShape.NegativeMonopolar:
                            pdu.FillSolidRect(curLeft + 0.5, curH + 0.5, curTT, curH, Brushes.Black);
                            break;
                    }
                    curLeft += curTT;
                }
                else
                {
                    for (ulong k = 0uL; k < train.PulseCount; k++)
                    {
                        bool isLast = k == train.PulseCount - 1;
                        switch ((PulseShape)group.Shape)
                        {
                            case PulseShape.Bipolar:
                                if (k % 2 == 0)
                                {
                                    DrawPositivePulse(pdu, ref curLeft, yStart, curHPW, curLPW, curH, isLast, Brushes.Black, 1.0);
                                }
                                else
                                {
                                    DrawNegativePulse(pdu, ref curLeft, yStart, curHPW, curLPW, curH, isLast, Brushes.Black, 1.0);
                                }
                                break;
                            case PulseShape.PositiveMonopolar:
                                DrawPositivePulse(pdu, ref curLeft, yStart, curHPW, curLPW, curH, isLast, Brushes.Black, 1.0);
                                break;
                            case PulseShape.NegativeMonopolar:
                                DrawNegativePulse(pdu, ref curLeft, yStart, curHPW, curLPW, curH, isLast, Brushes.Black, 1.0);
                                break;
                        }
                    }
                }
                // Trains are separated by one pixel, a grey pause band and a baseline segment
                // across it.
                if (i < groupTrainCount - 1)
                {
                    curLeft += 1.0;
                    double curPTP = train.PulseTrainPause * xStep + 0.5;
                    pdu.FillSolidRect(curLeft + 0.5, y, curPTP, h + 30.0, Brushes.Gray);
                    curLeft += curPTP;
                    pdu.LineTo(curLeft + 0.5, yStart, Brushes.Black, 1.0);
                }
                // The next train starts at the nearest whole pixel.
                left = (int)(curLeft + 0.5);
            }
            if (hasNextGroup)
            {
                double curPGP = group.PulseGroupPause * xStep + 0.5;
                pdu.FillSolidRect(left + 1, y, curPGP, h + 30.0, Brushes.Gray);
            }
            // Drawn last so the cursor lies over the pulses and pause bands.
            pdu.MoveTo(xPosition, y);
            pdu.LineTo(xPosition, y + h + 30.0, Brushes.Black, 1.0);
        }

        /// <summary>
        /// Draws the whole protocol from CompleteProtocol in compact form, one pulse per loop pass,
        /// with fixed pixel heights and grey pause bands; areas under 200 pixels wide draw nothing.
        /// </summary>
        private void DrawAllGroupTrainPulse(PulseDrawingUtility pdu, int channel, double xx, double yy, double ww, double hh, bool voltageSpace)
        {
            if (ww < 200.0)
            {
                return;
            }
            float running = _graphModel.CalculateTotalRunningTime(channel);
            // Baseline 14 pixels below the vertical middle of the area.
            double yAxis = yy + 9.0 + hh / 2.0 + 5.0;
            double xStart = xx;
            double xStep = ww / running;
            double runningSum = 0.0;
            int groupIndex = 0;
            int pulseCount = 0;
            int trainCount = 0;
            int repeatCount = 0;
            int pulseGroupCount = _graphModel.CompleteProtocol.Protocols[channel].PulseGroupCount;
            ChannelData2 channelData = _graphModel.CompleteProtocol.Protocols[channel];
            // pulseCount, trainCount and repeatCount are nested counters: each pass draws one
            // pulse, and a counter reaching its limit resets and advances the next one.
            while (runningSum < running && groupIndex < pulseGroupCount)
            {
                PulseGroup2 group = channelData.PulseGroup2[groupIndex];
                // Height in pixels, not voltage units: the rounded-up voltage clamped to 10..20,
                // so 3.2 draws 10 pixels and 35 draws 20.
                double voltage = Math.Min(20.0, Math.Max(10.0, Math.Ceiling(group.SimplePulseVoltage)));
                double curHPW = group.SimpleHighPulseTime * xStep;
                double curLPW = group.SimpleLowPulseTime * xStep;
                // A group with no trains or no pulses ends the walk, so later groups are not
                // drawn.
                if (group.NumberOfTrains == 0 || group.NumberOfPulsesInTrain == 0)
                {
                    break;
                }
                pdu.MoveTo(xStart, yAxis);
                // Positive monopolar pulses and even-numbered bipolar pulses go up (smaller y),
                // the rest down; pulseCount restarts each train, and so does the alternation.
                if (group.SimplePulseShape == PulseShape.PositiveMonopolar || (pulseCount % 2 == 0 && group.SimplePulseShape == PulseShape.Bipolar))
                {
                    pdu.LineTo(xStart, yAxis - voltage, Brushes.Black, 1.0);
                    xStart += curHPW;
                    pdu.LineTo(xStart, yAxis - voltage, Brushes.Black, 1.0);
                    pdu.LineTo(xStart, yAxis, Brushes.Black, 1.0);
                    runningSum += group.SimpleHighPulseTime;
                }
                else
                {
                    pdu.LineTo(xStart, yAxis + voltage, Brushes.Black, 1.0);
                    xStart += curHPW;
                    pdu.LineTo(xStart, yAxis + voltage, Brushes.Black, 1.0);
                    pdu.LineTo(xStart, yAxis, Brushes.Black, 1.0);
                    runningSum += group.SimpleHighPulseTime;
                }
                pulseCount++;
                // Between pulses of one train, the low time is added and the baseline extended.
                if (pulseCount < group.NumberOfPulsesInTrain)
                {
                    runningSum += group.SimpleLowPulseTime;
                    xStart += curLPW;
                    pdu.LineTo(xStart, yAxis, Brushes.Black, 1.0);
                    continue;
                }
                pulseCount = 0;
                trainCount++;
                // After each train, a 20-pixel band centred on the baseline starts one time step
                // later; that extra step is not added to runningSum.
                if (group.PulseTrainPause > 0)
                {
                    xStart += xStep;
                    double pauseBetweenTrains = group.PulseTrainPause * xStep;
                    pdu.FillSolidRect(xStart, yAxis - 10.0, pauseBetweenTrains, 20.0, Brushes.Gray);
                    xStart += pauseBetweenTrains;
                    runningSum += group.PulseTrainPause;
                }
                if (trainCount != group.NumberOfTrains)
                {
                    continue;
                }
                trainCount = 0;
                repeatCount++;
                // A finished set of trains is followed by the pause between train groups.
                if (group.PauseBetweenTrainGroups > 0)
                {
                    xStart += xStep;
                    double pauseBetweenTrainGroups = group.PauseBetweenTrainGroups * xStep;
                    runningSum += group.PauseBetweenTrainGroups;
                    pdu.FillSolidRect(xStart, yAxis - 10.0, pauseBetweenTrainGroups, 20.0, Brushes.Gray);
                    xStart += pauseBetweenTrainGroups;
                }
                // The set repeats until RepeatGroupOfTrains is reached; until then, only
                // runningSum reaching the total ends the loop.
                if (repeatCount != group.RepeatGroupOfTrains)
                {
                    continue;
                }
                repeatCount = 0;
                groupIndex++;
                // The next group begins after this group's closing pause band.
                if (group.PauseBeforeStartOfNextGroup > 0)
                {
                    xStart += xStep;
                    double startOfNextGroup = group.PauseBeforeStartOfNextGroup * xStep;
                    pdu.FillSolidRect(xStart, yAxis - 10.0, startOfNextGroup, 20.0, Brushes.Gray);
                    xStart += startOfNextGroup;
                    runningSum += group.PauseBeforeStartOfNextGroup;
                }
            }
        }

        /// <summary>
        /// Draws only the train the timer is in, scaled so that train fills the width.
        /// </summary>
        private void DrawCurrentTrainPulse(PulseDrawingUtility pdu, int channel, double x, double y, double w, double h, bool voltageScale)
        {
            h -= 30.0;
            ulong groupStartTime = 0uL;
            ulong prevGroupStartTime = 0uL;
            ulong groupIndex = 0uL;
            _graphModel.GetCurrentGroupAndTimer(channel, ref groupStartTime, ref groupIndex, ref prevGroupStartTime);
            _graphModel.CalculateRunningTime(channel);
            ulong runningElapsedTime = _graphModel.StimulatorSession.TimerValues[channel];
            ulong pauseEndTime = _graphModel.IsCurrentTimePauseBetweenGroups(channel, runningElapsedTime);
            if (pauseEndTime > 0 && pauseEndTime > runningElapsedTime)
            {
                double remaining = groupStartTime - runningElapsedTime;
                double pauseLength = groupStartTime - prevGroupStartTime;
                double pauseWidth = w - x * 2.0;
                double posX = (pauseLength - remaining) / pauseLength * pauseWidth;
                pdu.FillSolidRect(x, y, pauseWidth, h, Brushes.Gray);
                pdu.MoveTo(x + posX, y);
                pdu.LineTo(x + posX, y + h + 30.0, Brushes.Black, 1.0);
            }
            else
            {
                if (_graphModel.GetGroupCount(channel) < (int)groupIndex)
                {
                    return;
                }
                OBRAZO.DataModels.Session.PulseGroupData group = _graphModel.GetPulseGroup(channel, (int)groupIndex);
                // Timer offset into the current group; a negative value draws nothing.
                double elapsed = _graphModel.StimulatorSession.TimerValues[channel] - group.StartTime;
                if (elapsed < 0.0)
                {
                    return;
                }
                int trainCount = _graphModel.GetTrainCount(channel, (int)groupIndex);
                int trainIndex = 0;
                OBRAZO.DataModels.Session.PulseTrainData currentTrain = _graphModel.GetPulseTrain(channel, (int)groupIndex, trainIndex);
                // Subtracts train times until the offset lies inside a train: trains of 300 and
                // 500 with offset 650 leave 350 after train 0, inside train 1. If every train is
                // passed, currentTrain stays train 0.
                do
                {
                    OBRAZO.DataModels.Session.PulseTrainData train = _graphModel.GetPulseTrain(channel, (int)groupIndex, trainIndex);
                    // TrainTime is truncated to an integer for this comparison only.
                    if (elapsed - (int)train.TrainTime < 0.0)
                    {
                        currentTrain = train;
                        break;
                    }
                    elapsed -= train.TrainTime;
                    trainIndex++;
                }
                while (trainIndex < trainCount);
                // Shape and voltage range come from the group before groupIndex, or group 0 when
                // groupIndex is 0.
                OBRAZO.DataModels.Session.PulseGroupData lastGroup = _graphModel.GetPulseGroup(channel, (int)Math.Max(0L, (long)groupIndex - 1));
                int yHeight = (lastGroup.Shape == (int)PulseShape.Bipolar) ? 180 : 90;
                int yVoltage = 80;
                if (voltageScale && currentTrain.Voltage < 75.0)
                {
                    yVoltage = (int)currentTrain.Voltage + 1;
                    while (yVoltage % 5 > 0)
                    {
                        yVoltage++;
                    }
                    yHeight = ((lastGroup.Shape == (int)PulseShape.Bipolar) ? (yVoltage * 2 + 10) : (yVoltage + 10));
                }
                // The train time becomes the window and stays in fWindowSize for later calls.
                fWindowSize = currentTrain.TrainTime;
                double xStep = (w - RIGHT_BORDER) / fWindowSize;
                double yStep = 1.0;
                double yStart = y;
                AdjustYStart(channel, h, ref yStart, (PulseShape)lastGroup.Shape);
                yStep = h / yHeight;
                double curLeft = 0.0;
                double curH = currentTrain.Voltage * yStep + 0.5;
                double curHPW = currentTrain.HighPulseTime * xStep;
                double curLPW = currentTrain.LowPulseTime * xStep;
                pdu.MoveTo(curLeft, yStart);
                // A train whose high phase is under half a pixel is drawn as one block, and the
                // method returns.
                if (curHPW < 0.5)
                {
                    double curTT = currentTrain.TrainTime * xStep + 0.5;
                    switch ((PulseShape)lastGroup.Shape)
                    {
                        case PulseShape.Bipolar:
                            pdu.FillSolidRect(curLeft + 0.5, yStart + (curH + 0.5), curTT, -(2.0 * curH + 0.5), Brushes.Black);
                            break;
                        case PulseShape.PositiveMonopolar:
                            pdu.FillSolidRect(curLeft + 0.5, yStart, curTT, -(curH + 0.5), Brushes.Black);
                            break;
                        case PulseShape.NegativeMonopolar:
                            pdu.FillSolidRect(curLeft + 0.5, yStart, curTT, curH, Brushes.Black);
                            break;
                    }
                    curLeft += curTT;
                    return;
                }
                // Pulses start at x = 0, so the train always begins at the left edge.
                for (ulong k = 0uL; k < currentTrain.PulseCount; k++)
                {
                    bool isLast = k == currentTrain.PulseCount - 1;
                    switch ((PulseShape)lastGroup.Shape)
                    {
                        case PulseShape.Bipolar:
                            if (k % 2 == 0)
                            {
                                DrawPositivePulse(pdu, ref curLeft, yStart, curHPW, curLPW, curH, isLast, Brushes.Black, 1.0);
                            }
                            else
                            {
                                DrawNegativePulse(pdu, ref curLeft, yStart, curHPW, curLPW, curH, isLast, Brushes.Black, 1.0);
                            }
                            break;
                        case PulseShape.PositiveMonopolar:
                            DrawPositivePulse(pdu, ref curLeft, yStart, curHPW, curLPW, curH, isLast, Brushes.Black, 1.0);
                            break;
                        case PulseShape.NegativeMonopolar:
                            DrawNegativePulse(pdu, ref curLeft, yStart, curHPW, curLPW, curH, isLast, Brushes.Black, 1.0);
                            break;
                    }
                }
            }
        }

        private void DrawLiveTrainPulse(int channel, double x, double y, double w, double h, bool voltageSpace)
        {
        }

        /// <summary>
        /// Draws the current group's pulse repeated across the full width, shifted by the timer's
        /// phase within one pulse period.
        /// </summary>
        private void DrawContinousPulse(PulseDrawingUtility pdu, int channel, double left, double top, double width, double height, bool voltageScale, System.Windows.Media.Brush brush, double thickness)
        {
            PulseGroup2 currentGroup = _graphModel.CompleteProtocol.GetCurrentGroup(channel);
            height -= 30.0;
            // Vertical range follows the same 180/90 rule and voltage rounding as the train views.
            float yHeight = ((currentGroup.SimplePulseShape == PulseShape.Bipolar) ? 180 : 90);
            int yVoltage = 80;
            if (voltageScale && currentGroup.SimplePulseVoltage < 75.0)
            {
                yVoltage = (int)(currentGroup.SimplePulseVoltage + 1.0);
                while (yVoltage % 5 > 0)
                {
                    yVoltage++;
                }
                yHeight = ((currentGroup.SimplePulseShape == PulseShape.Bipolar) ? (yVoltage * 2 + 10) : (yVoltage + 10));
            }
            double yStep = height / yHeight;
            // The scale depends on what earlier calls left in fWindowSize; at the default 10000, a
            // 380-pixel plot gives 0.038 pixels per time unit.
            double xStep = width / fWindowSize;
            float pulseTime = _graphModel.CalculatePulseTime(channel);
            // Start x is the timer modulo the pulse period, scaled; e.g. timer 2350, period 1000
            // and xStep 0.038 give 350 * 0.038 = 13.3 pixels.
            double curLeft = (double)_graphModel.StimulatorSession.TimerValues[channel] % (double)pulseTime * xStep;
            double yStart = top;
            AdjustYStart(channel, height, ref yStart, currentGroup.SimplePulseShape);
            pdu.MoveTo((int)(curLeft + 0.5), yStart);
            double curH = currentGroup.SimplePulseVoltage * yStep + 0.5;
            double curHPW = currentGroup.SimpleHighPulseTime * xStep;
            double curLPW = currentGroup.SimpleLowPulseTime * xStep;
            // Pulses repeat until curLeft passes the width; isLast stays false, so every pulse
            // includes its low phase.
            while (curLeft < width)
            {
                switch (currentGroup.SimplePulseShape)
                {
                    case PulseShape.NegativeMonopolar:
                        DrawNegativePulse(pdu, ref curLeft, yStart, curHPW, curLPW, curH, isLast: false, System.Windows.Media.Brushes.Black, 1.0);
                        break;
                    case PulseShape.PositiveMonopolar:
                        DrawPositivePulse(pdu, ref curLeft, yStart, curHPW, curLPW, curH, isLast: false, System.Windows.Media.Brushes.Black, 1.0);
                        break;
                    case PulseShape.Bipolar:
                        DrawPositivePulse(pdu, ref curLeft, yStart, curHPW, curLPW, curH, isLast: false, System.Windows.Media.Brushes.Black, 1.0);
                        // Each bipolar pass draws a positive then a negative pulse, the negative
                        // one with a 2-pixel line.
                        DrawNegativePulse(pdu, ref curLeft, yStart, curHPW, curLPW, curH, isLast: false, System.Windows.Media.Brushes.Black, 2.0);
                        break;
                }
            }
        }

        /// <summary>
        /// Traces one downward pulse from the current pen position. It draws an edge down by yStep
        /// (the pulse height in pixels, as WPF y grows downward), then across the high width, back
        /// up to the baseline, and along the baseline for the low width unless isLast.
        /// </summary>
        private void DrawNegativePulse(PulseDrawingUtility pdu, ref double xStart, double yStart, double xHighStep, double xLowStep, double yStep, bool isLast, System.Windows.Media.Brush brush, double thickness)
        {
            yStart += yStep;
            // Lines go half a pixel right of xStart, while xStart keeps the unshifted position
            // passed back to the caller.
            pdu.LineTo(xStart + 0.5, yStart, brush, thickness);
            xStart += xHighStep;
            pdu.LineTo(xStart + 0.5, yStart, brush, thickness);
            yStart -= yStep;
            pdu.LineTo(xStart + 0.5, yStart, brush, thickness);
            // Leaving out the low phase lets a following pause or train start right where the
            // pulse ends.
            if (!isLast)
            {
                xStart += xLowStep;
                pdu.LineTo(xStart + 0.5, yStart, brush, thickness);
            }
        }

        /// <summary>
        /// Mirror of DrawNegativePulse with the pulse rising above the baseline; xStart comes back
        /// advanced by the high width and, unless isLast, the low width.
        /// </summary>
        private void DrawPositivePulse(PulseDrawingUtility pdu, ref double xStart, double yStart, double xHighStep, double xLowStep, double yStep, bool isLast, System.Windows.Media.Brush brush, double thickness)
        {
            yStart -= yStep;
            pdu.LineTo(xStart + 0.5, yStart, brush, thickness);
            xStart += xHighStep;
            pdu.LineTo(xStart + 0.5, yStart, brush, thickness);
            yStart += yStep;
            pdu.LineTo(xStart + 0.5, yStart, brush, thickness);
            if (!isLast)
            {
                xStart += xLowStep;
                pdu.LineTo(xStart + 0.5, yStart, brush, thickness);
            }
        }
    }
}
