/*
 * IMRequest extends the shared packet head with a sender, timestamp, fragment code and payload,
 * which PacketCodec encodes in that order. An extra overload reads from a stream by buffering all
 * of it first. P2PHelper wraps the Binary serializer to turn objects into bytes and back.
 */
using System;
using System.IO;
using Software.Runtime.Serialization;
using Solredex.CC.Protocols;
using Version = Solredex.CC.Protocols.Version;

namespace Solredex.CC.Protocol
{
    /// <summary>
    /// 客户端之间直接发送的聊天包，FragmentID：56 闪屏，57 发送文件请求，64 同意接收文件，其它为文字消息
    /// </summary>
    public class IMRequest : Head
    {
        public string SendUserIdentity;
        public DateTime SendDateTime;
        public ushort FragmentID;
        public byte[] Message;

        public IMRequest(Version version, uint sequence, ushort reserved) : base(Commands.MessageRequest, version, sequence, reserved) { }

        public void Deserialize(Stream stream, int offset)
        {
            // The rest of the stream from its current position is copied, so offset counts from
            // that position, not from the stream's start.
            MemoryStream l_ms = new MemoryStream();
            stream.CopyTo(l_ms);
            Deserialize(l_ms.ToArray(), offset);
        }

        protected override void Fields(PacketCodec codec)
        {
            base.Fields(codec);
            codec.Field(ref SendUserIdentity);
            codec.Field(ref SendDateTime);
            codec.Field(ref FragmentID);
            // The length prefix is 16 bits, so Message holds at most 65535 bytes.
            codec.Field(ref Message);
        }
    }

    /// <summary>
    /// 点对点传送对象的二进制格式转换
    /// </summary>
    public static class P2PHelper
    {
        public static byte[] GetBinaryFormatData(object obj)
        {
            return Binary.Serialize(obj);
        }

        public static object RetrieveObject(byte[] data)
        {
            return Binary.Deserialize(data);
        }
    }
}
