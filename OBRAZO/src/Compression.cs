/*
 * Turns command objects into the compressed CBOR bytes the native engine accepts, and turns its
 * replies back into objects. Compression wraps Zstandard streams over byte arrays, and
 * Serialization converts objects to and from CBOR with Dahomey.Cbor. StimulatorCommand.Send chains
 * them: it serialises, compresses and pins the buffer, calls DSEInterface.SendCommand, copies and
 * decodes any response, then frees the engine's command.
 */
using ConsoleApp1;
using Dahomey.Cbor;
using Dahomey.Cbor.ObjectModel;
using OBRAZO.DataModels;
using System;
using System.IO;
using System.IO.Compression;
using Zstandard.Net;

namespace OBRAZO
{
    public class Compression
    {
        /// <summary>
        /// Compress a byte array
        /// </summary>
        /// <param name="input">Byte Array to Compress</param>
        /// <returns>Compressed Byte Array</returns>
        public static byte[] Compress(byte[] input)
        {
            byte[] rc = null;
            using (var compressedStream = new MemoryStream())
            using (var zipStream = new ZstandardStream(compressedStream, CompressionMode.Compress))
            {
                zipStream.Write(input, 0, input.Length);
                // Closing flushes the compressor's final frame into compressedStream; calling
                // ToArray before this would return truncated data. MemoryStream.ToArray still
                // works after the stream is closed.
                zipStream.Close();
                rc = compressedStream.ToArray();
            }
            return rc;
        }

        /// <summary>
        /// Decompress a byte array
        /// </summary>
        /// <param name="input">Byte Array to Decompress</param>
        /// <returns>Uncompressed Byte Array</returns>
        public static byte[] Decompress(byte[] input)
        {
            byte[] rc = null;
            using (var inStream = new MemoryStream(input))
            using (var decompress = new ZstandardStream(inStream, CompressionMode.Decompress))
            using (var outStream = new MemoryStream())
            {
                // Reads the decompressor until the input ends, so input must hold whole frames.
                decompress.CopyTo(outStream);
                rc = outStream.ToArray();
            }
            return rc;
        }
    }

    public class Serialization
    {
        public static byte[] ToByteArray<T>(T o )
        {
            byte[] rc = null;
            using(MemoryStream outStream = new MemoryStream())
            {
                // Cbor.Serialize fills the buffer writer, and its contents are then copied into a
                // stream to get a plain byte array.
                ArrayBufferWriter writer = new ArrayBufferWriter();
                Cbor.Serialize(o, writer);
                writer.CopyTo(outStream);
                rc = outStream.ToArray();
            }
            return rc;
        }

        /// <summary>
        /// A round trip from typed object to CBOR bytes to a generic CborObject tree, the form that
        /// Send takes.
        /// </summary>
        public static CborObject ToCborObject<T>(T o)
        {
            return FromByteArray<CborObject>(ToByteArray(o));
        }


        public static T FromByteArray<T>(byte[] input)
        {
            return Cbor.Deserialize<T>(input);
        }

    }

    public static class StimulatorCommand
    {
        public static unsafe CborObject Send(IntPtr _dse, CborObject command)
        {
            CborObject rc = null;

            byte[] sendObject = Create(command);

            // Pinning keeps the address stored in cmdOut valid while the native call reads the
            // buffer; the pin ends with this block.
            fixed (byte* p = sendObject)
            {
                SerializedData result;
                result = new SerializedData();
                SerializedData cmdOut = new SerializedData { Size = (ulong)sendObject.Length, Data = (IntPtr)p };
                ulong commandIdentifier = 0;
                try
                {
                    commandIdentifier = DSEInterface.SendCommand(_dse, cmdOut, ref result);
                    // A zero id or an empty response makes Send return null.
                    if ((commandIdentifier != 0) && (result.Size > 0))
                    {
                        Span<byte> dspan = new Span<byte>(result.Data.ToPointer(), (int)result.Size);
                        // The copy must be made before the finally block frees the command, which
                        // releases the buffer that result.Data points to.
                        var responseBytes = dspan.ToArray();
                        rc = Parse(responseBytes);
                    }
                }
                finally
                {
                    // Runs even when SendCommand throws; in that case the id is still 0.
                    DSEInterface.FreeCommand(commandIdentifier);
                }
            }

            return rc;
        }

        public static byte[] Create(CborObject cmd)
        {
            return Compression.Compress(Serialization.ToByteArray(cmd));
        }

        /// <summary>
        /// The inverse of Create. Decompression and CBOR exceptions are not caught in Send and
        /// reach its caller.
        /// </summary>
        public static CborObject Parse(byte[] o )
        {
            return Serialization.FromByteArray<CborObject>(Compression.Decompress(o));
        }
    }

}
