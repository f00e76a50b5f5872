/*
 * Plain data classes for chat: stored messages, expression groups and entries as read from SQLite,
 * and a serializable description of a file offer.
 */
using System;

namespace Solredex.CC.ChatModel
{
    //聊天记录，Message为收到的整个数据包
    public class ChatMessageModel
    {
        public string Account { get; set; }
        public byte[] Message { get; set; }
        public DateTime SendTime { get; set; }
    }

    public class ExpressionGroupModel
    {
        public int GroupID { get; set; }
        public string GroupName { get; set; }
    }

    //表情，Code插入到消息中
    public class ExpressionModel
    {
        public int ID { get; set; }
        public int GroupID { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
    }

    //发送文件的信息，Port为接收方监听的TCP端口
    [Serializable]
    public class FileTransferModel
    {
        public string FileName { get; set; }
        /// <summary>
        /// A long holds file sizes beyond the int range.
        /// </summary>
        public long FileSize { get; set; }
        public int Port { get; set; }
    }
}
