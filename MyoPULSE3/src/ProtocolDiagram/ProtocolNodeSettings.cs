/*
 * Backs the settings panel for a single pulse group. Each editable property reads or writes a
 * field of the assigned PulseGroup2 and then raises "Group". The constructor wires that
 * notification to recompute the train time, the calculated total time and the running time. While
 * a setter raises its notifications it holds the shared _changing flag: guarded setters skip their
 * work in that window, and TotalTrainTime only stores the value it receives. Times become text
 * through DiagramColors.FormatTime.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using OBRAZO;
using OBRAZO.DataModels;
using Telerik.Windows.Controls;

namespace ProtocolDiagram
{
    public class ProtocolNodeSettings : ViewModelBase
    {
        private string pulseshape;
        private double pulsefrequency;
        private double totalTrainTime;
        private ulong calculatedTime;
        private string totalrunningtime;
        private bool _isLastGroup;
        private bool _canDeleteGroup;
        /// <summary>
        /// True while a setter is raising notifications. Setters that check it ignore any write
        /// made in that window, including a value written back by a binding that is refreshing.
        /// </summary>
        private bool _changing = false;
        private PulseGroup2 _group;
        private DiagramColors colors;
        /// <summary>
        /// Read by the visibility properties below. It is assigned through PulseType, which raises
        /// no notification for them.
        /// </summary>
        private StimulatorPulseType _pulseType = StimulatorPulseType.UnknownPulse;

        public bool IsLastGroup
        {
            get
            {
                return _isLastGroup;
            }
            set
            {
                _isLastGroup = value;
                this.OnPropertyChanged("IsLastGroup");
            }
        }

        public bool CanDeleteGroup
        {
            get
            {
                return _canDeleteGroup;
            }
            set
            {
                _canDeleteGroup = value;
                this.OnPropertyChanged("CanDeleteGroup");
            }
        }

        public bool IsTrainVisible
        {
            get
            {
                return _pulseType == StimulatorPulseType.TrainPulse;
            }
        }

        public Visibility IsTrainVisibleVisibility
        {
            get
            {
                if (!IsTrainVisible) return Visibility.Collapsed;
                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Only single pulses hide the frequency; unknown, continuous and train pulses all show it.
        /// </summary>
        public Visibility IsFrequencyVisible
        {
            get
            {
                if (_pulseType == StimulatorPulseType.SinglePulse)
                    return Visibility.Collapsed;
                return Visibility.Visible;
            }
        }

        /// <summary>
        /// PulseShapeIndex is set before the handler is subscribed, so the "Group" notification it
        /// raises goes unhandled while no group exists. The handler would otherwise read fields of
        /// a null _group.
        /// </summary>
        public ProtocolNodeSettings(DiagramColors colors)
        {
            this.colors = colors;

            this.PulseShapes = new ObservableCollection<string> { "Bipolar", "Positive monopolar", "Negative monopolar" };
            this.PulseShapeIndex = 0;
            PropertyChanged += ProtocolNodeSettings_PropertyChanged;
        }

        /// <summary>
        /// Every setter that raises "Group" ends up here. Train time is computed first, then the
        /// calculated total, then the running time, which calls CalcCalculatedTime again.
        /// </summary>
        private void ProtocolNodeSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Group")
            {
                TotalTrainTime = CalcTotalTrainTime();
                CalculatedTime = CalcCalculatedTime();

                TotalRunningTime = CalcTotalRunningTime();
            }
        }

        /// <summary>
        /// The last pulse's trailing low time is not counted. Example: high 1, low 9, 5 pulses
        /// gives (1+9)*5 - 9 = 41.
        /// </summary>
        private double CalcTotalTrainTime()
        {
            var d = this._group;
            var total = (d.SimpleHighPulseTime + d.SimpleLowPulseTime) * d.NumberOfPulsesInTrain - d.SimpleLowPulseTime;
            return total;
        }

        /// <summary>
        /// Multiplies the train time out over trains, then over repeats of the whole group, adding
        /// the pauses between copies. Example: train 41, 3 trains, pause 100 gives 41*3 + 2*100 =
        /// 323; 2 repeats with a 500 group pause then gives 323*2 + 500 = 1146.
        /// </summary>
        private ulong CalcCalculatedTime()
        {
            var d = this._group;
            var total = CalcTotalTrainTime();
            if (d.NumberOfTrains > 1)
            {
                total = total * d.NumberOfTrains + (d.NumberOfTrains - 1) * d.PulseTrainPause;
            }
            if (d.RepeatGroupOfTrains > 1)
            {
                total = total * d.RepeatGroupOfTrains + (d.RepeatGroupOfTrains - 1) * d.PauseBetweenTrainGroups;
            }


            // Flooring before the cast drops any fractional part.
            return (ulong)Math.Floor(total);
        }

        private string CalcTotalRunningTime()
        {
            // The pause before the next group counts only when this is not the last group. Setting
            // IsLastGroup raises just its own notification, so this text keeps its old value until
            // the next "Group" notification.
            return colors.FormatTime(CalcCalculatedTime() + (ulong)(IsLastGroup ? 0 : this._group.PauseBeforeStartOfNextGroup), true);
        }

        public PulseGroup2 Group
        {
            get
            {
                return _group;
            }
            // The order matters. PulseShapeIndex comes last, so the "Group" notification it raises
            // recomputes all totals against the new group.
            set
            {
                this._group = value;
                // Example: high 1 and low 9 give 1000/10 = 100. With _changing false this
                // assignment also rewrites SimpleLowPulseTime as 1000/frequency minus the high
                // time, which yields the same low time up to float rounding.
                this.PulseFrequency = 1000d / (this._group.SimpleHighPulseTime + this._group.SimpleLowPulseTime);
                // With _changing false this takes TotalTrainTime's main branch and does not store
                // 0. With a positive high time, (0 + low)/period truncates to 0, so the pulse
                // count stays the same and the group's real train time is stored.
                this.TotalTrainTime = 0;
                this.CalculatedTime = 0;
                this.PulseShapeIndex = (int)this._group.SimplePulseShape;
            }
        }

        public StimulatorPulseType PulseType { get => _pulseType; set => _pulseType = value; }

        public ObservableCollection<string> PulseShapes { get; private set; }

        public string SelectedPulseShape
        {
            get
            {
                return this.pulseshape;
            }
            set
            {
                this.pulseshape = value;
                this.OnPropertyChanged("SelectedPulseShape");
            }
        }

        /// <summary>
        /// The getter returns 0 when no group is set. The setter throws ArgumentOutOfRangeException
        /// for indexes outside 0–2 from the PulseShapes indexer. It does not take _changing, so the
        /// "Group" it raises lets TotalTrainTime run its main branch.
        /// </summary>
        public int PulseShapeIndex
        {
            get
            {
                if (this._group == null) return 0;
                return (int)(_group.SimplePulseShape);
            }
            set
            {
                if (_group != null)
                {
                    _group.SimplePulseShape = (PulseShape)value;
                }
                this.SelectedPulseShape = this.PulseShapes[value];
                this.OnPropertyChanged("Group");
                this.OnPropertyChanged("PulseShapeIndex");
            }
        }

        public double PulseVoltage
        {
            get
            {

                if (this._group == null) return 0;
                return this._group.SimplePulseVoltage;
            }
            set
            {
                // Takes _changing without checking it first. The recomputation triggered by
                // "Group" therefore reaches only the storing branch of TotalTrainTime.
                _changing = true;
                if (this._group != null)
                {
                    this._group.SimplePulseVoltage = (float)value;
                    this.OnPropertyChanged("PulseVoltage");
                    this.OnPropertyChanged("Group");
                }
                _changing = false;
            }
        }

        public float PulseWidth
        {
            get
            {
                if (this._group == null) return 0;
                return this._group.SimpleHighPulseTime;
            }
            set
            {
                if (_group != null && !_changing)
                {
                    _changing = true;
                    this._group.SimpleHighPulseTime = value;
                    // Writes the frequency's backing field rather than PulseFrequency, so the low
                    // time is not recalculated. The frequency simply follows the new period: high
                    // 2 with low 8 gives 100.
                    this.pulsefrequency = 1000d / (this._group.SimpleHighPulseTime + this._group.SimpleLowPulseTime);
                    this.OnPropertyChanged("PulseWidth");
                    this.OnPropertyChanged("Group");
                    this.OnPropertyChanged("PulseFrequency");
                    _changing = false;
                }
            }
        }

        public double PulseInterval
        {
            get
            {
                if (this._group == null) return 0;
                return this._group.SimpleLowPulseTime;
            }
            set
            {
                if (_group != null && !_changing)
                {
                    _changing = true;
                    this._group.SimpleLowPulseTime = (float)value;
                    this.pulsefrequency = 1000d / (this._group.SimpleHighPulseTime + this._group.SimpleLowPulseTime);
                    this.OnPropertyChanged("PulseInterval");
                    this.OnPropertyChanged("PulseFrequency");
                    this.OnPropertyChanged("Group");
                    _changing = false;
                }
            }
        }

        public double PulseFrequency
        {
            get
            {
                return this.pulsefrequency;
            }
            set
            {
                if (_group != null && !_changing)
                {
                    _changing = true;
                    pulsefrequency = value;
                    // Keeps the high time and derives the low time from the new period. Example:
                    // frequency 50 with high 1 gives a low time of 1000/50 - 1 = 19.
                    this._group.SimpleLowPulseTime = (float)(1000 / pulsefrequency - this._group.SimpleHighPulseTime);
                    this.OnPropertyChanged("PulseFrequency");
                    this.OnPropertyChanged("PulseInterval");
                    this.OnPropertyChanged("Group");
                    _changing = false;
                }
            }
        }

        public ulong PulseCountInEachTrain
        {
            get
            {
                // There is no null check here, so reading this before a group is assigned throws
                // NullReferenceException.
                return (ulong)this._group.NumberOfPulsesInTrain;
            }
            set
            {
                if (_group != null && !_changing)
                {
                    _changing = true;
                    this._group.NumberOfPulsesInTrain = (short)value;
                    this.OnPropertyChanged("PulseCountInEachTrain");
                    this.OnPropertyChanged("Group");
                    _changing = false;
                }
            }
        }

               

        public string TotalTrainTimeString
        {
            get
            {
                return colors.FormatTime((ulong)Math.Floor(totalTrainTime),true);

            }
        }
        /// <summary>
        /// The getter floors the stored train time. The setter, unless _changing is held, treats
        /// the value as a requested train duration and picks the largest pulse count that does not
        /// exceed it. It then stores the duration that count really gives, so the display snaps to
        /// an achievable time.
        /// </summary>
        public double TotalTrainTime
        {
            get
            {
                return Math.Floor(totalTrainTime);
            }
            set
            {
                if (_group != null)
                {
                    if (!_changing)
                    {
                        _changing = true;
                        // Passes when the requested time leaves room for at least one pulse, i.e.
                        // (value+low)/(high+low) truncates to 1 or more. Shorter requests leave
                        // the pulse count unchanged.
                        if ((short)((value + this._group.SimpleLowPulseTime) / (this._group.SimpleHighPulseTime + this._group.SimpleLowPulseTime)) >= 1)
                        {
                            double periodsTime = value + this._group.SimpleLowPulseTime;
                            double pulsePeriod = this._group.SimpleHighPulseTime + this._group.SimpleLowPulseTime;
                            // Rounding can overshoot, which the loop below corrects. Example with
                            // high 1, low 9: a request of 38 gives 47/10 = 4.7, which rounds to 5
                            // pulses.
                            double pulseCount = Math.Round(periodsTime / pulsePeriod);

                            // Steps down until the floored train time fits. In the example, 5
                            // pulses take 41 > 38, so the count drops to 4, whose 31 fits.
                            while (pulseCount > 0 && Math.Floor((this._group.SimpleHighPulseTime + this._group.SimpleLowPulseTime) * pulseCount - this._group.SimpleLowPulseTime) > Math.Floor(value))
                            {
                                pulseCount--;
                            }
                            this._group.NumberOfPulsesInTrain = (short)pulseCount;
                        }
                        // Replaces the requested value with the time the group really produces.
                        this.totalTrainTime = CalcTotalTrainTime();
                        this.OnPropertyChanged("TotalTrainTime");
                        this.OnPropertyChanged("PulseCountInEachTrain");
                        this.OnPropertyChanged("TotalTrainTimeString");
                        this.OnPropertyChanged("Group");
                        _changing = false;
                    }
                    else
                    {
                        // Reached when the "Group" handler assigns a recomputed value during
                        // another setter; the value is stored and shown without touching the
                        // group.
                        this.totalTrainTime = value;
                        this.OnPropertyChanged("TotalTrainTime");
                        this.OnPropertyChanged("TotalTrainTimeString");
                    }
                }
            }
        }

        
        public ulong PauseBetweenPulseTrains
        {
            get
            {
                if (this._group == null) return 0;
                return (ulong)this._group.PulseTrainPause;
            }
            set
            {
                // Writing the value the group already holds raises nothing.
                if (_group != null && !_changing && _group.PulseTrainPause != (int)value) 
                {
                    _changing = true;
                    this._group.PulseTrainPause = (int)value;
                    this.OnPropertyChanged("PauseBetweenPulseTrains");
                    this.OnPropertyChanged("PauseBetweenPulseTrainsString");
                    this.OnPropertyChanged("Group");
                    _changing = false;
                }
            }
        }

        public string PauseBetweenPulseTrainsString
        {
            get
            {
                if (this._group == null) return "";
                return colors.FormatTime((ulong)(this._group.PulseTrainPause),true);

            }
        }

        public ulong PulseTrainsInGroup
        {
            get
            {
                // This getter, and those of RepeatGroup and PauseBetweenTrainGroups, has no null
                // check, and those setters check only _changing. Any of them used before a group
                // is assigned throws NullReferenceException.
                return (ulong)this._group.NumberOfTrains;
            }
            set
            {
                if (!_changing)
                {
                    _changing = true;
                    this._group.NumberOfTrains = (short)value;
                    this.OnPropertyChanged("PulseTrainsInGroup");
                    this.OnPropertyChanged("Group");
                    _changing = false;
                }
            }
        }

        public ulong RepeatGroup
        {
            get
            {

                return (ulong)this._group.RepeatGroupOfTrains;
            }
            set
            {
                if (!_changing)
                {
                    _changing = true;
                    this._group.RepeatGroupOfTrains = (short)value;
                    this.OnPropertyChanged("RepeatGroup");
                    this.OnPropertyChanged("Group");
                    _changing = false;
                }
            }
        }

        public ulong PauseBetweenTrainGroups
        {
            get
            {
                return (ulong)this._group.PauseBetweenTrainGroups;
            }
            set
            {
                if (!_changing)
                {
                    _changing = true;
                    this._group.PauseBetweenTrainGroups = (short)value;
                    this.OnPropertyChanged("PauseBetweenTrainGroups");
                    this.OnPropertyChanged("PauseBetweenTrainGroupsString");
                    this.OnPropertyChanged("Group");
                    _changing = false;
                }
            }
        }

        public string PauseBetweenTrainGroupsString
        {
            get
            {
                if (this._group == null) return "";
                return colors.FormatTime((ulong)this._group.PauseBetweenTrainGroups, true);
            }
        }

        public ulong CalculatedTime
        {
            get
            {
                return calculatedTime;

            }
            private set
            {
                // Notifies only when the value actually changes, and refreshes the formatted text
                // along with it.
                if (calculatedTime != value)
                {
                    this.calculatedTime = value;
                    this.OnPropertyChanged("CalculatedTime");
                    this.OnPropertyChanged("CalculatedTimeString");
                }
            }
        }

        public string CalculatedTimeString
        {
            get
            {
                return colors.FormatTime(this.calculatedTime, true);
            }
        }

        public string TotalRunningTime
        {
            get
            {
                return this.totalrunningtime;
            }
            // Private; only the "Group" handler fills this.
            private set
            {
                this.totalrunningtime = value;
                this.OnPropertyChanged("TotalRunningTime");
            }
        }

        public int PauseBeforeStartOfNextGroup
        {
            get
            {
                return this._group.PauseBeforeStartOfNextGroup;
            }
            // Has no null check and takes _changing unconditionally while it notifies.
            set
            {
                
                _changing = true;
                this._group.PauseBeforeStartOfNextGroup = value;
                this.OnPropertyChanged("PauseBeforeStartOfNextGroup");
                this.OnPropertyChanged("PauseBeforeStartOfNextGroupString");
                this.OnPropertyChanged("Group");
                _changing = false;

            }
        }

        public string PauseBeforeStartOfNextGroupString
        {
            get
            {
                return colors.FormatTime((ulong)this._group.PauseBeforeStartOfNextGroup, true);
            }
        }

        /// <summary>
        /// The three StartGroup properties form one exclusive choice over DigitalInputSelect.
        /// Assigning true selects that option; assigning false changes nothing. All three are
        /// notified so every option's binding refreshes.
        /// </summary>
        public bool StartGroupManually
        {
            get
            {
                return this._group?.DigitalInputSelect == DigitalIn.InputOff;
            }
            set
            {
                _changing = true;
                if (this._group != null && value)
                {
                    this._group.DigitalInputSelect = DigitalIn.InputOff;
                }
                this.OnPropertyChanged("StartGroupManually");
                this.OnPropertyChanged("StartGroupWhenDigitalInputIsHigh");
                this.OnPropertyChanged("StartGroupWhenDigitalInputIsLow");
                this.OnPropertyChanged("Group");
                _changing = false;
            }
        }

        public bool StartGroupWhenDigitalInputIsHigh
        {
            get
            {
                // Selected when DigitalInputSelect equals 1; the Low option uses 16.
                return this._group?.DigitalInputSelect == 1;
            }
            set
            {
                _changing = true;
                if (this._group != null && value)
                {
                    this._group.DigitalInputSelect = 1;
                }
                this.OnPropertyChanged("StartGroupManually");
                this.OnPropertyChanged("StartGroupWhenDigitalInputIsHigh");
                this.OnPropertyChanged("StartGroupWhenDigitalInputIsLow");
                this.OnPropertyChanged("Group");
                _changing = false;
            }
        }

        public bool StartGroupWhenDigitalInputIsLow
        {
            get
            {
                return this._group?.DigitalInputSelect == 16;
            }
            set
            {
                _changing = true;
                if (this._group != null && value)
                {
                    this._group.DigitalInputSelect = 16;
                }
                this.OnPropertyChanged("StartGroupManually");
                this.OnPropertyChanged("StartGroupWhenDigitalInputIsHigh");
                this.OnPropertyChanged("StartGroupWhenDigitalInputIsLow");
                this.OnPropertyChanged("Group");
                _changing = false;
            }
        }

        public ulong DelayBeforeStart
        {
            get
            {
                int? i = this._group?.TimerDelayDigitalInput;
                // With no group, ?. yields null and .Value throws InvalidOperationException;
                // InitialDelay behaves the same way.
                return (ulong)i.Value;

            }
            set
            {
                if (this._group != null)
                {
                    this._group.TimerDelayDigitalInput = (int)value;
                }
                this.OnPropertyChanged("DelayBeforeStart");
            }
        }

        /// <summary>
        /// These three properties form an exclusive choice over DigitalOutputSelect, with 0, 1 and
        /// 16 as the options. Unlike the input options, they raise no "Group", so the time totals
        /// are not recomputed.
        /// </summary>
        public bool DigitalOutNotUsed
        {
            get
            {
                return this._group?.DigitalOutputSelect == 0;
            }
            set
            {
                if (this._group != null && value)
                {
                    this._group.DigitalOutputSelect = 0;
                }
                this.OnPropertyChanged("DigitalOutNotUsed");
                this.OnPropertyChanged("SetDigitalOutToHighAfterInitialDelay");
                this.OnPropertyChanged("SetDigitalOutToLowAfterInitialDelay");
            }
        }

        public ulong InitialDelay
        {
            get
            {
                int? i = this._group?.TimerDelayDigitalOutput;
                return (ulong)i.Value;

            }
            set
            {
                if (this._group != null)
                {
                    this._group.TimerDelayDigitalOutput = (int)value;
                }
                this.OnPropertyChanged("InitialDelay");
            }
        }

        public bool SetDigitalOutToHighAfterInitialDelay
        {
            get
            {
                return this._group?.DigitalOutputSelect == 1;
            }
            set
            {
                if (this._group != null && value)
                {
                    this._group.DigitalOutputSelect = 1;
                }
                this.OnPropertyChanged("DigitalOutNotUsed");
                this.OnPropertyChanged("SetDigitalOutToHighAfterInitialDelay");
                this.OnPropertyChanged("SetDigitalOutToLowAfterInitialDelay");
            }
        }

        public bool SetDigitalOutToLowAfterInitialDelay
        {
            get
            {
                return this._group?.DigitalOutputSelect == 16;
            }
            set
            {
                if (this._group != null && value)
                {
                    this._group.DigitalOutputSelect = 16;
                }
                this.OnPropertyChanged("DigitalOutNotUsed");
                this.OnPropertyChanged("SetDigitalOutToHighAfterInitialDelay");
                this.OnPropertyChanged("SetDigitalOutToLowAfterInitialDelay");
            }
        }
    }


}
