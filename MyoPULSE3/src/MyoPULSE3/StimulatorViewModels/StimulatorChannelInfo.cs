/*
 * Exposes one channel's latest StimulatorInfo record as bindable text and flags: enums become
 * words, and booleans become On/Off, High/Low or OK/Failed. All getters read straight from the
 * record, so Update swaps the record and raises a change for every derived name at once. The file
 * name is held separately and changed through UpdateFileName. When the object is built with
 * useDefaultFileName true, an empty name reads as the shared default file name.
 */
using MyoPULSE3;

namespace MyoPULSE3.StimulatorViewModels
{
    public class StimulatorChannelInfo : OBRAZO.NotifyPropertyChanged
    {
        /// <summary>
        /// The bool-only constructor leaves this unassigned, so Update must supply a record before
        /// the getters give meaningful values.
        /// </summary>
        private OBRAZO.DataModels.StimulatorInfo _info;
        private bool _useDefaultFileName;

        /// <summary>
        /// A status value not listed here reads as an empty string.
        /// </summary>
        public string Status
        {
            get
            {
                switch (_info.Status)
                {
                    case OBRAZO.DataModels.StimulatorStatus.STATUS_NOPULSE:
                        return "No pulse";
                    case OBRAZO.DataModels.StimulatorStatus.STATUS_PAUSE:
                        return "Pause";
                    case OBRAZO.DataModels.StimulatorStatus.STATUS_SINGLE:
                        return "Single";
                    case OBRAZO.DataModels.StimulatorStatus.STATUS_CONTINUE:
                        return "Continue";
                    case OBRAZO.DataModels.StimulatorStatus.STATUS_TRAIN:
                        return "Train";
                }
                return "";
            }
        }
        /// <summary>
        /// A pulse type not listed here reads as an empty string.
        /// </summary>
        public string PulseType
        {
            get
            {
                switch (_info.PulseType)
                {
                    case OBRAZO.DataModels.StimulatorPulseType.UnknownPulse:
                        return "Unknown";
                    case OBRAZO.DataModels.StimulatorPulseType.SinglePulse:
                        return "Single";
                    case OBRAZO.DataModels.StimulatorPulseType.ContinousPulse:
                        return "Continue";
                    case OBRAZO.DataModels.StimulatorPulseType.TrainPulse:
                        return "Train";
                }
                return "";
            }
        }
        public bool OutputSwitch
        {
            get
            {
                return _info.OutputSwitch;
            }
        }
        public bool HighVoltStatus
        {
            get
            {
                return _info.HighVoltStatus;
            }
        }
        public bool OutputOverload
        {
            get { return _info.OutputOverload; }
        }
        public bool DigitalIn
        {
            get
            {
                return _info.DigitalIn;
            }
        }
        public bool DigitalOut
        {
            get
            {
                return _info.DigitalOut;
            }
        }
        public string OutputSwitchString
        {
            get
            {
                if (_info.OutputSwitch)
                    return "On";
                else
                    return "Off";
            }
        }
        public string TriggerInString
        {
            get
            {
                if (_info.DigitalIn)
                    return "High";
                else
                    return "Low";
            }
        }
        public string TriggerOutString
        {
            get
            {
                if (_info.DigitalOut)
                    return "High";
                else
                    return "Low";
            }
        }
        /// <summary>
        /// A set HighVoltStatus flag means a fault, so true maps to "Failed".
        /// </summary>
        public string VoltageStatusString
        {
            get
            {
                if (_info.HighVoltStatus)
                {
                    return "Failed";
                }
                else
                {
                    return "OK";
                }
            }
        }
        /// <summary>
        /// The same mapping applies here: a set overload flag reads as "Failed".
        /// </summary>
        public string OverloadStatusString
        {
            get
            {
                if (_info.OutputOverload)
                {
                    return "Failed";
                }
                else
                {
                    return "OK";
                }
            }
        }

        private string _filename = string.Empty;
        /// <summary>
        /// With the default enabled, an empty name shows SharedConfig.DefaultFileName; with it
        /// disabled, the empty string is returned as it is.
        /// </summary>
        public string FileName
        {
            get
            {
                if (_useDefaultFileName)
                {
                    return _filename.Length > 0 ? _filename : SharedConfig.DefaultFileName;
                }
                return _filename;
            }
        }

        public StimulatorChannelInfo(OBRAZO.DataModels.StimulatorInfo p, bool useDefaultFileName)
        {
            this._info = p;
            this._useDefaultFileName = useDefaultFileName;
        }

        public StimulatorChannelInfo(bool useDefaultFileName)
        {
            this._useDefaultFileName = useDefaultFileName;
        }

        /// <summary>
        /// The names below must match the property names exactly; a new derived property that is
        /// left out of this list will not refresh. FileName is not in the list and changes only
        /// through UpdateFileName.
        /// </summary>
        public void Update(OBRAZO.DataModels.StimulatorInfo p)
        {
            this._info = p;
            string[] pchanges = { "Status", "PulseType", "OutputSwitch", "HighVoltStatus", "OutputOverload", "DigitalIn", "DigitalOut",
                             "OutputSwitchString",
                             "TriggerInString",
                             "TriggerOutString",
                             "VoltageStatusString",
                             "OverloadStatusString"
                        };

            foreach (string s in pchanges)
                this.OnNotifyPropertyChanged(s);
        }

        /// <summary>
        /// The name is stored as given, with no path stripping here; the caller passes only the
        /// file-name part.
        /// </summary>
        public void UpdateFileName(string filename)
        {
            this._filename = filename;
            this.OnNotifyPropertyChanged("FileName");
        }
    }
}
