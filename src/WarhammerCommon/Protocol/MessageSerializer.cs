/*
 * Turns registered message objects into bytes and back. The output is one tag byte chosen by the
 * exact runtime type, followed by each public instance field, written by WriteValue and read back
 * by ReadValue in the same order. Call Init first, because the static tables stay empty until it
 * registers three types, and every instance shares those tables. Field types may only be enums,
 * bool, int, long, string and byte[]. Any other field type, or an unregistered type or tag,
 * throws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using WarhammerCommon.Protocol.Responses;

namespace WarhammerCommon.Protocol
{
    public class MessageSerializer
    {
        /// <summary>
        /// Register keeps these two maps in step, and Dictionary.Add throws if a tag or a type is
        /// added twice.
        /// </summary>
        private static readonly Dictionary<byte, Type> _typesByTag = new Dictionary<byte, Type>();
        private static readonly Dictionary<Type, byte> _tagsByType = new Dictionary<Type, byte>();

        public static void Init()
        {
            // The lock and the count check make a second or concurrent Init call do nothing.
            lock (_typesByTag)
            {
                if (_typesByTag.Count > 0)
                {
                    return;
                }
                // The tag byte is the only thing that identifies a message, so both ends must give
                // each type the same number.
                Register(1, typeof(SuccessResponse));
                Register(2, typeof(ErrorResponse));
                Register(3, typeof(WarhammerCommon.Login.LoginResponse));
            }
        }

        private static void Register(byte tag, Type type)
        {
            _typesByTag.Add(tag, type);
            _tagsByType.Add(type, tag);
        }

        public byte[] Serialize(IMessage message)
        {
            byte tag;
            // The lookup uses the exact runtime type, so a subclass of a registered type is
            // rejected.
            if (!_tagsByType.TryGetValue(message.GetType(), out tag))
            {
                throw new ArgumentException("Unknown message type: " + message.GetType());
            }

            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream, Encoding.UTF8);
            writer.Write(tag);
            foreach (FieldInfo field in GetFields(message.GetType()))
            {
                WriteValue(writer, field.FieldType, field.GetValue(message));
            }
            writer.Flush();
            return stream.ToArray();
        }

        public IMessage Deserialize(byte[] bytes)
        {
            var reader = new BinaryReader(new MemoryStream(bytes), Encoding.UTF8);
            // An empty array throws EndOfStreamException here.
            byte tag = reader.ReadByte();
            Type type;
            if (!_typesByTag.TryGetValue(tag, out type))
            {
                throw new ArgumentException("Unknown message tag: " + tag);
            }

            // Needs a public parameterless constructor on the registered type.
            var message = (IMessage) Activator.CreateInstance(type);
            foreach (FieldInfo field in GetFields(type))
            {
                field.SetValue(message, ReadValue(reader, field.FieldType));
            }
            return message;
        }

        private static IEnumerable<FieldInfo> GetFields(Type type)
        {
            // Sorting by MetadataToken gives Serialize and Deserialize the same field sequence,
            // whatever order reflection returns the fields in.
            return type.GetFields(BindingFlags.Public | BindingFlags.Instance).OrderBy(f => f.MetadataToken);
        }

        private static void WriteValue(BinaryWriter writer, Type type, object value)
        {
            if (type.IsEnum)
            {
                // Enums always take 4 bytes, whatever their underlying type. Convert.ToInt32
                // throws OverflowException for a value outside the int range.
                writer.Write(Convert.ToInt32(value));
            }
            else if (type == typeof(bool))
            {
                writer.Write((bool) value);
            }
            else if (type == typeof(int))
            {
                writer.Write((int) value);
            }
            else if (type == typeof(long))
            {
                writer.Write((long) value);
            }
            else if (type == typeof(string) || type == typeof(byte[]))
            {
                // A presence flag comes first. For example, a null string writes only 00, while
                // "ab" writes 01 and then BinaryWriter's length-prefixed UTF-8 string, 02 61 62.
                writer.Write(value != null);
                if (value == null)
                {
                    return;
                }
                if (type == typeof(string))
                {
                    writer.Write((string) value);
                }
                else
                {
                    // A byte[] is stored as an Int32 length and then the raw bytes. For example, a
                    // 3-byte array takes 1 + 4 + 3 = 8 bytes.
                    writer.Write(((byte[]) value).Length);
                    writer.Write((byte[]) value);
                }
            }
            else
            {
                throw new NotSupportedException("Field type not supported: " + type);
            }
        }

        private static object ReadValue(BinaryReader reader, Type type)
        {
            if (type.IsEnum)
            {
                // Enum.ToObject accepts numbers that no enum member defines.
                return Enum.ToObject(type, reader.ReadInt32());
            }
            if (type == typeof(bool))
            {
                return reader.ReadBoolean();
            }
            if (type == typeof(int))
            {
                return reader.ReadInt32();
            }
            if (type == typeof(long))
            {
                return reader.ReadInt64();
            }
            if (type == typeof(string) || type == typeof(byte[]))
            {
                if (!reader.ReadBoolean())
                {
                    return null;
                }
                if (type == typeof(string))
                {
                    return reader.ReadString();
                }
                // ReadBytes returns fewer bytes than requested if the data ends early, and throws
                // on a negative length.
                return reader.ReadBytes(reader.ReadInt32());
            }
            throw new NotSupportedException("Field type not supported: " + type);
        }
    }
}
