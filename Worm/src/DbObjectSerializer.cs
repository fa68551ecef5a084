/*
 * Stores entities as compact binary records and reads them back. Writing asks the object's adapter
 * for its field list and emits each non-null field as a type tag byte, the field's database name,
 * and then the value. A zero byte ends each record. Reading goes the other way: it reads tagged
 * fields until it meets the zero byte and assigns each value to the field found by that name, so
 * field order does not matter. Several records can be written back to back on one stream and then
 * read lazily until the stream ends.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

// ReSharper disable CheckNamespace

namespace Worm
{
    public static class DbObjectSerializer
    {
        /// <summary>
        /// Strings are written without a byte-order mark, and invalid UTF-8 makes decoding throw
        /// instead of being silently replaced.
        /// </summary>
        private static readonly UTF8Encoding __encoding = new UTF8Encoding(false, true);

        /// <summary>
        /// Produces exactly one record, ending with its terminator byte.
        /// </summary>
        public static byte[] Serialize(IDbObject dbObject)
        {
            using (var ms = new MemoryStream())
            {
                Serialize(dbObject, ms);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Reads one record into an existing object; any bytes after the first terminator are
        /// ignored.
        /// </summary>
        public static void Deserialize(byte[] input, IDbObject dbObject)
        {
            using (var ms = new MemoryStream(input))
            {
                Deserialize(ms, dbObject);
            }
        }

        /// <summary>
        /// The BinaryWriter is left undisposed on purpose, because disposing it would also close
        /// the caller's stream.
        /// </summary>
        public static void Serialize(IDbObject dbObject, Stream output)
        {
            WriteFields(dbObject, new BinaryWriter(output, __encoding));
        }

        public static void Deserialize(Stream input, IDbObject dbObject)
        {
            ReadFields(new BinaryReader(input, __encoding), dbObject);
        }

        /// <summary>
        /// Records are simply concatenated with no count in front, so the reader can only find the
        /// end by running out of stream.
        /// </summary>
        public static void Serialize<T>(IEnumerable<T> dbObjects, Stream output) where T : IDbObject
        {
            var bo = new BinaryWriter(output, __encoding);
            foreach (var dbo in dbObjects)
            {
                WriteFields(dbo, bo);
            }
        }

        /// <summary>
        /// The sequence is lazy, so the stream is read only as the caller enumerates it. It ends at
        /// the first EndOfStreamException, even one partway through a record, and that partly
        /// filled object is not yielded.
        /// </summary>
        public static IEnumerable<T> Deserialize<T>(Stream input) where T : IDbObject, new()
        {
            var reader = new BinaryReader(input, __encoding);
            while (true)
            {
                var dbo = new T();
                try
                {
                    ReadFields(reader, dbo);
                }
                catch (EndOfStreamException)
                {
                    yield break;
                }
                yield return dbo;
            }
        }

        private static void ReadFields(BinaryReader reader, IDbObject dbObject)
        {
            var adapter = dbObject.GetAdapter();
            // ReadField returns false only on the terminator byte, so this loop reads exactly one
            // record.
            while (ReadField(reader, adapter, dbObject))
            {
            }
        }

        private static void WriteFields(IDbObject dbObject, BinaryWriter writer)
        {
            foreach (var field in dbObject.GetAdapter().Fields)
            {
                WriteField(writer, field, dbObject);
            }

            // A zero byte equals DataType.Eof, which ReadField treats as the end of the record.
            writer.Write((byte) 0);
        }

        /// <summary>
        /// Reads one tag, then a length-prefixed name, then a value whose size depends on the tag.
        /// It returns true if a field was read and false if the tag was the terminator.
        /// </summary>
        private static bool ReadField(BinaryReader reader, TableAdapter adapter, IDbObject dbObject)
        {
            var type = (DataType) reader.ReadByte();
            if (type == 0)
                return false;
            var dbName = reader.ReadString();
            var field = adapter.GetFieldDefByDbName(dbName);
            object value;
            switch (type)
            {
                case DataType.String:
                    value = reader.ReadString();
                    break;
                case DataType.Boolean:
                    value = reader.ReadBoolean();
                    break;
                case DataType.Int16:
                    value = reader.ReadInt16();
                    break;
                case DataType.Int32:
                    value = reader.ReadInt32();
                    // A nullable enum field takes the enum value, which reflection does not make
                    // from an Int32.
                    if (field != null && (Nullable.GetUnderlyingType(field.Type)?.IsEnum ?? false))
                        value = Enum.ToObject(Nullable.GetUnderlyingType(field.Type), value);
                    break;
                case DataType.Int64:
                    value = reader.ReadInt64();
                    break;
                case DataType.Single:
                    value = reader.ReadSingle();
                    break;
                case DataType.Double:
                    value = reader.ReadDouble();
                    break;
                case DataType.Decimal:
                    value = reader.ReadDecimal();
                    break;
                case DataType.DateTime:
                    // ToBinary and FromBinary keep the DateTime's Kind along with its ticks.
                    value = DateTime.FromBinary(reader.ReadInt64());
                    break;
                case DataType.Guid:
                    // This matches the 16 bytes that Guid.ToByteArray writes.
                    value = new Guid(reader.ReadBytes(16));
                    break;
                case DataType.Byte:
                    value = reader.ReadByte();
                    break;
                case DataType.Bytes:
                    // Byte arrays carry an Int32 length prefix because their size is not fixed.
                    var length = reader.ReadInt32();
                    value = reader.ReadBytes(length);
                    break;
                case DataType.TimeSpan:
                    value = TimeSpan.FromTicks(reader.ReadInt64());
                    break;
                default:
                    // Any tag other than the ones written by WriteField lands here, for example
                    // when a stream is corrupt or misaligned.
                    throw new ArgumentOutOfRangeException();
            }

            // The value is always read, even when no field matches the name, so the stream stays
            // aligned for the next field. When the lookup gives null, the value is dropped.
            field?.SetValue(dbObject, value);
            return true;
        }

        /// <summary>
        /// A null value writes nothing at all, so after reading, that field keeps whatever value a
        /// fresh object holds. For example, an Int32 field "Age" = 42 is written as 04, 03 'A' 'g'
        /// 'e', 2A 00 00 00.
        /// </summary>
        private static void WriteField(BinaryWriter writer, FieldDef field, IDbObject dbObject)
        {
            var value = field.GetValue(dbObject);
            if (value == null)
                return;
            var type = GetDataType(field.Type);
            writer.Write((byte) type);
            writer.Write(field.DbName);
            switch (type)
            {
                case DataType.String:
                    writer.Write((string) value);
                    break;
                case DataType.Boolean:
                    writer.Write((bool) value);
                    break;
                case DataType.Int16:
                    writer.Write((short) value);
                    break;
                case DataType.Int32:
                    writer.Write((int) value);
                    break;
                case DataType.Int64:
                    writer.Write((long) value);
                    break;
                case DataType.Single:
                    writer.Write((float) value);
                    break;
                case DataType.Double:
                    writer.Write((double) value);
                    break;
                case DataType.Decimal:
                    writer.Write((decimal) value);
                    break;
                case DataType.DateTime:
                    writer.Write(((DateTime) value).ToBinary());
                    break;
                case DataType.Guid:
                    writer.Write(((Guid) value).ToByteArray());
                    break;
                case DataType.Byte:
                    writer.Write((byte) value);
                    break;
                case DataType.Bytes:
                    var bytearray = (byte[]) value;
                    writer.Write(bytearray.Length);
                    writer.Write(bytearray);
                    break;
                case DataType.TimeSpan:
                    writer.Write(((TimeSpan) value).Ticks);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Maps a CLR type to its wire tag. Enums are stored as Int32, and a nullable type shares
        /// the tag of its underlying type because only non-null values are ever written. Any
        /// unmatched type maps to Eof, and WriteField's switch throws on that tag.
        /// </summary>
        private static DataType GetDataType(Type type)
        {
            if (type.IsEnum || (Nullable.GetUnderlyingType(type)?.IsEnum ?? false))
                return DataType.Int32;
            if (type == typeof(string))
                return DataType.String;
            if (type == typeof(bool) || type == typeof(bool?))
                return DataType.Boolean;
            if (type == typeof(short) || type == typeof(short?))
                return DataType.Int16;
            if (type == typeof(int) || type == typeof(int?))
                return DataType.Int32;
            if (type == typeof(long) || type == typeof(long?))
                return DataType.Int64;
            if (type == typeof(float) || type == typeof(float?))
                return DataType.Single;
            if (type == typeof(double) || type == typeof(double?))
                return DataType.Double;
            if (type == typeof(decimal) || type == typeof(decimal?))
                return DataType.Decimal;
            if (type == typeof(DateTime) || type == typeof(DateTime?))
                return DataType.DateTime;
            if (type == typeof(Guid) || type == typeof(Guid?))
                return DataType.Guid;
            if (type == typeof(byte) || type == typeof(byte?))
                return DataType.Byte;
            if (type == typeof(byte[]))
                return DataType.Bytes;
            if (type == typeof(TimeSpan) || type == typeof(TimeSpan?))
                return DataType.TimeSpan;
            return DataType.Eof;
        }

        /// <summary>
        /// These byte values are what is stored on the wire, so renumbering them would make
        /// existing data unreadable.
        /// </summary>
        private enum DataType : byte
        {
            Eof = 0,
            String = 1,
            Boolean = 2,
            Int16 = 3,
            Int32 = 4,
            Int64 = 5,
            Double = 6,
            Decimal = 7,
            DateTime = 8,
            Guid = 9,
            Byte = 10,
            Bytes = 11,
            Single = 12,
            TimeSpan = 13
        }
    }
}
