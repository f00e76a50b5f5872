/*
 * Holds process-wide client state shared by the windows: the logged-in account, groups and
 * friends, unread messages, tree nodes, the UDP service, the server endpoint from App.config and
 * the tray icon. Requests to the server go through AddSendList, which records them in SendList
 * before sending. RepSend loops forever on its own thread, resending and ageing out those entries
 * under a lock on SendList. Sequence hands out request numbers through Interlocked rather than a
 * lock.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Controls;
using Software.Net.Sockets;
using Solredex.CC.ChatExpressionWindow;
using Solredex.CC.ContactsManagerControl;
using Solredex.CC.LoginModel;
using Solredex.CC.MainModel;
using Solredex.CC.Protocol;
using Solredex.CC.Protocols;

namespace Solredex.CC.AppStaticHelper
{
    /// <summary>
    /// 程序全局数据
    /// </summary>
    public static class AppStaticData
    {
        private static int s_sequence;

        //当前登录用户
        public static AccountInfoModel CurrentUserInfo;
        //分组及好友
        public static ObservableCollection<CarteGroup> GroupFriendList = new ObservableCollection<CarteGroup>();
        //本地保存的好友信息
        public static List<AccountInfoModel> LocalAccountInfoModelList = new List<AccountInfoModel>();
        //等待服务器回复的数据包
        public static List<SendInfoModel> SendList = new List<SendInfoModel>();
        //未读消息：发送者帐号，消息
        public static List<KeyValuePair<string, IMRequest>> UnreadMessageList = new List<KeyValuePair<string, IMRequest>>();
        //人脉树中各组的节点
        public static List<TreeViewItem> TreeViewItemList = new List<TreeViewItem>();
        //登录状态，离线放在最后
        public static List<LoginStatus> LoginStatusList = new List<LoginStatus>
        {
            new LoginStatus { Loginstatus = ActiveStates.OnLine, StatusName = "在线" },
            new LoginStatus { Loginstatus = ActiveStates.Leave, StatusName = "离开" },
            new LoginStatus { Loginstatus = ActiveStates.Busy, StatusName = "忙碌" },
            new LoginStatus { Loginstatus = ActiveStates.Hidden, StatusName = "隐身" },
            new LoginStatus { Loginstatus = ActiveStates.OffLine, StatusName = "离线" }
        };

        //陌生人组的编号，每天的刷新跳过它
        public const long GroupID_Stranger = -1;

        //默认头像、名片、标志（空白占位图）
        public static byte[] DefaultAvatorImage = AppResource.Properties.Resources.Blank;
        public static byte[] DefaultCardImage = AppResource.Properties.Resources.Blank;
        public static byte[] DefaultLogoImage = AppResource.Properties.Resources.Blank;

        public static UdpService NetWorkServer;
        /// <summary>
        /// This is parsed in the type initializer, so a missing or malformed ServerIp or ServerPort
        /// setting makes the first access to AppStaticData throw TypeInitializationException.
        /// </summary>
        public static IPEndPoint ServerIp = new IPEndPoint(IPAddress.Parse(ConfigurationManager.AppSettings["ServerIp"]), int.Parse(ConfigurationManager.AppSettings["ServerPort"]));
        public static string commonfile = ConfigurationManager.AppSettings["commonfile"];
        public static string ClientName = "CC";
        public static string ClientVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
        public static string MessageImage_Path;

        public static System.Windows.Forms.NotifyIcon NotifyIcon;
        public static System.Windows.Forms.Timer NotifyIconFlicker_Timer;
        public static ContactsManagerTabControl m_ContactsManagerTabControl;
        public static ChatExpression m_ChatExpression;

        //每次取值递增的序列号
        public static uint Sequence
        {
            // Values stay unique across threads, and the first call returns 1. After int.MaxValue
            // the int wraps to a negative number, so the cast gives 2147483648 and counting
            // continues upward.
            get { return (uint)Interlocked.Increment(ref s_sequence); }
        }

        //发送并加入等待回复列表
        public static void AddSendList(SendInfoModel model)
        {
            lock (SendList)
            {
                SendList.Add(model);
            }
            // Sending happens outside the lock, so network I/O does not block RepSend or other
            // users of SendList.
            NetWorkServer.Send(model.Sendbuffer, model.Size, model.SendIp);
        }

        //重发线程：每5秒重发还没有回复的数据包，重发3次后丢弃
        public static void RepSend()
        {
            while (true)
            {
                Thread.Sleep(5000);
                List<SendInfoModel> l_list;
                lock (SendList)
                {
                    // Example for an entry added with SendCount 0: the first tick only raises it
                    // to 1, the second and third ticks resend it, and the fourth raises it to 4
                    // and drops it.
                    SendList.ForEach(m => m.SendCount++);
                    SendList.RemoveAll(m => m.SendCount > 3);
                    // A snapshot is taken so the resends below run without holding the lock.
                    l_list = SendList.ToList();
                }
                foreach (SendInfoModel l_model in l_list.Where(m => m.SendCount > 1))
                {
                    NetWorkServer.Send(l_model.Sendbuffer, l_model.Size, l_model.SendIp);
                }
            }
        }

        //本机对服务器的地址及UDP服务的端口，SocketAddress的字节
        public static List<byte> GetIPEndPointListen(UdpService service)
        {
            IPAddress l_address;
            // Connecting a UDP socket sends no packet. It only makes the OS choose the local
            // address that routes to the server.
            using (Socket l_socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
            {
                l_socket.Connect(ServerIp);
                l_address = ((IPEndPoint)l_socket.LocalEndPoint).Address;
            }
            // Pairs that address with the UDP service's own port, then copies every byte of the
            // serialized socket address. The bytes start with the address family, followed by the
            // port.
            SocketAddress l_sa = new IPEndPoint(l_address, service.LocalEndPoint.Port).Serialize();
            List<byte> l_bytes = new List<byte>();
            for (int i = 0; i < l_sa.Size; i++)
            {
                l_bytes.Add(l_sa[i]);
            }
            return l_bytes;
        }
    }
}
