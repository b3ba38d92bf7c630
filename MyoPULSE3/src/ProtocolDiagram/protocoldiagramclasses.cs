/*
 * Wraps a ProtocolNodeSettings object, built from the application's "DiagramColors" resource, and
 * forwards IsLastGroup, CanDeleteGroup, PulseType and Group into it, so those values live in the
 * settings rather than in the node. When the settings report a "Group" change, the node re-raises
 * it under the same name. Height is chosen from the settings' pulse type, and ButtonsPos is
 * derived from Height. ProtocolEdge joins two nodes through the ILink interfaces.
 */
using Telerik.Windows.Diagrams.Core;
using OBRAZO;
using OBRAZO.DataModels;
using System.Windows;

namespace ProtocolDiagram
{
    public class ProtocolNode : NotifyPropertyChanged 
    {
        private ChannelDataModel channeldatamodel;

        /// <summary>
        /// The initializer runs before the constructor body, so Settings exists when the handler is
        /// attached. It needs a current WPF Application whose resources hold a DiagramColors under
        /// that key.
        /// </summary>
        public ProtocolNodeSettings Settings { get; set; } = new ProtocolNodeSettings((DiagramColors)Application.Current.Resources["DiagramColors"]);

        public ProtocolNode()
        {
            // Only this first Settings object is subscribed, so an object assigned to Settings
            // later does not have its Group changes relayed.
            Settings.PropertyChanged += Settings_PropertyChanged;
        }

        public bool IsLastGroup
        {
            get
            {
                return Settings.IsLastGroup;
            }
            set
            {
                Settings.IsLastGroup = value;
            }
        }

        public bool CanDeleteGroup
        {
            get
            {
                return Settings.CanDeleteGroup;
            }
            set
            {
                Settings.CanDeleteGroup = value;
            }
        }


        private void Settings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only "Group" is passed on to this node's listeners; a "PulseShape" change or any
            // other name raises nothing here.
            switch (e.PropertyName)
            {
                case "PulseShape":
                    break;
                case "Group":
                    OnNotifyPropertyChanged("Group");
                    break;
                default:
                    break;

            }
        }

        public Point Position { get; set; }

        public int Number { get; set; }

        public string Name
        {
            get
            {
                // For example, Number 3 gives "Group 3".
                return string.Format("Group {0}", Number);
            }
        }

        public string StartTime { get; set; }
        public string TotalTime { get; set; }

        PulseGroup2 _group;

        public PulseGroup2 Group
        {
            get
            {
                return _group;
            }
            set
            {
                // This setter raises nothing itself; any "Group" notification from the node comes
                // only through Settings_PropertyChanged.
                _group = value;
                Settings.Group = _group;
            }
        }

        public StimulatorPulseType PulseType
        {
            get
            {
                return Settings.PulseType;
            }
            set
            {
                Settings.PulseType = value;
            }
        }


        public ChannelDataModel ChannelDataModel
        {
            get
            {
                return channeldatamodel;
            }
            set
            {
                channeldatamodel = value;
            }
        }

        public double Height
        {
            get
            {
                // If Settings is null or the pulse type is not listed, Height falls back to 400.
                if (Settings != null)
                {
                    switch (Settings.PulseType)
                    {
                        case OBRAZO.DataModels.StimulatorPulseType.TrainPulse:
                        case OBRAZO.DataModels.StimulatorPulseType.ContinousPulse:
                            return 400;

                        case OBRAZO.DataModels.StimulatorPulseType.SinglePulse:
                        case OBRAZO.DataModels.StimulatorPulseType.UnknownPulse:
                            return 200;
                    }
                }

                return 400;
                   
            }
        }

        public double ButtonsPos
        {
            get
            {
                // For example, a height of 400 gives 330, and a height of 200 gives 130.
                return Height - 70;
            }
        }
    }

    /// <summary>
    /// Class representing a connection between the ProtocolNode
    /// </summary>
    public class ProtocolEdge : ILink<ProtocolNode>
    {
        /// <summary>
        /// Source iten
        /// </summary>
        public ProtocolNode Source { get; set; }

        /// <summary>
        /// Target iten
        /// </summary>
        public ProtocolNode Target { get; set; }

        /// <summary>
        /// The non-generic ILink members return the typed nodes but discard assigned values, so
        /// only the typed Source and Target properties change the ends.
        /// </summary>
        object ILink.Source
        {
            get { return Source; }
            set { }
        }

        object ILink.Target
        {
            get { return Target; }
            set { }
        }
    }
}
