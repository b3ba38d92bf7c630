/*
 * Supplies a Telerik diagram with a left-to-right chain of pulse-group nodes for one stimulator
 * channel. Nodes live in one observable collection and the edges joining each node to its
 * predecessor in another; IGraphSource exposes them as Items and Links. The chain is rebuilt in
 * one of two ways: from one channel of a cloned CompleteProtocol, or from the ChannelDataGroups
 * list. Rebuilding from the list keeps each group's earlier on-screen position. A Group change on
 * any node is passed on as an "Update" notification raised by the diagram itself.
 */
using OBRAZO;
using OBRAZO.DataModels;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Telerik.Windows.Diagrams.Core;

namespace ProtocolDiagram
{
    public class ProtocolDiagram : NotifyPropertyChanged, IGraphSource
    {
        /// <summary>
        /// Shared by the PulseType string and PulseTypeValue. AddNode copies it into each node only
        /// when the node is created, so nodes that already exist keep the value they were given.
        /// </summary>
        private StimulatorPulseType _pulseType;
        public IEnumerable<ILink> Links
        {
            get
            {
                return this.InternalEdges;
            }
        }

        public IEnumerable Items
        {
            get
            {
                return this.InternalItems;
            }
        }

        public ObservableCollection<ProtocolNode> InternalItems { get; private set; }

        public ObservableCollection<ProtocolEdge> InternalEdges { get; private set; }

        /// <summary>
        /// Maps the enum to display strings and back. An unrecognized string leaves the value
        /// unchanged but still raises the notification, and this setter raises no "PulseTypeValue"
        /// notification.
        /// </summary>
        public string PulseType
        {
            get
            {
                switch (_pulseType)
                {
                    case StimulatorPulseType.UnknownPulse: return "Unknown";
                    case StimulatorPulseType.SinglePulse: return "Single";
                    case StimulatorPulseType.ContinousPulse: return "Continue";
                    case StimulatorPulseType.TrainPulse: return "Train";
                }
                // Reached for any enum value outside the four handled members.
                return "";
            }
            set
            {
                switch (value)
                {
                    case "Unknown":
                        _pulseType = StimulatorPulseType.UnknownPulse;
                        break;
                    case "Single":
                        _pulseType = StimulatorPulseType.SinglePulse;
                        break;
                    case "Continue":
                        _pulseType = StimulatorPulseType.ContinousPulse;
                        break;
                    case "Train":
                        _pulseType = StimulatorPulseType.TrainPulse;
                        break;
                }
                OnNotifyPropertyChanged("PulseType");
            }
        }
        public StimulatorPulseType PulseTypeValue
        {
            get
            {
                return _pulseType;
            }
            set
            {
                _pulseType = value;
                OnNotifyPropertyChanged("PulseType");
                OnNotifyPropertyChanged("PulseTypeValue");
            }
        }

        private List<ChannelDataGroupModel> channeldatagroups;

        /// <summary>
        /// Assigning rebuilds the whole node chain at once, so the list must hold at least one
        /// group: UpdateInternalModel calls Last() on it.
        /// </summary>
        public List<ChannelDataGroupModel> ChannelDataGroups
        {
            get => channeldatagroups;
            set 
            {
                this.channeldatagroups = value;
                UpdateInternalModel();
            }
        }

        private CompleteProtocol _completeprotocol;

        public ProtocolDiagram()
        {
            InternalEdges = new ObservableCollection<ProtocolEdge>();
            InternalItems = new ObservableCollection<ProtocolNode>();
        }

        public void Update(List<PulseGroup2> swap = null)
        {
            UpdateInternalModel(swap);
        }

        /// <summary>
        /// Records each current node's position under its group, optionally swaps two of those
        /// entries, then clears everything and adds one node per group in list order. Groups with a
        /// recorded position keep it, and new groups get AddNode's default placement.
        /// </summary>
        private void UpdateInternalModel(List<PulseGroup2> swap = null)
        {
            Dictionary<PulseGroup2, Point> positions = new Dictionary<PulseGroup2, Point>();
            InternalItems.ForEach((ProtocolNode g) => { positions[g.Group] = g.Position; });
            // Both swapped groups must already be nodes, or the dictionary indexer throws
            // KeyNotFoundException. Example: with A at (10,10) and B at (410,10), swap [A,B] draws
            // A at (410,10) and B at (10,10). Numbering and edges still follow the list order.
            if (swap != null && swap.Count == 2)
            {
                var first = positions[swap[0]];
                var second = positions[swap[1]];
                positions[swap[0]] = second;
                positions[swap[1]] = first;
            }

            this.Clear();
            var last = this.channeldatagroups.Last();
            // A group may be deleted only when more than one exists, and only the final group in
            // the list is flagged as last.
            bool canDelete = this.channeldatagroups.Count > 1;
            foreach (var g in this.channeldatagroups)
            {
                if (positions.ContainsKey(g.Group)) this.AddNode(g.Group, positions[g.Group], g == last, canDelete);
                else this.AddNode(g.Group, null, g == last, canDelete);
            }
        }


        public void Clear()
        {
            InternalEdges.Clear();
            InternalItems.Clear();
        }

        /// <summary>
        /// Numbers nodes from 1 in insertion order and links each new node from the one added
        /// before it, so the order of calls defines the chain. Without a position, a node is placed
        /// 400 right of the previous node at the same height, or at (10,10) if it is the first; a
        /// third default node lands at X=810. Returns the node that was last before this call,
        /// which is null for the first node, not the new one.
        /// </summary>
        public ProtocolNode AddNode(PulseGroup2 group, Point? position = null, bool last = false, bool canDelete = false)
        {
            ProtocolNode lastnode = null;
            if (InternalItems.Count > 0)
            {
                lastnode = InternalItems.Last();
            }
            var number = InternalItems.Count + 1;
            Point pos;
            if (position.HasValue)
            {
                pos = position.Value;
            }
            else
            {
                pos = new Point
                {
                    X = lastnode != null ? lastnode.Position.X + 400 : 10,
                    Y = lastnode != null ? lastnode.Position.Y : 10
                };
            }
            ProtocolNode o = new ProtocolNode
            {
                Number = number,
                Position = pos,
                IsLastGroup = last,
                CanDeleteGroup = canDelete,
                Group = group,
                PulseType = PulseTypeValue

            };
            // Lets edits to a node's group reach the diagram's listeners through
            // N_PropertyChanged.
            o.PropertyChanged += N_PropertyChanged;
            InternalItems.Add(o);

            if (lastnode != null)
            {
                InternalEdges.Add(new ProtocolEdge
                {
                    Source = lastnode,
                    Target = o
                });

            }

            return lastnode;
        }

        /// <summary>
        /// "Update" names no property of this class; listeners receive it as a signal that some
        /// node's group changed.
        /// </summary>
        private void N_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Group" && sender is ProtocolNode)
            {
                OnNotifyPropertyChanged("Update");
            }
        }

        /// <summary>
        /// The channel is 1-based, so channel 1 reads Protocols[0], and both 0 and values above
        /// Protocols.Count throw. Items are cleared before any check, so a failed call leaves the
        /// diagram empty and Channel unchanged.
        /// </summary>
        public void PrepareModelFromCompleteProtocol(CompleteProtocol protocol, int channel)
        {
            this.Clear();
            int newchannel = channel - 1;
            if (newchannel < 0 || newchannel >= protocol.Protocols.Count)
            {
                throw new ArgumentOutOfRangeException("channel", $"Valid values are from 0 to {protocol.Protocols.Count} (max {Constants.STIMULATOR_CHANNELS})");
            }
            // Nodes are built from the groups of this clone, so they edit the groups of the object
            // that CompleteProtocol returns.
            _completeprotocol = protocol.Clone() as CompleteProtocol;
            if (_completeprotocol == null)
            {
                throw new InvalidCastException("Protocol is invalid");
            }
            var pd = _completeprotocol.Protocols[newchannel];
            if (pd == null)
            {
                throw new ArgumentNullException($"Protocol for channel {channel} does not exist");
            }
            var ct = pd.PulseGroupCount;
            for (int i = 0; i < ct; i++)
            {
                var group = pd.PulseGroup2[i];
                // Only index ct-1 is flagged as last, and deletion is allowed only when the
                // channel has two or more groups.
                this.AddNode(group, null, i == (ct - 1), ct > 1);
            }
            // Assigned only after every node has been added.
            Channel = channel;

        }

        public CompleteProtocol CompleteProtocol => _completeprotocol;

        public int Channel { get; set; }

        private int IndexChannel => Channel - 1;
    }
}
