/*
 * SqliteDAL keeps a connection string built from a file path and gives subclasses four helpers.
 * ExecuteNonQuery and Query open a new connection for each call and bind values by position as
 * @p0, @p1 and so on. Select builds a select-all statement, and Value reads a typed column with
 * NULL mapped to the type's default. CreateSqliteDataTable runs DDL text, and LoginRecordDAL adds,
 * removes and lists saved logins, newest first.
 */
using System;
using System.Collections.Generic;
using Microsoft.Data.Sqlite;
using Solredex.CC.MainModel;

namespace Solredex.CC.LoginService
{
    /// <summary>
    /// SQLite数据访问基类，值一律以参数@p0,@p1...传入
    /// </summary>
    public class SqliteDAL
    {
        private readonly string m_connectionString;

        public SqliteDAL(string path)
        {
            m_connectionString = "Data Source=" + path;
        }

        protected int ExecuteNonQuery(string sql, params object[] values)
        {
            using (SqliteConnection l_conn = new SqliteConnection(m_connectionString))
            {
                l_conn.Open();
                // The connection is disposed when the using block ends, after the command has run.
                return CreateCommand(l_conn, sql, values).ExecuteNonQuery();
            }
        }

        /// <summary>
        /// read is called once per row while the reader is on that row; rows are buffered into the
        /// list before the connection closes, so the callback must copy what it needs.
        /// </summary>
        protected List<T> Query<T>(string sql, Func<SqliteDataReader, T> read)
        {
            List<T> l_list = new List<T>();
            using (SqliteConnection l_conn = new SqliteConnection(m_connectionString))
            {
                l_conn.Open();
                using (SqliteDataReader l_reader = CreateCommand(l_conn, sql).ExecuteReader())
                {
                    while (l_reader.Read())
                    {
                        l_list.Add(read(l_reader));
                    }
                }
            }
            return l_list;
        }

        //查询语句，strWhere不为空时加上where条件
        protected static string Select(string table, string strWhere)
        {
            // Example: Select("Remind", "ID=3") gives "select * from Remind where ID=3", and
            // Select("Remind", null) gives "select * from Remind".
            return "select * from " + table + (string.IsNullOrEmpty(strWhere) ? "" : " where " + strWhere);
        }

        protected static T Value<T>(SqliteDataReader reader, string column)
        {
            int l_ordinal = reader.GetOrdinal(column);
            // A NULL column gives default(T): 0 for long, null for string or byte[],
            // DateTime.MinValue for DateTime.
            return reader.IsDBNull(l_ordinal) ? default(T) : reader.GetFieldValue<T>(l_ordinal);
        }

        private static SqliteCommand CreateCommand(SqliteConnection conn, string sql, params object[] values)
        {
            SqliteCommand l_cmd = conn.CreateCommand();
            l_cmd.CommandText = sql;
            // Value i becomes parameter @p<i>, so the SQL must name values by their position in
            // the argument list; null is sent as DBNull so the column gets SQL NULL.
            for (int i = 0; i < values.Length; i++)
            {
                l_cmd.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
            }
            return l_cmd;
        }
    }

    /// <summary>
    /// 创建数据库文件及表
    /// </summary>
    public class CreateSqliteDataTable : SqliteDAL
    {
        public CreateSqliteDataTable(string path) : base(path) { }

        public void CreateTable(string sql)
        {
            // Runs the text with no parameters; opening the connection in the provider's default
            // mode creates the database file if it is missing.
            ExecuteNonQuery(sql);
        }
    }

    /// <summary>
    /// 登录记录（UserRecord.db），登录窗口中保存的帐号
    /// </summary>
    public class LoginRecordDAL : SqliteDAL
    {
        public const string CreateTableSql = "CREATE TABLE LoginRecord(UserIdentity TEXT,Password BLOB,Isrp INTEGER,ActiveState INTEGER,LoginTime Datetime)";

        public LoginRecordDAL(string path) : base(path) { }

        public void Add(AccountInfoModel model)
        {
            // LoginTime is taken from the clock at insert time, not from the model.
            ExecuteNonQuery("insert into LoginRecord(UserIdentity,Password,Isrp,ActiveState,LoginTime) values(@p0,@p1,@p2,@p3,@p4)",
                model.UserIdentity, model.Password, model.Isrp, model.ActiveState, DateTime.Now);
        }

        public void Delete(string userIdentity)
        {
            // Removes every row with that identity, since nothing here keeps identities unique.
            ExecuteNonQuery("delete from LoginRecord where UserIdentity=@p0", userIdentity);
        }

        public List<AccountInfoModel> GetListArray(string strWhere)
        {
            // The sort clause comes after any where text, so strWhere must not carry its own order
            // by; LoginTime is used only for ordering and is not read into the model.
            return Query(Select("LoginRecord", strWhere) + " order by LoginTime desc", r => new AccountInfoModel
            {
                UserIdentity = Value<string>(r, "UserIdentity"),
                Password = Value<byte[]>(r, "Password"),
                Isrp = (int)Value<long>(r, "Isrp"),
                ActiveState = (int)Value<long>(r, "ActiveState")
            });
        }
    }
}
