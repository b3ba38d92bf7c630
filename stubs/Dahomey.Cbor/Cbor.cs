/*
 * Stand-in for the Dahomey.Cbor package (not served here): only the members this program calls.
 * CborValue trees (CborObject maps, CborArray lists and plain values) are written and read as real
 * CBOR through System.Formats.Cbor.
 */
using System;
using System.Buffers;
using System.Collections;
using System.Collections.Generic;
using System.Formats.Cbor;
using Dahomey.Cbor.ObjectModel;

namespace Dahomey.Cbor
{
    public class CborException : Exception
    {
        public CborException(string message, Exception inner = null) : base(message, inner) { }
    }

    public static class Cbor
    {
        public static void Serialize<T>(T value, IBufferWriter<byte> writer)
        {
            // Only CborValue trees can be serialised in this stub; any other T throws
            // CborException, whereas Dahomey.Cbor also serialises ordinary objects through its
            // converters.
            if (!(value is CborValue cborValue))
                throw new CborException($"Cannot serialize {typeof(T)}");
            var cborWriter = new CborWriter(CborConformanceMode.Lax);
            Write(cborWriter, cborValue);
            writer.Write(cborWriter.Encode());
        }

        public static T Deserialize<T>(byte[] input)
        {
            try
            {
                var reader = new CborReader(input, CborConformanceMode.Lax);
                // This stub only builds a CborValue tree, so T must be CborValue or one of its
                // subclasses; any other T ends in CborException, while Dahomey.Cbor can also map
                // the data onto ordinary classes.
                if (Read(reader) is T rc)
                    return rc;
            }
            catch (Exception e) when (e is CborContentException || e is InvalidOperationException)
            {
                throw new CborException("Invalid CBOR data", e);
            }
            throw new CborException($"CBOR data is no {typeof(T).Name}");
        }

        static void Write(CborWriter w, CborValue v)
        {
            switch (v)
            {
                case CborObject o:
                    w.WriteStartMap(o.Count);
                    foreach (var pair in o)
                    {
                        Write(w, pair.Key);
                        Write(w, pair.Value);
                    }
                    w.WriteEndMap();
                    return;
                case CborArray a:
                    w.WriteStartArray(a.Count);
                    foreach (var item in a)
                        Write(w, item);
                    w.WriteEndArray();
                    return;
            }
            switch (v.RawValue)
            {
                case null: w.WriteNull(); break;
                case bool b: w.WriteBoolean(b); break;
                case string s: w.WriteTextString(s); break;
                case long l: w.WriteInt64(l); break;
                case ulong u: w.WriteUInt64(u); break;
                case float f: w.WriteSingle(f); break;
                case double d: w.WriteDouble(d); break;
            }
        }

        static CborValue Read(CborReader r)
        {
            switch (r.PeekState())
            {
                case CborReaderState.StartMap:
                    var o = new CborObject();
                    r.ReadStartMap();
                    while (r.PeekState() != CborReaderState.EndMap)
                    {
                        var key = Read(r);
                        o[key] = Read(r);
                    }
                    r.ReadEndMap();
                    return o;
                case CborReaderState.StartArray:
                    var a = new CborArray();
                    r.ReadStartArray();
                    while (r.PeekState() != CborReaderState.EndArray)
                        a.Add(Read(r));
                    r.ReadEndArray();
                    return a;
                case CborReaderState.UnsignedInteger:
                    ulong u = r.ReadUInt64();
                    return u <= long.MaxValue ? new CborValue((long)u) : new CborValue(u);
                case CborReaderState.NegativeInteger: return new CborValue(r.ReadInt64());
                case CborReaderState.TextString: return new CborValue(r.ReadTextString());
                case CborReaderState.Boolean: return new CborValue(r.ReadBoolean());
                case CborReaderState.Null: r.ReadNull(); return new CborValue(null);
                case CborReaderState.HalfPrecisionFloat:
                case CborReaderState.SinglePrecisionFloat: return new CborValue(r.ReadSingle());
                case CborReaderState.DoublePrecisionFloat: return new CborValue(r.ReadDouble());
                default: throw new CborException($"Unsupported CBOR item {r.PeekState()}");
            }
        }
    }
}

namespace Dahomey.Cbor.ObjectModel
{
    /// <summary>
    /// A plain value (null, bool, string, integer held as long or ulong, float or double), or the
    /// base of CborObject and CborArray. Equal plain values are equal keys.
    /// </summary>
    public class CborValue : IEquatable<CborValue>
    {
        internal object RawValue { get; }

        internal CborValue(object value) { RawValue = value; }

        public T Value<T>()
        {
            var target = typeof(T);
            try
            {
                if (target == typeof(string) && (RawValue is string || RawValue == null))
                    return (T)RawValue;
                if (target == typeof(bool) && RawValue is bool)
                    return (T)RawValue;
                if (target != typeof(bool) && target != typeof(string) && target.IsPrimitive
                    && (RawValue is long || RawValue is ulong || RawValue is float || RawValue is double))
                    return (T)Convert.ChangeType(RawValue, target);
            }
            catch (OverflowException e)
            {
                throw new CborException($"{RawValue} does not fit {target.Name}", e);
            }
            throw new CborException($"Expected {target.Name}, found {RawValue?.GetType().Name ?? GetType().Name}");
        }

        public static implicit operator CborValue(sbyte v) => new CborValue((long)v);
        public static implicit operator CborValue(byte v) => new CborValue((long)v);
        public static implicit operator CborValue(short v) => new CborValue((long)v);
        public static implicit operator CborValue(int v) => new CborValue((long)v);
        public static implicit operator CborValue(ulong v) => v <= long.MaxValue ? new CborValue((long)v) : new CborValue(v);
        public static implicit operator CborValue(float v) => new CborValue(v);
        public static implicit operator CborValue(double v) => new CborValue(v);
        public static implicit operator CborValue(bool v) => new CborValue(v);
        public static implicit operator CborValue(string v) => new CborValue(v);

        public bool Equals(CborValue other) =>
            other != null && GetType() == other.GetType() && (ReferenceEquals(this, other) || Equals(RawValue, other.RawValue) && RawValue != null);

        public override bool Equals(object obj) => Equals(obj as CborValue);

        public override int GetHashCode() => RawValue?.GetHashCode() ?? base.GetHashCode();

        public override string ToString() => RawValue?.ToString() ?? "null";
    }

    /// <summary>
    /// A CBOR map. Reading a key that is not there throws KeyNotFoundException.
    /// </summary>
    public class CborObject : CborValue, IEnumerable<KeyValuePair<CborValue, CborValue>>
    {
        readonly Dictionary<CborValue, CborValue> _pairs = new Dictionary<CborValue, CborValue>();

        public CborObject() : base(null) { }

        public int Count => _pairs.Count;

        public CborValue this[CborValue key]
        {
            get { return _pairs[key]; }
            set { _pairs[key] = value; }
        }

        public void Add(CborValue key, CborValue value) => _pairs.Add(key, value);

        public IEnumerator<KeyValuePair<CborValue, CborValue>> GetEnumerator() => _pairs.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// A CBOR array.
    /// </summary>
    public class CborArray : CborValue, IEnumerable<CborValue>
    {
        readonly List<CborValue> _items = new List<CborValue>();

        public CborArray() : base(null) { }

        public int Count => _items.Count;

        public void Add(CborValue value) => _items.Add(value);

        public IEnumerator<CborValue> GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
