/*
 * Edits the pulse groups of one channel's protocol as a Telerik diagram and draws a timeline of
 * them on a canvas. MainWindow builds a DiagramModel around the protocol. It shares that model's
 * ChannelDataModel with a ProtocolOverview and its groups with a ProtocolDiagram. The canvas is
 * redrawn through UpdateCanvas when these models, the selection or the size change.
 * DiagramSettingsModel wraps the settings of the chosen node and re-raises their changes under a
 * Settings_ prefix. Protocols are read and saved through SharedConfig commands, and saving builds
 * a one-channel protocol numbered 0 from the diagram's nodes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using OBRAZO;
using OBRAZO.DataModels;
using OBRAZO.Graphics;
using MyoPULSE3;
using Path = System.Windows.Shapes.Path;
using Rect = OBRAZO.Graphics.Rect;

namespace ProtocolDiagram   {
    /// <summary>
    /// MainWindow listens on this model for "Settings_Group" to recompute and redraw.
    /// </summary>
    public class DiagramSettingsModel : Telerik.Windows.Controls.ViewModelBase
    {
        private ProtocolNodeSettings _settings;

        public ProtocolNodeSettings Settings
        {
            get { return _settings; }
            set
            {
                // Unsubscribes from the old settings before subscribing to the new ones, so only
                // the current node's changes are forwarded.
                if (_settings != null)
                    _settings.PropertyChanged -= _settings_PropertyChanged;
                _settings = value;
                _settings.PropertyChanged += _settings_PropertyChanged;
                OnPropertyChanged("Settings");
            }
        }

        private void _settings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Example: a change of the settings' Group property is raised here as
            // "Settings_Group".
            OnPropertyChanged(string.Format("Settings_{0}", e.PropertyName));
        }
    }

    public partial class MainWindow : UserControl
    {
        /// <summary>
        /// Both this and ProtocolOverview are created in the constructor, and the handlers below
        /// rely on them.
        /// </summary>
        public ProtocolDiagram ProtocolDiagram { get; set; }
        public ProtocolOverview ProtocolOverview { get; set; }

        DiagramModel diagrammodel;

        CompleteProtocol CreateTestCompleteProtocol()
        {
            return null;
        }

        public int Channel { get; set; }

        /// <summary>
        /// Builds a test protocol for the given channel and pulse type with DiagramModelTest, then
        /// hands it to the main constructor.
        /// </summary>
        public MainWindow(int channel, StimulatorPulseType type) : this(channel, DiagramModelTest.CreateCompleteProtocol(channel, type))
        {
        }

        DiagramSettingsModel diagramSettingsModel = new DiagramSettingsModel();

        public MainWindow(int channel, CompleteProtocol protocol)
        {
            new DiagramColors(Application.Current.Resources);

            // These limits are set on static DiagramConstants, so they hold for diagrams created
            // from then on.
            Telerik.Windows.Diagrams.Core.DiagramConstants.MinimumZoom = 0.1;
            Telerik.Windows.Diagrams.Core.DiagramConstants.MaximumZoom = 2.0;

            // Must run before the named elements diagram, diagramSettingsControl and graphcanvas
            // are used below.
            InitializeComponent();

            // The file name starts as the one SharedConfig remembers for this channel, read under
            // SharedConfigLock.
            if (FileName == null || FileName.Equals(string.Empty))
            {
                using (var mylock = new SharedConfigLock())
                {
                    FileName = mylock.Instance.GetChannelFileName(channel);
                }
            }
            // A null protocol is replaced with a test train protocol for this channel.
            if (protocol == null)
            {
                protocol = DiagramModelTest.CreateCompleteProtocol(channel, StimulatorPulseType.TrainPulse);
            }

            diagrammodel = new DiagramModel() { Channel = channel, Protocol = protocol };
            Channel = channel;

            diagrammodel.PropertyChanged += Diagrammodel_PropertyChanged;
            diagrammodel.ChannelDataModel.PropertyChanged += ChannelDataModel_PropertyChanged;

            ProtocolOverview = new ProtocolOverview() { ChannelDataModel = diagrammodel.ChannelDataModel };
            ProtocolOverview.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(ProtocolOverview_PropertyChanged);

            // Maps the 1-based channel to an index into Protocols, and falls back to 0 when that
            // index is out of range. Example: channel 1 gives 0; channel 0 gives 0; channel 3 with
            // 2 protocols gives 0.
            int index = Math.Max(channel - 1, 0);
            if (index >= protocol.Protocols.Count)
                index = 0;

            // The diagram takes its pulse type from the chosen protocol and its groups from the
            // shared ChannelDataModel.
            ProtocolDiagram = new ProtocolDiagram() { PulseTypeValue = protocol.Protocols[index].Info.PulseType, ChannelDataGroups = diagrammodel.ChannelDataModel.ChannelDataGroups };
            diagram.GraphSource = ProtocolDiagram;
            ProtocolDiagram.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(ProtocolDiagram_PropertyChanged);

            // The settings control binds to the same DiagramSettingsModel whose changes are
            // handled below.
            diagramSettingsControl.DataContext = this.DiagramSettingsModel;
            diagramSettingsModel.PropertyChanged += DiagramSettingsModel_PropertyChanged;
        }

        public StimulatorPulseType PulseType
        {
            get
            {
                return ProtocolDiagram.PulseTypeValue;
            }
        }

        /// <summary>
        /// A group change from the settings popup first recomputes the channel's values, then
        /// redraws the canvas from them.
        /// </summary>
        private void DiagramSettingsModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Settings_Group")
            {
                diagrammodel.ChannelDataModel.UpdateValues();
                UpdateCanvas();
            }

        }

        private void ChannelDataModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// A total time change only redraws. A group change first refreshes the overview's values,
        /// then redraws.
        /// </summary>
        private void Diagrammodel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "TotalRunningTime")
            {
                UpdateCanvas();
            }
            else if (e.PropertyName == "Settings_Group")
            {
                ProtocolOverview.UpdateValues();
                UpdateCanvas();
            }
        }

        private void ProtocolDiagram_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Update")
                UpdateCanvas();
        }

        /// <summary>
        /// Only a Channel change redraws; a Protocol change is ignored.
        /// </summary>
        private void ProtocolOverview_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Protocol":
                    break;
                case "Channel":
                    UpdateCanvas();
                    break;
            }
        }


        /// <summary>
        /// Creates a CompleteProtocol from all objects contained in the diagram.
        /// </summary>
        public CompleteProtocol ToCompleteProtocol()
        {
            List<PulseGroup2> pulsegroups = new List<PulseGroup2>();

            foreach (ProtocolNode item in ProtocolDiagram.InternalItems)
            {
                pulsegroups.Add(item.Group);
            }

            CompleteProtocol protocol = new CompleteProtocol();
            protocol.Channels = 1;
            ChannelData2 channelData = new ChannelData2();
            channelData.Channel = 0;
            channelData.Enabled = true;
            channelData.Info = new StimulatorInfo() { PulseType = ProtocolDiagram.PulseTypeValue };
            channelData.Train = new PulseTrain();
            channelData.MasterTrigger = 0;
            channelData.PulseGroupCount = (byte)pulsegroups.Count;
            channelData.PulseGroup2 = new List<PulseGroup2>();
            foreach (PulseGroup2 item in pulsegroups)
                channelData.PulseGroup2.Add(item);
            protocol.Protocols.Add(channelData);
            return protocol;
        }

        public bool Dirty { get; set; }
        public string FileName { get; set; }

        /// <summary>
        /// Asks the engine to read the file and send the protocol back, without updating the
        /// stimulator. The protocol is parsed from the reply's "completeProtocol" entry only when
        /// rc is 1; otherwise the result is null.
        /// </summary>
        public CompleteProtocol OpenProtocol(string filename)
        {
            CompleteProtocol protocol = null;

            var mgr = SharedConfig.Instance();

            String cmd = "LoadFromFile";
            var data = new Dahomey.Cbor.ObjectModel.CborObject();
            data.Add("filename", filename);
            data.Add("return_protocol", true);
            data.Add("update_stimulator", false);
            data.Add("channel", 0);
            var reply = mgr.SendCommand(cmd, data);

            if (reply["rc"].Value<int>() == 1)
            {
                new OBRAZO.Messages.CBORToMessage().ParseCompleteModel(reply["completeProtocol"] as Dahomey.Cbor.ObjectModel.CborObject, out protocol);
                return protocol;
            }
            else
                return protocol;
        }

        /// <summary>
        /// Opens a protocol in Burst. May return null if unsuccesful.
        /// </summary>
        public CompleteProtocol Open(string filename)
        {
            // FileName and Dirty are set before loading, so they keep their new values even when
            // loading fails and null is returned.
            FileName = filename;
            Dirty = true;

            CompleteProtocol protocol = OpenProtocol(filename);
            if (protocol != null)
            {
                return protocol;
            }
            else
                return null;
        }


        /// <summary>
        /// Saves the protocol in a file on Burst
        /// </summary>
        /// <param name="filename">file name on the Burst</param>
        public void Save(string filename)
        {
            List<PulseGroup2> pulsegroups = new List<PulseGroup2>();
            List<Point> positions = new List<Point>();

            foreach (ProtocolNode item in ProtocolDiagram.InternalItems)
            {
                positions.Add(item.Position);
                pulsegroups.Add(item.Group);
            }

            CompleteProtocol protocol = new CompleteProtocol();
            protocol.Channels = 1;
            ChannelData2 channelData = new ChannelData2();
            channelData.Channel = 0;
            channelData.Enabled = true;
            channelData.Info = new StimulatorInfo() { PulseType = ProtocolDiagram.PulseTypeValue, Status = StimulatorStatus.STATUS_NOPULSE };
            channelData.Train = new PulseTrain();
            channelData.MasterTrigger = 0;
            channelData.PulseGroupCount = (byte)pulsegroups.Count;
            channelData.PulseGroup2 = new List<PulseGroup2>();
            foreach (PulseGroup2 item in pulsegroups)
                channelData.PulseGroup2.Add(item);
            protocol.Protocols.Add(channelData);

            Dahomey.Cbor.ObjectModel.CborObject sendObj = new Dahomey.Cbor.ObjectModel.CborObject();
            var parser = new OBRAZO.Messages.CBORToMessage();
            sendObj["completeprotocol"] = parser.CompleteModelToCbor(protocol);
            sendObj["filename"] = filename;


            // Each position becomes an {x, y} map, kept in node order.
            Dahomey.Cbor.ObjectModel.CborArray array = new Dahomey.Cbor.ObjectModel.CborArray();
            foreach (Point item in positions)
            {
                Dahomey.Cbor.ObjectModel.CborObject o = new Dahomey.Cbor.ObjectModel.CborObject();
                o["x"] = item.X;
                o["y"] = item.Y;
                array.Add(o);
            }

            sendObj["positions"] = array;  // CBOR array containing the positions for the pulsegroups

            using (var mylock = new SharedConfigLock())
            {
                mylock.Instance.SendCommand("SaveToFile", sendObj);
            }

            FileName = filename;
        }

        /// <summary>
        /// Fills the group's rectangle (x, y, w, h) with the primary background brush from the
        /// application resources.
        /// </summary>
        void DrawPulseGroup(PulseDrawingUtility pdu, double scale, PulseGroup2 group, double x, double y, double w, double h)
        {
            pdu.FillSolidRect(x, y, w, h, Application.Current.Resources["obrazoPrimaryColorBackgroundBrush"] as SolidColorBrush);

        }

        /// <summary>
        /// Set by OnSelectionChanged. UpdateCanvas compares it by reference to highlight the
        /// selected group.
        /// </summary>
        PulseGroup2 selectedPulseGroup;

        /// <summary>
        /// Only train protocols get a timeline; any other pulse type clears the canvas. Nothing is
        /// drawn while the canvas has no size. Time maps to x through scale = width /
        /// TotalRunningTime. Example: width 600 and total 1200 give scale 0.5, so running times 400
        /// and 800 become widths 200 and 400.
        /// </summary>
        void UpdateCanvas()
        {
            Canvas drawingcanvas = this.graphcanvas;

            StimulatorPulseType type = StimulatorPulseType.ContinousPulse;

            if (ProtocolOverview != null)
            {
                if (ProtocolOverview.ChannelDataModel != null)
                {
                    type = ProtocolOverview.ChannelDataModel.ChannelData.Info.PulseType;
                }
            }

            if (type != StimulatorPulseType.TrainPulse)
            {
                drawingcanvas.Children.Clear();
                return;
            }

            if (drawingcanvas.ActualWidth > 0 && drawingcanvas.ActualHeight > 0)
            {
                PulseDrawingUtility pdu = new PulseDrawingUtility();
                pdu.DrawingCanvas = drawingcanvas;
                pdu.Area = new Rect(0, 0, drawingcanvas.ActualWidth, drawingcanvas.ActualHeight);

                ProtocolOverviewTimeInfo timeInfo = new ProtocolOverviewTimeInfo() { Pdu = pdu };

                drawingcanvas.Children.Clear();

                ChannelDataModel cdm = ProtocolOverview.ChannelDataModel;

                if (cdm.TotalRunningTime > 0)
                {
                    Rect area = new Rect() { w = drawingcanvas.ActualWidth, h = drawingcanvas.ActualHeight };

                    // The protocol not used; there is a ChannelDataModel for each stimulator / channel.

                    double pauseht = 1.5;
                    // In the middle
                    double rowheight = area.h / 2 - pauseht / 2;


                    double scale = area.w / cdm.TotalRunningTime;


                    ChannelData2 cdata = cdm.ChannelData;
                    double starttime = 0;
                    double startrow = rowheight;

                    List<ulong> runningTimes = cdm.RunningTime;
                    List<double> durations = new List<double>();

                    foreach (ulong rt in runningTimes)
                    {
                        durations.Add(rt * scale);
                    }

                    double height = area.h / 4;

                    double lasttime = starttime;

                    for (int i = 0; i < durations.Count; i++)
                    {
                        starttime = lasttime;

                        // RunningTime entries and PulseGroup2 entries are paired by index.
                        PulseGroup2 pg = cdata.PulseGroup2[i];
                        double ydur = durations[i];
                        double dur = lasttime + ydur;


                        // The selected group's background is set before its drawing and cleared
                        // after its border, so only that group uses it.
                        if (selectedPulseGroup == pg)
                        {
                            var bgBrush = Application.Current.Resources["obrazoProtocolsPreviewSelectedBackground"] as SolidColorBrush;
                            pdu.SetBackground(bgBrush);

                        }

                        if (i > 0)
                        {
                            // Every group after the first gets a time mark at its start. The time
                            // is recovered from x, so x 200 at scale 0.5 is labelled 400.
                            timeInfo.Add((ulong)(lasttime / scale), lasttime, (startrow + height));
                        }

                        // A pause before the next group takes the end of the group's span, except
                        // for the last group. Example: span 0 to 200, pause 100, scale 0.5 gives
                        // dur 150, so the group fills 0 to 150 and the pause fills 150 to 200.
                        if (pg.PauseBeforeStartOfNextGroup > 0)
                        {
                            if (i < durations.Count - 1)
                            {
                                dur -= pg.PauseBeforeStartOfNextGroup * scale;

                                // dur is an absolute x position, so a pause longer than the span
                                // is cut off at the canvas's left edge.
                                if (dur < 0)
                                    dur = 0;

                                timeInfo.Add((ulong)(dur / scale), dur, (startrow + height));
                            }
                        }

                        timeInfo.AddGroupInfo(pg, lasttime, dur, (startrow + height / 2));

                        DrawPulseGroup(pdu, scale, pg, lasttime, startrow, Math.Abs(dur - lasttime), height);

                        // The pause rectangle is drawn only when a pause actually shortened the
                        // group.
                        if (dur < (lasttime + ydur))
                        {
                            pdu.FillSolidRect(dur, startrow, (lasttime + ydur) - dur, height, Application.Current.Resources["obrazoProtocolsPreviewPauseBackground"] as SolidColorBrush);
                        }

                        lasttime += ydur;

                        if (selectedPulseGroup == pg)
                        {
                            // The border spans the group's whole slot, pause included, and the
                            // full height of the area.
                            pdu.DrawBorder(starttime, pdu.Area.Y1, lasttime - starttime, pdu.Area.Y2);
                            pdu.ClearBackground();
                        }
                    }

                    // A final mark at the end of the last group.
                    timeInfo.Add((ulong)(lasttime / scale), lasttime, (startrow + height));
                }

                // Runs even when TotalRunningTime is 0, when no marks have been added.
                timeInfo.Draw();
                timeInfo.DrawGroupInfo();
            }
        }

        /// <summary>
        /// Width of count pulses, each one high time plus low time, less the final low time when
        /// there are several. Example: h 2, l 3, count 3 gives 15 minus 3, which is 12. A single
        /// pulse of any other shape gives 0.
        /// </summary>
        double PulseWidth(PulseShape shape, double h, double l, int count = 1)
        {
            double retval = 0;
            double totalwidth = h + l;

            switch (shape)
            {
                case PulseShape.Bipolar:
                case PulseShape.PositiveMonopolar:
                case PulseShape.NegativeMonopolar:
                    retval = totalwidth * count;
                    break;
            }

            if (count > 1)
            {
                retval -= l;
            }

            return retval;
        }

        /// <summary>
        /// Fills one rectangle that is green when x is an exact even number and red otherwise, then
        /// returns the x where the next drawing starts.
        /// </summary>
        double DrawRepeatingPulse(PulseDrawingUtility pdu, double scale, PulseShape shape, double x, double y, double w, double h, double ystep, double highstep, double lowstep, List<KeyValuePair<double, double>> pauses, Brush brush, double thickness = 1.0)
        {
            pdu.FillSolidRect(x, y, w, h, x % 2 == 0 ? Brushes.Green : Brushes.Red);

            x += w;
            return x;
        }

        /// <summary>
        /// Traces one pulse upward, since screen y grows downward: up by yStep, across xHighStep,
        /// back down, then along xLowStep unless it is the last pulse. Example: x 10, high 4, low 6
        /// returns 20, or 14 for the last pulse.
        /// </summary>
        double DrawPositivePulse(PulseDrawingUtility pdu, double x, double y, double xHighStep, double xLowStep, double yStep, bool isLast, Brush brush, double thickness = 0.5)
        {
            pdu.MoveTo(x, y);
            y -= yStep;
            pdu.LineTo(x, y, brush: brush, thickness: thickness);
            x += xHighStep;
            pdu.LineTo(x, y, brush: brush, thickness: thickness);
            y += yStep;
            pdu.LineTo(x, y, brush: brush, thickness: thickness);
            if (!isLast)
            {
                x += xLowStep;
                pdu.LineTo(x, y, brush: brush, thickness: thickness);
            }

            return x;
        }

        /// <summary>
        /// Mirrors DrawPositivePulse with the pulse drawn downward.
        /// </summary>
        double DrawNegativePulse(PulseDrawingUtility pdu, double x, double y, double xHighStep, double xLowStep, double yStep, bool isLast, Brush brush, double thickness = 0.5)
        {
            pdu.MoveTo(x, y);
            y += yStep;
            pdu.LineTo(x, y, brush: brush, thickness: thickness);
            x += xHighStep;
            pdu.LineTo(x, y, brush: brush, thickness: thickness);
            y -= yStep;
            pdu.LineTo(x, y, brush: brush, thickness: thickness);
            if (!isLast)
            {
                x += xLowStep;
                pdu.LineTo(x, y, brush: brush, thickness: thickness);
            }

            return x;
        }

        private void OnDiagramNodeMoveGroupLeftClicked(object sender, RoutedEventArgs e)
        {
            // The clicked RadButton's DataContext is the node's ProtocolNodeSettings.
            ProtocolNodeSettings d = (sender as Telerik.Windows.Controls.RadButton).DataContext as ProtocolNodeSettings;

            // The move's result goes to ProtocolDiagram.Update after the channel values are
            // recomputed, and the canvas is redrawn last.
            var result = diagrammodel.ChannelDataModel.MoveGroupLeft(d.Group);
            diagrammodel.ChannelDataModel.UpdateValues();
            ProtocolDiagram.Update(result);
            UpdateCanvas();
        }

        private void OnDiagramNodeMoveGroupRightClicked(object sender, RoutedEventArgs e)
        {
            ProtocolNodeSettings d = (sender as Telerik.Windows.Controls.RadButton).DataContext as ProtocolNodeSettings;

            var result = diagrammodel.ChannelDataModel.MoveGroupRight(d.Group);
            diagrammodel.ChannelDataModel.UpdateValues();
            ProtocolDiagram.Update(result);
            UpdateCanvas();
        }

        private void OnDiagramNodeAddNewGroupLeftClicked(object sender, RoutedEventArgs e)
        {
            ProtocolNodeSettings d = (sender as Telerik.Windows.Controls.RadButton).DataContext as ProtocolNodeSettings;

            // Passes the clicked node's group to AddGroup, then rebuilds the diagram and the
            // canvas.
            diagrammodel.ChannelDataModel.AddGroup(d.Group);
            ProtocolDiagram.Update();
            UpdateCanvas();
        }

        private void OnDiagramNodeDeleteClicked(object sender, RoutedEventArgs e)
        {
            ProtocolNodeSettings d = (sender as Telerik.Windows.Controls.RadButton).DataContext as ProtocolNodeSettings;
            // A button without node settings is ignored, and only a Yes answer deletes the group.
            if (d != null)
            {
                if (MessageBox.Show("Are you sure you want to delete group ?", "Delete group", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    diagrammodel.ChannelDataModel.DeleteGroup(d.Group);
                    diagrammodel.ChannelDataModel.UpdateValues();
                    ProtocolDiagram.Update();
                    UpdateCanvas();
                }
            }
        }

        private void OnDiagramNodeSettingsClicked(object sender, RoutedEventArgs e)
        {
            // Shows the popup with the clicked node's settings.
            ProtocolNodeSettings p = (sender as Telerik.Windows.Controls.RadButton).DataContext as ProtocolNodeSettings;
            diagramSettingsModel.Settings = p;
            diagramSettingsPopup.IsOpen = true;
        }

        private void OnContentRendered(object sender, EventArgs e)
        {
            UpdateCanvas();
        }

        private void OnGridSizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateCanvas();
        }

        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender != null)
            {
                // Exactly one added item selects that group and shows its settings. Any other
                // count, including multiple items, clears the highlight.
                if (e.AddedItems.Count == 1)
                {
                    ProtocolNode item = e.AddedItems[0] as ProtocolNode;

                    selectedPulseGroup = item.Group;

                    diagramSettingsModel.Settings = item.Settings;
                    diagramSettingsControl.Visibility = System.Windows.Visibility.Visible;
                    item.Settings.PropertyChanged += Settings_PropertyChanged;
                }
                else
                {
                    selectedPulseGroup = null;
                }
                UpdateCanvas();
            }
        }

        private void Settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Redraws on a total time change. On a group change it first refreshes the overview.
            if (e.PropertyName == "TotalRunningTime")
            {
                UpdateCanvas();
            }
            else if (e.PropertyName == "Group")
            {
                ProtocolOverview.UpdateValues();
                UpdateCanvas();
            }
        }

        public DiagramSettingsModel DiagramSettingsModel
        {
            get
            {
                return diagramSettingsModel;
            }
        }

        private void OnDiagramNodeClicked(object sender, RoutedEventArgs e)
        {

        }

        private void OnDiagramPreviewAdditionalContentActivated(object sender, Telerik.Windows.Controls.Diagrams.AdditionalContentActivatedEventArgs e)
        {

        }

        private void OnDiagramAdditionalContentActivated(object sender, Telerik.Windows.Controls.Diagrams.AdditionalContentActivatedEventArgs e)
        {
            // Marks the event handled so it goes no further.
            e.Handled = true;
        }

        /// <summary>
        /// Counts mouse entries so that a delayed close can tell whether the mouse came back.
        /// Example: a leave at count 5 followed by an enter within 250 ms raises the count to 6, so
        /// StaysOpen stays true.
        /// </summary>
        ulong _mouseEnterCount = 0;

        private void OnTabMouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            ulong start = _mouseEnterCount;

            Task.Delay(TimeSpan.FromMilliseconds(250)).ContinueWith(t =>
            {
                // The delay continues on a pool thread, so the popup is changed through the
                // Dispatcher.
                Dispatcher.Invoke(() =>
                {
                    if (start == _mouseEnterCount)
                        diagramSettingsPopup.StaysOpen = false;
                });
            });
        }

        private void OnTabMouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Cancels any pending close from an earlier leave by moving the count on.
            _mouseEnterCount++;
            diagramSettingsPopup.StaysOpen = true;
        }
    }
}
