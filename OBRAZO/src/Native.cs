/*
 * The types that cross to and from the native engine: the block every message travels in, the
 * subscriber callback, and the buffer that CBOR is serialised into.
 */
using System;
using System.Buffers;
using System.IO;
using System.Runtime.InteropServices;

namespace ConsoleApp1
{
    /// <summary>
    /// The engine's SerializedValue: Type 1 means Zstandard-compressed CBOR of Size bytes at Data.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct SerializedData
    {
        public ulong Type;
        public ulong Size;
        public IntPtr Data;
    }

    /// <summary>
    /// A growing byte buffer that Cbor.Serialize writes into.
    /// </summary>
    public class ArrayBufferWriter : IBufferWriter<byte>
    {
        private readonly ArrayBufferWriter<byte> _buffer = new ArrayBufferWriter<byte>();

        public void Advance(int count) => _buffer.Advance(count);

        public Memory<byte> GetMemory(int sizeHint = 0) => _buffer.GetMemory(sizeHint);

        public Span<byte> GetSpan(int sizeHint = 0) => _buffer.GetSpan(sizeHint);

        public void CopyTo(Stream stream) => stream.Write(_buffer.WrittenSpan);
    }
}

namespace OBRAZO
{
    /// <summary>
    /// Called by the engine with the id and the SerializedValue of each new periodic update.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void DSEDelegate(ulong id, IntPtr data);
}

namespace OBRAZO.Messages
{
    /// <summary>
    /// A node position on the protocol diagram.
    /// </summary>
    public class Point
    {
        public double x;
        public double y;
    }
}
