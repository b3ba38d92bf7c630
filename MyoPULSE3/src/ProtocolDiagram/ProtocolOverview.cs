/*
 * Exposes one channel's running times from a ChannelDataModel for binding. When the model reports
 * a "ChannelDataModel" change, this object re-raises it as RunningTime and TotalRunningTime
 * notifications. UpdateValues raises the same pair on demand.
 */
using System.Collections.Generic;
using System.Windows;
using Telerik.Windows.Diagrams.Core;
using Telerik.Windows.Controls;
using OBRAZO;
using System.ComponentModel;

namespace ProtocolDiagram
{
    public class ProtocolOverview: NotifyPropertyChanged
    {
        private ChannelDataModel datamodel;

        
        /// <summary>
        /// These pass-throughs read the model directly, so each one throws NullReferenceException
        /// until a model is assigned.
        /// </summary>
        public int Channel => datamodel.Channel;

        public int IndexChannel => datamodel.Channel - 1;

        public List<ulong> RunningTime => datamodel.RunningTime;

        public ulong TotalRunningTime => datamodel.TotalRunningTime;

        private void UpdateInternalValues()
        {
            this.OnNotifyPropertyChanged("RunningTime");
            this.OnNotifyPropertyChanged("TotalRunningTime");
        }

        public void UpdateValues()
        {
            UpdateInternalValues();
        }

        /// <summary>
        /// The setter unhooks the previous model before hooking the new one, so only the current
        /// model's changes are relayed. Assigning null throws when the handler is subscribed.
        /// </summary>
        public ChannelDataModel ChannelDataModel 
        {
            get => datamodel;
            set {
                if (datamodel != null)
                {
                    datamodel.PropertyChanged -= Datamodel_PropertyChanged;
                }
                datamodel = value;
                datamodel.PropertyChanged += Datamodel_PropertyChanged;
                this.OnNotifyPropertyChanged("ChannelDataModel");
            }
        }

        private void Datamodel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if(e.PropertyName == "ChannelDataModel")
            {
                UpdateInternalValues();
            }
        }
    }

}
