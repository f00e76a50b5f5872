// Stand-in of the IM server and its account web service (the real ones can't be had).
// One process: the UDP server that answers the client's packets, and on HTTP the SOAP account
// service, the mini window's page and the avatar/card/logo files, from the data file beside it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Xml.Linq;
using Software.Net.Sockets;
using Solredex.CC.Protocols;

namespace Solredex.CC.Server
{
    public class Group { public long GroupID { get; set; } public string GroupName { get; set; } }

    public class Friend { public long AccountID { get; set; } public long GroupID { get; set; } }

    //帐号及名片，字符串属性按名字对应客户端的WebServices.AccountInfoModel
    public class Account
    {
        public long AccountID { get; set; }
        public string UserIdentity { get; set; }
        public string Password { get; set; }
        public int? Creator { get; set; }
        public string RealName { get; set; }
        public string NickName { get; set; }
        public string Sex { get; set; }
        public string Position { get; set; }
        public string Mobile { get; set; }
        public string IM { get; set; }
        public string OperatingRange { get; set; }
        public string CompanyName { get; set; }
        public string CompanyAddress { get; set; }
        public string CompanyArea { get; set; }
        public string CompanyCity { get; set; }
        public string CompanyCountry { get; set; }
        public string CompanyEmail { get; set; }
        public string CompanyFax { get; set; }
        public string CompanyHomepage { get; set; }
        public string CompanyTelephone { get; set; }
        public string PersonAddress { get; set; }
        public string PersonArea { get; set; }
        public string PersonCity { get; set; }
        public string PersonCountry { get; set; }
        public string PersonEmail { get; set; }
        public string PersonHomepage { get; set; }
        public string PersonTelephone { get; set; }
        public List<Group> Groups { get; set; } = new List<Group>();
        public List<Friend> Friends { get; set; } = new List<Friend>();
    }

    public class Session
    {
        public Account Account;
        public IPEndPoint EndPoint;
        public byte[] SocketAddress;
        public byte State;
        public string Token;
    }

    public static class Program
    {
        private static readonly XNamespace Tempuri = "http://tempuri.org/";
        private static readonly XNamespace SoapEnv = "http://schemas.xmlsoap.org/soap/envelope/";
        private static readonly object s_lock = new object();
        private static readonly Dictionary<long, Session> s_sessions = new Dictionary<long, Session>();
        private static readonly Dictionary<string, string> s_tokens = new Dictionary<string, string>(); //令牌 -> 帐号
        private static List<Account> s_accounts;
        private static UdpService s_udp;
        private static int s_httpPort;
        private static string s_folder;

        //参数：UDP端口 HTTP端口 数据文件，默认与客户端App.config一致
        public static void Main(string[] args)
        {
            int l_udpPort = args.Length > 0 ? int.Parse(args[0]) : 8600;
            s_httpPort = args.Length > 1 ? int.Parse(args[1]) : 8680;
            s_folder = AppContext.BaseDirectory;
            string l_data = args.Length > 2 ? args[2] : Path.Combine(s_folder, "data.json");
            s_accounts = JsonSerializer.Deserialize<Dictionary<string, List<Account>>>(File.ReadAllText(l_data))["Accounts"];

            s_udp = new UdpService(IPAddress.Loopback, l_udpPort);
            s_udp.ReceiveEventHendler += Reve;
            s_udp.Start();

            HttpListener l_http = new HttpListener();
            l_http.Prefixes.Add("http://localhost:" + s_httpPort + "/");
            l_http.Start();
            Console.WriteLine("UDP 127.0.0.1:{0}, HTTP http://localhost:{1}/, {2} accounts", l_udpPort, s_httpPort, s_accounts.Count);
            while (true)
            {
                HttpListenerContext l_context = l_http.GetContext();
                try
                {
                    lock (s_lock) Serve(l_context);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("http: " + ex.Message);
                    l_context.Response.StatusCode = 500;
                }
                l_context.Response.Close();
            }
        }

        #region UDP

        private static void Reve(byte[] message, IPEndPoint ep)
        {
            Head l_head = new Head();
            l_head.Deserialize(message, 0);
            Head l_reply;
            lock (s_lock) l_reply = Handle(l_head.Command, message, ep);
            if (l_reply != null)
            {
                l_reply.Sequence = l_head.Sequence;
                Send(l_reply, ep);
            }
        }

        private static void Send(Head packet, IPEndPoint ep)
        {
            byte[] l_buffer = new byte[65000];
            s_udp.Send(l_buffer, packet.Serialize(l_buffer, 0), ep);
        }

        //已登录的会话，SessionKey与帐号不符时为null
        private static Session Find(uint sessionKey, byte[] identity)
        {
            Session l_session;
            return s_sessions.TryGetValue(sessionKey, out l_session) && identity != null && l_session.Account.UserIdentity == Encoding.ASCII.GetString(identity) ? l_session : null;
        }

        private static Head Handle(Commands command, byte[] message, IPEndPoint ep)
        {
            switch (command)
            {
                case Commands.LoginTokenRequest:
                    {
                        LoginTokenRequest l_request = Read(new LoginTokenRequest(), message);
                        string l_token = Guid.NewGuid().ToString("N").Substring(0, 16);
                        s_tokens[l_token] = Encoding.ASCII.GetString(l_request.UserIdentity ?? new byte[0]);
                        return new LoginTokenReply { MessageCode = MessageCode.OK, LoginToken = Encoding.ASCII.GetBytes(l_token) };
                    }
                case Commands.LoginRequest:
                    return Login(Read(new LoginRequest(), message), ep);
                case Commands.LoginRecordRequest:
                    return new Head { Command = command };
                case Commands.LogoutRequest:
                    {
                        LogoutRequest l_request = Read(new LogoutRequest(), message);
                        Session l_session = Find(l_request.SessionKey, l_request.UserIdentity);
                        //只注销发送方自己的会话：被挤下线的客户端不能注销新的会话
                        if (l_session != null && l_session.EndPoint.Equals(ep))
                        {
                            s_sessions.Remove(l_request.SessionKey);
                        }
                        return new Head { Command = command };
                    }
                case Commands.KeepAlive:
                    {
                        KeepAlive l_request = Read(new KeepAlive(), message);
                        return Find(l_request.SessionKey, l_request.UserIdentity) == null ? null
                            : new KeepAlive { Flag = Flags.ACK, SessionKey = l_request.SessionKey, UserIdentity = l_request.UserIdentity };
                    }
                case Commands.GroupDataRequest:
                    return GroupData(Read(new GroupDataRequest(), message));
                case Commands.FriendDataRequest:
                    {
                        FriendDataRequest l_request = Read(new FriendDataRequest(), message);
                        Session l_session = Find(l_request.SessionKey, l_request.UserIdentity);
                        if (l_session == null) return new FriendDataReply { MessageCode = MessageCode.NotLogin, Flag = l_request.Flag };
                        MemoryStream l_ms = new MemoryStream();
                        foreach (Friend l_friend in l_session.Account.Friends)
                        {
                            l_ms.Write(BitConverter.GetBytes(l_friend.AccountID));
                            l_ms.Write(BitConverter.GetBytes(l_friend.GroupID));
                            l_ms.Write(Fixed(Encoding.ASCII.GetBytes(Get(l_friend.AccountID).UserIdentity), 16));
                        }
                        return new FriendDataReply { MessageCode = MessageCode.OK, Flag = l_request.Flag, FriendData = l_ms.ToArray() };
                    }
                case Commands.ActiveStateRequest:
                    return ActiveState(Read(new ActiveStateRequest(), message));
            }
            return null;
        }

        private static T Read<T>(T packet, byte[] message) where T : Head
        {
            packet.Deserialize(message, 0);
            return packet;
        }

        private static Head Login(LoginRequest request, IPEndPoint ep)
        {
            string l_identity = Encoding.ASCII.GetString(request.UserIdentity ?? new byte[0]);
            Account l_account = s_accounts.FirstOrDefault(a => a.UserIdentity == l_identity && a.Password != null);
            string l_token = Encoding.ASCII.GetString(request.LoginToken ?? new byte[0]);
            string l_tokenOwner;
            if (l_account == null || !s_tokens.TryGetValue(l_token, out l_tokenOwner) || l_tokenOwner != l_identity
                || request.Password == null || !MD5.HashData(Encoding.UTF8.GetBytes(l_account.Password)).SequenceEqual(request.Password))
            {
                return new LoginReply { MessageCode = MessageCode.LoginErrer, UserIdentity = request.UserIdentity };
            }
            Session l_old;
            if (s_sessions.TryGetValue(l_account.AccountID, out l_old) && !l_old.EndPoint.Equals(ep))
            {
                //同一帐号再次登录，通知原来的会话被迫下线
                Send(new ActiveStateReply { MessageCode = MessageCode.OK, UserIdentity = request.UserIdentity, TargetID = (uint)l_account.AccountID, TargetUserIdentity = request.UserIdentity, ActiveState = ActiveStates.OffLine }, l_old.EndPoint);
            }
            s_sessions[l_account.AccountID] = new Session { Account = l_account, EndPoint = ep, SocketAddress = request.SocketAddress, State = request.ActiveState, Token = l_token };
            return new LoginReply { MessageCode = MessageCode.OK, SessionKey = (uint)l_account.AccountID, UserIdentity = request.UserIdentity };
        }

        private static Head GroupData(GroupDataRequest request)
        {
            GroupDataReply l_reply = new GroupDataReply { MessageCode = MessageCode.OK, Flag = request.Flag };
            Session l_session = Find(request.SessionKey, request.UserIdentity);
            if (l_session == null)
            {
                l_reply.MessageCode = MessageCode.NotLogin;
                return l_reply;
            }
            List<Group> l_groups = l_session.Account.Groups;
            if (request.Flag != Flags.DataDownload)
            {
                //修改或删除一个组，回复同样的组记录
                Group l_group = request.GroupData == null ? null : l_groups.FirstOrDefault(g => g.GroupID == BitConverter.ToInt64(request.GroupData, 0));
                if (l_group == null)
                {
                    //没有这个组：原样回复组记录
                    l_reply.MessageCode = MessageCode.Errer;
                    l_reply.GroupCount = 1;
                    l_reply.GroupData = request.GroupData;
                    return l_reply;
                }
                if (request.Flag == Flags.DataUpload)
                {
                    l_group.GroupName = Encoding.Unicode.GetString(request.GroupData, 8, 16).Trim('\0');
                }
                else
                {
                    l_groups.Remove(l_group);
                    l_session.Account.Friends.Where(f => f.GroupID == l_group.GroupID).ToList().ForEach(f => f.GroupID = 0);
                }
                l_groups = new List<Group> { l_group };
            }
            l_reply.GroupCount = (uint)l_groups.Count;
            l_reply.GroupData = l_groups.SelectMany(g => BitConverter.GetBytes(g.GroupID).Concat(Fixed(Encoding.Unicode.GetBytes(g.GroupName), 16))).ToArray();
            return l_reply;
        }

        private static Head ActiveState(ActiveStateRequest request)
        {
            ActiveStateReply l_reply = new ActiveStateReply { MessageCode = MessageCode.OK, SessionKey = request.SessionKey, UserIdentity = request.UserIdentity, TargetID = request.TargetID, TargetUserIdentity = request.TargetUserIdentity };
            Session l_session = Find(request.SessionKey, request.UserIdentity);
            if (l_session == null)
            {
                l_reply.MessageCode = MessageCode.NotLogin;
                return l_reply;
            }
            Session l_target;
            if (request.TargetID == l_session.Account.AccountID)
            {
                //设置自己的状态
                l_session.State = request.ActiveState;
                l_session.SocketAddress = request.SocketAddress ?? l_session.SocketAddress;
                l_reply.ActiveState = l_session.State;
                l_reply.SocketAddress = l_session.SocketAddress;
                l_reply.TargetUserIdentity = request.UserIdentity;
            }
            else if (s_sessions.TryGetValue(request.TargetID, out l_target) && l_target.State != ActiveStates.Hidden && l_target.State != ActiveStates.OffLine)
            {
                l_reply.ActiveState = l_target.State;
                l_reply.SocketAddress = l_target.SocketAddress;
            }
            return l_reply;
        }

        private static byte[] Fixed(byte[] bytes, int length)
        {
            byte[] l_result = new byte[length];
            Array.Copy(bytes, l_result, Math.Min(length, bytes.Length));
            return l_result;
        }

        private static Account Get(long accountId)
        {
            return s_accounts.FirstOrDefault(a => a.AccountID == accountId);
        }

        #endregion

        #region HTTP

        private static void Serve(HttpListenerContext context)
        {
            string l_path = context.Request.Url.AbsolutePath;
            byte[] l_body;
            if (context.Request.HttpMethod == "POST")
            {
                context.Response.ContentType = "text/xml; charset=utf-8";
                l_body = Encoding.UTF8.GetBytes(Soap(XDocument.Load(context.Request.InputStream)).ToString());
            }
            else if (l_path.StartsWith("/commonfile/"))
            {
                context.Response.ContentType = "image/png";
                l_body = File.ReadAllBytes(Path.Combine(s_folder, "blank.png"));
            }
            else if (l_path == "/mini")
            {
                context.Response.ContentType = "text/html; charset=utf-8";
                l_body = Encoding.UTF8.GetBytes("<html><head><meta charset=\"utf-8\"><title>星河资讯迷你版</title></head><body><h3>星河资讯</h3><p>"
                    + DateTime.Now.ToString("yyyy-MM-dd HH:mm") + "，在线用户 " + s_sessions.Count + " 人</p></body></html>");
            }
            else
            {
                context.Response.StatusCode = 404;
                return;
            }
            context.Response.OutputStream.Write(l_body, 0, l_body.Length);
        }

        //SOAP 1.1 帐号服务：每个方法先检查登录时的令牌
        private static XDocument Soap(XDocument request)
        {
            XElement l_call = request.Root.Element(SoapEnv + "Body").Elements().First();
            Func<string, string> l_arg = name => (string)l_call.Element(Tempuri + name);
            Session l_session;
            bool l_valid = s_sessions.TryGetValue(long.Parse(l_arg("accountId")), out l_session) && l_session.Token == l_arg("token");
            string l_method = l_call.Name.LocalName;
            object l_result = null;
            if (l_method == "GetAccountInfoByID")
            {
                l_result = l_valid ? Info(Get(long.Parse(l_arg("friendId"))), l_session) : null;
            }
            else if (l_method == "GetAccountInfoByIdetity")
            {
                l_result = l_valid ? Info(s_accounts.FirstOrDefault(a => a.UserIdentity == l_arg("identity")), l_session) : null;
            }
            else if (l_method == "AddFriendCard")
            {
                long l_friendId = long.Parse(l_arg("friendId"));
                long l_groupId = long.Parse(l_arg("groupId"));
                List<Friend> l_friends = l_valid ? l_session.Account.Friends : null;
                l_result = !l_valid ? 1 : Get(l_friendId) == null ? 2 : l_friends.Any(f => f.AccountID == l_friendId) ? 3 : 0;
                if ((int)l_result == 0) l_friends.Add(new Friend { AccountID = l_friendId, GroupID = l_groupId });
            }
            else if (l_method == "CreateCarte")
            {
                l_result = 0L;
                if (l_valid)
                {
                    //新建名片帐号，创建者为当前用户，放入我的关系
                    Account l_card = new Account { AccountID = s_accounts.Max(a => a.AccountID) + 1, Creator = (int)l_session.Account.AccountID };
                    l_card.UserIdentity = "c" + l_card.AccountID;
                    foreach (XElement l_field in l_call.Element(Tempuri + "card").Elements())
                    {
                        var l_property = typeof(Account).GetProperty(l_field.Name.LocalName);
                        if (l_property != null && l_property.PropertyType == typeof(string) && l_property.Name != "Password" && l_property.Name != "UserIdentity") l_property.SetValue(l_card, l_field.Value);
                    }
                    s_accounts.Add(l_card);
                    l_session.Account.Friends.Add(new Friend { AccountID = l_card.AccountID });
                    l_result = l_card.AccountID;
                }
            }
            XElement l_response = new XElement(Tempuri + (l_method + "Response"));
            if (l_result != null) l_response.Add(new XElement(Tempuri + (l_method + "Result"), l_result));
            return new XDocument(new XElement(SoapEnv + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", SoapEnv), new XElement(SoapEnv + "Body", l_response)));
        }

        //WebServices.AccountInfoModel的各个字段；隐身的帐号对别人显示离线，对自己显示隐身
        private static IEnumerable<XElement> Info(Account account, Session caller)
        {
            if (account == null) return null;
            Session l_session;
            byte l_state = s_sessions.TryGetValue(account.AccountID, out l_session) && (l_session.State != ActiveStates.Hidden || l_session == caller) ? l_session.State : ActiveStates.OffLine;
            string l_files = "http://localhost:" + s_httpPort + "/commonfile/";
            List<XElement> l_fields = typeof(Account).GetProperties()
                .Where(p => p.Name != "Password" && p.Name != "Groups" && p.Name != "Friends" && p.GetValue(account) != null)
                .Select(p => new XElement(Tempuri + p.Name, p.GetValue(account))).ToList();
            l_fields.Add(new XElement(Tempuri + "ActiveState", l_state));
            l_fields.Add(new XElement(Tempuri + "AvatorPath", l_files + "avator" + account.AccountID + ".png"));
            l_fields.Add(new XElement(Tempuri + "CardPath", l_files + "card" + account.AccountID + ".png"));
            l_fields.Add(new XElement(Tempuri + "LogoPath", l_files + "logo" + account.AccountID + ".png"));
            return l_fields;
        }

        #endregion
    }
}
