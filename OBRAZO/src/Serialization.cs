/*
 * Connects managed code to the native DSE engine and decodes what it sends back. DSEInterface
 * binds the engine's exports by their exact entry-point names, and every call except FreeCommand
 * takes the handle that CreateInterface returns. A periodic update arrives as a SerializedData
 * block. DeserializePeriodicUpdates does all its work in the constructor: it copies the bytes,
 * Zstandard-decompresses them when Type is 1, reads them as a CBOR object and passes that to
 * CBORToMessage. It then keeps the device info, the event type and the one payload that this event
 * type carries. NotifyPropertyChanged is a small base class for types that raise change
 * notifications.
 */
using System;
using System.Collections.Generic;
using Dahomey.Cbor;
using Dahomey.Cbor.ObjectModel;
using System.Runtime.InteropServices;
using ConsoleApp1;
using System.IO.Compression;
using System.IO;
using Zstandard.Net;
using OBRAZO.DataModels;

namespace OBRAZO
{
    /// <summary>
    /// Class to communicate with the DSE
    /// </summary>
    public class DSEInterface
    {
        /// <summary>
        /// The IntPtr returned here is the handle passed as the first argument to every other
        /// import in this class except FreeCommand.
        /// </summary>
        [DllImport("DSE.dll", EntryPoint = "?DSE_GE_CreateInterface@@YAPEAXXZ")]
        public static extern IntPtr CreateInterface();
        [DllImport("DSE.dll", EntryPoint = "?DSE_GE_DestroyInterface@@YAXPEAX@Z")]
        public static extern void DestroyInterface(IntPtr ptr);
        /// <summary>
        /// The uuid is marshalled as a null-terminated ANSI string.
        /// </summary>
        [DllImport("DSE.dll", EntryPoint = "?DSE_GE_AddInterface@@YA_NPEAXPEBD@Z", CharSet = CharSet.Ansi)]
        public static extern void AddInterface(IntPtr ptr, 
            [MarshalAs(UnmanagedType.LPStr)] string uuid);

        /// <summary>
        /// The marshaller keeps the native function pointer valid only while the managed delegate
        /// is alive, so the caller must hold a reference to func for as long as the engine may call
        /// it.
        /// </summary>
        [DllImport("DSE.dll", EntryPoint = "?DSE_GE_AddPeriodicUpdateFlatBufferEventSubscriber@@YA_KPEAXP6AX_KPEAUSerializedValue@@@Z@Z")]
        public static extern void AddPeriodicUpdateFlatBufferEventSubscriber(IntPtr ptr, DSEDelegate func);

        [DllImport("DSE.dll", EntryPoint = "?DSE_GE_Start@@YAXPEAX@Z")]
        public static extern void Start(IntPtr ptr);
        [DllImport("DSE.dll", EntryPoint = "?DSE_GE_Stop@@YAXPEAX@Z")]
        public static extern void Stop(IntPtr ptr);

        [DllImport("DSE.dll", EntryPoint = "?DSE_GE_UsePeriodicUpdates@@YAXPEAX_N@Z")]
        public static extern void UsePeriodicUpdates(IntPtr ptr, bool enable);
        [DllImport("DSE.dll", EntryPoint = "?DSE_GE_ClearPeriodicUpdates@@YAXPEAX@Z")]
        public static extern void ClearPeriodicUpdates(IntPtr ptr);
        /// <summary>
        /// Fills data in place; a block filled this way fits the
        /// DeserializePeriodicUpdates(SerializedData) constructor.
        /// </summary>
        [DllImport("DSE.dll", EntryPoint = "?DSE_GE_GetPeriodicUpdates@@YA_NPEAXPEAUSerializedValue@@@Z")]
        public static extern bool GetPeriodicUpdates(IntPtr ptr, ref SerializedData data);

        [DllImport("DSE.dll", EntryPoint = "?DSE_GE_PopPeriodicUpdates@@YAXPEAX@Z")]
        public static extern void PopPeriodicUpdates(IntPtr ptr);

        /// <summary>
        /// StimulatorCommand.Send treats a returned id of zero as no response, and afterwards
        /// always passes the id to FreeCommand, zero included.
        /// </summary>
        [DllImport("DSE.dll", EntryPoint = "?DSE_GE_SendCommmand@@YA_KPEAXPEBUSerializedValue@@PEAU1@@Z")]
        public static extern ulong SendCommand(IntPtr ptr, SerializedData cmd, ref SerializedData response);
        [DllImport("DSE.dll", EntryPoint = "?DSE_GE_FreeCommandResponse@@YAX_K@Z")]
        public static extern void FreeCommand(ulong id);
    }

    /// <summary>
    /// After construction only DataType can be changed; the other properties stay as the decoded
    /// event left them, and null when the event lacked that payload.
    /// </summary>
    public class DeserializePeriodicUpdates
    {
        public DeserializePeriodicUpdates(SerializedData data)
        {
            ParseResult(Run(data));
        }

        /// <summary>
        /// Copies the SerializedData struct at the given address into managed memory, then decodes
        /// it on the same path as the other constructor.
        /// </summary>
        public DeserializePeriodicUpdates(IntPtr data)
        {
            SerializedData sData = (SerializedData)Marshal.PtrToStructure(data, typeof(SerializedData));
            ParseResult(Run(sData));
        }

        /// <summary>
        /// A null event leaves everything at its default, so DataType is 0 and all four properties
        /// are null. DeviceInfo is kept whenever it is present, whatever the event type.
        /// </summary>
        void ParseResult(PeriodicUpdateEvent updateEvent)
        {
            if (updateEvent != null)
            {
                if(updateEvent.DeviceInfo != null)
                {
                    _deviceInfo = updateEvent.DeviceInfo;
                }
                // Callers tell which property is filled by comparing this byte with the
                // PeriodicUpdateEventTypes values; the cases that only break set nothing beyond
                // DeviceInfo.
                this.DataType = (byte)updateEvent.UpdateEventType;
                switch(updateEvent.UpdateEventType)
                {
                    case PeriodicUpdateEventTypes.None:
                        break;
                    case PeriodicUpdateEventTypes.Start:
                        break;
                    case PeriodicUpdateEventTypes.Stop:
                        break;
                    case PeriodicUpdateEventTypes.Data_752ForceAndTemp:
                        break;
                    case PeriodicUpdateEventTypes.Data_751ForceAndTemp:
                        break;
                    // Connect, disconnect and stimulator-initialised events all carry the full
                    // protocol, which is read from the CompleteProtcol property.
                    case PeriodicUpdateEventTypes.DeviceConnected:
                    case PeriodicUpdateEventTypes.DeviceDisconnected:
                    case PeriodicUpdateEventTypes.Data_Stimulator_Initialized:
                        _completeProtocol = updateEvent.CompleteProtcol;
                        break;
                    case PeriodicUpdateEventTypes.Data_Stimulator_Channel_Info:
                        _stimulatorInfo = updateEvent.StimulatorInfo;
                        break;
                    case PeriodicUpdateEventTypes.Data_Stimulator_Session_Data:
                        _stimulatorSession = updateEvent.Session;
                        break;
                    default:
                        break;
                }
            }
        }

        public byte DataType { get; set; }

        public DeviceInfo DeviceInfo
        {
            get { return _deviceInfo; }
        }

        public CompleteProtocol CompleteProtocol
        {
            get { return _completeProtocol; }
        }

        public DataModels.Session.StimulatorSession StimulatorSession
        {
            get { return _stimulatorSession; }
        }

        private void NewParseCompleteProtocol()
        {

        }

        public PeriodicUpdateStimulatorInfo StimulatorInfo
        {
            get { return _stimulatorInfo; }
        }

        private DataModels.Session.StimulatorSession _stimulatorSession;
        private PeriodicUpdateStimulatorInfo _stimulatorInfo;
        private DeviceInfo _deviceInfo;
        private CompleteProtocol _completeProtocol;

        private void Run(IntPtr data)
        {
            Marshal.PtrToStructure(data, typeof(SerializedData));
        }

        /// <summary>
        /// Returns null unless the block is Type 1 and decodes fully. Convert.ToInt32 runs before
        /// the try, so a Size above int.MaxValue throws OverflowException out of the constructor.
        /// </summary>
        private PeriodicUpdateEvent Run(SerializedData data)
        {
            PeriodicUpdateEvent rc = null;
            unsafe
            {
                // The span only views native memory; ToArray below copies those bytes into a
                // managed array, which the input stream then wraps.
                Span<byte> dspan = new Span<byte>(data.Data.ToPointer(), System.Convert.ToInt32(data.Size));

                // A block of any other Type is never read and yields null.
                if (data.Type == 1)
                {
                    try
                    {
                        using (var inStream = new MemoryStream(dspan.ToArray()))
                        using (var decompress = new ZstandardStream(inStream, CompressionMode.Decompress))
                        using (var outStream = new MemoryStream())
                        {
                            decompress.CopyTo(outStream);

                            // The decompressed bytes are read as a single CBOR object; a false
                            // return from the parser also gives null.
                            var cobj = Cbor.Deserialize<CborObject>(outStream.ToArray());
                            var parser = new Messages.CBORToMessage();
                            if (!parser.ParsePeriodicUpdateEvent(ref cobj, out rc))
                                rc = null;
                        }
                    }
                    catch (CborException)
                    {
                        // Both catch blocks have the same effect: a corrupt Zstandard frame,
                        // malformed CBOR or a parser exception yields null instead of an exception
                        // leaving this block.
                        rc = null;
                    }
                    catch
                    {
                        rc = null;
                    }
                }

            }
            return rc;
        }
    }

    /// <summary>
    /// Class that implement INotifyPropertyChanged interface
    /// </summary>
    public class NotifyPropertyChanged : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Even to signal when a property has changed
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raise the PropertyChanged event if it is not null
        /// </summary>
        /// <param name="propertyName">Property Name</param>
        protected void OnNotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            // With no subscribers the event field is null and nothing is raised. When no argument
            // is given, propertyName is filled by CallerMemberName, so a call inside a setter
            // named Voltage reports "Voltage".
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }



}
