/*
 * Keeps the bound channel list in step with each periodic status poll, using at most as many
 * channels as the configuration allows.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Telerik.Windows.Controls;

namespace MyoPULSE3.StimulatorViewModels
{
    public class StimulatorChannelInfoViewModel : ViewModelBase
    {
        private ObservableCollection<StimulatorChannelInfo> _channels = [];
        public ObservableCollection<StimulatorChannelInfo> Channels => _channels;

        public StimulatorChannelInfoViewModel()
        {
        }
        public void Update(OBRAZO.DataModels.PeriodicUpdateStimulatorInfo info)
        {
            List<OBRAZO.DataModels.StimulatorInfo> v = info.Channels.Take(SharedConfig.Instance().NumberOfChannels).ToList();

            // When the count differs, the list is rebuilt with new items and no file names. The
            // next poll with a matching count then takes the else branch and fills in the names.
            // Updating in place otherwise keeps the existing item objects and their bindings.
            if (v.Count != _channels.Count)
            {
                _channels.Clear();

                foreach (OBRAZO.DataModels.StimulatorInfo p in v)
                {
                    _channels.Add(new StimulatorChannelInfo(p, true));
                }
            }
            else
            {
                for (int ix = 0; ix < v.Count; ix++)
                {
                    this._channels[ix].Update(v[ix]);
                    // Channel numbers in the configuration are one-based, hence ix + 1; only the
                    // file-name part is displayed.
                    string filename = Path.GetFileName(SharedConfig.Instance().GetChannelFileName(ix + 1));
                    this._channels[ix].UpdateFileName(filename);
                }
            }
            OnPropertyChanged("ChannelsViewModel");
        }
    }
}
