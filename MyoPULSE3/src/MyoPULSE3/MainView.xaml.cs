/*
 * Hosts the main screen's docking layout, with an overview pane, a graph pane and a channels grid
 * pane that is built on request. On load it subscribes one handler to both the graph model and the
 * shared configuration. Every change raised there updates the two busy masks and redraws the graph
 * into the canvas. Redraws are throttled to one per 250 ms unless the connection or busy state has
 * just changed. Closing the channels grid forgets its pane, so the next request builds a fresh
 * one.
 */
using OBRAZO.ChannelsGridView;
using MyoPULSE3.Graph;
using MyoPULSE32.Graph;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Timers;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using MyoPULSE3.StimulatorViewModels;
using Telerik.Windows.Controls;
using OBRAZO;
using Telerik.Windows.Documents.Fixed.FormatProviders.Pdf;
using Telerik.Windows.Documents.Fixed.Model;
using Telerik.Windows.Controls.Docking;
using static MyoPULSE3.Graph.StimulatorView2;

namespace MyoPULSE3
{
    /// <summary>
    /// Interaction logic for MainView.xaml
    /// </summary>
    public partial class MainView : UserControl
    {
        /// <summary>
        /// Last busy state seen; the change handler compares against it so the masks are updated
        /// only when it flips.
        /// </summary>
        bool _isBusySharedConfig = false;
        StimulatorView2? _stimview = null;
        /// <summary>
        /// Null while no channels grid pane is open; the docking close handler clears it.
        /// </summary>
        Telerik.Windows.Controls.RadPane? _radpaneChannelsGrid;
        public MainView()
        {
            InitializeComponent();
            Loaded += MainView_Loaded;
            Unloaded += MainView_Unloaded;
        }

        /// <summary>
        /// Subscribing and building the view run under the shared lock, so no other lock holder can
        /// change the configuration between reading the graph model and reading its session.
        /// </summary>
        private void MainView_Loaded(object sender, RoutedEventArgs e)
        {
            using (SharedConfigLock lockv = new SharedConfigLock())
            {
                var model = lockv.Instance.GraphModel;
                model.PropertyChanged += Gm_PropertyChanged;
                lockv.Instance.PropertyChanged += Gm_PropertyChanged;

                _stimview = new StimulatorView2
                {
                    GraphModel = model,
                    Session = model.StimulatorSession
                };
            }

            this.GraphRadPane.Loaded += this.GraphRadPane_Loaded;

            // Waits 100 ms off the UI thread, then on the UI thread forces a first redraw and
            // activates the graph pane; the null arguments are harmless because the handler
            // ignores them.
            Task.Run(() =>
            {
                Task.Delay(100).Wait();
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    Gm_PropertyChanged(null, null);
                    GraphRadPane.IsActive = true;
                });
            });
        }
        /// <summary>
        /// Removes the handlers that MainView_Loaded adds, so a view loaded again subscribes once.
        /// </summary>
        private void MainView_Unloaded(object sender, RoutedEventArgs e)
        {
            using (SharedConfigLock lockv = new SharedConfigLock())
            {
                lockv.Instance.GraphModel.PropertyChanged -= Gm_PropertyChanged;
                lockv.Instance.PropertyChanged -= Gm_PropertyChanged;
            }
        }
        private void GraphRadPane_Loaded(object sender, RoutedEventArgs e)
        {
            GraphRadPane.Activated += GraphRadPane_Activated;
            // Called once directly, so the ribbon group is set for the pane as first loaded and
            // not only on later activations.
            GraphRadPane_Activated(null, null);
        }
        private void GraphRadPane_Activated(object? sender, EventArgs? e)
        {
            if (Application.Current.MainWindow is MainWindow mw)
                mw.SetActiveRibbonGroup();
        }
        /// <summary>
        /// Time of the last redraw; MinValue makes the next 250 ms check pass and so forces an
        /// immediate redraw.
        /// </summary>
        DateTime _Gm_PropertyChangedTime = DateTime.MinValue;
        /// <summary>
        /// Starts true, so the no-connection mask appears only after the configuration reports that
        /// no device is connected.
        /// </summary>
        private bool _isConnectedSharedConfig = true;
        /// <summary>
        /// True while a redraw for a skipped change is waiting.
        /// </summary>
        private bool _redrawScheduled = false;
		private void Gm_PropertyChanged(object? sender, PropertyChangedEventArgs? e)
        {
			// A connection change is handled before a busy change; if both flip in one call, the
			// busy flip is applied on a later call because its cached value is left unchanged. A
			// restored connection shows the busy mask again while the cached state is busy.
			bool isBusySharedConfig = SharedConfig.Instance().IsBusy;
			bool anyConnected = SharedConfig.Instance().AnyConnected;

            if (_isConnectedSharedConfig != anyConnected)
            {
                _Gm_PropertyChangedTime = DateTime.MinValue;
                _isConnectedSharedConfig = anyConnected;
                overviewBusyIndicator.BusyContent = anyConnected ? "Please wait..." : "No connection";
                overviewBusyIndicator.IsBusy = !anyConnected || _isBusySharedConfig;
                channelsBusyIndicator.BusyContent = overviewBusyIndicator.BusyContent;
                channelsBusyIndicator.IsBusy = overviewBusyIndicator.IsBusy;
            }
            else if (_isBusySharedConfig != isBusySharedConfig)
            {
                _Gm_PropertyChangedTime = DateTime.MinValue;
                _isBusySharedConfig = isBusySharedConfig;
                overviewBusyIndicator.BusyContent = "Please wait...";
                overviewBusyIndicator.IsBusy = isBusySharedConfig;
                channelsBusyIndicator.BusyContent = overviewBusyIndicator.BusyContent;
                channelsBusyIndicator.IsBusy = overviewBusyIndicator.IsBusy;
            }
            // With events at 0, 100 and 300 ms after a redraw, the 100 ms one is skipped and the
            // 300 ms one redraws; a skipped change also schedules one redraw 250 ms later, so the
            // last change is drawn even when no later event comes.
            if ((DateTime.Now - _Gm_PropertyChangedTime).TotalMilliseconds > 250)
            {
                if (this.GraphCanvas.Width != Double.NaN && this.GraphCanvas.ActualWidth != Double.NaN)
                {
                    MyoPULSE3.Graph.Rect r = new MyoPULSE3.Graph.Rect()
                    {
                        x = 0,
                        y = 0,
                        w = this.GraphCanvas.ActualWidth,
                        h = this.GraphCanvas.ActualHeight,
                    };
                    // Drawing holds the shared lock, so another lock holder cannot change the
                    // configuration the view reads in the middle of a draw.
                    using (new SharedConfigLock())
                    {
                        _stimview!.Draw(this.GraphCanvas, r);
                    }
                }
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    this.GraphCanvas.FinalizeBitmap();
                    this.GraphCanvas.InvalidateVisual();
                });

                _Gm_PropertyChangedTime = DateTime.Now;
            }
            else if (!_redrawScheduled)
            {
                _redrawScheduled = true;
                Task.Run(() =>
                {
                    Task.Delay(250).Wait();
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        _redrawScheduled = false;
                        Gm_PropertyChanged(null, null);
                    });
                });
            }

        }
        private void OutlookBar_SelectionChanged(object sender, RadSelectionChangedEventArgs e)
        {
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
        }

        public void ShowChannelsGrid()
        {
            // Builds the pane only when none is open; while one is open, this call does nothing.
            if (_radpaneChannelsGrid == null)
            {
                using (SharedConfigLock lockv = new SharedConfigLock())
                {
                    var cgview = new ChannelsGridView();
                    _radpaneChannelsGrid = new RadPane
                    {
                        Name = "ChannelsGridPane",
                        CanUserClose = true,
                        CanUserPin = false,
                        CanFloat = true,
                        CanDockInDocumentHost = true,
                        IsActive = true,
                        DataContext = lockv.Instance.DeviceChannelsInfoViewModel,
                        Content = cgview
                    };
                    ChannelsGridPaneGroup.AddItem(_radpaneChannelsGrid, Telerik.Windows.Controls.Docking.DockPosition.Center);
                }
                if(_radpaneChannelsGrid.Visibility != System.Windows.Visibility.Visible)
                {
                    _radpaneChannelsGrid.Visibility = System.Windows.Visibility.Visible;
                }
            }
        }

        private void OnRadDockingPreviewClose(object sender, StateChangeEventArgs e)
        {
            // Dropping the reference when the grid pane closes lets the next ShowChannelsGrid
            // create a new pane; closing any other pane leaves it unchanged.
            foreach (var pane in e.Panes)
            {
                if (pane == _radpaneChannelsGrid && _radpaneChannelsGrid != null)
                {
                    _radpaneChannelsGrid = null;
                }
            }
        }

    }
}
