/*
 * Runs the client's login sequence and then hosts its main window. Main reads the registry
 * configuration, starts the UDP service and a background resend thread, and then loops showing the
 * login window. After a login it queues a token request and shows a wait dialog. Reve, on the
 * network thread, takes the token, login, group-list and friend-list replies in turn, and each
 * reply queues the next request. When the friend list arrives, Reve closes the dialog with a true
 * result, so Main builds per-user resources and runs the main window. The wait dialog, the timeout
 * timer and the configuration are held in static fields shared by both threads.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Text;
using System.Threading;
using System.Linq;

using System.Net;
using System.Net.Sockets;
using System.Windows;

using System.Collections.Specialized;
using System.Windows.Forms;
using System.Drawing;
using System.Timers;
using Microsoft.Win32;
using Software.Runtime.Serialization;
using Solredex.CC.RegistryHelper;
using Solredex.CC.MainService;
using Solredex.CC.MainModel;
using Solredex.CC.ChatModel;
using Solredex.CC.LoginWindow;
using Solredex.CC.ChatService;
using Solredex.CC.Protocols;
using Solredex.CC.LoginService;
using Solredex.CC.PromptAppWindow;

namespace Solredex.CC
{
    /// <summary>
    /// Application class. Main creates it only after login finishes, so the constructor's Startup,
    /// Exit and unhandled-exception handlers cover only the main-window session.
    /// </summary>
    public class App : System.Windows.Application
    {
        /// <summary>
        /// Kept as one shared instance because the flicker tick uses a reference comparison against
        /// it to know which of the two icons is showing.
        /// </summary>
        public static System.Drawing.Icon m_appLogo = Solredex.CC.AppResource.Properties.Resources.Logo;

        /// <summary>
        /// The current wait dialog. It is set in Main and then read from the timer and network
        /// threads, which reach its UI only through its Dispatcher.
        /// </summary>
        private static Solredex.CC.LoginWindow.WaitWindow m_logWait = null;

        //登录成功
        private static bool isLoginSuccess = true;

        /// <summary>
        /// Login timeout. Main starts it when the token request is queued, and the friend-list
        /// handler in Reve stops it once all data has arrived.
        /// </summary>
        private static System.Timers.Timer loginTimeout = null;

        /// <summary>
        /// Configuration filled by GetRegistryConfig. Main copies it into Application.Properties,
        /// and Reve reads the document path from it directly because it runs before the App exists.
        /// </summary>
        private static HybridDictionary config = null;

        /// <summary>
        /// Started once in Main and never joined. Because it is a background thread, it does not
        /// keep the process alive after Main returns.
        /// </summary>
        public static Thread RepSendThread = null;

        public App()
        {
            // With OnLastWindowClose, Run returns when the main window and any other open windows
            // are closed, which lets Main's loop continue.
            this.ShutdownMode = ShutdownMode.OnLastWindowClose;
            this.Startup += new StartupEventHandler(Application_Startup);
            this.Exit += new ExitEventHandler(Application_Exit);
            this.DispatcherUnhandledException += new System.Windows.Threading.DispatcherUnhandledExceptionEventHandler(App_DispatcherUnhandledException);

        }

        /// <summary>
        /// Custom entry point. WPF dialogs need an STA thread, and both the login window and the
        /// wait window are shown directly from here before any Application object exists.
        /// </summary>
        [STAThreadAttribute()]
        public static void Main()
        {
            // Configuration, networking and the timer are set up once, outside the login loop, so
            // every retry reuses the same UDP service and timer.
            config = new HybridDictionary(); 
            //读取注册表系统配置
            GetRegistryConfig(config);
            InitializeNetwork(config);
            loginTimeout = new System.Timers.Timer();
            // Given in milliseconds, so 20000 ms is 20 seconds. System.Timers.Timer raises Elapsed
            // on a pool thread, which is why the handler goes through the dialog's Dispatcher.
            loginTimeout.Interval = 20000; //20秒后登录超时
            loginTimeout.Elapsed += new ElapsedEventHandler(loginTimeout_Elapsed);
            
            // The thread runs RepSend from the static data helper, which is outside this file.
            // Each request below is handed over through AddSendList with its sequence ID.
            RepSendThread = new Thread(Solredex.CC.AppStaticHelper.AppStaticData.RepSend);
            RepSendThread.Name = "RepSend";
            RepSendThread.SetApartmentState(ApartmentState.STA);
            RepSendThread.IsBackground = true;
            RepSendThread.Start();
           
                                 
            // isLoginSuccess stays true until Reve receives the friend list. When the wait dialog
            // ends any other way, the loop goes round again, clearing the groups and showing a new
            // login window, so the user can retry without restarting.
            while (isLoginSuccess)
            {
                //重新登录，清楚数据
                AppStaticHelper.AppStaticData.GroupFriendList.Clear();
                LoginWindow.LoginWindow l_login = new LoginWindow.LoginWindow();
                loginTimeout.Stop();
                l_login.config = config;
                // Only a true result together with a non-null CurrentUserInfo starts the
                // handshake. Cancelling, or any other result, goes to the else branch, which stops
                // the network and exits.
                bool? l_ret = l_login.ShowDialog();

                //登录成功，显示主界面
                if (l_ret == true && AppStaticHelper.AppStaticData.CurrentUserInfo != null)
                {
                    try
                    {
                        //登录成功，开始请求登录令牌
                        uint l_seqID = AppStaticHelper.AppStaticData.Sequence;
                        // First step of the handshake. The server's LoginTokenReply is handled in
                        // Reve, and that reply triggers the real LoginRequest.
                        LoginTokenRequest l_request = new LoginTokenRequest(Protocols.Version.V_0001, l_seqID, 10);
                        // Sends the local listening endpoints, so the server learns where this UDP
                        // service receives packets.
                        l_request.SocketAddress = AppStaticHelper.AppStaticData.GetIPEndPointListen(AppStaticHelper.AppStaticData.NetWorkServer).ToArray();
                        l_request.UserIdentity = Encoding.ASCII.GetBytes(AppStaticHelper.AppStaticData.CurrentUserInfo.UserIdentity);
                        byte[] l_buffer = new byte[2048];
                        // Serialize returns the number of bytes written. Only the first l_count
                        // bytes of the 2048-byte buffer are payload, and that count travels with
                        // the buffer as Size.
                        int l_count = l_request.Serialize(l_buffer, 0);

                        // The entry is keyed by the request's sequence ID. Reve removes every
                        // SendList entry whose ID equals the sequence in an incoming packet's
                        // header.
                        AppStaticHelper.AppStaticData.AddSendList(new SendInfoModel
                        {
                            ID = l_seqID,
                            Sendbuffer = l_buffer,
                            Size = l_count,
                            SendIp = AppStaticHelper.AppStaticData.ServerIp
                        });

                        //20秒后登录超时
                        loginTimeout.Start();
                        //打开登录等待窗体
                        m_logWait = new WaitWindow();
                        // Blocks Main until a handler closes the dialog. The friend-list handler
                        // sets DialogResult to true, while the timeout and the error paths call
                        // Close, which gives false and a new pass through the loop.
                        bool? l_retlogWait = m_logWait.ShowDialog();
                        // A true result means the whole chain from the token through the friend
                        // list has finished. At that point CurrentUserInfo.AccountID and the group
                        // list have been filled in by Reve.
                        if (l_retlogWait == true)
                        {
                            //直接登录成功，显示主窗体
                            App l_app = new App();
                            // The App must be created first, because Current refers to it. This
                            // copies ApplicationDocumentPath and ApplicationExecutionPath into
                            // Properties for the rest of the program.
                            foreach (object key in config.Keys)
                            {
                                Current.Properties.Add(key, config[key]);
                            }
                            // Per-user folder, which is the same path Reve passed to
                            // CreateLoadSQLiteDB. For a document path D and identity U it is D,
                            // then the files folder, then U.
                            string l_databasePath = Current.Properties["ApplicationDocumentPath"] + "\\Mycc Files\\" + AppStaticHelper.AppStaticData.CurrentUserInfo.UserIdentity;
                            Current.Properties["DataBasePath"] = l_databasePath;
                          
                            //加在本地化表情
                            ChatExpressionGroupDAL l_groupService = new ChatExpressionGroupDAL(Current.Properties["ApplicationExecutionPath"] + "exp.dll");
                            // Both expression lists are read from exp.dll in the executable
                            // folder. That path relies on ApplicationExecutionPath ending in a
                            // backslash.
                            List<ExpressionGroupModel> l_groupList = l_groupService.GetListArray(string.Empty);
                            ChatExpressionDAL l_expressionService = new ChatExpressionDAL(Current.Properties["ApplicationExecutionPath"] + "exp.dll");
                            List<ExpressionModel> l_expressionList = l_expressionService.GetListArray(string.Empty);
                            AppStaticHelper.AppStaticData.m_ChatExpression = new Solredex.CC.ChatExpressionWindow.ChatExpression(l_groupList, l_expressionList);

                            //把注册表中同帐号的登录数据项去除,并同步登录数据库中的登录数据
                            RegistryProvider l_regProvider = new RegistryProvider();
                            // Writes a value named after the user identity into the Record key.
                            // Application_Exit and the unhandled-exception handler delete it
                            // again.
                            l_regProvider.SetRegValue("SOFTWARE\\Mycc\\Record", AppStaticHelper.AppStaticData.CurrentUserInfo.UserIdentity, AppStaticHelper.AppStaticData.CurrentUserInfo.UserIdentity);

                            // Delete then Add keeps at most one login record per identity in the
                            // shared UserRecord.db.
                            LoginRecordDAL l_loginRecord = new LoginRecordDAL(Current.Properties["ApplicationDocumentPath"] + "\\Mycc Files\\All\\UserRecord.db");
                            l_loginRecord.Delete(AppStaticHelper.AppStaticData.CurrentUserInfo.UserIdentity);

                            // An Isrp of 0 replaces the password with an empty array before the
                            // record is saved, so it is not kept. The in-memory copy is cleared
                            // too, after the handshake has already used it.
                            if (AppStaticHelper.AppStaticData.CurrentUserInfo.Isrp == 0)//如果不保存密码则把数据库中保留的密码清空
                            {
                                AppStaticHelper.AppStaticData.CurrentUserInfo.Password = new byte[0];
                            }
                            l_loginRecord.Add(AppStaticHelper.AppStaticData.CurrentUserInfo);                            

                            AppStaticHelper.AppStaticData.MessageImage_Path = Current.Properties["ApplicationDocumentPath"] + "\\Mycc Files\\" + AppStaticHelper.AppStaticData.CurrentUserInfo.UserIdentity + "\\Image";

                            //往用户的昵称，头像，公司信息赋值
                            AccountInfoModel l_account = AppStaticHelper.AppStaticData.LocalAccountInfoModelList.FirstOrDefault(u => u.AccountID == AppStaticHelper.AppStaticData.CurrentUserInfo.AccountID);
                            // LocalAccountInfoModelList was loaded from info.db in the LoginReply
                            // handler. Without a cached entry, only the default images are set and
                            // the name fields keep whatever the login set.
                            if (l_account != null)
                            {
                                AppStaticHelper.AppStaticData.CurrentUserInfo.RealName = l_account.RealName;
                                AppStaticHelper.AppStaticData.CurrentUserInfo.Position = l_account.Position;
                                AppStaticHelper.AppStaticData.CurrentUserInfo.CompanyName = l_account.CompanyName;
                                // Each image falls back to its default on its own. For example, a
                                // cached account with an avatar but no logo keeps its avatar and
                                // gets the default logo.
                                AppStaticHelper.AppStaticData.CurrentUserInfo.AvatorImage = l_account.AvatorImage == null ? AppStaticHelper.AppStaticData.DefaultAvatorImage : l_account.AvatorImage;
                                AppStaticHelper.AppStaticData.CurrentUserInfo.LogoImage = l_account.LogoImage == null ? AppStaticHelper.AppStaticData.DefaultLogoImage : l_account.LogoImage;
                                AppStaticHelper.AppStaticData.CurrentUserInfo.CardImage = l_account.CardImage == null ? AppStaticHelper.AppStaticData.DefaultCardImage : l_account.CardImage;
                            }
                            else
                            {
                                AppStaticHelper.AppStaticData.CurrentUserInfo.AvatorImage = AppStaticHelper.AppStaticData.DefaultAvatorImage;
                                AppStaticHelper.AppStaticData.CurrentUserInfo.LogoImage = AppStaticHelper.AppStaticData.DefaultLogoImage;
                                AppStaticHelper.AppStaticData.CurrentUserInfo.CardImage = AppStaticHelper.AppStaticData.DefaultCardImage;
                            }

                            //把自已添加至Friend第一位                            
                            lock(AppStaticHelper.AppStaticData.GroupFriendList)
                            {
                                // Index 0 holds the null-ID group that the GroupDataReply handler
                                // inserted in front of the server groups, so the user appears
                                // first in that group.
                                AppStaticHelper.AppStaticData.GroupFriendList[0].FriedList.Insert(0, AppStaticHelper.AppStaticData.CurrentUserInfo);
                            }                            

                            // IsAutoHide is set before Run. SysTray_StateChanged hides the window
                            // when it is minimized, and it is wired to the new App instance
                            // because it reads that App's MainWindow.
                            MainWindow l_mainWindow = new MainWindow();
                            l_mainWindow.IsAutoHide = true;
                            l_mainWindow.StateChanged += l_app.SysTray_StateChanged;
                            Current.MainWindow = l_mainWindow;
                            // Run blocks until shutdown. Because isLoginSuccess is false by then,
                            // the while loop ends and Main returns.
                            l_app.Run(l_mainWindow);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any failure while building the session is shown in a message box. The
                        // loop then repeats only if isLoginSuccess is still true.
                        System.Windows.MessageBox.Show("app:" + ex.Message);
                    }
                }
                else
                {
                    // Leaving the login window unsuccessfully stops the UDP service and ends Main.
                    // The background RepSend thread does not prevent the process from exiting.
                    if (AppStaticHelper.AppStaticData.NetWorkServer != null)
                    {
                        AppStaticHelper.AppStaticData.NetWorkServer.Stop();
                    }
                    return;
                }
            }
        }

        /// <summary>
        /// Fires on a timer pool thread 20 seconds after the token request unless the friend-list
        /// handler stops it first.
        /// </summary>
        private static void loginTimeout_Elapsed(object sender, ElapsedEventArgs e)
        {
            m_logWait.Dispatcher.BeginInvoke(new Action(() =>
            {
                // Stopped inside the dispatcher call, because the timer repeats by default and
                // would otherwise raise the warning again every interval.
                loginTimeout.Stop();
                WarningWindow l_window = new WarningWindow();
                l_window.Owner = m_logWait;
                l_window.SetWarningText("连接服务器超时！");
                l_window.ShowDialog();
                // Closing without a DialogResult makes ShowDialog in Main return false, so Main
                // shows the login window again.
                m_logWait.Close();
            }));
        }


        /// <summary>
        /// Binds to any local address on port 0, so the system picks a free port.
        /// GetIPEndPointListen later reports that endpoint to the server.
        /// </summary>
        public static void InitializeNetwork(HybridDictionary config)
        {
            // Creates the shared UDP service. Every incoming datagram goes to Reve and every
            // network state change goes to netstate.
            AppStaticHelper.AppStaticData.NetWorkServer = new Software.Net.Sockets.UdpService(System.Net.IPAddress.Any, 0);
            AppStaticHelper.AppStaticData.NetWorkServer.NetworkEventHendler += new Software.Net.NetworkServiceEvent(netstate);
            AppStaticHelper.AppStaticData.NetWorkServer.ReceiveEventHendler += new Software.Net.ReceiveEvent(Reve);
            AppStaticHelper.AppStaticData.NetWorkServer.Start();

        }
        public static void netstate(Software.Net.NetworkState state)
        {

        }

        /// <summary>
        /// Receive handler and the login state machine. It parses the common header and drops the
        /// matching pending request, then branches on Command. Each successful reply queues the
        /// next request: token, then login, then login record and group list, then friend list.
        /// </summary>
        public static void Reve(byte[] message, IPEndPoint ep)
        {
            Thread.Sleep(1000);
            //判断为那个类型的包，处理不同的包
            Head l_ph = new Head();
            // The header is read from offset 0 for every packet, and each command's reply is then
            // deserialized again from offset 0 of the same buffer.
            l_ph.Deserialize(message, 0);
            lock (AppStaticHelper.AppStaticData.SendList)
            {
                // Removing by the header's sequence clears the request this packet answers. An
                // unknown sequence removes nothing.
                AppStaticHelper.AppStaticData.SendList.RemoveAll(m => m.ID == l_ph.Sequence);
            }

            if (l_ph.Command == Commands.LoginTokenReply)
            {
                //登录令牌回复
                LoginTokenReply l_loginToken = new LoginTokenReply();
                l_loginToken.Deserialize(message, 0);
                // Token OK leads to the LoginRequest. An error result only shows a warning, and
                // the wait dialog stays open until the timeout closes it.
                if (l_loginToken.MessageCode == MessageCode.OK)
                {
                    uint l_seqID = AppStaticHelper.AppStaticData.Sequence;
                    LoginRequest l_request = new LoginRequest(Protocols.Version.V_0001, l_seqID, 10);
                    //为当前用户为登录令牌赋值
                    lock (AppStaticHelper.AppStaticData.CurrentUserInfo)
                    {
                        // The token is stored as ASCII text on the user and also forwarded as raw
                        // bytes in the request.
                        AppStaticHelper.AppStaticData.CurrentUserInfo.Token = Encoding.ASCII.GetString(l_loginToken.LoginToken);
                        l_request.UserIdentity = Encoding.ASCII.GetBytes(AppStaticHelper.AppStaticData.CurrentUserInfo.UserIdentity);
                        l_request.Password = AppStaticHelper.AppStaticData.CurrentUserInfo.Password;
                        l_request.LoginToken = l_loginToken.LoginToken;
                        l_request.SocketAddress = AppStaticHelper.AppStaticData.GetIPEndPointListen(AppStaticHelper.AppStaticData.NetWorkServer).ToArray();
                        // Any active state other than OnLine is sent as Hidden. For example, a
                        // user who chose Busy logs in as Hidden.
                        l_request.ActiveState = AppStaticHelper.AppStaticData.CurrentUserInfo.ActiveState == ActiveStates.OnLine ? ActiveStates.OnLine : ActiveStates.Hidden;
                    }
                    byte[] l_buffer = new byte[2048];
                    int l_count = l_request.Serialize(l_buffer, 0);

                    AppStaticHelper.AppStaticData.AddSendList(new SendInfoModel
                    {
                        ID = l_seqID,
                        Sendbuffer = l_buffer,
                        Size = l_count,
                        SendIp = AppStaticHelper.AppStaticData.ServerIp
                    });
                }
                else if (l_loginToken.MessageCode == MessageCode.Errer)
                {
                    m_logWait.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        WarningWindow l_window = new WarningWindow();
                        l_window.SetWarningText("连接服务器错错,代码x100000215！");
                        l_window.ShowDialog();
                    }));
                }
            }
            else if (l_ph.Command == Commands.LoginReply)
            {
                //登录回复
                LoginReply lr = new LoginReply();
                // An OK reply carries the SessionKey, which becomes the user's AccountID and the
                // session key for the following requests.
                lr.Deserialize(message, 0);
                if (lr.MessageCode == MessageCode.OK)
                {
                    try
                    {
                        //开始发送登录记录包
                        CreateLoadSQLiteDB(AppStaticHelper.AppStaticData.CurrentUserInfo.UserIdentity, config["ApplicationDocumentPath"] + "\\Mycc Files\\" + AppStaticHelper.AppStaticData.CurrentUserInfo.UserIdentity);

                        lock (AppStaticHelper.AppStaticData.CurrentUserInfo)
                        {
                            AppStaticHelper.AppStaticData.CurrentUserInfo.AccountID = lr.SessionKey;
                        }
                        uint l_seqID = AppStaticHelper.AppStaticData.Sequence;
                       
                        LoginRecordRequest l_request = new LoginRecordRequest(Protocols.Version.V_0001, l_seqID, 10);
                        //获取本机操作系统
                        RegistryKey key = Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Windows NT\\CurrentVersion");
                        // The Windows product name from the registry is sent as UTF-16 bytes, like
                        // the client name and version below.
                        l_request.Platform = System.Text.Encoding.Unicode.GetBytes(DigitalHelper.DigitalConvert.ToString(key.GetValue("ProductName"), ""));
                        key.Close();
                        l_request.SessionKey = lr.SessionKey;
                        l_request.UserAgent = null;
                        l_request.UserIdentity = lr.UserIdentity;
                        l_request.Client = System.Text.Encoding.Unicode.GetBytes(AppStaticHelper.AppStaticData.ClientName);
                        l_request.ClientVersion = System.Text.Encoding.Unicode.GetBytes(AppStaticHelper.AppStaticData.ClientVersion);                      
                        
                        byte[] l_buffer = new byte[2048];
                        int l_count = l_request.Serialize(l_buffer, 0);

                        AppStaticHelper.AppStaticData.AddSendList(new SendInfoModel
                        {
                            ID = l_seqID,
                            Sendbuffer = l_buffer,
                            Size = l_count,
                            SendIp = AppStaticHelper.AppStaticData.ServerIp
                        });
                        //开始读取本地数据，如果存在，则加载本地数据，
                        UserInfoDAL l_localINfo = new UserInfoDAL(config["ApplicationDocumentPath"] + "\\Mycc Files\\" + AppStaticHelper.AppStaticData.CurrentUserInfo.UserIdentity + "\\info.db");
                        // Only the first row of info.db is used. Its Carte blob holds a
                        // binary-serialized group collection, and every account in every group of
                        // it is added to the local cache.
                        List<CarteInfoModel> l_localList = l_localINfo.GetListArray(string.Empty);
                        if (l_localList != null && l_localList.Count > 0)
                        {
                            ObservableCollection<CarteGroup> l_getLoacal = (ObservableCollection<CarteGroup>)Binary.Deserialize(l_localList[0].Carte);
                            foreach (CarteGroup g in l_getLoacal)
                            {
                                foreach (AccountInfoModel a in g.FriedList)
                                {
                                    AppStaticHelper.AppStaticData.LocalAccountInfoModelList.Add(a);
                                }
                            }
                        }
                        //开始发送获取服务器群组列表包
                        l_seqID = AppStaticHelper.AppStaticData.Sequence;
                        // The group-list request is queued in the same handler as the login
                        // record, without waiting for a reply to the record.
                        GroupDataRequest l_reqGroup = new GroupDataRequest(Protocols.Version.V_0001, l_seqID, Flags.DataDownload);
                                              
                        lock (AppStaticHelper.AppStaticData.CurrentUserInfo)
                        {
                            // AccountID was set from the reply's SessionKey above, so this sends
                            // that same key back as a uint.
                            l_reqGroup.SessionKey = (uint)AppStaticHelper.AppStaticData.CurrentUserInfo.AccountID;
                        }
                        l_reqGroup.UserIdentity = Encoding.ASCII.GetBytes(AppStaticHelper.AppStaticData.CurrentUserInfo.UserIdentity);
                        l_buffer = new byte[2048];
                        l_count = l_reqGroup.Serialize(l_buffer, 0);

                        AppStaticHelper.AppStaticData.AddSendList(new SendInfoModel
                        {
                            ID = l_seqID,
                            Sendbuffer = l_buffer,
                            Size = l_count,
                            SendIp = AppStaticHelper.AppStaticData.ServerIp
                        });
                    }
                    catch (Exception ex)
                    {
                        m_logWait.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            WarningWindow.Show(m_logWait, "登录失败：" + ex.Message);
                            m_logWait.Close();
                        }));
                    }
                }
                else if (lr.MessageCode == MessageCode.LoginErrer)
                {
                    m_logWait.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        WarningWindow l_window = new WarningWindow();
                        l_window.SetWarningText("您输入的密码有误！");
                        l_window.Owner = m_logWait;
                        l_window.ShowDialog();
                        m_logWait.Close();
                    }));
                    return;
                }
                else if (lr.MessageCode == MessageCode.Errer)
                {
                    return;
                }
            }
            else if (l_ph.Command == Commands.GroupDataReply)
            {
                //接到服务器群组回复后再发送接收好友列表请求，先闯创建数据包，从群组列表中获取群组编号
                GroupDataReply l_reply = new GroupDataReply();
                l_reply.Deserialize(message, 0);
                // NotLogin ends handling. Nothing further is sent, so the wait dialog stays open
                // until the timeout closes it.
                if (l_reply.MessageCode == MessageCode.NotLogin)
                {
                    //未登录
                    return;
                }
                // Only download replies are processed. If GroupCount does not match the parsed
                // record count, no friend request is sent and the login waits for the timeout.
                if (l_reply.Flag == Flags.DataDownload)
                {
                    //从子线程更新UI,声明一个线程更新委托
                    Action ac = null;

                    ObservableCollection<CarteGroup> l_getGroupList = new ObservableCollection<CarteGroup>();
                    if (l_reply.GroupData != null)
                    {
                        MemoryStream ms = new MemoryStream(l_reply.GroupData);
                        // Each group record is 24 bytes: an 8-byte BitConverter Int64 ID and 16
                        // bytes of UTF-16 name, which is 8 characters padded with zeros. For
                        // example, 48 bytes of GroupData give 2 groups.
                        for (int i = 0; i < ms.Length; i += 24)
                        {
                            CarteGroup group = new CarteGroup();
                            byte[] byt = new byte[8];
                            ms.Read(byt, 0, byt.Length);
                            group.GroupID = BitConverter.ToInt64(byt, 0);

                            byt = new byte[16];
                            ms.Read(byt, 0, byt.Length);
                            // Trim removes the zero padding, so a 3-character name keeps only its
                            // 3 characters.
                            group.GroupName = Encoding.Unicode.GetString(byt, 0, byt.Length).Trim('\0');

                            l_getGroupList.Add(group);
                        }
                    }

                    // The check compares the header's GroupCount with the parsed list. With
                    // GroupCount 2 and 48 bytes of data it passes, with 1 it fails.
                    if (l_reply.GroupCount == l_getGroupList.Count)
                    {
                        if (ac == null)
                        {
                            ac = new Action(() =>
                            {
                                lock (AppStaticHelper.AppStaticData.GroupFriendList)
                                {
                                    foreach (CarteGroup group in l_getGroupList)
                                    {
                                        AppStaticHelper.AppStaticData.GroupFriendList.Add(group);
                                    }                                    

                                    // Runs on the UI thread, because the list is bound in the UI.
                                    // The result is the catch-all group with a null ID at index 0,
                                    // then the server groups in order, then the stranger group
                                    // last.
                                    AppStaticHelper.AppStaticData.GroupFriendList.Insert(0, new CarteGroup() { GroupID = null, GroupName = "我的关系" });
                                    AppStaticHelper.AppStaticData.GroupFriendList.Add(new CarteGroup() { GroupID = AppStaticHelper.AppStaticData.GroupID_Stranger, GroupName = "陌生人" });
                                }
                            });
                        }
                        // Dispatched asynchronously, so the friend request below is queued without
                        // waiting for the groups to be added.
                        m_logWait.Dispatcher.BeginInvoke(ac);

                        //发送获取好友列表请求
                        uint l_seqID = AppStaticHelper.AppStaticData.Sequence;
                        FriendDataRequest l_reqFriend = new FriendDataRequest(Protocols.Version.V_0001, l_seqID, Flags.DataDownload);
                        lock (AppStaticHelper.AppStaticData.CurrentUserInfo)
                        {
                            // Value throws if AccountID is null. The LoginReply handler sets it
                            // before the group request is sent.
                            l_reqFriend.SessionKey = (uint)AppStaticHelper.AppStaticData.CurrentUserInfo.AccountID.Value;
                            l_reqFriend.UserIdentity = Encoding.ASCII.GetBytes(AppStaticHelper.AppStaticData.CurrentUserInfo.UserIdentity);
                        }
                        byte[] l_buffer = new byte[2048];
                        int l_count = l_reqFriend.Serialize(l_buffer, 0);

                        AppStaticHelper.AppStaticData.AddSendList(new SendInfoModel
                        {
                            ID = l_seqID,
                            Sendbuffer = l_buffer,
                            Size = l_count,
                            SendIp = AppStaticHelper.AppStaticData.ServerIp
                        });
                        return;
                    }
                }
            }
            else if (l_ph.Command == Commands.FriendDataReply)
            {
                //接收好友数据回复，先拆分包并创建，跟新GroupFriendList数据源，创建data数据源
                FriendDataReply l_reply = new FriendDataReply();
                l_reply.Deserialize(message, 0);
                if (l_reply.MessageCode == MessageCode.NotLogin)
                {
                    //未登录回复
                    return;
                }
                if (l_reply.Flag == Flags.DataDownload)
                {
                    lock (AppStaticHelper.AppStaticData.GroupFriendList)
                    {
                        if (l_reply.FriendData != null)
                        {
                            MemoryStream ms = new MemoryStream(l_reply.FriendData);
                            // Each friend record is 32 bytes: an 8-byte account ID, an 8-byte
                            // group ID, and 16 bytes of ASCII identity padded with zeros.
                            for (int i = 0; i < ms.Length; i += 32)
                            {
                                AccountInfoModel fried = new AccountInfoModel();
                                byte[] byt = new byte[8];
                                ms.Read(byt, 0, byt.Length);
                                fried.AccountID = BitConverter.ToInt64(byt, 0);

                                byt = new byte[8];
                                ms.Read(byt, 0, byt.Length);
                                long l_id = BitConverter.ToInt64(byt, 0);
                                // A group ID of 0 becomes null. AddGroupFriend then cannot match
                                // it to a server group and puts the friend in the group at index
                                // 0.
                                fried.GroupID = l_id == 0 ? null : (long?)l_id;

                                byt = new byte[16];
                                ms.Read(byt, 0, byt.Length);
                                fried.UserIdentity = Encoding.ASCII.GetString(byt, 0, byt.Length).Trim('\0');

                                //获取Friended对应组关系
                                AppStaticHelper.AppStaticData.GroupFriendList.FirstOrDefault(g => g.GroupID == fried.GroupID);

                                //从本地化列表中获取用户对应的昵称，头像，公司姓名，名片信息
                                AccountInfoModel l_account = AppStaticHelper.AppStaticData.LocalAccountInfoModelList.FirstOrDefault(u => u.AccountID == fried.AccountID);
                                // Fills display fields from the cache loaded out of info.db.
                                // Friends not in the cache get only the default avatar, logo and
                                // card images.
                                if (l_account != null)
                                {
                                    fried.RealName = l_account.RealName;
                                    fried.Position = l_account.Position;
                                    fried.CompanyName = l_account.CompanyName;
                                    fried.AvatorImage = l_account.AvatorImage == null ? AppStaticHelper.AppStaticData.DefaultAvatorImage : l_account.AvatorImage;
                                    fried.LogoImage = l_account.LogoImage == null ? AppStaticHelper.AppStaticData.DefaultLogoImage : l_account.LogoImage;
                                    fried.CardImage = l_account.CardImage == null ? AppStaticHelper.AppStaticData.DefaultCardImage : l_account.CardImage;
                                }
                                else
                                {
                                    fried.AvatorImage = AppStaticHelper.AppStaticData.DefaultAvatorImage;
                                    fried.LogoImage = AppStaticHelper.AppStaticData.DefaultLogoImage;
                                    fried.CardImage = AppStaticHelper.AppStaticData.DefaultCardImage;
                                }
                                //添加到对应于GroupFriendList中
                                Thread l_addThread = new Thread(AddGroupFriend);
                                // Each friend gets its own foreground thread, so the process stays
                                // alive until all of them have finished. They share
                                // GroupFriendList through its lock.
                                l_addThread.Name = "AddGroupFriendListThread";
                                l_addThread.SetApartmentState(ApartmentState.STA);
                                l_addThread.IsBackground = false;
                                l_addThread.Start(fried);
                            }
                        }
                        // After every record has been handed off, the timeout is cancelled and the
                        // login is marked complete, which ends Main's loop after the main window
                        // closes.
                        loginTimeout.Stop();
                        //下载完全部服务器数据，关闭等待界面，显示主界面
                        isLoginSuccess = false;
                        m_logWait.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            // Sets DialogResult only while it is still unset or false. Setting it
                            // to true closes the dialog, and ShowDialog in Main then returns true.
                            if (m_logWait.DialogResult == null || m_logWait.DialogResult == false)
                            {                                
                                //注销对应的等待界面的对话
                                m_logWait.DialogResult = true;
                            }
                        }));
                    }
                }
            }
        }

        /// <summary>
        /// Puts one friend into the group whose ID matches its GroupID. If no group matches, for
        /// example with a null ID or a group that has not been added yet, the friend goes to the
        /// group at index 0.
        /// </summary>
        private static void AddGroupFriend(object obj)
        {
            AccountInfoModel model = obj as AccountInfoModel;
            // The same lock object is used by Main and Reve, so additions from several friend
            // threads do not interleave.
            lock (AppStaticHelper.AppStaticData.GroupFriendList)
            {
                //组不在列表中的好友放到“我的关系”
                CarteGroup l_group = AppStaticHelper.AppStaticData.GroupFriendList.FirstOrDefault(m => m.GroupID == model.GroupID) ?? AppStaticHelper.AppStaticData.GroupFriendList[0];
                l_group.FriedList.Add(model);
            }
        }



        /// <summary>
        /// 从注册表中获取系统配置信息
        /// </summary>
        private static void GetRegistryConfig(HybridDictionary config)
        {
            // Builds the startup configuration. The Record key is prepared only when this is the
            // only running process with this name, and then the document and execution paths are
            // resolved.
            RegistryProvider l_regProvider = new RegistryProvider();
            System.Diagnostics.Process l_current = System.Diagnostics.Process.GetCurrentProcess();
            System.Diagnostics.Process[] l_samePro = System.Diagnostics.Process.GetProcessesByName(l_current.ProcessName);
            // With another instance already running, the Record key is left as it is, so that
            // instance's entries are kept.
            if (l_samePro.Length <= 1)
            {
                // If the key exists its entries are cleared, otherwise it is created, along with
                // its parent key when that is also missing.
                if (l_regProvider.IsRegeditExit("SOFTWARE\\Mycc\\Record"))
                {
                    l_regProvider.ClearRegistryItem("SOFTWARE\\Mycc\\Record");
                }
                else
                {
                    if (l_regProvider.IsRegeditExit("SOFTWARE\\Mycc") == false)
                    {
                        //创建注册表程序项和登录项                       
                        l_regProvider.CreateRegEditItem("SOFTWARE", "Mycc");
                        l_regProvider.CreateRegEditItem("SOFTWARE\\Mycc", "Record");
                    }
                    else
                    {
                        //创建登录注册项                        
                        l_regProvider.CreateRegEditItem("SOFTWARE\\Mycc", "Record");
                    }
                }
            }
            // A configured document path takes priority. Without one, the user's Personal folder
            // is used. Either way the files subfolder is created if it is missing.
            string l_docPath = l_regProvider.GetRegValue("SOFTWARE\\Mycc", "AppDocumentPath");
            if (l_docPath != null)
            {
                //如不不存在，则创建文件夹
                if (!Directory.Exists(l_docPath + "\\Mycc Files"))
                {
                    Directory.CreateDirectory(l_docPath + "\\Mycc Files");
                }
            }
            else
            {
                //获取系统文档路径                
                l_docPath = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                //如不不存在，则创建文件夹
                if (!Directory.Exists(l_docPath + "\\Mycc Files"))
                {
                    Directory.CreateDirectory(l_docPath + "\\Mycc Files");
                }
            }
            // Stored without a trailing separator. Callers append a backslash followed by the
            // folder name.
            config["ApplicationDocumentPath"] = l_docPath;
            // Stored with a trailing backslash, so file names such as exp.dll can be appended
            // directly.
            config["ApplicationExecutionPath"] = System.Windows.Forms.Application.StartupPath + "\\";

        }

        /// <summary>
        /// Creates the user folder and any of the four SQLite databases that are missing, each with
        /// one table. Existing files are left as they are, and any exception is swallowed, so a
        /// failure here only shows up later when a file is read.
        /// </summary>
        private static void CreateLoadSQLiteDB(string account, string path)
        {
            try
            {
                //首先创建用户文档文件夹
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                //加中聊天数据库
                if (!File.Exists(path + "\\msg.db"))
                {
                    // Each file is created only when it does not exist, so tables from earlier
                    // sessions and their data are kept.
                    CreateSqliteDataTable l_tool = new CreateSqliteDataTable(path + "\\msg.db");
                    l_tool.CreateTable("CREATE TABLE ChatMessages(ID INTEGER PRIMARY KEY AUTOINCREMENT,Account TEXT,Message BLOB,SendTime Datetime)");
                }
                //如果用户信息数据库不存在，则创建用户信息数据库
                if (!File.Exists(path + "\\info.db"))
                {
                    CreateSqliteDataTable l_tool = new CreateSqliteDataTable(path + "\\info.db");
                    l_tool.CreateTable("CREATE TABLE UserInfo(CarteID INTEGER,Carte BLOB)");
                }
                //加载提醒数据库
                if (!File.Exists(path + "\\remin.db"))
                {
                    CreateSqliteDataTable l_tool = new CreateSqliteDataTable(path + "\\remin.db");
                    l_tool.CreateTable("CREATE TABLE Remind(ID INTEGER PRIMARY KEY AUTOINCREMENT,Title TEXT,Type INTEGER,Week INTEGER,RemindTime Datatime,Remarks TEXT,SoundFileUrl TEXT,CreateTime Datatime,IsOpen INTEGER)");
                }
                //加载今日任务数据库
                if (!File.Exists(path + "\\individualtask.db"))
                {
                    CreateSqliteDataTable l_tool = new CreateSqliteDataTable(path + "\\individualtask.db");
                    l_tool.CreateTable("CREATE TABLE IndividualTask(ID INTEGER PRIMARY KEY AUTOINCREMENT,Title TEXT,IndividualTaskTime Datatime,Remarks TEXT)");
                }

            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Only creates and wires the flicker timer with a 500 ms interval. Starting it is left to
        /// other code.
        /// </summary>
        void Application_Startup(object sender, StartupEventArgs e)
        {
            AppStaticHelper.AppStaticData.NotifyIconFlicker_Timer = new System.Windows.Forms.Timer();
            AppStaticHelper.AppStaticData.NotifyIconFlicker_Timer.Interval = 500;
            AppStaticHelper.AppStaticData.NotifyIconFlicker_Timer.Tick += new System.EventHandler(m_NotifyIconFlicker_Timer_Tick);
        }

        /// <summary>
        /// Stops the network and releases the tray icon when the application shuts down.
        /// </summary>
        void Application_Exit(object sender, ExitEventArgs e)
        {
            if (AppStaticHelper.AppStaticData.NotifyIcon != null)
            {
                AppStaticHelper.AppStaticData.NotifyIcon.Dispose();
            }
            if (AppStaticHelper.AppStaticData.NetWorkServer != null)
            {
                AppStaticHelper.AppStaticData.NetWorkServer.Stop();
            }
            //删除注册表中的注册表项
            RegistryProvider l_regProvider = new RegistryProvider();
            // Removes the identity value added to the Record key after login, using the same key
            // path Main wrote to.
            l_regProvider.DeleteRegistryValue("SOFTWARE\\Mycc\\Record", AppStaticHelper.AppStaticData.CurrentUserInfo.UserIdentity);            
        }

        /// <summary>
        /// Deletes the same registry value on an unhandled UI exception. It does not set Handled,
        /// so the exception still follows the default path.
        /// </summary>
        void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            RegistryProvider l_regProvider = new RegistryProvider();
            l_regProvider.DeleteRegistryValue("SOFTWARE\\Mycc\\Record", AppStaticHelper.AppStaticData.CurrentUserInfo.UserIdentity);            
        }

        /// <summary>
        /// Every tick swaps the tray icon between the logo and a transparent icon. At 500 ms this
        /// gives one full blink per second.
        /// </summary>
        void m_NotifyIconFlicker_Timer_Tick(object sender, EventArgs e)
        {
            // A reference comparison. Any icon other than the shared logo instance is treated as
            // the off phase and replaced by the logo.
            if (AppStaticHelper.AppStaticData.NotifyIcon.Icon == m_appLogo)
            {
                AppStaticHelper.AppStaticData.NotifyIcon.Icon = AppResource.Properties.Resources.FlickerTransparent;
            }
            else
            {
                AppStaticHelper.AppStaticData.NotifyIcon.Icon = m_appLogo;
            }
        }

        /// <summary>
        /// Hides the main window when it is minimized, so it leaves the taskbar. Restoring it is
        /// left to other code.
        /// </summary>
        void SysTray_StateChanged(object sender, EventArgs e)
        {

            if (this.MainWindow.WindowState == WindowState.Minimized)
            {
                this.MainWindow.Visibility = Visibility.Hidden;
            }
        }



    }
}
