/*
 * Drives the engine end to end through DSEInterface. Each test connects a fresh handle, reads the
 * periodic update queue with Poll, sends CBOR commands through StimulatorCommand.Send and checks
 * the reply's rc and keys. The handle is destroyed in a finally block, so it is released even when
 * an assertion fails. Poll is the only reader of the queue, so a test that polls once to discard
 * the start-up updates reads, in its next Poll, only updates queued after that drain.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ConsoleApp1;
using Dahomey.Cbor.ObjectModel;
using MyoPULSE3.StimulatorViewModels;
using OBRAZO;
using OBRAZO.DataModels;
using OBRAZO.Messages;
using Xunit;

namespace MyoPULSE3.Tests
{
    /// <summary>
    /// The engine path of OBRAZO against the engine stand-in (DSE.dll from stubs/DSE). The engine
    /// keeps one state per handle, so each test connects its own.
    /// </summary>
    public class EngineTests
    {
        /// <summary>
        /// Opens a handle for one current stimulator with periodic updates switched on ahead of
        /// Start; the first test expects the updates queued by Start to be there in the first Poll.
        /// </summary>
        static IntPtr Connect()
        {
            IntPtr h = DSEInterface.CreateInterface();
            DSEInterface.AddInterface(h, Constants.DSE_DEVICE_CURRENT_STIMULATOR);
            DSEInterface.UsePeriodicUpdates(h, true);
            DSEInterface.Start(h);
            return h;
        }

        /// <summary>
        /// The loop reads the front update into d, turns it into a DeserializePeriodicUpdates, then
        /// pops it, until GetPeriodicUpdates returns false, so the list holds the queued updates in
        /// queue order and the queue is left empty.
        /// </summary>
        static List<DeserializePeriodicUpdates> Poll(IntPtr h)
        {
            var updates = new List<DeserializePeriodicUpdates>();
            SerializedData d = new SerializedData();
            while (DSEInterface.GetPeriodicUpdates(h, ref d))
            {
                updates.Add(new DeserializePeriodicUpdates(d));
                DSEInterface.PopPeriodicUpdates(h);
            }
            return updates;
        }

        /// <summary>
        /// Wraps the command name and its arguments in the map with the keys "command" and "data",
        /// and returns the engine's reply map.
        /// </summary>
        static CborObject Send(IntPtr h, string command, CborObject data) =>
            StimulatorCommand.Send(h, new CborObject { ["command"] = command, ["data"] = data });

        /// <summary>
        /// Turns a protocol into its CBOR bytes so that two protocols can be compared by content;
        /// Assert.Equal on byte arrays compares them element by element.
        /// </summary>
        static byte[] Bytes(CompleteProtocol p) => Serialization.ToByteArray(new CBORToMessage().CompleteModelToCbor(p));

        [Fact]
        public void StartSendsConnectedThenProtocolChannelInfoAndSession()
        {
            IntPtr h = Connect();
            try
            {
                var u = Poll(h);
                // The start-up order is fixed: the connection first, then the initialized
                // protocol, the channel info and the session, one update each.
                Assert.Equal(new[] { PeriodicUpdateEventTypes.DeviceConnected, PeriodicUpdateEventTypes.Data_Stimulator_Initialized,
                    PeriodicUpdateEventTypes.Data_Stimulator_Channel_Info, PeriodicUpdateEventTypes.Data_Stimulator_Session_Data },
                    u.Select(x => (PeriodicUpdateEventTypes)x.DataType));
                Assert.Equal(Constants.DSE_DEVICE_CURRENT_STIMULATOR, u[0].DeviceInfo.Type);
                Assert.Equal(8, u[1].CompleteProtocol.Protocols.Count);
                Assert.All(u[2].StimulatorInfo.Channels, c => Assert.True(c.OutputSwitch));
                Assert.Equal(8, u[2].StimulatorInfo.Channels.Count);
                // The session times each channel's groups the way GraphModel adds up the protocol.
                var graph = new GraphModel { CompleteProtocol = u[1].CompleteProtocol };
                // CalculateTotalRunningTime gives a float, and the cast drops any fraction before
                // it is compared with the session's whole-number running time for channel 0.
                Assert.Equal((ulong)graph.CalculateTotalRunningTime(0), u[3].StimulatorSession.TrainRunningTime[0]);
                Assert.Equal(8, u[3].StimulatorSession.PulseGroups.Count);
            }
            finally
            {
                DSEInterface.DestroyInterface(h);
            }
        }

        [Fact]
        public void LoadFromFileReturnsTheProtocolSaved()
        {
            IntPtr h = Connect();
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".protocol");
            try
            {
                // Index 1 is the Data_Stimulator_Initialized update, as the first test shows, so
                // this is the protocol the engine starts with.
                var protocol = Poll(h)[1].CompleteProtocol;
                // Keeps only the first of the eight channel protocols and sets Channels to match,
                // so the file holds one channel.
                protocol.Protocols.RemoveRange(1, 7);
                protocol.Channels = 1;
                // Two values set by the test, one of them negative, must come back unchanged after
                // the save and the load.
                protocol.Protocols[0].PulseGroup2[0].SimplePulseVoltage = 42.5f;
                protocol.Protocols[0].PulseGroup2[0].DigitalOutputSelect = -1;
                var parser = new CBORToMessage();
                var saved = Send(h, "SaveToFile", new CborObject
                {
                    ["filename"] = file,
                    ["completeprotocol"] = parser.CompleteModelToCbor(protocol),
                    ["positions"] = parser.PositionsToCbor(new List<Point> { new Point { x = 1, y = 2 } })
                });
                Assert.Equal(1, saved["rc"].Value<int>());

                var loaded = Send(h, "LoadFromFile", new CborObject
                {
                    ["filename"] = file, ["return_protocol"] = true, ["update_stimulator"] = false, ["channel"] = 0
                });
                Assert.Equal(1, loaded["rc"].Value<int>());
                Assert.True(parser.ParseCompleteModel(loaded["completeProtocol"] as CborObject, out CompleteProtocol back));
                // The reloaded protocol must match the saved one byte for byte after both are
                // serialized the same way.
                Assert.Equal(Bytes(protocol), Bytes(back));
            }
            finally
            {
                // File.Delete does not throw for a missing file, so this cleanup also works when
                // SaveToFile wrote nothing.
                File.Delete(file);
                DSEInterface.DestroyInterface(h);
            }
        }

        [Fact]
        public void SetChannelStatusShowsInTheNextChannelInfo()
        {
            IntPtr h = Connect();
            try
            {
                // Drains the start-up updates, so the Channel_Info update found below was queued
                // after SetChannelStatus.
                Poll(h);
                var reply = Send(h, "SetChannelStatus", new CborObject
                {
                    ["channel"] = 3, ["status"] = (int)StimulatorStatus.STATUS_TRAIN, ["pulsetype"] = (int)StimulatorPulseType.TrainPulse
                });
                Assert.Equal(1, reply["rc"].Value<int>());
                var info = Poll(h).First(x => x.DataType == (byte)PeriodicUpdateEventTypes.Data_Stimulator_Channel_Info).StimulatorInfo;
                // Channel 3 in the command is Channels[2] in the info, so the command counts
                // channels from 1 while the list counts from 0. The neighbouring Channels[1] stays
                // at STATUS_NOPULSE.
                Assert.Equal(StimulatorStatus.STATUS_TRAIN, info.Channels[2].Status);
                Assert.Equal(StimulatorStatus.STATUS_NOPULSE, info.Channels[1].Status);
            }
            finally
            {
                DSEInterface.DestroyInterface(h);
            }
        }

        [Fact]
        public void LoadFromFileOfAMissingFileIsRefused()
        {
            IntPtr h = Connect();
            try
            {
                var reply = Send(h, "LoadFromFile", new CborObject
                {
                    ["filename"] = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".protocol"),
                    ["return_protocol"] = true, ["update_stimulator"] = true, ["channel"] = 0
                });
                // A refused load answers rc 0 and leaves completeProtocol out of the reply, so
                // reading that key throws.
                Assert.Equal(0, reply["rc"].Value<int>());
                Assert.Throws<KeyNotFoundException>(() => reply["completeProtocol"]);
            }
            finally
            {
                DSEInterface.DestroyInterface(h);
            }
        }

        [Fact]
        public void GetLicenseIsRefusedWithoutALicence()
        {
            IntPtr h = Connect();
            try
            {
                // An empty argument map is enough. The refusal is rc 0, and the reply has no
                // license key.
                var reply = Send(h, "GetLicense", new CborObject());
                Assert.Equal(0, reply["rc"].Value<int>());
                Assert.Throws<KeyNotFoundException>(() => reply["license"]);
            }
            finally
            {
                DSEInterface.DestroyInterface(h);
            }
        }
    }
}
