// Stand-in for Photon's ExitGames.Client.Photon types (Hashtable, PhotonPeer.RegisterType, Protocol, StreamBuffer):
// a binary codec of its own (not Photon's wire format) that round-trips the primitive types, arrays, dictionaries,
// Hashtables and the custom types registered with PhotonPeer.RegisterType (through their registered methods).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace ExitGames.Client.Photon
{
    public enum ConnectionProtocol { Udp, Tcp }
    public enum DebugLevel { OFF, ERROR, WARNING, INFO, ALL }
    public delegate byte[] SerializeMethod(object customObject);
    public delegate object DeserializeMethod(byte[] serializedCustomObject);

    public class Hashtable : Dictionary<object, object>
    {
        public new object this[object key]
        {
            get => TryGetValue(key, out var v) ? v : null;
            set => base[key] = value;
        }

        // Property updates as Photon applies them: a null value removes the key. The source may be this table itself.
        internal void Merge(Hashtable props)
        {
            foreach (var kv in new List<KeyValuePair<object, object>>(props))
            {
                if (kv.Value == null) Remove(kv.Key);
                else base[kv.Key] = kv.Value;
            }
        }

        internal bool Matches(Hashtable expected)
        {
            if (expected == null) return true;
            foreach (var kv in expected)
            {
                if (!Equals(this[kv.Key], kv.Value)) return false;
            }
            return true;
        }
    }

    public class StreamBuffer : MemoryStream { }

    public class PhotonPeer
    {
        internal static readonly Dictionary<Type, (byte Code, SerializeMethod Write, DeserializeMethod Read)> Custom = new();
        internal static readonly Dictionary<byte, Type> ByCode = new();

        static PhotonPeer()
        {
            // Unity's vector types travel as custom types, as with PUN.
            RegisterType(typeof(Vector2), (byte)'W', o => Floats(((Vector2)o).x, ((Vector2)o).y), b => new Vector2(F(b, 0), F(b, 1)));
            RegisterType(typeof(Vector3), (byte)'V', o => Floats(((Vector3)o).x, ((Vector3)o).y, ((Vector3)o).z), b => new Vector3(F(b, 0), F(b, 1), F(b, 2)));
            RegisterType(typeof(Quaternion), (byte)'Q', o => { var q = (Quaternion)o; return Floats(q.x, q.y, q.z, q.w); }, b => new Quaternion(F(b, 0), F(b, 1), F(b, 2), F(b, 3)));
        }

        /// <summary>
        /// This stub has only the byte-array form of RegisterType; Photon's PhotonPeer also has an
        /// overload that takes StreamBuffer-based serialize and deserialize methods.
        /// </summary>
        public static bool RegisterType(Type customType, byte code, SerializeMethod serializeMethod, DeserializeMethod constructor)
        {
            if (Custom.ContainsKey(customType) || ByCode.ContainsKey(code)) return false;
            Custom[customType] = (code, serializeMethod, constructor);
            ByCode[code] = customType;
            return true;
        }

        static byte[] Floats(params float[] values)
        {
            var data = new byte[values.Length * 4];
            int i = 0;
            foreach (var v in values) Protocol.Serialize(v, data, ref i);
            return data;
        }

        static float F(byte[] data, int n)
        {
            int i = n * 4;
            Protocol.Deserialize(out float v, data, ref i);
            return v;
        }
    }

    public static class Protocol
    {
        public static void Serialize(int value, byte[] target, ref int targetOffset)
        {
            target[targetOffset++] = (byte)(value >> 24);
            target[targetOffset++] = (byte)(value >> 16);
            target[targetOffset++] = (byte)(value >> 8);
            target[targetOffset++] = (byte)value;
        }

        public static void Serialize(float value, byte[] target, ref int targetOffset) => Serialize(BitConverter.SingleToInt32Bits(value), target, ref targetOffset);

        public static void Deserialize(out int value, byte[] source, ref int offset)
        {
            value = source[offset] << 24 | source[offset + 1] << 16 | source[offset + 2] << 8 | source[offset + 3];
            offset += 4;
        }

        public static void Deserialize(out float value, byte[] source, ref int offset)
        {
            Deserialize(out int bits, source, ref offset);
            value = BitConverter.Int32BitsToSingle(bits);
        }

        public static byte[] Serialize(object obj)
        {
            var ms = new MemoryStream();
            Write(new BinaryWriter(ms), obj);
            return ms.ToArray();
        }

        public static object Deserialize(byte[] serializedData) => Read(new BinaryReader(new MemoryStream(serializedData)));

        // Type codes: 0 null/object, 1-8 the simple types, then arrays, generic dictionaries, Hashtables, custom types.
        static readonly Type[] Simple = { typeof(object), typeof(bool), typeof(byte), typeof(short), typeof(int), typeof(long), typeof(float), typeof(double), typeof(string) };
        const byte ArrayCode = 20, DictionaryCode = 21, HashtableCode = 22, CustomCode = 23;

        static void WriteType(BinaryWriter w, Type t)
        {
            int simple = Array.IndexOf(Simple, t);
            if (simple >= 0) w.Write((byte)simple);
            else if (t == typeof(Hashtable)) w.Write(HashtableCode);
            else if (t.IsArray)
            {
                w.Write(ArrayCode);
                WriteType(w, t.GetElementType());
            }
            else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Dictionary<,>))
            {
                w.Write(DictionaryCode);
                WriteType(w, t.GetGenericArguments()[0]);
                WriteType(w, t.GetGenericArguments()[1]);
            }
            else if (PhotonPeer.Custom.TryGetValue(t, out var custom))
            {
                w.Write(CustomCode);
                w.Write(custom.Code);
            }
            else throw new NotSupportedException("Photon cannot serialize type " + t);
        }

        static Type ReadType(BinaryReader r)
        {
            byte code = r.ReadByte();
            switch (code)
            {
                case ArrayCode: return ReadType(r).MakeArrayType();
                case DictionaryCode: return typeof(Dictionary<,>).MakeGenericType(ReadType(r), ReadType(r));
                case HashtableCode: return typeof(Hashtable);
                case CustomCode: return PhotonPeer.ByCode[r.ReadByte()];
                default: return Simple[code];
            }
        }

        static void Write(BinaryWriter w, object value)
        {
            if (value == null)
            {
                w.Write((byte)0);
                return;
            }
            var t = value.GetType();
            WriteType(w, t);
            switch (value)
            {
                case bool b: w.Write(b); break;
                case byte b: w.Write(b); break;
                case short s: w.Write(s); break;
                case int i: w.Write(i); break;
                case long l: w.Write(l); break;
                case float f: w.Write(f); break;
                case double d: w.Write(d); break;
                case string s: w.Write(s); break;
                case byte[] bytes:
                    w.Write(bytes.Length);
                    w.Write(bytes);
                    break;
                case Array array:
                    w.Write(array.Length);
                    foreach (var e in array) Write(w, e);
                    break;
                case IDictionary dictionary:
                    w.Write(dictionary.Count);
                    foreach (DictionaryEntry e in dictionary)
                    {
                        Write(w, e.Key);
                        Write(w, e.Value);
                    }
                    break;
                default:
                    var data = PhotonPeer.Custom[t].Write(value);
                    w.Write(data.Length);
                    w.Write(data);
                    break;
            }
        }

        static object Read(BinaryReader r)
        {
            var t = ReadType(r);
            if (t == typeof(object)) return null;
            if (t == typeof(bool)) return r.ReadBoolean();
            if (t == typeof(byte)) return r.ReadByte();
            if (t == typeof(short)) return r.ReadInt16();
            if (t == typeof(int)) return r.ReadInt32();
            if (t == typeof(long)) return r.ReadInt64();
            if (t == typeof(float)) return r.ReadSingle();
            if (t == typeof(double)) return r.ReadDouble();
            if (t == typeof(string)) return r.ReadString();
            if (t == typeof(byte[])) return r.ReadBytes(r.ReadInt32());
            if (t.IsArray)
            {
                var array = Array.CreateInstance(t.GetElementType(), r.ReadInt32());
                for (int i = 0; i < array.Length; i++) array.SetValue(Read(r), i);
                return array;
            }
            if (typeof(IDictionary).IsAssignableFrom(t))
            {
                var dictionary = (IDictionary)Activator.CreateInstance(t);
                int n = r.ReadInt32();
                for (int i = 0; i < n; i++)
                {
                    var key = Read(r);
                    dictionary[key] = Read(r);
                }
                return dictionary;
            }
            return PhotonPeer.Custom[t].Read(r.ReadBytes(r.ReadInt32()));
        }
    }
}
