/*
 * Concrete packets, each a Head with its own fields appended in a fixed order through Fields. A
 * parameterless constructor serves the receiving side: it sets only Command and leaves the rest
 * for Deserialize. Some types also have a constructor that sets version and sequence plus either
 * reserved or a Flags value with reserved 0. Byte-array fields carry identities, addresses and
 * tokens as raw bytes behind a 16-bit length prefix.
 */
namespace Solredex.CC.Protocols
{
    //请求登录令牌
    public class LoginTokenRequest : Head
    {
        public byte[] SocketAddress;
        public byte[] UserIdentity;

        /// <summary>
        /// Version stays V_0001 and Sequence and Reserved stay 0 until the caller or Deserialize
        /// sets them.
        /// </summary>
        public LoginTokenRequest() { Command = Commands.LoginTokenRequest; }
        public LoginTokenRequest(Version version, uint sequence, ushort reserved) : base(Commands.LoginTokenRequest, version, sequence, reserved) { }

        protected override void Fields(PacketCodec codec)
        {
            // The head always comes first, so offsets are the same for every packet: Command at
            // byte 2, Sequence at byte 4, Reserved at byte 8, and own fields from byte 10.
            base.Fields(codec);
            codec.Field(ref SocketAddress);
            // With both arrays empty the packet is 10 head bytes plus two 2-byte length prefixes,
            // 14 bytes in all.
            codec.Field(ref UserIdentity);
        }
    }

    //登录令牌回复
    public class LoginTokenReply : Head
    {
        public MessageCode MessageCode;
        public byte[] LoginToken;

        public LoginTokenReply() { Command = Commands.LoginTokenReply; }

        protected override void Fields(PacketCodec codec)
        {
            base.Fields(codec);
            codec.Field(ref MessageCode);
            // An empty token field reads back as null, not as a zero-length array.
            codec.Field(ref LoginToken);
        }
    }

    //登录请求，密码为MD5值
    public class LoginRequest : Head
    {
        public byte[] UserIdentity;
        /// <summary>
        /// Raw bytes with their own length prefix; PacketCodec applies no text encoding to
        /// byte-array fields.
        /// </summary>
        public byte[] Password;
        public byte[] LoginToken;
        public byte[] SocketAddress;
        public byte ActiveState;

        public LoginRequest() { Command = Commands.LoginRequest; }
        public LoginRequest(Version version, uint sequence, ushort reserved) : base(Commands.LoginRequest, version, sequence, reserved) { }

        protected override void Fields(PacketCodec codec)
        {
            base.Fields(codec);
            codec.Field(ref UserIdentity);
            codec.Field(ref Password);
            codec.Field(ref LoginToken);
            codec.Field(ref SocketAddress);
            // One byte after four length-prefixed arrays, so its offset depends on the lengths
            // those prefixes give.
            codec.Field(ref ActiveState);
        }
    }

    //登录回复
    public class LoginReply : Head
    {
        public MessageCode MessageCode;
        public uint SessionKey;
        public byte[] UserIdentity;

        public LoginReply() { Command = Commands.LoginReply; }

        protected override void Fields(PacketCodec codec)
        {
            base.Fields(codec);
            codec.Field(ref MessageCode);
            // Four bytes between the one-byte MessageCode and the identity's length prefix.
            codec.Field(ref SessionKey);
            codec.Field(ref UserIdentity);
        }
    }

    //登录记录，服务器以相同序列号确认
    public class LoginRecordRequest : Head
    {
        public uint SessionKey;
        public byte[] UserIdentity;
        public byte[] Platform;
        public byte[] UserAgent;
        public byte[] Client;
        public byte[] ClientVersion;

        public LoginRecordRequest() { Command = Commands.LoginRecordRequest; }
        public LoginRecordRequest(Version version, uint sequence, ushort reserved) : base(Commands.LoginRecordRequest, version, sequence, reserved) { }

        protected override void Fields(PacketCodec codec)
        {
            base.Fields(codec);
            // SessionKey comes before the five arrays; each array costs two bytes even when empty,
            // so an all-empty record is 10 + 4 + 5 × 2 = 24 bytes.
            codec.Field(ref SessionKey);
            codec.Field(ref UserIdentity);
            codec.Field(ref Platform);
            codec.Field(ref UserAgent);
            codec.Field(ref Client);
            codec.Field(ref ClientVersion);
        }
    }

    //群组数据请求，GroupData每组24字节：Int64 GroupID，16字节UTF-16组名
    public class GroupDataRequest : Head
    {
        public Flags Flag;
        public uint SessionKey;
        public byte[] UserIdentity;
        public byte[] GroupData;

        public GroupDataRequest() { Command = Commands.GroupDataRequest; }
        /// <summary>
        /// Passes 0 for Reserved; Flag is kept out of the head and written right after it.
        /// </summary>
        public GroupDataRequest(Version version, uint sequence, Flags flag) : base(Commands.GroupDataRequest, version, sequence, 0) { Flag = flag; }

        protected override void Fields(PacketCodec codec)
        {
            base.Fields(codec);
            codec.Field(ref Flag);
            codec.Field(ref SessionKey);
            codec.Field(ref UserIdentity);
            // At 24 bytes per group, one GroupData field holds at most 2730 groups within the
            // 65535-byte limit of its ushort prefix.
            codec.Field(ref GroupData);
        }
    }

    //群组数据回复
    public class GroupDataReply : Head
    {
        public MessageCode MessageCode;
        public Flags Flag;
        public uint GroupCount;
        public byte[] GroupData;

        public GroupDataReply() { Command = Commands.GroupDataReply; }

        protected override void Fields(PacketCodec codec)
        {
            base.Fields(codec);
            codec.Field(ref MessageCode);
            codec.Field(ref Flag);
            // GroupCount is its own four-byte field, separate from GroupData's two-byte length
            // prefix.
            codec.Field(ref GroupCount);
            codec.Field(ref GroupData);
        }
    }

    //好友数据请求
    public class FriendDataRequest : Head
    {
        public Flags Flag;
        public uint SessionKey;
        public byte[] UserIdentity;

        public FriendDataRequest() { Command = Commands.FriendDataRequest; }
        /// <summary>
        /// Same layout as GroupDataRequest but without a data array.
        /// </summary>
        public FriendDataRequest(Version version, uint sequence, Flags flag) : base(Commands.FriendDataRequest, version, sequence, 0) { Flag = flag; }

        protected override void Fields(PacketCodec codec)
        {
            base.Fields(codec);
            codec.Field(ref Flag);
            codec.Field(ref SessionKey);
            codec.Field(ref UserIdentity);
        }
    }

    //好友数据回复，FriendData每个好友32字节：Int64 AccountID，Int64 GroupID(0为我的关系)，16字节ASCII帐号
    public class FriendDataReply : Head
    {
        public MessageCode MessageCode;
        public Flags Flag;
        public byte[] FriendData;

        public FriendDataReply() { Command = Commands.FriendDataReply; }

        protected override void Fields(PacketCodec codec)
        {
            base.Fields(codec);
            codec.Field(ref MessageCode);
            codec.Field(ref Flag);
            // At 32 bytes per friend, the ushort length prefix allows at most 2047 friends in one
            // reply.
            codec.Field(ref FriendData);
        }
    }

    //网络心跳，SYN请求，ACK回复
    public class KeepAlive : Head
    {
        public Flags Flag;
        public uint SessionKey;
        public byte[] UserIdentity;

        public KeepAlive() { Command = Commands.KeepAlive; }
        public KeepAlive(Version version, uint sequence, Flags flag) : base(Commands.KeepAlive, version, sequence, 0) { Flag = flag; }

        protected override void Fields(PacketCodec codec)
        {
            base.Fields(codec);
            // Flag is the byte right after the 10-byte head, so byte 10 tells a request (SYN) from
            // a reply (ACK).
            codec.Field(ref Flag);
            codec.Field(ref SessionKey);
            codec.Field(ref UserIdentity);
        }
    }

    //注销
    public class LogoutRequest : Head
    {
        public uint SessionKey;
        public byte[] UserIdentity;

        public LogoutRequest() { Command = Commands.LogoutRequest; }
        public LogoutRequest(Version version, uint sequence, ushort reserved) : base(Commands.LogoutRequest, version, sequence, reserved) { }

        protected override void Fields(PacketCodec codec)
        {
            base.Fields(codec);
            // Four-byte SessionKey and then the identity with its length prefix.
            codec.Field(ref SessionKey);
            codec.Field(ref UserIdentity);
        }
    }

    //登录状态请求：TargetID为自己时设置自己的状态，否则查询目标的状态
    public class ActiveStateRequest : Head
    {
        public uint SessionKey;
        public byte[] UserIdentity;
        public uint TargetID;
        public byte[] TargetUserIdentity;
        public byte[] SocketAddress;
        public byte ActiveState;

        public ActiveStateRequest() { Command = Commands.ActiveStateRequest; }
        public ActiveStateRequest(Version version, uint sequence, ushort reserved) : base(Commands.ActiveStateRequest, version, sequence, reserved) { }

        protected override void Fields(PacketCodec codec)
        {
            base.Fields(codec);
            codec.Field(ref SessionKey);
            codec.Field(ref UserIdentity);
            // A four-byte uint between the two identity arrays.
            codec.Field(ref TargetID);
            codec.Field(ref TargetUserIdentity);
            codec.Field(ref SocketAddress);
            // ActiveState is the last request field, one byte after three length-prefixed arrays.
            codec.Field(ref ActiveState);
        }
    }

    //登录状态回复，SocketAddress为null且UserIdentity与TargetUserIdentity相同表示帐号在异地登录
    public class ActiveStateReply : ActiveStateRequest
    {
        /// <summary>
        /// Appended after every inherited field, so a reply is one byte longer than a request
        /// holding the same values.
        /// </summary>
        public MessageCode MessageCode;

        /// <summary>
        /// The base parameterless constructor runs first and sets Command to ActiveStateRequest;
        /// this line then overwrites it with ActiveStateReply.
        /// </summary>
        public ActiveStateReply() { Command = Commands.ActiveStateReply; }

        protected override void Fields(PacketCodec codec)
        {
            // base.Fields encodes the head and all request fields, so MessageCode lands after
            // ActiveState on the wire.
            base.Fields(codec);
            codec.Field(ref MessageCode);
        }
    }
}
