/*
 * Keeps a protocol checksum and a name for each stimulator channel in a CBOR map, loaded from
 * ProtocolChecksum.bin in the local data directory when ProtocolChecksum is constructed. A
 * separate in-memory array holds the checksums the stimulator last reported, and IsChanged
 * compares the stored checksum against that array. ProtocolChecksumData wraps one ProtocolChecksum
 * for a batch of edits and records whether any edit happened. It writes the file back only on
 * Dispose, so an instance from Create is meant to be used in a using block.
 */
using Dahomey.Cbor;
using Dahomey.Cbor.ObjectModel;
using OBRAZO;
using OBRAZO.DataModels;
using MyoPULSE3;
using System;
using System.IO;
using System.Linq;
using System.Windows;

namespace MyoPULSE32 {
    public class ProtocolChecksumData : IDisposable {
        ProtocolChecksum _pc;
        bool _changes;
        public ProtocolChecksumData(ProtocolChecksum pc) {
            _pc = pc;
            _changes = false;
        }
        public int Calculate(ChannelData2 cd) {
            return _pc.Calculate(cd);
        }
        public string GetName(int channel) {
            return _pc.GetName(channel);
        }
        public void SetName(int channel, string name) {
            // The wrapped SetName always returns true, so any SetName call marks the data for
            // saving.
            _changes |= _pc.SetName(channel, name);
        }
        public void SetChecksum(int channel, int checksum) {
            _pc.SetChecksum(channel, checksum);
            _changes = true;
        }
        public bool IsChanged(int channel) {
            return _pc.IsChanged(channel);
        }
        public void SetStimulatorChannelChecksum(int channel, int checksum) {
            _pc.SetStimulatorChannelChecksum(channel, checksum);
        }
        public int GetStimulatorChannelChecksum(int channel) {
            return _pc.GetStimulatorChannelChecksum(channel);
        }
        /// <summary>
        /// Marks the data for saving only when the stored checksum or name differed or the channel
        /// entry had to be created.
        /// </summary>
        public bool Update(int channel, int checksum, string name) {
            bool rv = false;
            if (_pc.Update(channel, checksum, name)) {
                _changes = true;
                rv = true;
            }
            return rv;
        }

        /// <summary>
        /// The file is written only if some edit happened; a wrapper with no changes leaves the
        /// file untouched.
        /// </summary>
        public void Dispose() {
            if (_changes) {
                _pc.WriteChecksumFile();
            }
        }
    }
    public class ProtocolChecksum {
        CborObject _checksums;
        /// <summary>
        /// Sized for eight channels, so channel indexes outside 0 to 7 throw
        /// IndexOutOfRangeException.
        /// </summary>
        int[] _stimulatorChecksum;

        public ProtocolChecksum() {
            _stimulatorChecksum = new int[Constants.STIMULATOR_CHANNELS];
            ReadChecksumFile();
        }

        public int Calculate(ChannelData2 cd) {
            return cd.GetHashCode();
        }

        public string GetName(int channel) {
            // Any failure while reading the entry or its name yields an empty string.
            try {
                return (_checksums[channel] as CborObject)["name"].Value<string>();
            } catch(Exception) {
            }
            return "";
        }

        public bool SetName(int channel, string name) {
            CborObject obj;
            // If looking up the channel throws, a new empty map is stored for it before writing
            // the fields.
            try {
                obj = _checksums[channel] as CborObject;
            } catch(Exception) {
                _checksums[channel] = new CborObject();
                obj = _checksums[channel] as CborObject;
            }
            // The stored checksum is copied from the stimulator's reported value for this channel.
            obj["checksum"] = _stimulatorChecksum[channel];
            obj["name"] = name;
            return true;
        }

        public void SetChecksum(int channel, int checksum) {
            CborObject obj;
            try {
                obj = _checksums[channel] as CborObject;
            } catch(Exception) {
                _checksums[channel] = new CborObject();
                obj = _checksums[channel] as CborObject;
            }
            obj["checksum"] = checksum;
        }

        public void SetStimulatorChannelChecksum(int channel, int checksum) {
            _stimulatorChecksum[channel] = checksum;
        }

        public int GetStimulatorChannelChecksum(int channel) {
            return _stimulatorChecksum[channel];
        }

        public bool Update(int channel, int checksum, string name) {
            bool rv = false;
            try {
                var o = _checksums[channel] as CborObject;
                var chksm = o["checksum"].Value<int>();
                // Checksum and name are compared separately, and a difference in either returns
                // true. With stored 5 and "A", updating to 5 and "B" rewrites only the name.
                if (chksm != checksum) {
                    o["checksum"] = checksum;
                    rv = true;
                }
                var cname = o["name"].Value<string>();
                if (cname != name) {
                    o["name"] = name;
                    rv = true;
                }
            } catch(Exception) {
                // When the entry is missing or unreadable, it is replaced by a fresh map holding
                // both values, and the call reports a change.
                _checksums[channel] = new CborObject { { "checksum", checksum }, { "name", name } };
                rv = true;
            }

            return rv;
        }


        public ProtocolChecksumData Create() {
            return new ProtocolChecksumData(this);

        }


        public bool IsChanged(int channel) {
            try {
                // True when the stored checksum differs from the stimulator's reported one. A
                // channel without a readable entry also counts as changed.
                return (_checksums[channel] as CborObject)["checksum"].Value<int>() != _stimulatorChecksum[channel];
            } catch(Exception) {
            }
            return true;
        }
        void ReadChecksumFile() {
            string file = Path.Combine(SharedConfig.Instance().LocalDataDir, "ProtocolChecksum.bin");
            // Without an existing file the map starts empty, so every channel reads as changed
            // until an entry is stored.
            if (File.Exists(file)) {
                var rawdata = File.ReadAllBytes(file);
                // The stored bytes are decompressed before CBOR decoding.
                var data = Compression.Decompress(rawdata.ToArray());
                _checksums = Cbor.Deserialize<CborObject>(data);
            } else
                _checksums = new CborObject();
        }

        public void WriteChecksumFile() {
            string file = Path.Combine(SharedConfig.Instance().LocalDataDir, "ProtocolChecksum.bin");
            // The map becomes bytes through StimulatorCommand.Create, and those bytes overwrite
            // any existing file.
            var data = StimulatorCommand.Create(_checksums);
            File.WriteAllBytes(file, data);
        }



    }

}
