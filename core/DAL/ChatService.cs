/*
 * Three data-access classes over SQLite files, each built on the parameterised helpers of
 * SqliteDAL. One inserts chat records, and the other two read expression groups and expressions
 * into model lists, opening a fresh connection per call through the base class.
 */
using System.Collections.Generic;
using Solredex.CC.ChatModel;
using Solredex.CC.LoginService;

namespace Solredex.CC.ChatService
{
    /// <summary>
    /// 聊天记录（msg.db）
    /// </summary>
    public class ChatMessagesDAL : SqliteDAL
    {
        public ChatMessagesDAL(string path) : base(path) { }

        public void Add(ChatMessageModel model)
        {
            // SendTime is stored as zero-padded text, so string order matches time order; Message
            // goes in as a byte-array parameter.
            ExecuteNonQuery("insert into ChatMessages(Account,Message,SendTime) values(@p0,@p1,@p2)",
                model.Account, model.Message, model.SendTime.ToString("yyyy-MM-dd HH:mm:ss"));
        }
    }

    /// <summary>
    /// 表情分组（随程序发布的exp.dll）
    /// </summary>
    public class ChatExpressionGroupDAL : SqliteDAL
    {
        public ChatExpressionGroupDAL(string path) : base(path) { }

        public List<ExpressionGroupModel> GetListArray(string strWhere)
        {
            // strWhere is appended after "where" as raw SQL, and null or empty returns every row;
            // SQLite integers come back as Int64, hence reading long and narrowing to int, with
            // NULL giving 0.
            return Query(Select("ExpressionGroup", strWhere), r => new ExpressionGroupModel
            {
                GroupID = (int)Value<long>(r, "GroupID"),
                GroupName = Value<string>(r, "GroupName")
            });
        }
    }

    /// <summary>
    /// 表情（随程序发布的exp.dll）
    /// </summary>
    public class ChatExpressionDAL : SqliteDAL
    {
        public ChatExpressionDAL(string path) : base(path) { }

        public List<ExpressionModel> GetListArray(string strWhere)
        {
            // Same pattern as the group query; a NULL Code or Name reads back as null.
            return Query(Select("Expression", strWhere), r => new ExpressionModel
            {
                ID = (int)Value<long>(r, "ID"),
                GroupID = (int)Value<long>(r, "GroupID"),
                Code = Value<string>(r, "Code"),
                Name = Value<string>(r, "Name")
            });
        }
    }
}
