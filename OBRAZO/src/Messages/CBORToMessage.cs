/*
 * Converts between Dahomey.Cbor object trees and the stimulator data model, in both directions.
 * Each Parse method reads named keys from a CborObject with Value<T> and fills a new model object.
 * Each ToCbor method writes the same keys that its Parse partner reads, so the pairs round-trip.
 * ParseCompleteModel nests the StimulatorInfo, train and PulseGroup2 parsers, one set per channel.
 * ParsePeriodicUpdateEvent is the entry for event messages: it reads a header, then passes the
 * "content" map to the complete-model, channel-info or session parser, chosen by the event type.
 */
using Dahomey.Cbor;
using Dahomey.Cbor.ObjectModel;
using OBRAZO.DataModels;
using OBRAZO.DataModels.Session;
using System;
using System.Collections.Generic;

namespace OBRAZO.Messages
{
    /// <summary>
    /// Has no fields; every method reads only its arguments and returns new objects, so the methods
    /// can be called in any order.
    /// </summary>
    public class CBORToMessage
    {
        /// <summary>
        /// Reads each field from the PascalCase key of the same name. Each Value&lt;T&gt; uses the
        /// width of the target field: pauses and timer delays as Int32, counts as short, flags and
        /// selects as byte or sbyte, and pulse times and voltage as float.
        /// </summary>
        public PulseGroup2 ParsePulseGroup2(CborObject c)
        {
            // SimplePulseShape arrives as a short and is cast to PulseShape without a range check,
            // so a number with no named member still becomes a PulseShape value.
            PulseGroup2 p = new PulseGroup2()
            {
                DigitalInputSelect = c["DigitalInputSelect"].Value<sbyte>(),
                DigitalOutputSelect = c["DigitalOutputSelect"].Value<sbyte>(),
                IncrementDecrementBetweenTrainOrGroup = c["IncrementDecrementBetweenTrainOrGroup"].Value<byte>(),
                IncrementDecrementNumberOfPulsesInTrain = c["IncrementDecrementNumberOfPulsesInTrain"].Value<short>(),
                IncrementDecrementPauseBetweenGroups = c["IncrementDecrementPauseBetweenGroups"].Value<Int32>(),
                IncrementDecrementPauseBetweenTrains = c["IncrementDecrementPauseBetweenTrains"].Value<Int32>(),
                NumberOfPulsesInTrain = c["NumberOfPulsesInTrain"].Value<short>(),
                NumberOfTrains = c["NumberOfTrains"].Value<short>(),
                PulseTrainPause = c["PulseTrainPause"].Value<Int32>(),
                RepeatGroupOfTrains = c["RepeatGroupOfTrains"].Value<short>(),
                PauseBeforeStartOfNextGroup = c["PauseBeforeStartOfNextGroup"].Value<Int32>(),
                PauseBetweenTrainGroups = c["PauseBetweenTrainGroups"].Value<Int32>(),
                PulsesIncrementDecrementTrainOrGroup = c["PulsesIncrementDecrementTrainOrGroup"].Value<byte>(),
                SimpleHighPulseTime = c["SimpleHighPulseTime"].Value<float>(),
                SimpleLowPulseTime = c["SimpleLowPulseTime"].Value<float>(),
                SimplePulseShape = (PulseShape)c["SimplePulseShape"].Value<short>(),
                SimplePulseVoltage = c["SimplePulseVoltage"].Value<float>(),
                TimerDelayDigitalInput = c["TimerDelayDigitalInput"].Value<Int32>(),
                TimerDelayDigitalOutput = c["TimerDelayDigitalOutput"].Value<Int32>()
            };
            return p;
        }

        /// <summary>
        /// Writes the enum as its short value, the same width ParsePulseGroup2 reads back; every
        /// other field goes in with its own type.
        /// </summary>
        public CborObject PulseGroup2ToCbor(PulseGroup2 g)
        {
            CborObject c = new CborObject()
            {
                ["DigitalInputSelect"] = g.DigitalInputSelect,
                ["DigitalOutputSelect"] = g.DigitalOutputSelect,
                ["IncrementDecrementBetweenTrainOrGroup"] = g.IncrementDecrementBetweenTrainOrGroup,
                ["IncrementDecrementNumberOfPulsesInTrain"] = g.IncrementDecrementNumberOfPulsesInTrain,
                ["IncrementDecrementPauseBetweenGroups"] = g.IncrementDecrementPauseBetweenGroups,
                ["IncrementDecrementPauseBetweenTrains"] = g.IncrementDecrementPauseBetweenTrains,
                ["NumberOfPulsesInTrain"] = g.NumberOfPulsesInTrain,
                ["NumberOfTrains"] = g.NumberOfTrains,
                ["PulseTrainPause"] = g.PulseTrainPause,
                ["RepeatGroupOfTrains"] = g.RepeatGroupOfTrains,
                ["PauseBeforeStartOfNextGroup"] = g.PauseBeforeStartOfNextGroup,
                ["PauseBetweenTrainGroups"] = g.PauseBetweenTrainGroups,
                ["PulsesIncrementDecrementTrainOrGroup"] = g.PulsesIncrementDecrementTrainOrGroup,
                ["SimpleHighPulseTime"] = g.SimpleHighPulseTime,
                ["SimpleLowPulseTime"] = g.SimpleLowPulseTime,
                ["SimplePulseShape"] = (short)g.SimplePulseShape,
                ["SimplePulseVoltage"] = g.SimplePulseVoltage,
                ["TimerDelayDigitalInput"] = g.TimerDelayDigitalInput,
                ["TimerDelayDigitalOutput"] = g.TimerDelayDigitalOutput
            };
            return c;
        }
        /// <summary>
        /// DeviceInfo uses the lowercase keys "type" and "id", unlike the PascalCase protocol keys;
        /// the id is read as a full unsigned 64-bit number.
        /// </summary>
        public DeviceInfo ParseDeviceInfo(CborObject c)
        {
            DeviceInfo di = new DeviceInfo()
            {
                Type = c["type"].Value<string>(),
                Id = c["id"].Value<UInt64>()
            };
            return di;
        }

        /// <summary>
        /// Writes the same two lowercase keys that ParseDeviceInfo reads.
        /// </summary>
        public CborObject DeviceInfoToCbor(DeviceInfo d)
        {
            CborObject c = new CborObject()
            {
                ["type"] = d.Type,
                ["id"] = d.Id
            };
            return c;
        }

        /// <summary>
        /// The five flags are read as booleans. Status and PulseType arrive as shorts and are cast
        /// to their enums without a range check. ParseCompleteModel calls this for each channel's
        /// Info map, and ParsePeriodicUpdateStimulatorInfo calls it for each entry of its channels
        /// array.
        /// </summary>
        public StimulatorInfo ParseStimulatorInfo(CborObject c)
        {
            StimulatorInfo si = new StimulatorInfo()
            {
                DigitalIn = c["DigitalIn"].Value<bool>(),
                DigitalOut = c["DigitalOut"].Value<bool>(),
                HighVoltStatus = c["HighVoltStatus"].Value<bool>(),
                OutputOverload = c["OutputOverload"].Value<bool>(),
                OutputSwitch = c["OutputSwitch"].Value<bool>(),
                Status = (StimulatorStatus)c["Status"].Value<short>(),
                PulseType = (StimulatorPulseType)c["PulseType"].Value<short>()
            };
            return si;
        }

        /// <summary>
        /// The enums are written as shorts to match the widths that ParseStimulatorInfo reads.
        /// </summary>
        public CborObject StimulatorInfoToCbor(StimulatorInfo si)
        {
            CborObject c = new CborObject()
            {
                ["DigitalIn"] = si.DigitalIn,
                ["DigitalOut"] = si.DigitalOut,
                ["HighVoltStatus"] = si.HighVoltStatus,
                ["OutputOverload"] = si.OutputOverload,
                ["OutputSwitch"] = si.OutputSwitch,
                ["Status"] = (short)si.Status,
                ["PulseType"] = (short)si.PulseType
            };
            return c;
        }
        /// <summary>
        /// Reads only six train-level keys, which are a subset of the keys a PulseGroup2 entry
        /// carries; ParseCompleteModel passes in each channel's Train map.
        /// </summary>
        public PulseTrain ParseTrain(CborObject c)
        {
            PulseTrain pt = new PulseTrain()
            {
                IncrementDecrementBetweenTrainOrGroup = c["IncrementDecrementBetweenTrainOrGroup"].Value<byte>(),
                IncrementDecrementNumberOfPulsesInTrain = c["IncrementDecrementNumberOfPulsesInTrain"].Value<short>(),
                IncrementDecrementPauseBetweenTrains = c["IncrementDecrementPauseBetweenTrains"].Value<Int32>(),
                NumberOfPulsesInTrain = c["NumberOfPulsesInTrain"].Value<short>(),
                PulseTrainPause = c["PulseTrainPause"].Value<Int32>(),
                PulsesIncrementDecrementTrainOrGroup = c["PulsesIncrementDecrementTrainOrGroup"].Value<byte>()
            };
            return pt;
        }

        /// <summary>
        /// Writes the same six keys that ParseTrain reads.
        /// </summary>
        public CborObject TrainToCbor(PulseTrain pt)
        {
            CborObject c = new CborObject()
            {
                ["IncrementDecrementBetweenTrainOrGroup"] = pt.IncrementDecrementBetweenTrainOrGroup,
                ["IncrementDecrementNumberOfPulsesInTrain"] = pt.IncrementDecrementNumberOfPulsesInTrain,
                ["IncrementDecrementPauseBetweenTrains"] = pt.IncrementDecrementPauseBetweenTrains,
                ["NumberOfPulsesInTrain"] = pt.NumberOfPulsesInTrain,
                ["PulseTrainPause"] = pt.PulseTrainPause,
                ["PulsesIncrementDecrementTrainOrGroup"] = pt.PulsesIncrementDecrementTrainOrGroup
            };
            return c;
        }

        /// <summary>
        /// Builds one ChannelData2 per entry of the Protocols array, in array order. Channels is
        /// copied as sent and is not compared with the number of entries. Returns true only when at
        /// least one entry was parsed, so an empty Protocols array gives false, with dest set to a
        /// fresh, empty protocol.
        /// </summary>
        public bool ParseCompleteModel(CborObject obj, out CompleteProtocol dest)
        {
            // dest is assigned before any key is read, so the out parameter is always set when the
            // method returns.
            dest = new CompleteProtocol();
            dest.Channels = obj["Channels"].Value<int>();
            // The as cast yields null if Protocols is not an array, and the foreach over null then
            // throws. The loop's explicit CborObject cast also throws on any entry that is not a
            // map.
            CborArray protocols = obj["Protocols"] as CborArray;
            foreach (CborObject d in protocols)
            {
                // PulseGroup2 starts as an empty list that the loop below fills; Info and Train
                // are parsed from nested maps by the helpers above.
                ChannelData2 data = new ChannelData2()
                {
                    Channel = d["Channel"].Value<byte>(),
                    CurrentPulseGroup = d["CurrentPulseGroup"].Value<byte>(),
                    Enabled = d["Enabled"].Value<bool>(),
                    PulseGroup2 = new List<PulseGroup2>(),
                    PulseGroupCount = d["PulseGroupCount"].Value<byte>(),
                    IncrementDecrementPauseBetweenGroups = d["IncrementDecrementPauseBetweenGroups"].Value<sbyte>(),
                    IncrementDecrementTimerHigh = d["IncrementDecrementTimerHigh"].Value<float>(),
                    IncrementDecrementTimerHighTrainOrGroup = d["IncrementDecrementTimerHighTrainOrGroup"].Value<sbyte>(),
                    IncrementDecrementTimerLow = d["IncrementDecrementTimerLow"].Value<float>(),
                    IncrementDecrementTimerLowTrainOrGroup = d["IncrementDecrementTimerLowTrainOrGroup"].Value<sbyte>(),
                    IncrementDecrementVoltage = d["IncrementDecrementVoltage"].Value<float>(),
                    IncrementDecrementVoltageTrainOrGroup = d["IncrementDecrementVoltageTrainOrGroup"].Value<sbyte>(),
                    MasterTrigger = d["MasterTrigger"].Value<sbyte>(),
                    Info = ParseStimulatorInfo(d["Info"] as CborObject),
                    Train = ParseTrain(d["Train"] as CborObject)
                };
                // The PulseGroup2 array can hold more entries than PulseGroupCount; only the
                // leading ones are kept.
                CborArray pulseGroup2 = d["PulseGroup2"] as CborArray;
                int count = 0;
                foreach (CborObject p in pulseGroup2)
                {
                    PulseGroup2 g = ParsePulseGroup2(p);
                    data.PulseGroup2.Add(g);
                    count++;
                    // The test runs after the add, which caps the list at PulseGroupCount. With a
                    // count of 3 and 5 entries sent, entries 1 to 3 are kept and the loop stops.
                    // With a count of 0, the first entry is still added, because count reaches 1
                    // before the check.
                    if (count >= data.PulseGroupCount)
                    {
                        //Stimulator sent too many PulseGroups!
                        break;
                    }
                }                
                // The channel is appended even when its group array was empty.
                dest.Protocols.Add(data);
            }
            return dest.Protocols.Count > 0;
        }

        /// <summary>
        /// Writes the same keys that ParseCompleteModel reads, nesting the output of
        /// StimulatorInfoToCbor, TrainToCbor and PulseGroup2ToCbor. Every entry of data.PulseGroup2
        /// is written whatever PulseGroupCount says, so the count cap takes effect only when the
        /// result is read back.
        /// </summary>
        public CborObject CompleteModelToCbor(CompleteProtocol cp)
        {
            CborObject completeprotocol = new CborObject();
            completeprotocol["Channels"] = cp.Channels;
            CborArray protocols = new CborArray();
            foreach (ChannelData2 data in cp.Protocols)
            {
                CborObject cd = new CborObject();
                cd["Channel"] = data.Channel;
                cd["CurrentPulseGroup"] = data.CurrentPulseGroup;
                cd["Enabled"] = data.Enabled;
                cd["PulseGroupCount"] = data.PulseGroupCount;
                cd["IncrementDecrementPauseBetweenGroups"] = data.IncrementDecrementPauseBetweenGroups;
                cd["IncrementDecrementTimerHigh"] = data.IncrementDecrementTimerHigh;
                cd["IncrementDecrementTimerHighTrainOrGroup"] = data.IncrementDecrementTimerHighTrainOrGroup;
                cd["IncrementDecrementTimerLow"] = data.IncrementDecrementTimerLow;
                cd["IncrementDecrementTimerLowTrainOrGroup"] = data.IncrementDecrementTimerLowTrainOrGroup;
                cd["IncrementDecrementVoltage"] = data.IncrementDecrementVoltage;
                cd["IncrementDecrementVoltageTrainOrGroup"] = data.IncrementDecrementVoltageTrainOrGroup;
                cd["MasterTrigger"] = data.MasterTrigger;
                cd["Info"] = StimulatorInfoToCbor(data.Info);
                cd["Train"] = TrainToCbor(data.Train);
                CborArray cd_pulsegroups = new CborArray();
                // The array keeps list order, which is the order ParseCompleteModel reads it back
                // in.
                foreach (PulseGroup2 g2 in data.PulseGroup2)
                {
                    cd_pulsegroups.Add(PulseGroup2ToCbor(g2));
                }
                cd["PulseGroup2"] = cd_pulsegroups;
                protocols.Add(cd);
            }            
            completeprotocol["Protocols"] = protocols;
            return completeprotocol;
        }

        /// <summary>
        /// Reads one train record from the lowercase-keyed runtime data: pauses, counts and times
        /// as unsigned 64-bit values, and voltage and pulse times as double. Always returns true,
        /// so callers that test the result always keep the record.
        /// </summary>
        public bool ParsePulseTrainData(CborObject obj, out PulseTrainData ptd)
        {
            ptd = new PulseTrainData();
            ptd.PulseTrainPause = obj["pulsetrainpause"].Value<UInt64>();
            ptd.Voltage = obj["voltage"].Value<double>();
            ptd.PulseCount = obj["pulsecount"].Value<UInt64>();            
            ptd.TrainTime = obj["traintime"].Value<UInt64>();
            ptd.StartTime = obj["starttime"].Value<UInt64>();
            ptd.LowPulseTime = obj["lowpulsetime"].Value<double>();
            ptd.HighPulseTime = obj["highpulsetime"].Value<double>();
            return true;
        }

        /// <summary>
        /// Reads the pulsetraindata array first, then the group-level values; the method never
        /// returns false.
        /// </summary>
        public bool ParsePulseGroupData(CborObject obj, out PulseGroupData pgd)
        {
            pgd = new PulseGroupData();
            pgd.PulseTrainData = new List<PulseTrainData>();
            // Each array entry is cast with as, so an entry that is not a map arrives as null, and
            // ParsePulseTrainData then throws on its first key lookup.
            foreach (CborValue v in obj["pulsetraindata"] as CborArray)
            {
                PulseTrainData ptd;
                if (ParsePulseTrainData(v as CborObject, out ptd))
                    pgd.PulseTrainData.Add(ptd);
            }
            
            pgd.StartTime = obj["starttime"].Value<UInt64>();
            pgd.PulseGroupPause = obj["pulsegrouppause"].Value<UInt64>();            
            pgd.GroupTime = obj["grouptime"].Value<UInt64>();
            pgd.PauseBeforeStartOfNextGroup = obj["pausebeforestartofnextgroup"].Value<UInt64>();
            // Shape is kept as a raw Int16 and is not cast to PulseShape here.
            pgd.Shape = obj["shape"].Value<Int16>();
            pgd.TimerDelayDigitalOutput = obj["timerdelaydigitaloutput"].Value<Int32>();            
            pgd.DigitalOutputSelect = obj["digitaloutputselect"].Value<sbyte>();
            pgd.TimerDelayDigitalInput = obj["timerdelaydigitalinput"].Value<Int32>();
            pgd.DigitalInputSelect = obj["digitalinputselect"].Value<sbyte>();
            return true;
        }

        /// <summary>
        /// Turns each entry of the channels array into a StimulatorInfo, in order. Returns true
        /// only when at least one channel was read, and ParsePeriodicUpdateEvent stores the result
        /// only in that case.
        /// </summary>
        public bool ParsePeriodicUpdateStimulatorInfo(CborObject obj, out PeriodicUpdateStimulatorInfo info)
        {
            info = new PeriodicUpdateStimulatorInfo();
            
            foreach (CborObject c in obj["channels"] as CborArray)
            {
                info.Channels.Add(ParseStimulatorInfo(c));
            }
            return info.Channels.Count > 0;
        }

        /// <summary>
        /// Reads the session in this order: header scalars, per-channel values, nested pulse-group
        /// lists, timer-group data, three flat number arrays, and the groups current while running.
        /// Every key must be present. Returns true whenever it finishes.
        /// </summary>
        public bool ParseStimulatorSession(CborObject obj, out StimulatorSession session)
        {
            session = new StimulatorSession();
            session.DualMode = obj["dualmode"].Value<bool>();            
            session.Version = obj["version"].Value<Int16>();            
            session.StimulatorCount = obj["stimulatorcount"].Value<Int32>();            
            session.LastSavedPath = obj["lastsavedpath"].Value<string>();            
            session.IsLoadingFromFile = obj["isloadingfromfile"].Value<bool>();
            session.Values = new List<ChannelValues>();
            // Builds one ChannelValues per entry of the values array, with lowercase keys; times
            // are unsigned 64-bit and the two texts are strings.
            foreach (CborValue v in obj["values"] as CborArray)
            {
                CborObject c = v as CborObject;
                ChannelValues channelValues = new ChannelValues();
                channelValues.TrainRunningTime = c["trainrunningtime"].Value<UInt64>();                
                channelValues.TimerValue = c["timervalue"].Value<UInt64>();                
                channelValues.Description = c["description"].Value<string>();
                channelValues.FileName = c["filename"].Value<string>();
                session.Values.Add(channelValues);
            }

            session.PulseGroups = new List<PulseGroupDataList>();
            // pulsegroups is an array of arrays: each outer entry becomes one PulseGroupDataList,
            // and its inner maps become that list's PulseGroupData items.
            foreach (CborValue v in obj["pulsegroups"] as CborArray)
            {                
                PulseGroupDataList pgdl = new PulseGroupDataList();
                pgdl.GroupData = new List<PulseGroupData>();
                
                // Each inner map is read inline, with the same keys and types as
                // ParsePulseGroupData.
                foreach (CborValue v2 in v as CborArray)
                {
                    CborObject c2 = v2 as CborObject;
                    PulseGroupData pgd = new PulseGroupData();
                    pgd.StartTime = c2["starttime"].Value<UInt64>();                    
                    pgd.PulseGroupPause = c2["pulsegrouppause"].Value<UInt64>();                    
                    pgd.GroupTime = c2["grouptime"].Value<UInt64>();                    
                    pgd.PauseBeforeStartOfNextGroup = c2["pausebeforestartofnextgroup"].Value<UInt64>();                    
                    pgd.Shape = c2["shape"].Value<Int16>();                    
                    pgd.TimerDelayDigitalOutput = c2["timerdelaydigitaloutput"].Value<Int32>();                    
                    pgd.DigitalOutputSelect = c2["digitaloutputselect"].Value<sbyte>();                    
                    pgd.TimerDelayDigitalInput = c2["timerdelaydigitalinput"].Value<Int32>();                    
                    pgd.DigitalInputSelect = c2["digitalinputselect"].Value<sbyte>();

                    pgd.PulseTrainData = new List<PulseTrainData>();
                    // Train records use the same keys and types as ParsePulseTrainData.
                    foreach (CborValue v3 in c2["pulsetraindata"] as CborArray)
                    {                        
                        CborObject c3 = v3 as CborObject;
                        PulseTrainData ptd = new PulseTrainData();
                        ptd.PulseTrainPause = c3["pulsetrainpause"].Value<UInt64>();                        
                        ptd.Voltage = c3["voltage"].Value<double>();                        
                        ptd.PulseCount = c3["pulsecount"].Value<UInt64>();                        
                        ptd.TrainTime = c3["traintime"].Value<UInt64>();                        
                        ptd.StartTime = c3["starttime"].Value<UInt64>();                        
                        ptd.LowPulseTime = c3["lowpulsetime"].Value<double>();                        
                        ptd.HighPulseTime = c3["highpulsetime"].Value<double>();

                        pgd.PulseTrainData.Add(ptd);
                    }
                    pgdl.GroupData.Add(pgd);
                }
                session.PulseGroups.Add(pgdl);                
            }

            // timergroupdata is a nested map that holds two arrays of unsigned numbers, each read
            // into its own list.
            session.TimerGroupData = new TimerGroupData();
            session.TimerGroupData.TimerGroupValues = new List<UInt64>();
            session.TimerGroupData.CurrentGroupValues = new List<UInt64>();
            CborObject to = obj["timergroupdata"] as CborObject;            
            foreach (CborValue v in to["timergroupvalues"] as CborArray)
            {
                session.TimerGroupData.TimerGroupValues.Add(v.Value<UInt64>());
            }
            foreach (CborValue v in to["currentgroupvalues"] as CborArray)
            {
                session.TimerGroupData.CurrentGroupValues.Add(v.Value<UInt64>());
            }

            // The next three arrays are flat lists of unsigned 64-bit values, copied in order.
            session.LabchartTimers = new List<UInt64>();
            foreach (CborValue v in obj["labcharttimers"] as CborArray)
            {
                session.LabchartTimers.Add(v.Value<UInt64>());
            }
            session.TimerValues = new List<UInt64>();
            foreach (CborValue v in obj["timervalues"] as CborArray)
            {
                session.TimerValues.Add(v.Value<UInt64>());
            }
            session.TrainRunningTime = new List<UInt64>();
            foreach (CborValue v in obj["trainrunningtime"] as CborArray)
            {
                session.TrainRunningTime.Add(v.Value<UInt64>());
            }
            session.CurrentGroupWhenRunning = new List<PulseGroupData>();
            // Unlike the loops above, any entry that is not a map is skipped by the null check, so
            // this list can come out shorter than the array.
            foreach (CborValue v in obj["currentgroupwhenrunning"] as CborArray)
            {
                CborObject c = v as CborObject;
                PulseGroupData pgd;
                if (c != null && ParsePulseGroupData(c, out pgd))
                {
                    session.CurrentGroupWhenRunning.Add(pgd);
                }
            }

            return true;
        }

        /// <summary>
        /// Reads the header fields time, type and deviceinfo, then chooses a content parser by the
        /// type. Always returns true. A content field is set only when its parser reports success:
        /// for example, a Data_Stimulator_Initialized event with an empty Protocols array leaves
        /// CompleteProtcol unassigned. obj is only read here.
        /// </summary>
        public bool ParsePeriodicUpdateEvent(ref CborObject obj, out PeriodicUpdateEvent info)
        {
            info = new PeriodicUpdateEvent();
            info.Time = obj["time"].Value<UInt64>();
            // The type arrives as an Int16 and is cast without a range check, so a number with no
            // named member goes to the default branch.
            info.UpdateEventType = (PeriodicUpdateEventTypes)obj["type"].Value<Int16>();
            info.DeviceInfo = ParseDeviceInfo(obj["deviceinfo"] as CborObject);

            switch (info.UpdateEventType)
            {
                case PeriodicUpdateEventTypes.Data_Stimulator_Initialized:
                    {
                        CompleteProtocol protocol;
                        if(ParseCompleteModel(obj["content"] as CborObject, out protocol))
                        {
                            info.CompleteProtcol = protocol;
                        }
                        break;
                    }                    
                case PeriodicUpdateEventTypes.Data_Stimulator_Channel_Info:
                    {
                        PeriodicUpdateStimulatorInfo psi;
                        if (ParsePeriodicUpdateStimulatorInfo(obj["content"] as CborObject, out psi))
                        {
                            info.StimulatorInfo = psi;
                        }
                        break;
                    }                    
                case PeriodicUpdateEventTypes.Data_Stimulator_Session_Data:
                    {
                        StimulatorSession session;
                        if(ParseStimulatorSession(obj["content"] as CborObject, out session))
                        {
                            info.Session = session;
                        }
                        break;
                    }                    
                // All other types carry only the header, so no content key is read for them.
                default://Just the header sent - no content
                    break;
            }
            return true;
        }

        /// <summary>
        /// Each point becomes a map with "x" and "y" keys, in list order; an empty list gives an
        /// empty array.
        /// </summary>
        public CborArray PositionsToCbor(List<Point> points)
        {
            CborArray a = new CborArray();
            foreach (Point p in points)
            {
                CborObject c = new CborObject();
                c["x"] = p.x;
                c["y"] = p.y;
                a.Add(c);
            }
            return a;
        }
    }
}
