/*
 * Tests for the OBRAZO message code: compression round trips, CBOR command framing, mapping
 * CompleteProtocol to and from CBOR, decoding periodic update blocks by event type, deep cloning
 * and current-group lookup. Helpers build the inputs: Fill stamps distinct values on properties,
 * Protocol assembles a multi-channel model from them, Block wraps CBOR content in an update
 * envelope as command bytes, and Update hands those bytes to DeserializePeriodicUpdates through a
 * pinned pointer. Models are compared as JSON strings, so any value lost or moved in a round trip
 * shows up as a string mismatch.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using ConsoleApp1;
using Dahomey.Cbor.ObjectModel;
using OBRAZO;
using OBRAZO.DataModels;
using OBRAZO.Messages;
using Xunit;

namespace MyoPULSE3.Tests;

public class ObrazoTests
{
    /// <summary>
    /// One parser instance is shared by every test that maps models to or from CBOR.
    /// </summary>
    static readonly CBORToMessage Parser = new CBORToMessage();

    /// <summary>
    /// IncludeFields makes public fields serialize as well as properties, so the comparison covers
    /// every public member.
    /// </summary>
    static string Json(object o) => JsonSerializer.Serialize(o, new JsonSerializerOptions { IncludeFields = true });

    // Gives each number, flag and enum of o its own value, so a field read from another key shows.
    static T Fill<T>(T o, ref int n)
    {
        // Only public properties of the static type T are visited; strings, lists and other
        // non-primitive properties are left untouched.
        foreach (var p in typeof(T).GetProperties())
        {
            Type t = p.PropertyType;
            // n is incremented before use, so values run 2 to 100 and then wrap to 1 (n = 99 gives
            // 100 % 100 + 1 = 1), staying distinct for 100 consecutive properties.
            int v = ++n % 100 + 1;
            // Even v sets true, enums take v % 3 as their underlying value, floats get a fraction
            // (v = 5 gives 5.25), bytes stay positive and other primitives are negated, e.g. -5.
            if (t == typeof(bool)) p.SetValue(o, v % 2 == 0);
            else if (t.IsEnum) p.SetValue(o, Enum.ToObject(t, v % 3));
            else if (t.IsPrimitive) p.SetValue(o, Convert.ChangeType(t == typeof(float) ? v + 0.25 : t == typeof(byte) ? v : -v, t));
        }
        // Returning the same instance lets calls nest inside object initializers.
        return o;
    }

    static CompleteProtocol Protocol(int channels, int groups)
    {
        // n is passed by ref to every Fill, so values keep counting across all channels and groups
        // instead of restarting per object.
        int n = 0;
        var cp = new CompleteProtocol { Channels = channels };
        for (int c = 0; c < channels; c++)
        {
            // The inner Fill calls run first and the outer Fill on ChannelData2 runs last, so the
            // counter runs on in that order.
            var ch = Fill(new ChannelData2 { Info = Fill(new StimulatorInfo(), ref n), Train = Fill(new PulseTrain(), ref n), PulseGroup2 = new List<PulseGroup2>() }, ref n);
            (ch.Channel, ch.CurrentPulseGroup, ch.PulseGroupCount) = ((byte)(c + 1), (byte)(groups - 1), (byte)groups);
            for (int g = 0; g < groups; g++)
                ch.PulseGroup2.Add(Fill(new PulseGroup2(), ref n));
            cp.Protocols.Add(ch);
        }
        return cp;
    }

    /// <summary>
    /// The envelope carries time, type, device info and content; the device type "stimulator" and
    /// id 7 are checked after decoding.
    /// </summary>
    static byte[] Block(PeriodicUpdateEventTypes type, CborValue content) => StimulatorCommand.Create(new CborObject
    {
        ["time"] = 1234UL, ["type"] = (int)type, ["deviceinfo"] = new CborObject { ["type"] = "stimulator", ["id"] = 7UL }, ["content"] = content
    });

    /// <summary>
    /// The pointer is valid only inside the fixed statement, so these tests rely on the constructor
    /// reading the bytes before it returns. Type defaults to 1; passing 0 is expected to decode
    /// nothing.
    /// </summary>
    static unsafe DeserializePeriodicUpdates Update(byte[] block, ulong type = 1)
    {
        fixed (byte* p = block)
            return new DeserializePeriodicUpdates(new SerializedData { Type = type, Size = (ulong)block.Length, Data = (IntPtr)p });
    }

    static void AssertNoPayload(DeserializePeriodicUpdates u)
    {
        // No payload means DataType 0 and all four result objects null.
        Assert.Equal(0, u.DataType);
        Assert.All(new object[] { u.DeviceInfo, u.CompleteProtocol, u.StimulatorInfo, u.StimulatorSession }, Assert.Null);
    }

    [Fact]
    public void Compression_RoundTrip()
    {
        // The pattern repeats every 251 bytes across 200000 bytes.
        byte[] input = Enumerable.Range(0, 200000).Select(i => (byte)(i * 7 % 251)).ToArray();
        Assert.Equal(input, Compression.Decompress(Compression.Compress(input)));
    }

    [Fact]
    public void Decompress_NoZstandardFrame_Throws()
    {
        Assert.Throws<IOException>(() => Compression.Decompress(Encoding.ASCII.GetBytes("no zstandard frame here")));
    }

    [Fact]
    public void StimulatorCommand_CreateThenParse_NestedObject()
    {
        // The mix covers a string, a nested array, a float, a negative int, a bool, and an integer
        // key holding ulong.MaxValue at the top of the unsigned range.
        var cmd = new CborObject
        {
            ["command"] = "SinglePulse",
            ["data"] = new CborObject { ["channels"] = new CborArray { 1, 3 }, ["voltage"] = 12.5f, ["pulsewidth"] = -200, ["on"] = true, [7] = ulong.MaxValue }
        };
        CborObject back = StimulatorCommand.Parse(StimulatorCommand.Create(cmd));
        var data = (CborObject)back["data"];
        Assert.Equal(new[] { 1, 3 }, ((CborArray)data["channels"]).Select(v => v.Value<int>()));
        Assert.Equal(("SinglePulse", 12.5f, -200, true, ulong.MaxValue), (back["command"].Value<string>(), data["voltage"].Value<float>(),
            data["pulsewidth"].Value<int>(), data["on"].Value<bool>(), data[7].Value<ulong>()));
    }

    [Fact]
    public void CompleteModel_RoundTrip_GivesEqualValues()
    {
        CompleteProtocol cp = Protocol(2, 3);
        // The CBOR is routed through Serialization.ToCborObject before parsing, so that conversion
        // is covered along with the model mapping.
        Assert.True(Parser.ParseCompleteModel(Serialization.ToCborObject(Parser.CompleteModelToCbor(cp)), out CompleteProtocol back));
        Assert.Equal(Json(cp), Json(back));
    }

    [Fact]
    public void ParseCompleteModel_MoreGroupsThanCount_CutAtPulseGroupCount()
    {
        CompleteProtocol cp = Protocol(1, 3);
        // The list still holds three groups while the count says two; only the first two may come
        // back.
        cp.Protocols[0].PulseGroupCount = 2;
        Assert.True(Parser.ParseCompleteModel(Parser.CompleteModelToCbor(cp), out CompleteProtocol back));
        Assert.Equal(Json(cp.Protocols[0].PulseGroup2.GetRange(0, 2)), Json(back.Protocols[0].PulseGroup2));
    }

    [Fact]
    public void ParseCompleteModel_NoProtocols_False()
    {
        // Channels is 8 but Protocols is empty; parsing reports false, yet back is still an object
        // with an empty list.
        Assert.False(Parser.ParseCompleteModel(Parser.CompleteModelToCbor(new CompleteProtocol { Channels = 8 }), out CompleteProtocol back));
        Assert.Empty(back.Protocols);
    }

    [Fact]
    public void PeriodicUpdate_Initialized_GivesProtocol()
    {
        CompleteProtocol cp = Protocol(2, 2);
        var u = Update(Block(PeriodicUpdateEventTypes.Data_Stimulator_Initialized, Parser.CompleteModelToCbor(cp)));
        Assert.Equal((byte)PeriodicUpdateEventTypes.Data_Stimulator_Initialized, u.DataType);
        Assert.Equal("stimulator", u.DeviceInfo.Type);
        Assert.Equal(7UL, u.DeviceInfo.Id);
        Assert.Equal(Json(cp), Json(u.CompleteProtocol));
    }

    [Fact]
    public void PeriodicUpdate_ChannelInfo_GivesStimulatorInfo()
    {
        var infos = Protocol(2, 1).Protocols.Select(p => p.Info).ToList();
        // Channel info arrives as an object whose "channels" array holds one StimulatorInfo per
        // channel, and the order must be kept.
        var content = new CborObject { ["channels"] = new CborArray { Parser.StimulatorInfoToCbor(infos[0]), Parser.StimulatorInfoToCbor(infos[1]) } };
        var u = Update(Block(PeriodicUpdateEventTypes.Data_Stimulator_Channel_Info, content));
        Assert.Equal((byte)PeriodicUpdateEventTypes.Data_Stimulator_Channel_Info, u.DataType);
        Assert.Equal(Json(infos), Json(u.StimulatorInfo.Channels));
    }

    /// <summary>
    /// Every value is offset by k so two groups can be told apart; k = 0 gives starttime 1 through
    /// digitalinputselect -8, and the train values 9 to 12.
    /// </summary>
    static CborObject GroupData(int k) => new CborObject
    {
        ["starttime"] = (ulong)k + 1, ["pulsegrouppause"] = (ulong)k + 2, ["grouptime"] = (ulong)k + 3, ["pausebeforestartofnextgroup"] = (ulong)k + 4,
        ["shape"] = (short)2, ["timerdelaydigitaloutput"] = k + 5, ["digitaloutputselect"] = (sbyte)(k + 6), ["timerdelaydigitalinput"] = k + 7,
        ["digitalinputselect"] = (sbyte)-(k + 8),
        ["pulsetraindata"] = new CborArray { new CborObject { ["pulsetrainpause"] = (ulong)k + 9, ["voltage"] = k + 0.5, ["pulsecount"] = (ulong)k + 10,
            ["traintime"] = (ulong)k + 11, ["starttime"] = (ulong)k + 12, ["lowpulsetime"] = k + 0.25, ["highpulsetime"] = k + 0.75 } }
    };

    [Fact]
    public void PeriodicUpdate_SessionData_GivesSession()
    {
        var content = new CborObject
        {
            ["dualmode"] = true, ["version"] = (short)3, ["stimulatorcount"] = 2, ["lastsavedpath"] = "a.prot", ["isloadingfromfile"] = false,
            ["values"] = new CborArray { new CborObject { ["trainrunningtime"] = 11UL, ["timervalue"] = 12UL, ["description"] = "d", ["filename"] = "f" } },
            ["pulsegroups"] = new CborArray { new CborArray { GroupData(0), GroupData(40) } },
            ["timergroupdata"] = new CborObject { ["timergroupvalues"] = new CborArray { 21UL }, ["currentgroupvalues"] = new CborArray { 22UL, 23UL } },
            ["labcharttimers"] = new CborArray { 31UL }, ["timervalues"] = new CborArray { 32UL }, ["trainrunningtime"] = new CborArray { 33UL },
            ["currentgroupwhenrunning"] = new CborArray { GroupData(0) }
        };
        var u = Update(Block(PeriodicUpdateEventTypes.Data_Stimulator_Session_Data, content));
        var s = u.StimulatorSession;
        Assert.Equal((byte)PeriodicUpdateEventTypes.Data_Stimulator_Session_Data, u.DataType);
        Assert.Equal((true, false, (short)3, 2, "a.prot"), (s.DualMode, s.IsLoadingFromFile, s.Version, s.StimulatorCount, s.LastSavedPath));
        // The exact JSON string also checks field names and their order.
        Assert.Equal("""{"TrainRunningTime":11,"TimerValue":12,"Description":"d","FileName":"f"}""", Json(s.Values.Single()));
        const string group0 = """{"PulseTrainData":[{"PulseTrainPause":9,"Voltage":0.5,"PulseCount":10,"TrainTime":11,"StartTime":12,"LowPulseTime":0.25,"HighPulseTime":0.75}],"StartTime":1,"PulseGroupPause":2,"GroupTime":3,"PauseBeforeStartOfNextGroup":4,"Shape":2,"TimerDelayDigitalOutput":5,"DigitalOutputSelect":6,"TimerDelayDigitalInput":7,"DigitalInputSelect":-8}""";
        Assert.Equal(group0, Json(s.PulseGroups.Single().GroupData[0]));
        Assert.Equal(group0, Json(s.CurrentGroupWhenRunning.Single()));
        // The second group was built with k = 40, so StartTime 41 shows it was read from its own
        // object, not copied from the first.
        Assert.Equal(41UL, s.PulseGroups[0].GroupData[1].StartTime);
        var t = s.TimerGroupData;
        // Six lists are concatenated in a fixed order; the distinct numbers show each one came
        // from its own key.
        Assert.Equal(new ulong[] { 21, 22, 23, 31, 32, 33 }, t.TimerGroupValues.Concat(t.CurrentGroupValues).Concat(s.LabchartTimers).Concat(s.TimerValues).Concat(s.TrainRunningTime));
    }

    [Fact]
    public void PeriodicUpdate_TypeZeroBlock_GivesNulls()
    {
        // The block itself is valid, so only SerializedData.Type 0 explains the empty result.
        AssertNoPayload(Update(Block(PeriodicUpdateEventTypes.Data_Stimulator_Initialized, Parser.CompleteModelToCbor(Protocol(1, 1))), 0));
    }

    [Fact]
    public void PeriodicUpdate_CorruptBlock_GivesNulls()
    {
        // Corrupt bytes with the default type 1 must not throw; the update just stays empty.
        AssertNoPayload(Update(Encoding.ASCII.GetBytes("no zstandard frame here")));
    }

    [Fact]
    public void CompleteProtocol_Clone_IsDeep()
    {
        CompleteProtocol src = Protocol(2, 2);
        string before = Json(src);
        var copy = (CompleteProtocol)src.Clone();
        Assert.Equal(before, Json(copy));
        // The copy is changed at every level: channel info, train, a group inside a list, the
        // group list and the protocol list. An unchanged source JSON shows none of them is shared.
        copy.Protocols[0].Info.Status = StimulatorStatus.NONE;
        copy.Protocols[0].Train.PulseTrainPause = 1;
        copy.Protocols[1].PulseGroup2[1].SimplePulseVoltage = 99;
        copy.Protocols[1].PulseGroup2.RemoveAt(0);
        copy.Protocols.RemoveAt(0);
        Assert.Equal(before, Json(src));
    }

    [Fact]
    public void GetCurrentGroup_PicksCurrentPulseGroup()
    {
        CompleteProtocol cp = Protocol(2, 3);
        cp.Protocols[1].CurrentPulseGroup = 1;
        // The argument 1 selects Protocols[1], whose Channel is 2, and Assert.Same requires the
        // stored group instance itself rather than a copy.
        Assert.Same(cp.Protocols[1].PulseGroup2[1], cp.GetCurrentGroup(1));
    }
}
