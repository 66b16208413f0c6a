// Stand-in for Microsoft SQL Server (see TdsServer.cs): the TDS tokens it answers with and the
// parameter values it reads.
using System.Buffers.Binary;
using System.Numerics;
using System.Text;

namespace SqlServerStandIn
{
    /// <summary>
    /// The tokens of one answer, written little-endian as TDS has them.
    /// </summary>
    internal class Response
    {
        public const byte NVarChar = 0xE7;
        public const byte Bit = 0x68;
        private readonly MemoryStream prvStream = new MemoryStream();
        private readonly BinaryWriter prvWriter;

        public Response()
        {
            prvWriter = new BinaryWriter(prvStream);
        }

        public byte[] ToArray() => prvStream.ToArray();

        public void Byte(byte value) => prvWriter.Write(value);
        public void Bytes(byte[] value) => prvWriter.Write(value);
        public void UShortBigEndian(ushort value) => prvWriter.Write(BinaryPrimitives.ReverseEndianness(value));

        public static byte[] BVarChar(string text) => [(byte)text.Length, .. Encoding.Unicode.GetBytes(text)];

        private void Token(byte token, Action<BinaryWriter> body)
        {
            var data = new MemoryStream();
            body(new BinaryWriter(data));
            prvWriter.Write(token);
            prvWriter.Write((ushort)data.Length);
            prvWriter.Write(data.ToArray());
        }

        public void Error(int number, byte state, byte severity, string message)
        {
            Token(0xAA, n =>
            {
                n.Write(number);
                n.Write(state);
                n.Write(severity);
                n.Write((ushort)message.Length);
                n.Write(Encoding.Unicode.GetBytes(message));
                n.Write(BVarChar("SQLSTANDIN"));
                // The server name and procedure here are fixed and the line number is always 1,
                // while SQL Server sends its own name, the procedure and the line the error came
                // from.
                n.Write(BVarChar(""));
                n.Write(1);
            });
        }

        public void EnvChange(byte type, byte[] newValue, byte[] oldValue)
        {
            Token(0xE3, n =>
            {
                n.Write(type);
                n.Write(newValue);
                n.Write(oldValue);
            });
        }

        public void LoginAck()
        {
            Token(0xAD, n =>
            {
                n.Write((byte)1);
                // These version bytes are fixed whatever the login asked for, while SQL Server
                // answers with the TDS version it agreed on with the client and its own build.
                n.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
                n.Write(BVarChar("Microsoft SQL Server"));
                n.Write(new byte[] { 15, 0, 0x07, 0xD0 });
            });
        }

        public void Done(byte token, ushort status, long count)
        {
            prvWriter.Write(token);
            prvWriter.Write(status);
            prvWriter.Write((ushort)0);
            prvWriter.Write(count);
        }

        public void ReturnStatus(int value)
        {
            prvWriter.Write((byte)0x79);
            prvWriter.Write(value);
        }

        /// <summary>
        /// A result set of nvarchar and bit columns, then its DONE (DONEINPROC inside an RPC).
        /// </summary>
        public void Rows((string Name, byte Type)[] columns, List<object[]> rows, bool rpc)
        {
            prvWriter.Write((byte)0x81);
            prvWriter.Write((ushort)columns.Length);
            foreach (var (name, type) in columns)
            {
                prvWriter.Write(0);
                prvWriter.Write((ushort)0x0001);
                prvWriter.Write(type);
                if (type == NVarChar)
                {
                    prvWriter.Write((ushort)512);
                    prvWriter.Write(new byte[] { 0x09, 0x04, 0xD0, 0x00, 0x34 });
                }
                else
                {
                    prvWriter.Write((byte)1);
                }
                prvWriter.Write(BVarChar(name));
            }
            foreach (var row in rows)
            {
                prvWriter.Write((byte)0xD1);
                for (int i = 0; i < columns.Length; i++)
                {
                    if (columns[i].Type == NVarChar)
                    {
                        var text = Encoding.Unicode.GetBytes((string)row[i]);
                        prvWriter.Write((ushort)text.Length);
                        prvWriter.Write(text);
                    }
                    else
                    {
                        prvWriter.Write((byte)1);
                        prvWriter.Write((bool)row[i] ? (byte)1 : (byte)0);
                    }
                }
            }
            Done(rpc ? (byte)0xFF : (byte)0xFD, (ushort)(rpc ? 0x0011 : 0x0010), rows.Count);
        }
    }

    /// <summary>
    /// Reads one RPC parameter value (its TYPE_INFO, then the value) as a value SQLite stores:
    /// integers as long, floating point as double, money and decimal as decimal, dates and times as
    /// ISO text, strings as string, binary as byte[], NULL as null.
    /// </summary>
    internal static class TdsValue
    {
        private static readonly DateTime Day1900 = new DateTime(1900, 1, 1);

        public static object Read(BinaryReader reader)
        {
            byte type = reader.ReadByte();
            switch (type)
            {
                case 0x1F: return null;
                case 0x30: case 0x32: return (long)reader.ReadByte();
                case 0x34: return (long)reader.ReadInt16();
                case 0x38: return (long)reader.ReadInt32();
                case 0x7F: return reader.ReadInt64();
                case 0x3B: return (double)reader.ReadSingle();
                case 0x3E: return reader.ReadDouble();
                case 0x7A: return reader.ReadInt32() / 10000m;
                case 0x3C: return Money(reader);
                case 0x3A: return SmallDateTime(reader);
                case 0x3D: return DateTime(reader);
                case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F: case 0x24:
                    {
                        reader.ReadByte();
                        int length = reader.ReadByte();
                        if (length == 0) return null;
                        return type switch
                        {
                            0x26 => length switch { 1 => (long)reader.ReadByte(), 2 => (long)reader.ReadInt16(), 4 => (long)reader.ReadInt32(), _ => reader.ReadInt64() },
                            0x68 => (long)reader.ReadByte(),
                            0x6D => length == 4 ? (double)reader.ReadSingle() : reader.ReadDouble(),
                            0x6E => length == 4 ? reader.ReadInt32() / 10000m : Money(reader),
                            0x6F => length == 4 ? SmallDateTime(reader) : DateTime(reader),
                            _ => new Guid(reader.ReadBytes(16)).ToString()
                        };
                    }
                case 0x6A: case 0x6C:
                    {
                        reader.ReadByte();
                        reader.ReadByte();
                        byte scale = reader.ReadByte();
                        int length = reader.ReadByte();
                        if (length == 0) return null;
                        bool positive = reader.ReadByte() == 1;
                        var magnitude = new BigInteger(reader.ReadBytes(length - 1), isUnsigned: true);
                        decimal value = (decimal)magnitude / (decimal)BigInteger.Pow(10, scale);
                        return positive ? value : -value;
                    }
                case 0x28:
                    {
                        if (reader.ReadByte() == 0) return null;
                        return new DateTime(1, 1, 1).AddDays(Integer(reader, 3)).ToString("yyyy-MM-dd");
                    }
                case 0x29: case 0x2A: case 0x2B:
                    {
                        byte scale = reader.ReadByte();
                        if (reader.ReadByte() == 0) return null;
                        var time = TimeSpan.FromTicks(Integer(reader, scale <= 2 ? 3 : scale <= 4 ? 4 : 5) * (long)Math.Pow(10, 7 - scale));
                        if (type == 0x29) return time.ToString(@"hh\:mm\:ss\.fffffff");
                        var date = new DateTime(1, 1, 1).AddDays(Integer(reader, 3)) + time;
                        if (type == 0x2A) return date.ToString("yyyy-MM-dd HH:mm:ss.fffffff");
                        var offset = TimeSpan.FromMinutes(reader.ReadInt16());
                        return new DateTimeOffset(date + offset, offset).ToString("yyyy-MM-dd HH:mm:ss.fffffff zzz");
                    }
                case 0xA7: case 0xAF: case 0xE7: case 0xEF: case 0xA5: case 0xAD:
                    {
                        int max = reader.ReadUInt16();
                        // The five collation bytes are skipped, and Decode reads char and text
                        // data as Latin-1, while SQL Server decodes it by the code page of that
                        // collation.
                        if (type is 0xA7 or 0xAF or 0xE7 or 0xEF) reader.ReadBytes(5);
                        if (max == 0xFFFF) return Decode(type, Plp(reader));
                        int length = reader.ReadUInt16();
                        return Decode(type, length == 0xFFFF ? null : reader.ReadBytes(length));
                    }
                case 0x23: case 0x63: case 0x22:
                    {
                        reader.ReadInt32();
                        if (type != 0x22) reader.ReadBytes(5);
                        int length = reader.ReadInt32();
                        return Decode(type, length < 0 ? null : reader.ReadBytes(length));
                    }
                default:
                    // Any parameter type not listed above, such as xml or sql_variant, throws
                    // here, while SQL Server accepts them.
                    throw new NotSupportedException($"TDS type 0x{type:X2} is not supported by the stand-in");
            }
        }

        private static object Decode(byte type, byte[] data)
        {
            if (data == null) return null;
            return type switch
            {
                0xE7 or 0xEF or 0x63 => Encoding.Unicode.GetString(data),
                0xA7 or 0xAF or 0x23 => Encoding.Latin1.GetString(data),
                _ => data
            };
        }

        private static byte[] Plp(BinaryReader reader)
        {
            if (reader.ReadUInt64() == ulong.MaxValue) return null;
            var data = new MemoryStream();
            for (int chunk = reader.ReadInt32(); chunk != 0; chunk = reader.ReadInt32())
                data.Write(reader.ReadBytes(chunk));
            return data.ToArray();
        }

        private static long Integer(BinaryReader reader, int length)
        {
            var bytes = new byte[8];
            reader.ReadBytes(length).CopyTo(bytes, 0);
            return BinaryPrimitives.ReadInt64LittleEndian(bytes);
        }

        private static decimal Money(BinaryReader reader)
        {
            long high = reader.ReadInt32();
            long low = reader.ReadUInt32();
            return ((high << 32) | low) / 10000m;
        }

        private static string SmallDateTime(BinaryReader reader)
        {
            return Day1900.AddDays(reader.ReadUInt16()).AddMinutes(reader.ReadUInt16()).ToString("yyyy-MM-dd HH:mm:ss");
        }

        private static string DateTime(BinaryReader reader)
        {
            return Day1900.AddDays(reader.ReadInt32()).AddMilliseconds(reader.ReadUInt32() * 10 / 3.0).ToString("yyyy-MM-dd HH:mm:ss.fff");
        }
    }
}
