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
        private const int HEADER_SPACE = 10;

        private const double MINIMUM_TICK_HEIGHT = 50;

        private double _windowSize;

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

            return new Size((double)formattedText.Width, (double)formattedText.Height);
        }

        private Canvas _canvas;

        private GraphModel _graphModel;

        private const double RIGHT_BORDER = 4.0;

        private double _seconds = 10d;

        float fWindowSize = 10000;

        public StimulatorView(GraphModel graphModel)
        {
            _graphModel = graphModel;
        }


        public void Draw(Canvas canvas, Rect rect)
        {
            if (rect.w > 0 && rect.h > 0)
            {
                _canvas = canvas;
                OnDraw(canvas, rect);
            }
        }

        private void OnDraw(Canvas canvas, Rect rect)
        {
            int channels = _graphModel.NumberOfChannels;
            canvas.Children.Clear();
            Rect b = rect;
            if (channels < 1 || channels > OBRAZO.Constants.STIMULATOR_CHANNELS)
            {
                return;
            }

            int nRunning = channels;
            bool flag = false;
            using (SharedConfigLock sharedConfigLock = new SharedConfigLock())
            {
                _ = sharedConfigLock.Instance.ShowChannelView;
                flag = sharedConfigLock.Instance.ZoomVoltageScale;
            }
            bool[] runningCh = new bool[channels];
            bool nRunning2 = false;
            int idx = 0;
            for (int index = 0; index < channels; index++)
            {
                if (_graphModel.GetStimulatorChannelInfo(index).Status > StimulatorStatus.STATUS_NOPULSE)
                {
                    idx = 0;
                    nRunning2 = true;
                    break;
                }
            }
            if (!nRunning2 && idx < 5)
            {
                idx++;
            }
            for (int index = 0; index < channels; index++)
            {
                OBRAZO.DataModels.StimulatorInfo stimulatorChannelInfo = _graphModel.GetStimulatorChannelInfo(index);
                if (stimulatorChannelInfo.Status > StimulatorStatus.STATUS_NOPULSE || !nRunning2)
                {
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
                runningCh[index] = false;
                nRunning--;
            }
            if (nRunning <= 0)
            {
                return;
            }
            TextBlock textBlock = new TextBlock
            {
                Text = $"Channel 8",
                Foreground = Brushes.Black,
                FontSize = 10.0
            };
            double height2 = MeasureString("Channel 8", textBlock).Height;
            double num = (b.h - (double)nRunning * (10.0 + height2 + 10.0)) / (double)nRunning;
            double num2 = 10.0;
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
                Canvas.SetTop(textBlock, num2);
                canvas.Children.Add(textBlock);
                num2 += height2 + 10.0;
                OBRAZO.DataModels.StimulatorInfo stimulatorChannelInfo2 = _graphModel.GetStimulatorChannelInfo(index);
                if (!runningCh[index])
                {
                    continue;
                }
                double width = b.w - 20.0;
                PulseDrawingUtility pdu = new PulseDrawingUtility();
                pdu.Area = new Rect
                {
                    x = 0.0,
                    y = num2,
                    w = width,
                    h = num
                };
                pdu.DrawingCanvas = canvas;
                if (stimulatorChannelInfo2.PulseType == StimulatorPulseType.ContinousPulse)
                {
                    DrawContinousPulse(pdu, index, 0.0, num2, width, num, flag, Brushes.Black, 1.0);
                }
                else if (stimulatorChannelInfo2.PulseType == StimulatorPulseType.TrainPulse)
                {
                    DrawCompleteTrainPulse(index, 0.0, num2, width, num, flag);
                }
                num2 += num + 10.0;
            }
        }

        private void DrawCompleteTrainPulse(int channel, double x, double y, double width, double height, bool voltageScale)
        {
            height -= 30.0;
            double totalTime = _graphModel.CalculateRunningTime(channel);
            int groupCount = _graphModel.GetGroupCount(channel);
            if (groupCount < 1)
            {
                return;
            }
            ulong currentElapsedTime = 0uL;
            ulong runningCurrentGroup = 0uL;
            ulong currentIndex = 0uL;
            _graphModel.GetCurrentGroupAndTimer(channel, ref currentElapsedTime, ref currentIndex, ref runningCurrentGroup);
            ulong runningElapsedTime = _graphModel.StimulatorSession.TimerValues[channel];
            ulong pauseEndTime = _graphModel.IsCurrentTimePauseBetweenGroups(channel, runningElapsedTime);
            PulseDrawingUtility pdu = new PulseDrawingUtility
            {
                Area = new Rect(x, y, width, height),
                DrawingCanvas = _canvas
            };
            if (pauseEndTime > 0 && pauseEndTime > runningElapsedTime)
            {
                _graphModel.GetPulseGroup(channel, (int)Math.Max(0L, (long)currentIndex - 1));
                double num = currentElapsedTime - runningElapsedTime;
                double num2 = currentElapsedTime - runningCurrentGroup;
                double num3 = width - x * 2.0;
                double h = height;
                double num4 = (num2 - num) / num2 * num3;
                pdu.FillSolidRect(x, y, num3, h, pdu.CreateBrushFromRGB(240, 240, 240));
                pdu.MoveTo(x + num4, y);
                pdu.DashedLine(x + num4, y + height, Brushes.Black, 2.0);
            }
            else
            {
                OBRAZO.DataModels.Session.PulseGroupData pulseGroup = _graphModel.GetPulseGroup(channel, (int)currentIndex);
                int num5 = (pulseGroup.Shape == 0) ? 180 : 90;
                int num6 = 80;
                int trainCount = _graphModel.GetTrainCount(channel, groupCount - 1);
                OBRAZO.DataModels.Session.PulseTrainData pulseTrain = _graphModel.GetPulseTrain(channel, groupCount - 1, trainCount - ((trainCount > 0) ? 1 : 0));
                if (voltageScale && pulseTrain.Voltage < 75.0)
                {
                    num6 = (int)pulseTrain.Voltage + 1;
                    while (num6 % 5 > 0)
                    {
                        num6++;
                    }
                    num5 = ((pulseGroup.Shape == 0) ? (num6 * 2 + 10) : (num6 + 10));
                }
                _windowSize = totalTime;
                double num7 = (width - 4.0) / _windowSize;
                int num8 = 0;
                double num9 = 1.0;
                double yStart = y;
                AdjustYStart(channel, height, ref yStart, (PulseShape)pulseGroup.Shape);
                num9 = height / (double)num5;
                for (int i = 0; i < groupCount; i++)
                {
                    OBRAZO.DataModels.Session.PulseGroupData pulseGroup2 = _graphModel.GetPulseGroup(channel, i);
                    for (int num10 = _graphModel.GetTrainCount(channel, i), j = 0; j < num10; j++)
                    {
                        OBRAZO.DataModels.Session.PulseTrainData pulseTrain2 = _graphModel.GetPulseTrain(channel, i, j);
                        double num11 = (double)num8;
                        double num12 = pulseTrain2.Voltage * num9;
                        double num13 = pulseTrain2.HighPulseTime * num7;
                        double num14 = pulseTrain2.LowPulseTime * num7;
                        pdu.MoveTo((double)num8, yStart);
                        if (num13 < 0.5)
                        {
                            double num15 = pulseTrain2.TrainTime * num7;
                            if (pulseGroup2.Shape == 0)
                            {
                                pdu.FillSolidRect((double)num8, yStart + (num12 + 0.5), num15, 0.0 - (2.0 * num12 + 0.5), Brushes.Black);
                            }
                            else if (pulseGroup2.Shape == 2)
                            {
                                pdu.FillSolidRect((double)num8, yStart, num15, num12, Brushes.Black);
                            }
                            else if (pulseGroup2.Shape == 1)
                            {
                                pdu.FillSolidRect((double)num8, yStart, num15, 0.0 - (num12 + 0.5), Brushes.Black);
                            }
                            num11 += num15;
                        }
                        else
                        {
                            for (ulong num16 = 0uL; num16 < pulseTrain2.PulseCount; num16++)
                            {
                                bool isLast = num16 == pulseTrain2.PulseCount - 1;
                                if (pulseGroup2.Shape == 2)
                                {
                                    DrawNegativePulse(pdu, ref num11, yStart, num13, num14, num12, isLast, Brushes.Black, 1.0);
                                }
                                else if (pulseGroup2.Shape == 1)
                                {
                                    DrawPositivePulse(pdu, ref num11, yStart, num13, num14, num12, isLast, Brushes.Black, 1.0);
                                }
                                else if (pulseGroup2.Shape == 0)
                                {
                                    if (num16 % 2 == 0)
                                    {
                                        DrawPositivePulse(pdu, ref num11, yStart, num13, num14, num12, isLast, Brushes.Black, 1.0);
                                    }
                                    else
                                    {
                                        DrawNegativePulse(pdu, ref num11, yStart, num13, num14, num12, isLast, Brushes.Black, 1.0);
                                    }
                                }
                            }
                        }
                        if (j < num10 - 1)
                        {
                            double num17 = pulseTrain2.PulseTrainPause * num7 + 0.5;
                            pdu.FillSolidRect(num11 + 0.5, y, num17, height + 30.0, pdu.CreateBrushFromRGB(240, 240, 240));
                            num11 += num17;
                            pdu.LineTo(num11, yStart, Brushes.Black, 2.0);
                        }
                        num8 = (int)num11;
                    }
                    if (i >= groupCount - 1)
                    {
                        continue;
                    }
                    double num18 = pulseGroup2.PulseGroupPause * num7 + 0.5;
                    pdu.FillSolidRect(num8, y, num18, height + 30.0, pdu.CreateBrushFromRGB(240, 240, 240));
                    num8 += (int)num18;
                }
            }
        }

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

        private void DrawCurrentGroupTrainPulse(PulseDrawingUtility pdu, int channel, double x, double y, double w, double h, bool voltageScale)
        {
            h -= 30.0;
            _graphModel.CalculateRunningTime(channel);
            ulong currentElapsedTime = 0uL;
            ulong currentIndex = 0uL;
            ulong runningCurrentGroup = 0uL;
            _graphModel.GetCurrentGroupAndTimer(channel, ref currentElapsedTime, ref runningCurrentGroup, ref currentIndex);
            ulong runningElapsedTime = _graphModel.StimulatorSession.TimerValues[channel];
            ulong pauseEndTime = _graphModel.IsCurrentTimePauseBetweenGroups(channel, runningElapsedTime);
            if (pauseEndTime > 0 && pauseEndTime > runningElapsedTime)
            {
                _graphModel.GetPulseGroup(channel, (int)Math.Max(0L, (long)runningCurrentGroup - 1));
                double num = currentElapsedTime - runningElapsedTime;
                double num2 = currentElapsedTime - currentIndex;
                double num3 = w - x * 2.0;
                double h2 = h;
                double num4 = (num2 - num) / num2 * num3;
                pdu.FillSolidRect(x, y, num3, h2, Brushes.Gray);
                pdu.MoveTo(x + num4, y);
                pdu.LineTo(x + num4, y + h + 30.0, Brushes.Black, 1.0);
                return;
            }
            int groupCount = _graphModel.GetGroupCount(channel);
            if (groupCount < (int)runningCurrentGroup)
            {
                return;
            }
            OBRAZO.DataModels.Session.PulseGroupData pulseGroup = _graphModel.GetPulseGroup(channel, (int)runningCurrentGroup);
            int num5 = (pulseGroup.Shape == 0) ? 180 : 90;
            int num6 = 80;
            int trainCount = _graphModel.GetTrainCount(channel, (int)runningCurrentGroup);
            OBRAZO.DataModels.Session.PulseTrainData pulseTrain = _graphModel.GetPulseTrain(channel, (int)runningCurrentGroup, trainCount - ((trainCount > 0) ? 1 : 0));
            if (voltageScale && pulseTrain.Voltage < 75.0)
            {
                num6 = (int)pulseTrain.Voltage + 1;
                while (num6 % 5 > 0)
                {
                    num6++;
                }
                num5 = ((pulseGroup.Shape == 0) ? (num6 * 2 + 10) : (num6 + 10));
            }
            fWindowSize = (float)pulseGroup.GroupTime;
            bool num7 = (int)runningCurrentGroup < groupCount - 1;
            if (num7)
            {
                fWindowSize += (float)pulseGroup.PulseGroupPause;
            }
            double num8 = (w - 4.0) / (float)fWindowSize;
            int trainCount2 = _graphModel.GetTrainCount(channel, (int)runningCurrentGroup);
            int num9 = 0;
            double num10 = 1.0;
            double yStart = y;
            double num11 = (double)(_graphModel.StimulatorSession.TimerValues[channel] - pulseGroup.StartTime) * num8 + 0.5;
            AdjustYStart(channel, h, ref yStart, (PulseShape)pulseGroup.Shape);
            num10 = h / (double)num5;
            for (int i = 0; i < trainCount2; i++)
            {
                OBRAZO.DataModels.Session.PulseTrainData pulseTrain2 = _graphModel.GetPulseTrain(channel, (int)runningCurrentGroup, i);
                double num12 = num9;
                double num13 = pulseTrain2.Voltage * num10 + 0.5;
                double num14 = pulseTrain2.HighPulseTime * num8;
                double num15 = pulseTrain2.LowPulseTime * num8;
                pdu.MoveTo(num12 + 0.5, yStart);
                if (num14 < 0.5)
                {
                    double num16 = pulseTrain2.TrainTime * num8 + 0.5;
                    switch ((PulseShape)pulseGroup.Shape)
                    {
                        case PulseShape.Bipolar:
                            pdu.FillSolidRect(num12 + 0.5, num13 + 0.5, num16, 0.0 - (2.0 * num13 + 0.5), Brushes.Black);
                            break;
                        case PulseShape.PositiveMonopolar:
                            pdu.FillSolidRect(num12 + 0.5, num13 + 0.5, num16, 0.0 - (num13 + 0.5), Brushes.Black);
                            break;
                        case PulseShape.NegativeMonopolar:
                            pdu.FillSolidRect(num12 + 0.5, num13 + 0.5, num16, num13, Brushes.Black);
                            break;
                    }
                    num12 += num16;
                }
                else
                {
                    for (ulong num17 = 0uL; num17 < pulseTrain2.PulseCount; num17++)
                    {
                        bool isLast = num17 == pulseTrain2.PulseCount - 1;
                        switch ((PulseShape)pulseGroup.Shape)
                        {
                            case PulseShape.Bipolar:
                                if (num17 % 2 == 0)
                                {
                                    DrawPositivePulse(pdu, ref num12, yStart, num14, num15, num13, isLast, Brushes.Black, 1.0);
                                }
                                else
                                {
                                    DrawNegativePulse(pdu, ref num12, yStart, num14, num15, num13, isLast, Brushes.Black, 1.0);
                                }
                                break;
                            case PulseShape.PositiveMonopolar:
                                DrawPositivePulse(pdu, ref num12, yStart, num14, num15, num13, isLast, Brushes.Black, 1.0);
                                break;
                            case PulseShape.NegativeMonopolar:
                                DrawNegativePulse(pdu, ref num12, yStart, num14, num15, num13, isLast, Brushes.Black, 1.0);
                                break;
                        }
                    }
                }
                if (i < trainCount2 - 1)
                {
                    num12 += 1.0;
                    double num18 = pulseTrain2.PulseTrainPause * num8 + 0.5;
                    pdu.FillSolidRect(num12 + 0.5, y, num18, h + 30.0, Brushes.Gray);
                    num12 += num18;
                    pdu.LineTo(num12 + 0.5, yStart, Brushes.Black, 1.0);
                }
                num9 = (int)(num12 + 0.5);
            }
            if (num7)
            {
                double num19 = pulseGroup.PulseGroupPause * num8 + 0.5;
                pdu.FillSolidRect(num9 + 1, y, num19, h + 30.0, Brushes.Gray);
            }
            pdu.MoveTo(num11, y);
            pdu.LineTo(num11, y + h + 30.0, Brushes.Black, 1.0);
        }

        private void DrawAllGroupTrainPulse(PulseDrawingUtility pdu, int channel, double xx, double yy, double ww, double hh, bool voltageSpace)
        {
            if (ww < 200.0)
            {
                return;
            }
            double num = 0.0;
            float num2 = _graphModel.CalculateTotalRunningTime(channel);
            double num3 = yy + 9.0 + hh / 2.0 + 5.0;
            double num4 = xx;
            double num5 = ww / (double)num2;
            double num6 = 0.0;
            int num7 = 0;
            int num8 = 0;
            int num9 = 0;
            int num10 = 0;
            int pulseGroupCount = _graphModel.CompleteProtocol.Protocols[channel].PulseGroupCount;
            num6 = num;
            ChannelData2 channelData = _graphModel.CompleteProtocol.Protocols[channel];
            while (num6 < (double)num2 && num7 < pulseGroupCount)
            {
                PulseGroup2 obj = channelData.PulseGroup2[num7];
                double num11 = Math.Min(20.0, Math.Max(10.0, Math.Ceiling((double)obj.SimplePulseVoltage)));
                double num12 = (double)obj.SimpleHighPulseTime * num5;
                double num13 = (double)obj.SimpleLowPulseTime * num5;
                if (obj.NumberOfTrains == 0 || obj.NumberOfPulsesInTrain == 0)
                {
                    break;
                }
                pdu.MoveTo(num4, num3);
                if (obj.SimplePulseShape == PulseShape.PositiveMonopolar || (num8 % 2 == 0 && obj.SimplePulseShape == PulseShape.Bipolar))
                {
                    pdu.LineTo(num4, num3 - num11, Brushes.Black, 1.0);
                    num4 += num12;
                    pdu.LineTo(num4, num3 - num11, Brushes.Black, 1.0);
                    pdu.LineTo(num4, num3, Brushes.Black, 1.0);
                    num6 += (double)obj.SimpleHighPulseTime;
                }
                else
                {
                    pdu.LineTo(num4, num3 + num11, Brushes.Black, 1.0);
                    num4 += num12;
                    pdu.LineTo(num4, num3 + num11, Brushes.Black, 1.0);
                    pdu.LineTo(num4, num3, Brushes.Black, 1.0);
                    num6 += (double)obj.SimpleHighPulseTime;
                }
                num8++;
                if (num8 < obj.NumberOfPulsesInTrain)
                {
                    num6 += (double)obj.SimpleLowPulseTime;
                    num4 += num13;
                    pdu.LineTo(num4, num3, Brushes.Black, 1.0);
                    continue;
                }
                num8 = 0;
                num9++;
                if (obj.PulseTrainPause > 0)
                {
                    num4 += num5;
                    double num14 = (double)obj.PulseTrainPause * num5;
                    pdu.FillSolidRect(num4, num3 - 10.0, num14, 20.0, Brushes.Gray);
                    num4 += num14;
                    num6 += (double)obj.PulseTrainPause;
                }
                if (num9 != obj.NumberOfTrains)
                {
                    continue;
                }
                num9 = 0;
                num10++;
                if (obj.PauseBetweenTrainGroups > 0)
                {
                    num4 += num5;
                    double num15 = (double)obj.PauseBetweenTrainGroups * num5;
                    num6 += (double)obj.PauseBetweenTrainGroups;
                    pdu.FillSolidRect(num4, num3 - 10.0, num15, 20.0, Brushes.Gray);
                    num4 += num15;
                }
                if (num10 != obj.RepeatGroupOfTrains)
                {
                    continue;
                }
                num10 = 0;
                num7++;
                if (obj.PauseBeforeStartOfNextGroup > 0)
                {
                    num4 += num5;
                    double num16 = (double)obj.PauseBeforeStartOfNextGroup * num5;
                    pdu.FillSolidRect(num4, num3 - 10.0, num16, 20.0, Brushes.Gray);
                    num4 += num16;
                    num6 += (double)obj.PauseBeforeStartOfNextGroup;
                }
            }
        }

        private void DrawCurrentTrainPulse(PulseDrawingUtility pdu, int channel, double x, double y, double w, double h, bool voltageScale)
        {
            h -= 30.0;
            ulong currentElapsedTime = 0uL;
            ulong runningCurrentGroup = 0uL;
            ulong currentIndex = 0uL;
            _graphModel.GetCurrentGroupAndTimer(channel, ref currentElapsedTime, ref currentIndex, ref runningCurrentGroup);
            _graphModel.CalculateRunningTime(channel);
            ulong runningElapsedTime = _graphModel.StimulatorSession.TimerValues[channel];
            ulong pauseEndTime = _graphModel.IsCurrentTimePauseBetweenGroups(channel, runningElapsedTime);
            if (pauseEndTime > 0 && pauseEndTime > runningElapsedTime)
            {
                double num = currentElapsedTime - runningElapsedTime;
                double num2 = currentElapsedTime - runningCurrentGroup;
                double num3 = w - x * 2.0;
                double h2 = h;
                double num4 = (num2 - num) / num2 * num3;
                pdu.FillSolidRect(x, y, num3, h2, Brushes.Gray);
                pdu.MoveTo(x + num4, y);
                pdu.LineTo(x + num4, y + h + 30.0, Brushes.Black, 1.0);
            }
            else
            {
                if (_graphModel.GetGroupCount(channel) < (int)currentIndex)
                {
                    return;
                }
                OBRAZO.DataModels.Session.PulseGroupData pulseGroup = _graphModel.GetPulseGroup(channel, (int)currentIndex);
                double num5 = _graphModel.StimulatorSession.TimerValues[channel] - pulseGroup.StartTime;
                if (num5 < 0.0)
                {
                    return;
                }
                int num6 = _graphModel.GetTrainCount(channel, (int)currentIndex);
                int num7 = 0;
                OBRAZO.DataModels.Session.PulseTrainData pulseTrain = _graphModel.GetPulseTrain(channel, (int)currentIndex, num7);
                do
                {
                    OBRAZO.DataModels.Session.PulseTrainData pulseTrain2 = _graphModel.GetPulseTrain(channel, (int)currentIndex, num7);
                    if (num5 - (double)(int)pulseTrain2.TrainTime < 0.0)
                    {
                        pulseTrain = pulseTrain2;
                        break;
                    }
                    num5 -= pulseTrain2.TrainTime;
                    num7++;
                }
                while (num7 < num6);
                OBRAZO.DataModels.Session.PulseGroupData pulseGroup2 = _graphModel.GetPulseGroup(channel, (int)Math.Max(0L, (long)currentIndex - 1));
                int num8 = (pulseGroup2.Shape == 0) ? 180 : 90;
                int num9 = 80;
                if (voltageScale && pulseTrain.Voltage < 75.0)
                {
                    num9 = (int)pulseTrain.Voltage + 1;
                    while (num9 % 5 > 0)
                    {
                        num9++;
                    }
                    num8 = ((pulseGroup2.Shape == 0) ? (num9 * 2 + 10) : (num9 + 10));
                }
                fWindowSize = (float)pulseTrain.TrainTime;
                double num10 = (w - 4.0) / (float)fWindowSize;
                double num11 = 1.0;
                double yStart = y;
                AdjustYStart(channel, h, ref yStart, (PulseShape)pulseGroup2.Shape);
                num11 = h / (double)num8;
                double num12 = 0.0;
                double num13 = (double)pulseTrain.Voltage * num11 + 0.5;
                double num14 = pulseTrain.HighPulseTime * num10;
                double num15 = pulseTrain.LowPulseTime * num10;
                pdu.MoveTo(num12, yStart);
                if (num14 < 0.5)
                {
                    double num16 = pulseTrain.TrainTime * num10 + 0.5;
                    switch ((PulseShape)pulseGroup2.Shape)
                    {
                        case PulseShape.Bipolar:
                            pdu.FillSolidRect(num12 + 0.5, yStart + (num13 + 0.5), num16, 0.0 - (2.0 * num13 + 0.5), Brushes.Black);
                            break;
                        case PulseShape.PositiveMonopolar:
                            pdu.FillSolidRect(num12 + 0.5, yStart, num16, 0.0 - (num13 + 0.5), Brushes.Black);
                            break;
                        case PulseShape.NegativeMonopolar:
                            pdu.FillSolidRect(num12 + 0.5, yStart, num16, num13, Brushes.Black);
                            break;
                    }
                    num12 += num16;
                    return;
                }
                for (ulong num17 = 0uL; num17 < pulseTrain.PulseCount; num17++)
                {
                    bool isLast = num17 == pulseTrain.PulseCount - 1;
                    switch ((PulseShape)pulseGroup2.Shape)
                    {
                        case PulseShape.Bipolar:
                            if (num17 % 2 == 0)
                            {
                                DrawPositivePulse(pdu, ref num12, yStart, num14, num15, num13, isLast, Brushes.Black, 1.0);
                            }
                            else
                            {
                                DrawNegativePulse(pdu, ref num12, yStart, num14, num15, num13, isLast, Brushes.Black, 1.0);
                            }
                            break;
                        case PulseShape.PositiveMonopolar:
                            DrawPositivePulse(pdu, ref num12, yStart, num14, num15, num13, isLast, Brushes.Black, 1.0);
                            break;
                        case PulseShape.NegativeMonopolar:
                            DrawNegativePulse(pdu, ref num12, yStart, num14, num15, num13, isLast, Brushes.Black, 1.0);
                            break;
                    }
                }
            }
        }

        private void DrawLiveTrainPulse(int channel, double x, double y, double w, double h, bool voltageSpace)
        {
        }

        private void DrawContinousPulse(PulseDrawingUtility pdu, int channel, double left, double top, double width, double height, bool voltageScale, System.Windows.Media.Brush brush, double thickness)
        {
            PulseGroup2 currentGroup = _graphModel.CompleteProtocol.GetCurrentGroup(channel);
            height -= 30.0;
            float num = ((currentGroup.SimplePulseShape == PulseShape.Bipolar) ? 180 : 90);
            int num2 = 80;
            if (voltageScale && currentGroup.SimplePulseVoltage < 75.0)
            {
                num2 = (int)((double)currentGroup.SimplePulseVoltage + 1.0);
                while (num2 % 5 > 0)
                {
                    num2++;
                }
                num = ((currentGroup.SimplePulseShape == PulseShape.Bipolar) ? (num2 * 2 + 10) : (num2 + 10));
            }
            double num3 = height / (double)num;
            double num4 = width / fWindowSize;
            float num5 = _graphModel.CalculatePulseTime(channel);
            _ = fWindowSize / num5;
            double num6 = (double)_graphModel.StimulatorSession.TimerValues[channel] % (double)num5 * num4;
            double yStart = top;
            AdjustYStart(channel, height, ref yStart, currentGroup.SimplePulseShape);
            pdu.MoveTo((int)(num6 + 0.5), yStart);
            double num7 = (double)currentGroup.SimplePulseVoltage * num3 + 0.5;
            double num8 = (double)currentGroup.SimpleHighPulseTime * num4;
            double num9 = (double)currentGroup.SimpleLowPulseTime * num4;
            while (num6 < width)
            {
                switch (currentGroup.SimplePulseShape)
                {
                    case PulseShape.NegativeMonopolar:
                        DrawNegativePulse(pdu, ref num6, yStart, num8, num9, num7, isLast: false, System.Windows.Media.Brushes.Black, 1.0);
                        break;
                    case PulseShape.PositiveMonopolar:
                        DrawPositivePulse(pdu, ref num6, yStart, num8, num9, num7, isLast: false, System.Windows.Media.Brushes.Black, 1.0);
                        break;
                    case PulseShape.Bipolar:
                        DrawPositivePulse(pdu, ref num6, yStart, num8, num9, num7, isLast: false, System.Windows.Media.Brushes.Black, 1.0);
                        DrawNegativePulse(pdu, ref num6, yStart, num8, num9, num7, isLast: false, System.Windows.Media.Brushes.Black, 2.0);
                        break;
                }
            }
        }

        private void DrawNegativePulse(PulseDrawingUtility pdu, ref double xStart, double yStart, double xHighStep, double xLowStep, double yStep, bool isLast, System.Windows.Media.Brush brush, double thickness)
        {
            yStart += yStep;
            pdu.LineTo(xStart + 0.5, yStart, brush, thickness);
            xStart += xHighStep;
            pdu.LineTo(xStart + 0.5, yStart, brush, thickness);
            yStart -= yStep;
            pdu.LineTo(xStart + 0.5, yStart, brush, thickness);
            if (!isLast)
            {
                xStart += xLowStep;
                pdu.LineTo(xStart + 0.5, yStart, brush, thickness);
            }
        }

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
