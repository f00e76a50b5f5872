/*
 * Defines the wire vocabulary (version, result codes, flag bits, command numbers and presence
 * values) and the encoding shared by every packet. Head.Fields lists the header fields in order,
 * and subclasses override it to append their own. Serialize and Deserialize run that same list
 * through a PacketCodec in write or read mode, so one method defines both directions. PacketCodec
 * moves a cursor through a caller's buffer, using BitConverter byte order, 16-bit length prefixes
 * for byte arrays and ASCII for strings.
 */
using System;
using System.Text;

namespace Solredex.CC.Protocols
{
    public enum Version : ushort { V_0001 = 1 }

    /// <summary>
    /// Implicit values run 0 to 3, sent as one byte.
    /// </summary>
    public enum MessageCode : byte { OK, Errer, LoginErrer, NotLogin }

    [Flags]
    public enum Flags : byte { SYN = 1, ACK = 2, DataDownload = 4, DataUpload = 8, DataDelete = 16 }

    public enum Commands : ushort
    {
        /// <summary>
        /// Numbering starts at 1 and counts up, so MessageRequest is 14; this ushort value is what
        /// goes on the wire.
        /// </summary>
        LoginTokenRequest = 1, LoginTokenReply, LoginRequest, LoginReply, LoginRecordRequest,
        GroupDataRequest, GroupDataReply, FriendDataRequest, FriendDataReply, KeepAlive,
        LogoutRequest, ActiveStateRequest, ActiveStateReply, MessageRequest
    }

    /// <summary>
    /// 用户在线状态
    /// </summary>
    public static class ActiveStates
    {
        public const byte OffLine = 0;
        public const byte OnLine = 1;
        public const byte Leave = 2;
        public const byte Busy = 3;
        public const byte Hidden = 4;
    }

    /// <summary>
    /// 所有数据包共用的包头：版本，命令，序列号，保留字段
    /// </summary>
    public class Head
    {
        public Version Version = Version.V_0001;
        public Commands Command;
        public uint Sequence;
        public ushort Reserved;

        /// <summary>
        /// Lets a receiver create an empty packet and then fill it with Deserialize.
        /// </summary>
        public Head() { }

        protected Head(Commands command, Version version, uint sequence, ushort reserved)
        {
            Command = command;
            Version = version;
            Sequence = sequence;
            Reserved = reserved;
        }

        //写入缓冲区，返回写入的长度
        public int Serialize(byte[] buffer, int offset)
        {
            // The caller sizes the buffer; writing past its end throws from the underlying copy.
            PacketCodec l_codec = new PacketCodec(buffer, offset, true);
            Fields(l_codec);
            // Example: a bare Head writes 2 + 2 + 4 + 2 = 10 bytes, so Serialize(buf, 0) returns
            // 10.
            return l_codec.Offset - offset;
        }

        public void Deserialize(byte[] buffer, int offset)
        {
            // Fields are assigned in place on this instance; nothing checks that the Command read
            // matches the subclass.
            Fields(new PacketCodec(buffer, offset, false));
        }

        //按顺序读写各个字段，子类先调用基类再读写自己的字段
        protected virtual void Fields(PacketCodec codec)
        {
            // Read and write order must match the sender's exactly, since the format has no field
            // names or tags.
            codec.Field(ref Version);
            codec.Field(ref Command);
            codec.Field(ref Sequence);
            codec.Field(ref Reserved);
        }
    }

    /// <summary>
    /// 按字段读写数据包，字节数组带长度前缀，空数组读回为null
    /// </summary>
    public class PacketCodec
    {
        private readonly byte[] m_buffer;
        private readonly bool m_isWrite;
        /// <summary>
        /// Public cursor; after the calls it points just past the last field, which Serialize uses
        /// to compute the length.
        /// </summary>
        public int Offset;

        public PacketCodec(byte[] buffer, int offset, bool isWrite)
        {
            m_buffer = buffer;
            Offset = offset;
            m_isWrite = isWrite;
        }

        public void Field(ref byte value)
        {
            if (m_isWrite) m_buffer[Offset] = value; else value = m_buffer[Offset];
            Offset += 1;
        }

        public void Field(ref ushort value)
        {
            // BitConverter follows the machine's byte order, so both ends must share the same
            // endianness.
            if (m_isWrite) BitConverter.GetBytes(value).CopyTo(m_buffer, Offset); else value = BitConverter.ToUInt16(m_buffer, Offset);
            Offset += 2;
        }

        public void Field(ref uint value)
        {
            if (m_isWrite) BitConverter.GetBytes(value).CopyTo(m_buffer, Offset); else value = BitConverter.ToUInt32(m_buffer, Offset);
            Offset += 4;
        }

        public void Field(ref long value)
        {
            if (m_isWrite) BitConverter.GetBytes(value).CopyTo(m_buffer, Offset); else value = BitConverter.ToInt64(m_buffer, Offset);
            Offset += 8;
        }

        public void Field(ref byte[] value)
        {
            // Example: a 3-byte array writes a two-byte length of 3 and then the three bytes,
            // moving Offset forward by 5.
            ushort l_length = (ushort)(value == null ? 0 : value.Length);
            Field(ref l_length);
            if (m_isWrite)
            {
                if (l_length > 0) Buffer.BlockCopy(value, 0, m_buffer, Offset, l_length);
            }
            else
            {
                // A null array and an empty array both encode as length 0 and both read back as
                // null.
                value = null;
                if (l_length > 0)
                {
                    value = new byte[l_length];
                    Buffer.BlockCopy(m_buffer, Offset, value, 0, l_length);
                }
            }
            Offset += l_length;
        }

        public void Field(ref string value)
        {
            // ASCII turns characters outside 0 to 127 into '?', so only ASCII text survives the
            // round trip.
            byte[] l_bytes = value == null ? null : Encoding.ASCII.GetBytes(value);
            Field(ref l_bytes);
            // In read mode a zero-length field gives null, not an empty string; in write mode
            // value is replaced by its own ASCII round trip.
            value = l_bytes == null ? null : Encoding.ASCII.GetString(l_bytes);
        }

        public void Field(ref DateTime value)
        {
            // ToBinary packs ticks and Kind into one Int64, so the field always takes eight bytes.
            long l_binary = value.ToBinary();
            Field(ref l_binary);
            value = DateTime.FromBinary(l_binary);
        }

        /// <summary>
        /// Enums travel at their underlying width: Version and Commands take two bytes, MessageCode
        /// and Flags one.
        /// </summary>
        public void Field(ref Version value) { ushort l_value = (ushort)value; Field(ref l_value); value = (Version)l_value; }

        public void Field(ref Commands value) { ushort l_value = (ushort)value; Field(ref l_value); value = (Commands)l_value; }

        public void Field(ref MessageCode value) { byte l_value = (byte)value; Field(ref l_value); value = (MessageCode)l_value; }

        public void Field(ref Flags value) { byte l_value = (byte)value; Field(ref l_value); value = (Flags)l_value; }
    }
}
