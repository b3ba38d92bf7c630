/*
 * Holds a channel list, the selected channel number, and voltage, pulse-width and voltage-step
 * values for binding. The step commands are assigned by the caller, and nothing here changes
 * Voltage.
 */
using System.Collections.Generic;
using System.Windows.Input;
using OBRAZO;

namespace MyoPULSE32.ViewModels
{
    public class ForceVoltageRelationShip_Channel
    {
        public int ChannelNumber { get; set; }
        public string Text { get; set; }
    }
    
    public class ForeVoltageRelationship : OBRAZO.NotifyPropertyChanged
    {
        private List<ForceVoltageRelationShip_Channel> channelsList = new List<ForceVoltageRelationShip_Channel>();
        /// <summary>
        /// ChannelsList is a plain List: replacing it notifies, but adding items to the existing
        /// list does not. To update a bound view, fill a new list and assign it.
        /// </summary>
        public List<ForceVoltageRelationShip_Channel> ChannelsList { get { return channelsList; } set { channelsList = value; OnNotifyPropertyChanged("ChannelsList"); } }
        private int selectedChannel;
        public int SelectedChannel { get { return selectedChannel; } set { selectedChannel = value; OnNotifyPropertyChanged("SelectedChannel"); } }

        private double voltage;
        private double pulseWidth;
        private double incrementVoltage;

        public double Voltage
        {
            get { return voltage; }
            set { voltage = value; OnNotifyPropertyChanged(nameof(Voltage)); }
        }
        
        public double PulseWidth
        {
            get { return pulseWidth; }
            set { pulseWidth = value; OnNotifyPropertyChanged(nameof(PulseWidth)); }
        }
        

        /// <summary>
        /// Holds the step value only; the increment and decrement commands are set from outside and
        /// are not wired to it here.
        /// </summary>
        public double IncrementVoltage { get { return incrementVoltage; } set { incrementVoltage = value; OnNotifyPropertyChanged("IncrementVoltage"); } }
        
        public ICommand DecrementVoltageCommand { get; set; }

        public ICommand IncrementVoltageCommand { get; set; }
    }
}
