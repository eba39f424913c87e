// Stands in for the protobuf-net-data row serializer (ProtoBuf.Data.DataSerializer), which no
// registry serves: every result set of a data reader is written on protobuf-net as length-prefixed
// messages (a header with the column names and types, then one message per row, then an end
// marker), and Deserialize reads them back into DataTables. Compiled into the 006 assembly.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using ProtoBuf;

namespace ProtoBuf.Data
{
    [ProtoContract]
    internal class ProtoColumn
    {
        [ProtoMember(1)] public string Name;
        [ProtoMember(2)] public string Type;
    }

    [ProtoContract]
    internal class ProtoValue
    {
        [ProtoMember(1)] public string Text;
        [ProtoMember(2)] public long Integer;
        [ProtoMember(3)] public double Real;
        [ProtoMember(4)] public byte[] Bytes;
        [ProtoMember(5)] public bool IsNull;
    }

    [ProtoContract]
    internal class ProtoRecord
    {
        [ProtoMember(1)] public List<ProtoColumn> Columns = new List<ProtoColumn>();
        [ProtoMember(2)] public List<ProtoValue> Values = new List<ProtoValue>();
        [ProtoMember(3)] public bool EndOfTable;
    }

    public static class DataSerializer
    {
        const int Field = 1;

        public static void Serialize(Stream stream, IDataReader reader)
        {
            do
            {
                var header = new ProtoRecord();
                for (int i = 0; i < reader.FieldCount; i++) header.Columns.Add(new ProtoColumn { Name = reader.GetName(i), Type = reader.GetFieldType(i).FullName });
                Write(stream, header);
                var types = header.Columns.Select(c => Type.GetType(c.Type)).ToArray();
                while (reader.Read())
                {
                    var row = new ProtoRecord();
                    for (int i = 0; i < types.Length; i++) row.Values.Add(Encode(reader.IsDBNull(i) ? null : reader.GetValue(i), types[i]));
                    Write(stream, row);
                }
                Write(stream, new ProtoRecord { EndOfTable = true });
            } while (reader.NextResult());
        }

        public static void Serialize(Stream stream, DataTable table)
        {
            using (var reader = table.CreateDataReader()) Serialize(stream, reader);
        }

        /// <summary>Reads every table written by Serialize until the stream ends.</summary>
        public static List<DataTable> Deserialize(Stream stream)
        {
            // Returns a list of DataTables, whereas the library's Deserialize returns an
            // IDataReader over the stream and leaves building tables to its DeserializeDataTable.
            var tables = new List<DataTable>();
            DataTable table = null;
            ProtoRecord record;
            while ((record = Serializer.DeserializeWithLengthPrefix<ProtoRecord>(stream, PrefixStyle.Base128, Field)) != null)
            {
                if (table == null)
                {
                    table = new DataTable();
                    foreach (var c in record.Columns) table.Columns.Add(c.Name, Type.GetType(c.Type));
                }
                else if (record.EndOfTable) { tables.Add(table); table = null; }
                else table.Rows.Add(record.Values.Select((v, i) => Decode(v, table.Columns[i].DataType)).ToArray());
            }
            return tables;
        }

        static void Write(Stream stream, ProtoRecord record)
        {
            Serializer.SerializeWithLengthPrefix(stream, record, PrefixStyle.Base128, Field);
        }

        static ProtoValue Encode(object value, Type type)
        {
            if (value == null) return new ProtoValue { IsNull = true };
            if (value is byte[]) return new ProtoValue { Bytes = (byte[])value };
            if (value is Guid) return new ProtoValue { Bytes = ((Guid)value).ToByteArray() };
            if (value is DateTime) return new ProtoValue { Integer = ((DateTime)value).ToBinary() };
            if (value is TimeSpan) return new ProtoValue { Integer = ((TimeSpan)value).Ticks };
            if (value is bool) return new ProtoValue { Integer = (bool)value ? 1 : 0 };
            if (value is double || value is float) return new ProtoValue { Real = Convert.ToDouble(value) };
            if (value is string || value is decimal || value is DateTimeOffset || !(value is IConvertible)) return new ProtoValue { Text = Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture) };
            return new ProtoValue { Integer = Convert.ToInt64(value) };
        }

        static object Decode(ProtoValue v, Type type)
        {
            if (v.IsNull) return DBNull.Value;
            if (type == typeof(byte[])) return v.Bytes ?? new byte[0];
            if (type == typeof(Guid)) return new Guid(v.Bytes);
            if (type == typeof(DateTime)) return DateTime.FromBinary(v.Integer);
            if (type == typeof(TimeSpan)) return new TimeSpan(v.Integer);
            if (type == typeof(bool)) return v.Integer != 0;
            if (type == typeof(double) || type == typeof(float)) return Convert.ChangeType(v.Real, type);
            if (type == typeof(DateTimeOffset)) return DateTimeOffset.Parse(v.Text, System.Globalization.CultureInfo.InvariantCulture);
            if (v.Text != null) return Convert.ChangeType(v.Text ?? string.Empty, type, System.Globalization.CultureInfo.InvariantCulture);
            return Convert.ChangeType(v.Integer, type);
        }
    }
}
