/*
 * Tells the ribbon which pulse type the selected channel uses by giving border thickness 2 to the
 * matching type and 0 to the other two, and enables the ribbon only while a channel is set.
 */
using ProtocolDiagram;
using OBRAZO;
using OBRAZO.DataModels;

namespace MyoPULSE32.Models
{
    public class RibbonProtocolsPulseTypeModel : NotifyPropertyChanged
    {
        private ChannelDataModel _channelDataModel;
        public ChannelDataModel ChannelData
        {
            get
            {
                return _channelDataModel;
            }
            set
            {
                _channelDataModel = value;
                Notify();
            }
        }
        public bool Enabled
        {
            get
            {
                return _channelDataModel != null;
            }
        }


        /// <summary>
        /// None of the four derived properties store a value, so callers must run this after
        /// changing the pulse type inside the current ChannelData; the ChannelData setter runs it
        /// too.
        /// </summary>
        public void Notify()
        {
            OnNotifyPropertyChanged("SingleBorderThickness");
            OnNotifyPropertyChanged("ContinuingBorderThickness");
            OnNotifyPropertyChanged("TrainBorderThickness");
            OnNotifyPropertyChanged("Enabled");
        }

        /// <summary>
        /// With PulseType TrainPulse, Single, Continuing and Train give 0, 0 and 2; a null anywhere
        /// in the chain gives 0 for all three.
        /// </summary>
        public int SingleBorderThickness
        {
            get
            {
                return ChannelData?.ChannelData?.Info?.PulseType == StimulatorPulseType.SinglePulse ? 2 : 0;
            }
        }

        public int ContinuingBorderThickness
        {
            get
            {
                return ChannelData?.ChannelData?.Info?.PulseType == StimulatorPulseType.ContinousPulse ? 2 : 0;
            }
        }

        public int TrainBorderThickness
        {
            get
            {
                return ChannelData?.ChannelData?.Info?.PulseType == StimulatorPulseType.TrainPulse ? 2 : 0;
            }
        }
    }
}
