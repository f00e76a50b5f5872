/*
 * Runs the main window of a contacts-and-chat client: left and bottom menu buttons swap feature
 * controls into Grid_Control, a tray icon restores the window or opens unread chats, and timers
 * keep presence in step with a server. Each outgoing request is serialized into a 2048-byte buffer
 * and queued with AppStaticData.AddSendList under a fresh sequence number. Reve replaces App.Reve
 * as the receive handler on load; it drops queued entries whose sequence matches an incoming
 * header, then acts on the command. Thread-pool timers and UI code share
 * AppStaticData.GroupFriendList, so each loop over it runs under a lock on the list, and
 * network-driven UI work goes through Dispatcher.BeginInvoke.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Microsoft.Win32;
using Solredex.CC.AppStaticHelper;
using Solredex.CC.AutoCompleteContorl;
using Solredex.CC.CarteManageUserControl;
using Solredex.CC.CreateCarteUserControl;
using Solredex.CC.Protocol;
using Solredex.CC.SearchContact;
using Solredex.CC.Protocols;
using Solredex.CC.ContactsManagerControl;
using Solredex.CC.RemindUserControl;
using Solredex.CC.MainModel;
using Solredex.CC.LoginService;
using Solredex.CC.MainService;
using Solredex.CC.LoginModel;
using Solredex.CC.WindowHelper;
using Solredex.CC.DigitalHelper;
using Solredex.CC.ChatService;
using Solredex.CC.ChatWindow;
using Solredex.CC.Mini;
using Solredex.CC.PromptAppWindow;
using Solredex.CC.ClosePromptWindow;
using Solredex.CC.MainWindowContorl;
using Solredex.CC.ChatModel;
using Version = Solredex.CC.Protocols.Version;
using WebServices = Solredex.CC.AppStaticHelper.WebServices;

namespace Solredex.CC
{
    public partial class MainWindow : BaseMainWindow
    {
        /// <summary>
        /// Hooks Loaded and Closed, which do the real set-up and the shutdown saving, and creates
        /// the tray icon while the window is still being constructed.
        /// </summary>
        public MainWindow() 
        {
            InitializeComponent();
            
            this.Loaded += new RoutedEventHandler(MainWindow_Loaded);
            
            //Closed事件关闭方法
            this.Closed += new EventHandler(MainWindow_Closed);
            // NotifyIcon reads CurrentUserInfo for its tooltip, so the logged-in user must already
            // be in AppStaticData when the window is constructed.
            NotifyIcon();
        }

        #region 变量

        /// <summary>
        /// Checked every 59 seconds against the reminder database; it is stopped when the account
        /// is signed in elsewhere, so no reminder pops up during that forced shutdown.
        /// </summary>
        private DispatcherTimer m_RemindAvatarTimer;  //约定行动提醒定时器
        /// <summary>
        /// Every 15 seconds it resends the user's own status to the server; it is also stopped on a
        /// forced logout.
        /// </summary>
        private DispatcherTimer m_ApplicationHeartbeatUserStatusTime;  //用户状态心跳
        /// <summary>
        /// Sends one keep-alive per second; the replies come back through Reve as KeepAlive
        /// packets.
        /// </summary>
        private DispatcherTimer m_ApplicationNetStatusTime;  //网络心跳
        /// <summary>
        /// Null while no mini window is open; closeMini sets it back to null when the mini window
        /// reports closing, so the next click builds a new one.
        /// </summary>
        private MiniWindow m_MiniWindow;  //迷你版窗口
        /// <summary>
        /// Opens the mini window once, 30 seconds after load, and is then set to null; if the user
        /// opens the mini window first, the click handler stops it.
        /// </summary>
        private DispatcherTimer m_MiniTimer;  //进入迷你版的定时器
        /// <summary>
        /// A thread-pool timer, so its callback runs off the UI thread and depends on the lock on
        /// GroupFriendList for safe access to the friend list.
        /// </summary>
        private System.Threading.Timer m_ActiveStateTimer;  //登陆状态心跳
        /// <summary>
        /// A thread-pool timer that refreshes friend profiles from the web service once per period
        /// of 86,400,000 ms, which is 24 hours.
        /// </summary>
        private System.Threading.Timer m_MainTimer;  //每天更新账户信息
        /// <summary>
        /// Holds the UserIdentity taken from the value half of the chosen autocomplete pair, not
        /// the text shown in the box; empty means nothing has been picked.
        /// </summary>
        private string m_autoSelectValue = string.Empty;  //人脉搜索框中的值

        #endregion

        #region App加载和关闭

        //App加载
        void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Binds the window to the logged-in user's model, so XAML bindings and the menu
            // buttons that inherit DataContext see CurrentUserInfo.
            this.DataContext =AppStaticData.CurrentUserInfo;

            // Called with null arguments to build the shared contacts control first, so
            // Grid_Control.Children[0] exists before Grid_ControlClear or any other menu click
            // uses it.
            bnt_ContactsControl_Click(null, null);

            // The status list is filled before SelectionChanged is subscribed below. The handler
            // then sees no change while the list loads, and the first change it sees is the one
            // LoginStatusShow makes at the end.
            cbox_State.ItemsSource = AppStaticData.LoginStatusList;
           
            
            //初始化CardLayerWindow
            Application.Current.Properties["CardLayerWindow"] = new ContactsManagerControl.CardLayerWindow();

            // Places the window 2 units from the right and bottom edges of the work area.
            SetWindowStartupLocation(this, 2, 2);
            bnt_Minimize.Click += new RoutedEventHandler(bnt_Minimize_Click);
            bnt_Close.Click += new RoutedEventHandler(bnt_Close_Click);
            bnt_sys.Click += new RoutedEventHandler(bnt_sys_Click);
            // Subscribed before LoginStatusShow runs, so that the selection made in code
            // broadcasts the starting status to the server and to friends.
            cbox_State.SelectionChanged += new SelectionChangedEventHandler(cbox_State_SelectionChanged);

            // BindFunctionMenu stores the "LeftMenuFunction" list with Properties.Add, which
            // throws on a duplicate key, so this load path must run only once per application.
            BindFunctionMenu();
            InitializeRemind();
            // Takes over the network receive event from App.Reve. From here on every incoming
            // packet is handled by this window's Reve.
            InitializeUserInfo();

            // Starts the mini, status, keep-alive, presence and daily-refresh timers; the two
            // thread-pool timers fire for the first time after 2 seconds.
            InitializemApplicationTimer();//初始化各个定时器

            // Selecting the stored ActiveState raises cbox_State_SelectionChanged, which announces
            // the status; if no list entry matches, nothing is selected and nothing is sent.
            LoginStatusShow(AppStaticData.CurrentUserInfo.ActiveState);
        }

        //App关闭
        void MainWindow_Closed(object sender, EventArgs e)
        {
            // Replaces the saved login record for this identity: the old row is deleted and the
            // current model is added back, so the record reflects the state at close.
            LoginRecordDAL lr = new LoginRecordDAL(Application.Current.Properties["ApplicationDocumentPath"] + @"\Mycc Files\All\UserRecord.db");
            lr.Delete(AppStaticData.CurrentUserInfo.UserIdentity);
            // When Isrp is 0 the password bytes are blanked before saving, so the stored record
            // keeps no password; the in-memory model is blanked as well.
            if (AppStaticData.CurrentUserInfo.Isrp == 0)
            {
                AppStaticData.CurrentUserInfo.Password = new byte[0];
            }
            lr.Add(AppStaticData.CurrentUserInfo);

            //生成名片信息文件
            UserInfoDAL dal = new UserInfoDAL(Application.Current.Properties["DataBasePath"] + @"\info.db");
            // Saves the whole group-and-friend tree as a binary blob keyed by the account ID. The
            // explicit Int32 cast of the nullable ID throws if the ID is null.
            dal.Create(new CarteInfoModel()
            {
                CarteID = (Int32)AppStaticData.CurrentUserInfo.AccountID,
                Carte = Software.Runtime.Serialization.Binary.Serialize(AppStaticData.GroupFriendList)
            });

            //发送离线状态
            uint Sequence = AppStaticData.Sequence;
            // The logout is sent at once with NetWorkServer.Send rather than queued with
            // AddSendList, so it goes out directly, before the one-second pause.
            LogoutRequest logoutRequest = new LogoutRequest(Version.V_0001, Sequence, 10);
            logoutRequest.UserIdentity = Encoding.ASCII.GetBytes(AppStaticData.CurrentUserInfo.UserIdentity);
            // The account ID doubles as the session key in most requests this window builds; the
            // uint cast keeps only its low 32 bits.
            logoutRequest.SessionKey = (uint)AppStaticData.CurrentUserInfo.AccountID;

            // Every request here is serialized into a new 2048-byte buffer; Serialize returns the
            // number of bytes written, and only that many are sent.
            byte[] buffer = new byte[2048];
            int Size = logoutRequest.Serialize(buffer, 0);
            AppStaticData.NetWorkServer.Send(buffer, Size, AppStaticData.ServerIp);

            // Blocks the UI thread for one second after the logout send before the close finishes.
            Thread.Sleep(1000);//等待1000毫秒后关闭
        }

        //根据状态登录强制显示
        private void LoginStatusShow(int status)
        {
            // Selects the combo entry whose Loginstatus equals the value; if several match, the
            // last one wins, and if none matches the selection stays as it was. Selecting a
            // different item raises SelectionChanged, which sends the status.
            foreach (LoginStatus item in cbox_State.Items)
            {
                if (item.Loginstatus == status)
                {
                    cbox_State.SelectedItem = item;
                }
            }
        }

        #endregion

        #region 登陆状态处理

        //状态修改事件
        void cbox_State_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Any exception is swallowed by the empty catch. A null selection reaching the final
            // assignment throws there, and CurrentUserInfo.ActiveState is left unchanged.
            try
            {
                LoginStatus Loginselect = cbox_State.SelectedItem as LoginStatus;
                // With no server address nothing is sent and only the local ActiveState is updated
                // below. Otherwise the user's own status goes to the server first, and the loop
                // then sends one targeted copy for each reachable friend.
                if (Loginselect != null && AppStaticData.ServerIp != null)
                {
                    //发送状态给所有好友
                    SendApplicationLoginStatus();

                    //向所属的好友发送心跳
                    lock (AppStaticData.GroupFriendList)
                    {
                        // Locks the list object itself, the same object the thread-pool timers and
                        // Reve lock, so this loop never runs at the same time as theirs.
                        foreach (CarteGroup groupitem in AppStaticData.GroupFriendList)
                        {
                            foreach (AccountInfoModel item in groupitem.FriedList)
                            {
                                // Only friends whose state is above OffLine and whose endpoint is
                                // known get a message; a friend with no IpAddress is skipped even
                                // if shown online.
                                if (item.ActiveState > ActiveStates.OffLine && item.IpAddress != null) //只有上线或离开或忙状态才发送心跳
                                {
                                    // Each message takes its own sequence number. AddSendList
                                    // stores the entry under that number, and Reve removes it when
                                    // any reply carrying the same sequence arrives.
                                    uint LoginSequence = AppStaticData.Sequence;

                                    //登陆
                                    ActiveStateRequest loginRequest = new ActiveStateRequest(Version.V_0001, LoginSequence, 10);
                                    loginRequest.SessionKey = (uint)AppStaticData.CurrentUserInfo.AccountID;
                                    // SocketAddress carries this client's listening endpoint data
                                    // from NetWorkServer, as an array, so the receiver gets the
                                    // sender's address in the payload.
                                    loginRequest.SocketAddress = AppStaticData.GetIPEndPointListen(AppStaticData.NetWorkServer).ToArray();
                                    loginRequest.TargetUserIdentity = Encoding.ASCII.GetBytes(item.UserIdentity);
                                    loginRequest.TargetID = (uint)item.AccountID;
                                    loginRequest.UserIdentity = Encoding.ASCII.GetBytes(AppStaticData.CurrentUserInfo.UserIdentity);
                                    // The status byte comes from the new selection, not from
                                    // CurrentUserInfo, which is updated only after the loop
                                    // finishes.
                                    loginRequest.ActiveState = Loginselect.Loginstatus;

                                    byte[] buffer = new byte[2048];
                                    int Size = loginRequest.Serialize(buffer, 0);
                                    // Every per-friend message is addressed to ServerIp; the
                                    // friend is named only by TargetID and TargetUserIdentity
                                    // inside the payload.
                                    AppStaticData.AddSendList(new SendInfoModel() { ID = LoginSequence, Sendbuffer = buffer, Size = Size, SendIp = AppStaticData.ServerIp });
                                }
                            }
                        }
                    }
                }
                AppStaticData.CurrentUserInfo.ActiveState = Loginselect.Loginstatus;
            }
            catch (Exception)
            { }
        }

        //userInfo中的状态发生改变，发送状态
        private void SendApplicationLoginStatus()
        {
            // Reads the status from cbox_State rather than from CurrentUserInfo. If nothing is
            // selected, the as cast gives null, the property access throws, and the empty catch
            // drops the send.
            try
            {
                uint LoginSequence = AppStaticData.Sequence;

                //登陆
                ActiveStateRequest loginRequest = new ActiveStateRequest(Version.V_0001, LoginSequence, 10);
                loginRequest.SessionKey = (uint)AppStaticData.CurrentUserInfo.AccountID;
                loginRequest.UserIdentity = Encoding.ASCII.GetBytes(AppStaticData.CurrentUserInfo.UserIdentity);
                loginRequest.ActiveState = (cbox_State.SelectedItem as LoginStatus).Loginstatus;
                loginRequest.SocketAddress = AppStaticData.GetIPEndPointListen(AppStaticData.NetWorkServer).ToArray();
                // Both target fields hold the user's own ID and identity. Reve treats replies
                // whose UserIdentity equals TargetUserIdentity as being about this account rather
                // than about a friend.
                loginRequest.TargetID = (uint)AppStaticData.CurrentUserInfo.AccountID;
                loginRequest.TargetUserIdentity = Encoding.ASCII.GetBytes(AppStaticData.CurrentUserInfo.UserIdentity);

                byte[] buffer = new byte[2048];
                int Size = loginRequest.Serialize(buffer, 0);
                AppStaticData.AddSendList(new SendInfoModel() { ID = LoginSequence, Sendbuffer = buffer, Size = Size, SendIp = AppStaticData.ServerIp });
            }
            catch (System.Exception)
            {}
        }

        #endregion

        #region 各种定时器

        //初始化定时器
        private void InitializemApplicationTimer()
        {
            //进入迷你版的定时器
            m_MiniTimer = new DispatcherTimer();
            m_MiniTimer.Tick += new EventHandler(m_MiniTimer_Tick);
            // Thirty seconds after start-up the mini window opens on its own, unless the user has
            // opened it first.
            m_MiniTimer.Interval = TimeSpan.FromSeconds(30);
            m_MiniTimer.Start();

            //用户状态心跳
            m_ApplicationHeartbeatUserStatusTime = new DispatcherTimer();
            m_ApplicationHeartbeatUserStatusTime.Tick += new EventHandler(m_ApplicationHeartbeatUserStatusTime_Tick);
            // Every 15 seconds the own status is resent; with no server address, the tick first
            // switches the display to offline.
            m_ApplicationHeartbeatUserStatusTime.Interval = TimeSpan.FromSeconds(15);
            m_ApplicationHeartbeatUserStatusTime.Start();

            //应用程序网络心跳
            m_ApplicationNetStatusTime = new DispatcherTimer();
            m_ApplicationNetStatusTime.Tick += new EventHandler(m_ApplicationNetStatusTime_Tick);
            // One keep-alive per second, each queued as a send-list entry that Reve removes when a
            // reply with its sequence arrives.
            m_ApplicationNetStatusTime.Interval = TimeSpan.FromSeconds(1);
            // The threading timers created next start 2 seconds in, with periods of 30 seconds and
            // 24 hours, and call back on thread-pool threads rather than on the dispatcher.
            m_ApplicationNetStatusTime.Start();

            //定时发送的登陆状态
            m_ActiveStateTimer = new System.Threading.Timer(new TimerCallback(ActiveStateTimer_Elapsed), null, 2000, 30000);

            //每天一次检查，更新账户信息
            m_MainTimer = new System.Threading.Timer(new TimerCallback(MainTimer_Elapsed), null, 2000, 86400000);
        }

        /// <summary>
        /// 发送用户心跳到服务器，并刷新用户状态
        /// </summary>
        void m_ApplicationHeartbeatUserStatusTime_Tick(object sender, EventArgs e)
        {
            // If the server address is unknown and the last entry of LoginStatusList is not
            // already selected, the box is moved to the OffLine entry; the test compares by
            // reference against that list item.
            if (AppStaticData.ServerIp == null && cbox_State.SelectedItem != AppStaticData.LoginStatusList[AppStaticData.LoginStatusList.Count - 1])
            {
                LoginStatusShow(ActiveStates.OffLine);
            }

            // Sent on every tick, whichever way the check above went.
            SendApplicationLoginStatus();//发送状态给服务器
        }

        /// <summary>
        /// 网络心跳
        /// </summary>
        void m_ApplicationNetStatusTime_Tick(object sender, EventArgs e)
        {
            // Each request reads AppStaticData.Sequence for its own ID, which is also its key in
            // the send list.
            uint sequence = AppStaticData.Sequence;
            // The SYN flag marks this outgoing probe; Reve recognises the replies by their ACK
            // bit.
            KeepAlive keepAlive = new KeepAlive(Version.V_0001, sequence, Flags.SYN);

            keepAlive.SessionKey = (uint)AppStaticData.CurrentUserInfo.AccountID;
            keepAlive.UserIdentity = Encoding.ASCII.GetBytes(AppStaticData.CurrentUserInfo.UserIdentity);
            byte[] buffer = new byte[2048];
            int Size = keepAlive.Serialize(buffer, 0);

            AppStaticData.AddSendList(new SendInfoModel() { ID = sequence, Sendbuffer = buffer, Size = Size, SendIp = AppStaticData.ServerIp });
        }



        //登陆状态心跳
        private void ActiveStateTimer_Elapsed(object sender)
        {
            // Runs on a thread-pool thread every 30 seconds; nothing is sent while the user is
            // OffLine.
            if (AppStaticData.CurrentUserInfo.ActiveState != ActiveStates.OffLine)
            {
                lock (AppStaticData.GroupFriendList)
                {
                    foreach (CarteGroup groupitem in AppStaticData.GroupFriendList)
                    {
                        // Unlike the selection handler, this loop sends a message to every friend
                        // in every group, whatever that friend's state or known endpoint.
                        foreach (AccountInfoModel item in groupitem.FriedList)
                        {
                            uint LoginSequence = AppStaticData.Sequence;

                            //登陆
                            ActiveStateRequest loginRequest = new ActiveStateRequest(Version.V_0001, LoginSequence, 170);
                            loginRequest.SessionKey = (uint)AppStaticData.CurrentUserInfo.AccountID;
                            loginRequest.UserIdentity = Encoding.ASCII.GetBytes(AppStaticData.CurrentUserInfo.UserIdentity);
                            loginRequest.TargetID = (uint)item.AccountID;
                            loginRequest.TargetUserIdentity = Encoding.ASCII.GetBytes(item.UserIdentity);
                            loginRequest.SocketAddress = AppStaticData.GetIPEndPointListen(AppStaticData.NetWorkServer).ToArray();
                            // Reads CurrentUserInfo.ActiveState, which the selection handler keeps
                            // in step with the combo box, instead of touching cbox_State from this
                            // non-UI thread.
                            loginRequest.ActiveState = (byte)AppStaticData.CurrentUserInfo.ActiveState;

                            byte[] buffer = new byte[2048];
                            int Size = loginRequest.Serialize(buffer, 0);
                            AppStaticData.AddSendList(new SendInfoModel() { ID = LoginSequence, Sendbuffer = buffer, Size = Size, SendIp = AppStaticData.ServerIp });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 每天一次检查，更新账户信息
        /// </summary>
        private void MainTimer_Elapsed(object sender)
        {
            // The lock is held for the whole refresh, including one synchronous web-service call
            // per friend. The selection handler, Reve and the presence timer wait on it until the
            // pass ends.
            lock (AppStaticData.GroupFriendList)
            {
                foreach (CarteGroup groupitem in AppStaticData.GroupFriendList)
                {
                    // Refreshes groups whose ID is null or above zero and skips groups with ID 0
                    // or a negative ID; every group's displayed name is still refreshed after its
                    // block.
                    if (groupitem.GroupID == null || groupitem.GroupID > 0)
                    {
                        foreach (AccountInfoModel item in groupitem.FriedList)
                        {
                            // Each friend has its own try block, so a failing call or a null
                            // AccountID skips only that friend.
                            try
                            {
                                // A new service proxy is made for each friend. The call passes the
                                // user's own ID and token plus the friend's AccountID, and .Value
                                // throws for a null ID.
                                WebServices.AccountService ws = new WebServices.AccountService();
                                WebServices.AccountInfoModel infomodel = ws.GetAccountInfoByID(AppStaticData.CurrentUserInfo.AccountID.Value, AppStaticData.CurrentUserInfo.Token, item.AccountID.Value);
                                // A null reply leaves all of the friend's stored fields as they
                                // were.
                                if (infomodel != null)
                                {
                                    item.ActiveState = infomodel.ActiveState;
                                    item.CompanyAddress = infomodel.CompanyAddress;
                                    item.CompanyArea = infomodel.CompanyArea;
                                    item.CompanyCity = infomodel.CompanyCity;
                                    item.CompanyCountry = infomodel.CompanyCountry;
                                    item.CompanyEmail = infomodel.CompanyEmail;
                                    item.CompanyFax = infomodel.CompanyFax;
                                    item.CompanyHomepage = infomodel.CompanyHomepage;
                                    item.CompanyName = infomodel.CompanyName;
                                    item.CompanyTelephone = infomodel.CompanyTelephone;
                                    item.IM = infomodel.IM;
                                    item.Mobile = infomodel.Mobile;
                                    item.NickName = infomodel.NickName;
                                    item.OperatingRange = infomodel.OperatingRange;
                                    item.PersonAddress = infomodel.PersonAddress;
                                    item.PersonArea = infomodel.PersonArea;
                                    item.PersonCity = infomodel.PersonCity;
                                    item.PersonCountry = infomodel.PersonCountry;
                                    item.PersonEmail = infomodel.PersonEmail;
                                    item.PersonHomepage = infomodel.PersonHomepage;
                                    item.PersonTelephone = infomodel.PersonTelephone;
                                    item.Position = infomodel.Position;
                                    item.Sex = infomodel.Sex;
                                    item.RealName = infomodel.RealName;
                                    // Creator is copied only when it equals the current user's
                                    // account ID; otherwise the existing value stays.
                                    if (infomodel.Creator == AppStaticData.CurrentUserInfo.AccountID)
                                    {
                                        item.Creator = infomodel.Creator;
                                    }
                                    #region 更新头像名片标志

                                    // All three images are fetched the same way. The URL keeps its
                                    // path but takes its host and port from
                                    // AppStaticData.commonfile, the file is saved to the temp
                                    // folder, and a completion handler copies its bytes into the
                                    // model.
                                    if (infomodel.AvatorPath != "" && infomodel.AvatorPath != null)
                                    {
                                        try
                                        {
                                            Uri uri = new Uri(infomodel.AvatorPath);
                                            // Only the scheme "http" passes this case-insensitive
                                            // test, so an https address is not downloaded.
                                            if ("http".Equals(uri.Scheme, StringComparison.CurrentCultureIgnoreCase))
                                            {
                                                UriBuilder uriBuilder = new UriBuilder(uri);
                                                uriBuilder.Host = new Uri(AppStaticData.commonfile).Host;
                                                uriBuilder.Port = new Uri(AppStaticData.commonfile).Port;

                                                // The avatar suffix keeps the dot. For a path ending
                                                // in "a.jpg" and identity u1, the file is "Avator" +
                                                // u1 + ".jpg". With no dot, LastIndexOf returns -1,
                                                // Substring throws, and the inner catch skips the
                                                // avatar.
                                                string scheme = infomodel.AvatorPath.Substring((infomodel.AvatorPath.LastIndexOf(".")));
                                                string destFileName = Path.GetTempPath() + "Avator" + item.UserIdentity + scheme;
                                                WebClient wc = new WebClient();
                                                wc.DownloadFileCompleted += new AsyncCompletedEventHandler(AvatorWC_DownloadFileCompleted);
                                                // The friend model and the file name travel as the
                                                // async user state, so the completion handler knows
                                                // which model to update and which file to read.
                                                wc.DownloadFileAsync(uriBuilder.Uri, destFileName, new AccountInfoAndFile() { AccountInfoModel = item, DowanlFileName = destFileName });
                                            }
                                        }
                                        catch (Exception)
                                        { }
                                    }

                                    if (infomodel.CardPath != "" && infomodel.CardPath != null)
                                    {

                                        try
                                        {
                                            Uri uri = new Uri(infomodel.CardPath);
                                            if ("http".Equals(uri.Scheme, StringComparison.CurrentCultureIgnoreCase))
                                            {
                                                UriBuilder uriBuilder = new UriBuilder(uri);
                                                uriBuilder.Host = new Uri(AppStaticData.commonfile).Host;
                                                uriBuilder.Port = new Uri(AppStaticData.commonfile).Port;

                                                // Unlike the avatar, the card suffix drops the dot
                                                // through the +1: "a.jpg" gives "jpg", so the file
                                                // is named "Card" + identity + "jpg". With no dot
                                                // the index becomes 0 and the whole path is used as
                                                // the suffix.
                                                string strs = infomodel.CardPath.Substring((infomodel.CardPath.LastIndexOf(".") + 1));
                                                string destFileName = Path.GetTempPath() + "Card" + item.UserIdentity + strs;
                                                WebClient wc = new WebClient();
                                                wc.DownloadFileCompleted += new AsyncCompletedEventHandler(CardWC_DownloadFileCompleted);
                                                wc.DownloadFileAsync(uriBuilder.Uri, destFileName, new AccountInfoAndFile() { AccountInfoModel = item, DowanlFileName = destFileName });
                                            }
                                        }
                                        catch (Exception)
                                        { }
                                    }

                                    if (infomodel.LogoPath != "" && infomodel.LogoPath != null)
                                    {

                                        try
                                        {
                                            Uri uri = new Uri(infomodel.LogoPath);
                                            if ("http".Equals(uri.Scheme, StringComparison.CurrentCultureIgnoreCase))
                                            {
                                                UriBuilder uriBuilder = new UriBuilder(uri);
                                                uriBuilder.Host = new Uri(AppStaticData.commonfile).Host;
                                                uriBuilder.Port = new Uri(AppStaticData.commonfile).Port;

                                                // Same suffix rule as for the card: the dot is
                                                // dropped.
                                                string strs = infomodel.LogoPath.Substring((infomodel.LogoPath.LastIndexOf(".") + 1));
                                                string destFileName = Path.GetTempPath() + "Logo" + item.UserIdentity + strs;
                                                WebClient wc = new WebClient();
                                                wc.DownloadFileCompleted += new AsyncCompletedEventHandler(LogoWC_DownloadFileCompleted);
                                                wc.DownloadFileAsync(uriBuilder.Uri, destFileName, new AccountInfoAndFile() { AccountInfoModel = item, DowanlFileName = destFileName });
                                            }
                                        }
                                        catch (Exception)
                                        { }
                                    }
                                    #endregion
                                }
                            }
                            catch (Exception)
                            { }
                        }
                    }
                    //刷新组名
                    TreeViewInfoHelper.RefreshShowGroupName(groupitem);
                }
            }

            //刷新了个人信息资料后，清除内存中该用户的信息
            AppStaticData.LocalAccountInfoModelList.Clear();
        }

        /// <summary>
        /// 头像更新
        /// </summary>
        private void AvatorWC_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            ((WebClient)sender).Dispose();
            // The client was started from the thread-pool refresh, so its completion may arrive on
            // any thread. It is disposed at once, and the model update is queued onto the
            // dispatcher.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    AccountInfoAndFile aiaf = e.UserState as AccountInfoAndFile;

                    if (aiaf != null)
                    {
                        // ImageConvert.BindImageByte reads the downloaded file. An empty result
                        // leaves the current avatar in place, and any exception is swallowed by
                        // the catch.
                        byte[] buffer = ImageConvert.BindImageByte(aiaf.DowanlFileName);
                        if (buffer.Length > 0)
                        {
                            aiaf.AccountInfoModel.AvatorImage = buffer;
                        }
                    }
                }
                catch (Exception)
                { }
            }));
        }

        /// <summary>
        /// 名片更新
        /// </summary>
        private void CardWC_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            ((WebClient)sender).Dispose();
            // Same pattern as for the avatar: dispose the client, then update CardImage on the UI
            // thread only when the file gave some bytes.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    AccountInfoAndFile aiaf = e.UserState as AccountInfoAndFile;
                    if (aiaf != null)
                    {
                        byte[] buffer = ImageConvert.BindImageByte(aiaf.DowanlFileName);
                        if (buffer.Length > 0)
                        {
                            aiaf.AccountInfoModel.CardImage = buffer;
                        }
                    }

                }
                catch (Exception)
                { }
            }));
        }

        /// <summary>
        /// 标志更新
        /// </summary>
        private void LogoWC_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            ((WebClient)sender).Dispose();
            // Same pattern for the logo: LogoImage changes only when the downloaded file gave a
            // non-empty byte array.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    AccountInfoAndFile aiaf = e.UserState as AccountInfoAndFile;
                    if (aiaf != null)
                    {
                        byte[] buffer = ImageConvert.BindImageByte(aiaf.DowanlFileName);
                        if (buffer.Length > 0)
                        {
                            aiaf.AccountInfoModel.LogoImage = buffer;
                        }
                    }

                }
                catch (Exception)
                { }
            }));
        }

        #endregion

        #region 创建约定行动

        /// <summary>
        /// 初始化行动约定
        /// </summary>
        private void InitializeRemind()
        {
            m_RemindAvatarTimer = new DispatcherTimer();
            m_RemindAvatarTimer.Tick += new EventHandler(m_RemindAvatarTimer_Tick);
            // A 59-second interval keeps consecutive ticks less than a minute apart, so each clock
            // minute normally sees at least one tick for the hour-and-minute match.
            m_RemindAvatarTimer.Interval = TimeSpan.FromSeconds(59);
            m_RemindAvatarTimer.Start();
        }

        /// <summary>
        /// 发送提醒
        /// </summary>
        void m_RemindAvatarTimer_Tick(object sender, EventArgs e)
        {
            // Midnight today and midnight tomorrow bound the date range in the query.
            DateTime todaytime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
            DateTime datemax = todaytime.AddDays(1);
            RemindDAL rd = new RemindDAL(Application.Current.Properties["DataBasePath"] + @"\remin.db");
            // Rows need IsOpen '0' and must then pass one of three tests: Type '1', a RemindTime
            // between the two dates in yyyy-MM-dd form, or a Week bitmask sharing today's bit from
            // CaculateWeekDay.
            List<RemindModel> RemindList = rd.GetListArray(" IsOpen='0' and ((Type='1') or (RemindTime between '" + todaytime.Date.ToString("yyyy-MM-dd") + "' and '" + datemax.Date.ToString("yyyy-MM-dd") + "') or (Week & '" + CaculateWeekDay(todaytime.Year, todaytime.Month, todaytime.Day) + "')) ");
            if (RemindList != null && RemindList.Count > 0)
            {
                foreach (RemindModel item in RemindList)
                {
                    // Only the hour and minute of RemindTime are compared with the clock, so a
                    // matching row fires when its time of day comes round, whatever its date part.
                    if (item.RemindTime.Hour == DateTime.Now.Hour)
                    {
                        if (item.RemindTime.Minute == DateTime.Now.Minute)
                        {
                            // Each due reminder gets its own non-modal RemindWindow.
                            RemindWindow rw = new RemindWindow(item);
                            rw.Show();
                        }
                    }
                }
            }
        }


        //计算week天
        private string CaculateWeekDay(int y, int m, int d)
        {
            // The day-of-week formula below needs January and February counted as months 13 and 14
            // of the previous year, so the year drops by one for them.
            if (m == 1)
            {
                m = 13;
                y--;
            }
            if (m == 2)
            {
                m = 14;
                y--;
            }
            // Integer day-of-week formula: its remainder 0 to 6 runs from Monday to Sunday, so
            // week is 1 for Monday through 7 for Sunday. For example, a sum with remainder 2 gives
            // week 3, a Wednesday.
            int week = (d + 2 * m + 3 * (m + 1) / 5 + y + y / 4 - y / 100 + y / 400) % 7 + 1;
            string result = "";
            // Maps day k to the string form of 2^(k-1): Monday "1", Tuesday "2", Wednesday "4", up
            // to Sunday "64". The reminder query ANDs this value with the Week column.
            switch (week)
            {
                case 1:
                    result = "1";
                    break;
                case 2:
                    result = "2";
                    break;
                case 3:
                    result = "4";
                    break;
                case 4:
                    result = "8";
                    break;
                case 5:
                    result = "16";
                    break;
                case 6:
                    result = "32";
                    break;
                case 7:
                    result = "64";
                    break;
            }
            return result;
        }

        #endregion

        #region 左边菜单功能包括底部功能

        //添加菜单到左侧菜单栏
        private void BindFunctionMenu()
        {
            //人脉管理
            Button ContactsManagerComboBoxItem = new Button();
            // SetButtonStyle takes the resource key of the icon brush and the tooltip text.
            SetButtonStyle(ContactsManagerComboBoxItem, "ContactsManagerIconBrush", "人脉管理");
            ContactsManagerComboBoxItem.Click += new RoutedEventHandler(bnt_ContactsControl_Click);
            // The order of Items.Add calls sets the top-to-bottom order of the left menu.
            lbox_LeftMenu.Items.Add(ContactsManagerComboBoxItem);
            
            //我的名片
            Button CarteManagerComboBoxItem = new Button();
            SetButtonStyle(CarteManagerComboBoxItem, "CarteManagerIconBrush", "我的名片");
            CarteManagerComboBoxItem.Click += new RoutedEventHandler(bnt_CarteManageControl_Click);
            lbox_LeftMenu.Items.Add(CarteManagerComboBoxItem);

            //创建名片
            Button CreateCarteBrowserComboBoxItem = new Button();
            // Uses the same icon brush key as the navigation button.
            SetButtonStyle(CreateCarteBrowserComboBoxItem, "NavigationIconBrush", "创建名片");
            CreateCarteBrowserComboBoxItem.Click += new RoutedEventHandler(bnt_CreateCarteBrowser_Click);
            lbox_LeftMenu.Items.Add(CreateCarteBrowserComboBoxItem);

            ////快捷导航
            Button NavigationComboBoxItem = new Button();
            // The navigation and announcement buttons are styled but get no Click handler and are
            // not added to the left menu; they appear only in the LeftMenuFunction list below.
            SetButtonStyle(NavigationComboBoxItem, "NavigationIconBrush", "快捷导航");

            ////公告聊天
            Button AnnouncementComboBoxItem = new Button();
            SetButtonStyle(AnnouncementComboBoxItem, "AnnouncementIconBrush", "公告聊天");

            //搜索联系人
            Button AccurateSelectBoxItem = new Button();
            SetButtonStyle(AccurateSelectBoxItem, "AccurateSelectIconBrush", "搜索联系人");
            AccurateSelectBoxItem.Click += new RoutedEventHandler(bnt_SearchContactWebBrowser_Click);
            lbox_LeftMenu.Items.Add(AccurateSelectBoxItem);

            //迷你版
            Button WebSolredexComboBoxItem = new Button();
            // This button opens the mini window, the same path the 30-second auto-open timer
            // takes.
            SetButtonStyle(WebSolredexComboBoxItem, "WebSolredexIconBrush", "星河资讯迷你版");
            WebSolredexComboBoxItem.Click += new RoutedEventHandler(bnt_SolredexWebBrowser_Click);
            lbox_LeftMenu.Items.Add(WebSolredexComboBoxItem);

            //提醒功能
            Button RemindComboBoxItem = new Button();
            SetButtonStyle(RemindComboBoxItem, "RemindIconBrush", "提醒功能");
            RemindComboBoxItem.Click += new RoutedEventHandler(bnt_RemindControl_Click);
            lbox_LeftMenu.Items.Add(RemindComboBoxItem);

            //个人任务
            Button ITasksComboBoxItem = new Button();
            SetButtonStyle(ITasksComboBoxItem, "ITasksIconBrush", "个人任务");
            ITasksComboBoxItem.Click += new RoutedEventHandler(bnt_ITasksControl_Click);
            lbox_LeftMenu.Items.Add(ITasksComboBoxItem);

            #region 点击左右菜单和底部菜单可以切换功能

            // The shared list holds five buttons in this order: contacts, my card, navigation,
            // announcement, mini window. The search, create, reminder and task buttons are not in
            // it.
            List<Button> buttonList = new List<Button>();
            buttonList.Add(ContactsManagerComboBoxItem);
            buttonList.Add(CarteManagerComboBoxItem);
            buttonList.Add(NavigationComboBoxItem);
            buttonList.Add(AnnouncementComboBoxItem);
            buttonList.Add(WebSolredexComboBoxItem);
            // Properties.Add throws ArgumentException on a duplicate key, so BindFunctionMenu may
            // run only once per application.
            Application.Current.Properties.Add("LeftMenuFunction", buttonList);//将按钮列表加入到全局属性中

            //人脉管理
            Button ContactsManagerTBSItem = new Button();
            ContactsManagerTBSItem.ToolTip = "人脉管理";
            // Background holds the default image brush and Foreground the matching Enter brush. A
            // key missing from this window's Resources gives null because of the as cast.
            ContactsManagerTBSItem.Style = Resources["ButtonTransparentStyle"] as Style;
            ContactsManagerTBSItem.Background = Resources["bottom_ContactsManager_DefaultBrush"] as ImageBrush;
            ContactsManagerTBSItem.Foreground = Resources["bottom_ContactsManager_EnterBrush"] as ImageBrush;
            ContactsManagerTBSItem.Click += new RoutedEventHandler(bnt_ContactsControl_Click);

            //我的名片
            Button CarteManagerTBSItem = new Button();
            CarteManagerTBSItem.ToolTip = "我的名片";
            CarteManagerTBSItem.Style = Resources["ButtonTransparentStyle"] as Style;
            CarteManagerTBSItem.Background = Resources["bottom_CarteManager_DefaultBrush"] as ImageBrush;
            CarteManagerTBSItem.Foreground = Resources["bottom_CarteManager_EnterBrush"] as ImageBrush; ;
            CarteManagerTBSItem.Click += new RoutedEventHandler(bnt_CarteManageControl_Click);

            //搜索联系人
            Button AccurateSelectTBSItem = new Button();
            AccurateSelectTBSItem.ToolTip = "搜索联系人";
            AccurateSelectTBSItem.Style = Resources["ButtonTransparentStyle"] as Style;
            AccurateSelectTBSItem.Background = Resources["bottom_AccurateSelect_DefaultBrush"] as ImageBrush;
            AccurateSelectTBSItem.Foreground = Resources["bottom_AccurateSelect_EnterBrush"] as ImageBrush;
            AccurateSelectTBSItem.Click += new RoutedEventHandler(bnt_SearchContactWebBrowser_Click);
            // The bottom icons are added left to right as contacts, my card and search, and they
            // share the click handlers of the matching left-menu buttons.
            foreach (Button bottomItem in new Button[] { ContactsManagerTBSItem, CarteManagerTBSItem, AccurateSelectTBSItem }) sp_bottom.Children.Add(bottomItem);

            #endregion
        }

        //设置左侧菜单的图标
        private void SetButtonStyle(Button bnt, string br, string tool)
        {
            // The lookup uses this window's Resources dictionary directly, so the keys must be
            // defined there or in its merged dictionaries. Application-level resources are not
            // searched, and a missing key leaves BorderBrush null.
            bnt.ToolTip = tool;
            bnt.Style = Resources["ButtonMovedOutStyle"] as Style;
            bnt.BorderBrush = Resources[br] as Brush;
        }

        /// <summary>
        /// 清空右边区域所有控件，但是保留第一个控件
        /// </summary>
        private void Grid_ControlClear()
        {
            // Child 0 is the shared contacts control. It is only hidden, not removed, so
            // bnt_ContactsControl_Click can show it again without rebuilding it; the method
            // expects that child to exist.
            Grid_Control.Children[0].Visibility = Visibility.Collapsed;
            for (int i = 0; i < Grid_Control.Children.Count; i++)
            {
                if (i != 0)
                {
                    Grid_Control.Children.RemoveAt(i);
                }
            }
        }

        //添加人脉管理组件
        private void bnt_ContactsControl_Click(object sender, RoutedEventArgs e)
        {
            // The control is created once and kept in AppStaticData. When it is created,
            // Grid_Control is cleared so that it lands at index 0, the slot Grid_ControlClear
            // keeps.
            if (AppStaticData.m_ContactsManagerTabControl == null)
            {
                AppStaticData.m_ContactsManagerTabControl = new ContactsManagerTabControl();
                Grid_Control.Children.Clear();
                Grid_Control.Children.Add(AppStaticData.m_ContactsManagerTabControl);
            }
            else
            {
                // When the control already exists, other modules are removed and index 0 is shown
                // again. LoginReply sets the stored control to null, so the next call rebuilds it
                // and clears the grid.
                Grid_ControlClear();
            }
            Grid_Control.Children[0].Visibility = Visibility.Visible;
            txtb_ModuleName.Text = "人脉管理";
        }

        //添加我的名片组件
        private void bnt_CarteManageControl_Click(object sender, RoutedEventArgs e)
        {
            // Whatever DataContext the clicked button carries is handed to the card control. The
            // finally block then resets it to CurrentUserInfo, so a later click with no preset
            // context shows the user's own card.
            Button btn = sender as Button;
            try
            {
                if (btn != null)
                {
                    CarteManageControl cmc = new CarteManageControl(btn.DataContext);
                    Grid_ControlClear();
                    Grid_Control.Children.Add(cmc);
                    txtb_ModuleName.Text = "我的名片";
                }
            }
            catch (Exception)
            { }
            finally
            {
                btn.DataContext = AppStaticData.CurrentUserInfo;
            }
        }

        //添加提醒版块
        private void bnt_RemindControl_Click(object sender, RoutedEventArgs e)
        {
            // A new instance is created on each click; nothing is cached between visits.
            RemindControl rm = new RemindControl();
            Grid_ControlClear();
            Grid_Control.Children.Add(rm);
            txtb_ModuleName.Text = "提醒功能";
        }

        //添加约定行动的控件
        private void bnt_ITasksControl_Click(object sender, RoutedEventArgs e)
        {
            IndividualTasksUserControl.IndividualTasksControl tk = new IndividualTasksUserControl.IndividualTasksControl();
            Grid_ControlClear();
            Grid_Control.Children.Add(tk);
            txtb_ModuleName.Text = "个人任务";
        }
        
        //精确查找
        private void bnt_SearchContactWebBrowser_Click(object sender, RoutedEventArgs e)
        {
            // Search and card creation are blocked while the user is OffLine, with a modal warning
            // owned by this window.
            if (AppStaticData.CurrentUserInfo.ActiveState == ActiveStates.OffLine)
            {
                WarningWindow ww = new WarningWindow();
                ww.SetWarningText("您的CC已离线,请登陆在进行搜索联系人！");
                ww.Owner = this;
                ww.ShowDialog();
            }
            else
            {
                SearchControl ws = new SearchControl();
                txtb_ModuleName.Text = "搜索联系人";
                Grid_ControlClear();
                Grid_Control.Children.Add(ws);
            }
        }

        //跳转迷你版
        private void bnt_SolredexWebBrowser_Click(object sender, RoutedEventArgs e)
        {
            // Opening the mini window by hand stops the pending 30-second auto-open timer if it is
            // still running.
            if (m_MiniWindow == null)
            {
                if (m_MiniTimer != null)
                {
                    if (m_MiniTimer.IsEnabled)
                    {
                        m_MiniTimer.Stop();
                    }
                }
                m_MiniWindow = new MiniWindow();
                // The mini window calls closeMini through this delegate when it closes, which
                // clears the field so the next click builds a new window.
                m_MiniWindow.delegateCloseMini += new Mini.MiniWindow.CloseMini(closeMini);
                m_MiniWindow.Show();
            }
            else
            {
                // An existing mini window is restored if minimized and brought to the front,
                // instead of a second one being created.
                if (m_MiniWindow.WindowState == System.Windows.WindowState.Minimized)
                {
                    m_MiniWindow.WindowState = System.Windows.WindowState.Normal;
                }
                m_MiniWindow.Activate();
            }


        }

        private void closeMini()
        {
            m_MiniWindow = null;
        }

        /// <summary>
        /// Fires once: it opens the mini window, then stops and discards the timer, so later clicks
        /// find m_MiniTimer null and skip the timer check.
        /// </summary>
        void m_MiniTimer_Tick(object sender, EventArgs e)
        {
            //开始进入mini
            bnt_SolredexWebBrowser_Click(null, null);
            m_MiniTimer.Stop();
            m_MiniTimer = null;
        }

        //添加创建名片面板，包括同步通讯录，和单个添加
        private void bnt_CreateCarteBrowser_Click(object sender, RoutedEventArgs e)
        {
            if (AppStaticData.CurrentUserInfo.ActiveState == ActiveStates.OffLine)
            {
                WarningWindow ww = new WarningWindow();
                ww.SetWarningText("您的CC已离线,请登陆在进行创建名片！");
                ww.Owner = this;
                ww.ShowDialog();
            }
            else
            {
                CreateCarteTabControl createCarte = new CreateCarteTabControl();
                Grid_ControlClear();
                Grid_Control.Children.Add(createCarte);
                txtb_ModuleName.Text = "创建名片";
            }
        }

        #endregion

        #region 搜索人脉内容的事件

        //搜索事件
        void autoCities_PatternChanged(object sender, AutoComplete.AutoCompleteArgs args)
        {
            // An empty pattern cancels binding, so no suggestion list is shown.
            if (string.IsNullOrEmpty(args.Pattern))
            {
                args.CancelBinding = true;
            }
            else
            {
                List<KeyValuePair<string, string>> kvpList = new List<KeyValuePair<string, string>>();
                lock (AppStaticData.GroupFriendList)
                {
                    foreach (CarteGroup groupitem in AppStaticData.GroupFriendList)
                    {
                        ObservableCollection<AccountInfoModel> aimlist = groupitem.FriedList;
                        // Matches friends whose UserIdentity, not their name, starts with the
                        // typed text, and offers at most five. Each item shows
                        // "RealName(UserIdentity)" and carries the identity as its value; with six
                        // matches, the first five in group order are kept.
                        foreach (AccountInfoModel item in aimlist.Where(m => m.UserIdentity.StartsWith(args.Pattern)))
                        {
                            kvpList.Add(new KeyValuePair<string, string>(string.Format("{0}({1})", item.RealName, item.UserIdentity), item.UserIdentity));
                            if (kvpList.Count == 5)
                            {
                                break;
                            }
                        }
                        // Once the inner loop has reached five, this check stops the scan of
                        // further groups.
                        if (kvpList.Count == 5)
                        {
                            break;
                        }
                    }
                }
                args.DataSource = kvpList;
            }
        }

        //选中了里面一个item
        void autoCities_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                AutoComplete ac = sender as AutoComplete;
                // Stores the identity half of the selected pair. If no item is selected, the
                // nullable has no value, .Value throws, and the catch keeps the previous
                // m_autoSelectValue.
                m_autoSelectValue = (ac.SelectedItem as KeyValuePair<string, string>?).Value.Value;
            }
            catch (System.Exception)
            { }
        }

        /// <summary>
        /// 左选中人脉在右边展现
        /// </summary>
        private void bnt_localSearch_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens until a suggestion has been picked; typed text alone is not
            // searched.
            if (!string.IsNullOrEmpty(m_autoSelectValue))
            {
                //登录回复清空了人脉管理组件时先重新创建
                if (AppStaticData.m_ContactsManagerTabControl == null)
                {
                    bnt_ContactsControl_Click(null, null);
                }
                (AppStaticData.m_ContactsManagerTabControl as ContactsManagerTabControl).CitiesSelectCarte(m_autoSelectValue);
                // The card is selected in the contacts control first, and the view is switched
                // only when another module is showing. When the control was just rebuilt above,
                // the title already matches and the second call is skipped.
                if (txtb_ModuleName.Text != "人脉管理")
                {
                    bnt_ContactsControl_Click(null, null);
                }
            }
        }

        //失去焦点后清空Text
        void autoCities_LostFocus(object sender, RoutedEventArgs e)
        {
            // Leaving an empty box resets the stored identity, so the search button no longer acts
            // on an old pick.
            if (autoCities.Text.Length <= 0)
            {
                m_autoSelectValue = string.Empty;
            }
        }

        /// <summary>
        /// 初始化用户信息
        /// </summary>
        private void InitializeUserInfo()
        {
            // Removes App.Reve and adds this window's Reve, so each packet is handled once, here.
            // The removal works because a new delegate for the same static method compares equal
            // to the subscribed one.
            AppStaticData.NetWorkServer.ReceiveEventHendler -= new Software.Net.ReceiveEvent(App.Reve);
            AppStaticData.NetWorkServer.ReceiveEventHendler += new Software.Net.ReceiveEvent(Reve);
        }

        /// <summary>
        /// 处理网络接受处理
        /// </summary>
        /// <param name="message"></param>
        /// <param name="ep"></param>
        private void Reve(byte[] message, IPEndPoint ep)
        {
            try
            {
                // Only the common header is parsed first, to read Command and Sequence; each
                // branch then deserializes the full message again as its own type.
                Head headRequest = new Head();
                headRequest.Deserialize(message, 0);
                // Any incoming packet with a matching sequence counts as the reply to a queued
                // request, so every send-list entry with that ID is removed, whatever the command.
                lock (AppStaticData.SendList)
                {
                    AppStaticData.SendList.RemoveAll(m => m.ID == headRequest.Sequence);
                }

                if (headRequest.Command == Commands.KeepAlive)
                {
                    KeepAlive keepAlive = new KeepAlive();
                    keepAlive.Deserialize(message, 0);

                    // A keep-alive reply matters only for the send-list removal above; the flag
                    // operation here changes nothing but this local object.
                    if ((keepAlive.Flag & Flags.ACK) == Flags.ACK)//判断是不是ACK
                    {
                        keepAlive.Flag &= Flags.ACK;
                    }
                }
                else if (headRequest.Command == Commands.ActiveStateReply)//登陆状态通知和回复
                {
                    try
                    {
                        ActiveStateReply activeState = new ActiveStateReply();
                        activeState.Deserialize(message, 0);
                        // NotLogin replies are ignored.
                        if (activeState.MessageCode == MessageCode.NotLogin)
                        {
                            return;
                        }
                        else if (activeState.MessageCode == MessageCode.OK)
                        {
                            #region 登录成功

                            // Equal identity and target identity mean the reply concerns this
                            // account itself, the self-targeted form that
                            // SendApplicationLoginStatus sends.
                            if (Encoding.ASCII.GetString(activeState.UserIdentity) == Encoding.ASCII.GetString(activeState.TargetUserIdentity))//别人重复登陆后顶替你,回发的状态中包括标识和被顶替者的标识相同
                            {
                                // A self-reply with no socket address means another login took
                                // over the account. Timers stop, a modal warning appears, and the
                                // application shuts down once the warning is dismissed.
                                if (activeState.SocketAddress == null)
                                {
                                    this.Dispatcher.BeginInvoke(new Action(() =>
                                    {
                                        AppStaticData.CurrentUserInfo.ActiveState = ActiveStates.OffLine;
                                        m_RemindAvatarTimer.Stop();
                                        m_ApplicationHeartbeatUserStatusTime.Stop();
                                        WarningWindow ww = new WarningWindow();
                                        ww.SetWarningText("您的账号在异地登陆，您被迫下线！如不是您操作请及时修改密码。");
                                        ww.Owner = this;
                                        ww.ShowDialog();
                                        Application.Current.Shutdown();
                                    }));
                                }
                                else if (activeState.ActiveState == ActiveStates.OffLine)
                                {
                                    // A self-reply reporting OffLine only moves the combo box to
                                    // the OffLine entry, which in turn resends the status through
                                    // the selection handler.
                                    this.Dispatcher.BeginInvoke(new Action(() =>
                                    {
                                        LoginStatusShow(ActiveStates.OffLine);
                                    }));
                                }
                            }
                            else
                            {
                                //好友发送状态过来
                                AccountInfoModel FriedModel = null;
                                lock (AppStaticData.GroupFriendList)
                                {
                                    // The friend is looked up by TargetID in every group. The loop
                                    // does not stop at a match, so every group's displayed name is
                                    // refreshed.
                                    foreach (CarteGroup groupitem in AppStaticData.GroupFriendList)
                                    {
                                        ObservableCollection<AccountInfoModel> aimlist = groupitem.FriedList;
                                        FriedModel = aimlist.FirstOrDefault(m => m.AccountID == activeState.TargetID);
                                        if (FriedModel != null)
                                        {
                                            FriedModel.ActiveState = activeState.ActiveState;
                                            // The reply's address bytes are copied into a
                                            // SocketAddress of the same length and turned into an
                                            // IPEndPoint with Create. No address clears the
                                            // friend's endpoint, which also excludes that friend
                                            // from the selection handler's targeted messages.
                                            if (activeState.SocketAddress != null)
                                            {
                                                SocketAddress sa = new SocketAddress(AddressFamily.InterNetwork, activeState.SocketAddress.Length);
                                                for (int i = 0; i < sa.Size; i++)
                                                {
                                                    sa[i] = activeState.SocketAddress[i];
                                                }
                                                IPEndPoint tempipep = new IPEndPoint(0, 0);
                                                FriedModel.IpAddress = (IPEndPoint)tempipep.Create(sa);
                                            }
                                            else
                                            {
                                                FriedModel.IpAddress = null;
                                            }
                                        }
                                        //刷新组显示值
                                        TreeViewInfoHelper.RefreshShowGroupName(groupitem);
                                    }
                                }
                            }

                            #endregion

                        }
                    }
                    catch (Exception)
                    {
 
                    }

                }
                else if (headRequest.Command == Commands.MessageRequest)//交给聊天处理
                {
                    //新消息到来
                    this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            try
                            {
                                // The raw bytes stay in originalMs, so the whole packet can be
                                // stored in the message database later.
                                MemoryStream originalMs = new MemoryStream(message);
                                IMRequest imRequest = new IMRequest(0, 0, 0);
                                imRequest.Deserialize(originalMs, 0);

                                AccountInfoModel sendUserModel = null;
                                lock (AppStaticData.GroupFriendList)
                                {
                                    foreach (CarteGroup groupitem in AppStaticData.GroupFriendList)
                                    {
                                        ObservableCollection<AccountInfoModel> aimlist = groupitem.FriedList;
                                        AccountInfoModel aim = aimlist.FirstOrDefault(m => m.UserIdentity == imRequest.SendUserIdentity);
                                        if (aim != null)
                                        {
                                            sendUserModel = aim;
                                            break;
                                        }
                                    }
                                }
                                // An unknown sender is fetched from the web service by identity
                                // and added on the server to the stranger group. When that call
                                // returns 0, the sender gets default images and joins the local
                                // stranger group if that group exists.
                                if (sendUserModel == null)
                                {
                                    WebServices.AccountService ws = new WebServices.AccountService();
                                    WebServices.AccountInfoModel infomodel = ws.GetAccountInfoByIdetity(AppStaticData.CurrentUserInfo.AccountID.Value, AppStaticData.CurrentUserInfo.Token, imRequest.SendUserIdentity);
                                    // Generic.copyObject2Vo fills a new AccountInfoModel from the
                                    // service's account model.
                                    sendUserModel = Generic.copyObject2Vo(infomodel, new AccountInfoModel()) as AccountInfoModel;
                                    int result = ws.AddFriendCard(AppStaticData.CurrentUserInfo.AccountID.Value, AppStaticData.CurrentUserInfo.Token, AppStaticData.GroupID_Stranger, sendUserModel.AccountID.Value);
                                    if (result == 0)
                                    {
                                        sendUserModel.GroupID = AppStaticData.GroupID_Stranger;
                                        sendUserModel.AvatorImage = AppStaticData.DefaultAvatorImage;
                                        sendUserModel.CardImage = AppStaticData.DefaultCardImage;
                                        sendUserModel.LogoImage = AppStaticData.DefaultLogoImage;
                                        lock (AppStaticData.GroupFriendList)
                                        {
                                            CarteGroup model = AppStaticData.GroupFriendList.FirstOrDefault(m => m.GroupID == AppStaticData.GroupID_Stranger);
                                            if (model != null)
                                            {
                                                model.FriedList.Add(sendUserModel);
                                                TreeViewInfoHelper.RefreshShowGroupName(model);
                                            }
                                        }
                                    }

                                }

                                // FragmentID picks the kind of message: 56 is a window shake, 57
                                // an incoming file offer, 64 a reply to a file offer; any other
                                // value is a chat message.
                                if (imRequest.FragmentID == 56)//收到闪屏消息
                                {
                                    // An existing chat window just shakes. Otherwise a window is
                                    // opened and linked to the friend, and the friend's avatar
                                    // flicker is cleared; the tray icon is reset once no unread
                                    // messages remain.
                                    if (sendUserModel.ChatWindow != null)
                                    {
                                        //刷新数据
                                        ChatToolWindow windows = (ChatToolWindow)sendUserModel.ChatWindow;
                                        windows.WindowShake(imRequest);
                                    }
                                    else
                                    {
                                        //刷新数据
                                        ChatToolWindow windows = new ChatToolWindow();
                                        windows.DataContext = sendUserModel;
                                        sendUserModel.ChatWindow = windows;
                                        windows.Show();
                                        if (sendUserModel.AvatarFlicker == true)
                                        {
                                            sendUserModel.AvatarFlicker = false;
                                            if (AppStaticData.UnreadMessageList.Count == 0)
                                            {
                                                AppStaticData.NotifyIconFlicker_Timer.Stop();
                                                AppStaticData.NotifyIcon.Icon = Solredex.CC.AppResource.Properties.Resources.Logo;
                                            }
                                        }
                                        windows.WindowShake(imRequest);
                                    }
                                }
                                else if (imRequest.FragmentID == 57)//文件发送请求
                                {
                                    //刷新数据
                                    if (sendUserModel.ChatWindow != null)
                                    {
                                        ChatToolWindow windows = (ChatToolWindow)sendUserModel.ChatWindow;
                                        // The file offer and the sender's endpoint ep go to the
                                        // chat window, which is shown even if it was already open.
                                        windows.ReceiverFileInfo(P2PHelper.RetrieveObject(imRequest.Message) as FileTransferModel, ep);
                                        windows.Show();
                                    }
                                    else
                                    {
                                        ChatToolWindow windows = new ChatToolWindow();
                                        windows.DataContext = sendUserModel;
                                        sendUserModel.ChatWindow = windows;
                                        windows.ReceiverFileInfo(P2PHelper.RetrieveObject(imRequest.Message) as FileTransferModel, ep);
                                        windows.Show();
                                    }
                                }
                                else if (imRequest.FragmentID == 64)//文件发送回复
                                {
                                    //刷新数据
                                    if (sendUserModel.ChatWindow != null)
                                    {
                                        // A file reply with no open chat window for the sender is
                                        // dropped.
                                        ChatToolWindow windows = (ChatToolWindow)sendUserModel.ChatWindow;
                                        if (windows != null)
                                        {
                                            windows.ConfirmReceiverFileInfo(P2PHelper.RetrieveObject(imRequest.Message) as FileTransferModel, ep);
                                        }
                                    }
                                }
                                else
                                {
                                    // With a chat window open, the message is shown there and the
                                    // window flashes. Otherwise it is queued as unread, the tray
                                    // flicker timer starts, and the friend's group node animates
                                    // unless that group is expanded.
                                    if (sendUserModel != null && sendUserModel.ChatWindow != null)
                                    {
                                        //刷新数据
                                        ChatToolWindow windows = (ChatToolWindow)sendUserModel.ChatWindow;
                                        windows.ShowMessage = imRequest;
                                        WindowEffectHelper.WindowFlicker(windows);
                                    }
                                    else
                                    {
                                        //添加集合
                                        AppStaticData.UnreadMessageList.Add(new KeyValuePair<string, IMRequest>(imRequest.SendUserIdentity, imRequest));
                                        //状态栏图标闪烁
                                        sendUserModel.AvatarFlicker = true;
                                        AppStaticData.NotifyIconFlicker_Timer.Start();
                                        //找到对应的组闪烁
                                        foreach (TreeViewItem groupitem in AppStaticData.TreeViewItemList)
                                        {
                                            // Group tree nodes carry their GroupID in Tag,
                                            // compared here as Int64?.
                                            if ((Int64?)groupitem.Tag == sendUserModel.GroupID)
                                            {
                                                // An expanded group is left alone; the flicker
                                                // animation runs only on collapsed groups.
                                                if (groupitem.IsExpanded == true)
                                                {
                                                    break;
                                                }
                                                Storyboard ms = (Storyboard)groupitem.FindResource("storyboard_TreeItemFlicker");//查找出Storyboard对象lvi
                                                groupitem.BeginStoryboard(ms);//控件运行动画
                                                break;
                                            }
                                        }
                                    }
                                    // Only ordinary chat messages are saved, as the full raw
                                    // packet keyed by sender identity and send time; shakes and
                                    // file messages are not stored.
                                    ChatMessagesDAL messagesDAL = new ChatMessagesDAL(Application.Current.Properties["DataBasePath"] + @"\msg.db");
                                    messagesDAL.Add(new ChatMessageModel() { Account = imRequest.SendUserIdentity, SendTime = imRequest.SendDateTime, Message = originalMs.ToArray() });
                                }
                            }
                            catch (Exception)
                            { }
                        }));
                }
                else if (headRequest.Command == Commands.GroupDataReply)//群组数据
                {
                    try
                    {
                        GroupDataReply groupDataReply = new GroupDataReply();
                        groupDataReply.Deserialize(message, 0);

                        if (groupDataReply.MessageCode == MessageCode.NotLogin)
                        {
                            return;
                        }

                        // Group payloads are fixed 24-byte records: an 8-byte Int64 group ID
                        // followed by 16 bytes of UTF-16 name, so up to 8 characters, with
                        // trailing NULs trimmed. For example, a 48-byte payload holds two records.
                        if (groupDataReply.Flag == Flags.DataDownload)//下载
                        {
                            if (groupDataReply.GroupData != null)
                            {
                                MemoryStream ms = new MemoryStream(groupDataReply.GroupData);
                                for (int i = 0; i < ms.Length; i += 24)
                                {
                                    CarteGroup model = new CarteGroup();
                                    byte[] Itembuff = new byte[8];
                                    ms.Read(Itembuff, 0, Itembuff.Length);
                                    model.GroupID = BitConverter.ToInt64(Itembuff, 0);
                                    Itembuff = new byte[16];
                                    ms.Read(Itembuff, 0, Itembuff.Length);
                                    model.GroupName = Encoding.Unicode.GetString(Itembuff, 0, Itembuff.Length).Trim('\0');
                                }
                            }
                        }
                        else if (groupDataReply.Flag == Flags.DataUpload)//远程改
                        {
                            // Remote edits run on the application dispatcher and make sure the
                            // contacts control exists first, because each record is applied
                            // through its relationship panel.
                            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                if (AppStaticData.m_ContactsManagerTabControl == null)
                                {
                                    bnt_ContactsControl_Click(null, null);
                                }
                                MemoryStream ms = new MemoryStream(groupDataReply.GroupData);
                                for (int i = 0; i < ms.Length; i += 24)
                                {
                                    CarteGroup model = new CarteGroup();
                                    byte[] Itembuff = new byte[8];
                                    ms.Read(Itembuff, 0, Itembuff.Length);
                                    model.GroupID = BitConverter.ToInt64(Itembuff, 0);
                                    Itembuff = new byte[16];
                                    ms.Read(Itembuff, 0, Itembuff.Length);
                                    model.GroupName = Encoding.Unicode.GetString(Itembuff, 0, Itembuff.Length).Trim('\0');
                                    ContactsManagerTabControl cmtc = AppStaticData.m_ContactsManagerTabControl as ContactsManagerTabControl;
                                    cmtc.m_relationshipPanelControl.GroupEdit(model);
                                }
                            }), null);
                        }
                        else if (groupDataReply.Flag == Flags.DataDelete)//远程删
                        {
                            // Remote deletes use the same 24-byte record layout and are applied
                            // through GroupDelete.
                            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                if (AppStaticData.m_ContactsManagerTabControl == null)
                                {
                                    bnt_ContactsControl_Click(null, null);
                                }
                                MemoryStream ms = new MemoryStream(groupDataReply.GroupData);
                                for (int i = 0; i < ms.Length; i += 24)
                                {
                                    CarteGroup model = new CarteGroup();
                                    byte[] Itembuff = new byte[8];
                                    ms.Read(Itembuff, 0, Itembuff.Length);
                                    model.GroupID = BitConverter.ToInt64(Itembuff, 0);
                                    Itembuff = new byte[16];
                                    ms.Read(Itembuff, 0, Itembuff.Length);
                                    model.GroupName = Encoding.Unicode.GetString(Itembuff, 0, Itembuff.Length).Trim('\0');
                                    ContactsManagerTabControl cmtc = AppStaticData.m_ContactsManagerTabControl as ContactsManagerTabControl;
                                    cmtc.m_relationshipPanelControl.GroupDelete(model);
                                }
                            }), null);
                        }
                    }
                    catch (Exception)
                    { }
                }
                else if (headRequest.Command == Commands.LoginReply)
                {
                    try
                    {
                        LoginReply loginReply = new LoginReply();
                        loginReply.Deserialize(message, 0);
                        if (loginReply.MessageCode == MessageCode.OK)
                        {
                            // A successful login reselects the stored status, which resends it
                            // through the selection handler.
                            this.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                LoginStatusShow(AppStaticData.CurrentUserInfo.ActiveState);
                            }));

                            #region 记录app登陆记录

                            uint RecordSequence = AppStaticData.Sequence;
                            LoginRecordRequest lr = new LoginRecordRequest(Version.V_0001, RecordSequence, 10);
                            // The Windows product name from the registry is sent as the platform
                            // string, in ASCII.
                            RegistryKey Rkey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows NT\CurrentVersion");
                            lr.Platform = Encoding.ASCII.GetBytes(DigitalConvert.ToString(Rkey.GetValue("ProductName"), ""));
                            Rkey.Close();
                            // Unlike most requests here, this one uses the SessionKey from the
                            // server's reply rather than the account ID.
                            lr.SessionKey = loginReply.SessionKey;
                            lr.UserAgent = null;
                            lr.UserIdentity = loginReply.UserIdentity;
                            lr.Client = null;
                            lr.ClientVersion = null;
                            byte[] recordBuffer = new byte[2048];
                            int recordSize = lr.Serialize(recordBuffer, 0);
                            AppStaticData.AddSendList(new SendInfoModel() { ID = RecordSequence, Sendbuffer = recordBuffer, Size = recordSize, SendIp = AppStaticData.ServerIp });

                            #endregion

                            // Blocks the receiving thread for one second before the friend data is
                            // rebuilt.
                            System.Threading.Thread.Sleep(1000);//延迟1秒钟再同步好友列表

                            // Clearing the tree items and dropping the shared contacts control
                            // forces both to be rebuilt on the next bnt_ContactsControl_Click.
                            AppStaticData.TreeViewItemList.Clear();
                            AppStaticData.m_ContactsManagerTabControl = null;
                            //生成名片信息文件
                            UserInfoDAL dal = new UserInfoDAL(Application.Current.Properties["DataBasePath"] + @"\info.db");
                            // This save stores the user's own model through P2PHelper, while the
                            // close paths store the friend list under the same card ID.
                            dal.Create(new CarteInfoModel()
                            {
                                CarteID = (Int32)AppStaticData.CurrentUserInfo.AccountID,
                                Carte = P2PHelper.GetBinaryFormatData(AppStaticData.CurrentUserInfo)
                            });

                            //同步群组数据
                            uint GroupDataSequence = AppStaticData.Sequence;
                            // Last comes a request to download the group data, queued like the
                            // other requests.
                            GroupDataRequest gdreq = new GroupDataRequest(Version.V_0001, GroupDataSequence, Flags.DataDownload);
                            gdreq.SessionKey = (uint)AppStaticData.CurrentUserInfo.AccountID;
                            gdreq.UserIdentity = Encoding.ASCII.GetBytes(AppStaticData.CurrentUserInfo.UserIdentity);
                            byte[] buffer = new byte[2048];
                            int Size = gdreq.Serialize(buffer, 0);
                            AppStaticData.AddSendList(new SendInfoModel() { ID = GroupDataSequence, Sendbuffer = buffer, Size = Size, SendIp = AppStaticData.ServerIp });
                        }
                        else if (loginReply.MessageCode == MessageCode.LoginErrer)
                        {
                            // A wrong password shows a modal warning and then closes this window,
                            // which also runs MainWindow_Closed.
                            this.Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    WarningWindow ww = new WarningWindow();
                                    ww.SetWarningText("您的密码有误，请重新登陆！");
                                    ww.Owner = this;
                                    ww.ShowDialog();
                                    this.Close();
                                }));
                        }
                    }
                    catch (Exception)
                    {
 
                    }
                }
                else if (headRequest.Command == Commands.FriendDataReply)
                {
                    try
                    {
                        FriendDataReply friendDataReply = new FriendDataReply();
                        friendDataReply.Deserialize(message, 0);
                        if (friendDataReply.Flag == Flags.DataDownload)
                        {
                            if (friendDataReply.FriendData != null)
                            {
                                Action action = new Action(() =>
                                {
                                    MemoryStream ms = new MemoryStream(friendDataReply.FriendData);
                                    // Friend payloads are 32-byte records: an 8-byte AccountID, an
                                    // 8-byte GroupID where 0 becomes null, and 16 ASCII bytes of
                                    // account name with NULs trimmed. A 64-byte payload holds two
                                    // records.
                                    for (int i = 0; i < ms.Length; i += 32)
                                    {
                                        FriedCarte model = new FriedCarte();
                                        byte[] Itembuff = new byte[8];
                                        ms.Read(Itembuff, 0, Itembuff.Length);
                                        model.AccountID = BitConverter.ToInt64(Itembuff, 0);

                                        Itembuff = new byte[8];
                                        ms.Read(Itembuff, 0, Itembuff.Length);
                                        long groudid = BitConverter.ToInt64(Itembuff, 0);
                                        model.GroupID = groudid == 0 ? null : (Int64?)groudid;

                                        Itembuff = new byte[16];
                                        ms.Read(Itembuff, 0, Itembuff.Length);
                                        model.UserAccount = Encoding.ASCII.GetString(Itembuff, 0, Itembuff.Length).Trim('\0');
                                    }
                                });
                                this.Dispatcher.BeginInvoke(action);
                            }
                        }
                    }
                    catch (Exception)
                    { }
                }
            }
            catch (Exception)
            { }
        }


        #endregion

        #region 主窗口顶部Icon

        /// <summary>
        /// 关闭主窗体
        /// </summary>
        void bnt_Close_Click(object sender, RoutedEventArgs e)
        {
            // The prompt decides between quitting and hiding. With isCloseMainWindow set, the
            // friend list is saved and the application shuts down; otherwise the window is only
            // hidden and stays reachable from the tray.
            MainClosePromptWindow cpw = new MainClosePromptWindow();
            cpw.Owner = this;
            if (cpw.ShowDialog() == true)
            {
                if (cpw.isCloseMainWindow)
                {
                    lock (AppStaticData.CurrentUserInfo)
                    {
                        //生成名片信息文件
                        UserInfoDAL dal = new UserInfoDAL(Application.Current.Properties["DataBasePath"] + @"\info.db");
                        dal.Create(new CarteInfoModel()
                        {
                            CarteID = (Int32)AppStaticData.CurrentUserInfo.AccountID,
                            Carte = Software.Runtime.Serialization.Binary.Serialize(AppStaticData.GroupFriendList)
                        });
                    }
                    
                    Application.Current.Shutdown();
                }
                else
                {
                    this.Visibility = Visibility.Hidden;
                }
            }
            else
            {
                // Cancelling only closes the prompt; the main window stays as it is.
                cpw.Close();
            }
        }

        /// <summary>
        /// 最小化窗体
        /// </summary>
        void bnt_Minimize_Click(object sender, RoutedEventArgs e)
        {
            // Minimize hides the window rather than changing WindowState; a left click on the tray
            // icon brings it back.
            this.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// 系统菜单
        /// </summary>
        void bnt_sys_Click(object sender, RoutedEventArgs e)
        {
            // The menu is rebuilt on each click and opened at bnt_sys; its exit item goes through
            // the same exit_Click as the tray menu.
            MenuItem aboutItem = new MenuItem() { Header = "关于" };
            aboutItem.Click += (s, a) => AboutWindow.Show(this);
            MenuItem exitItem = new MenuItem() { Header = "退出" };
            exitItem.Click += (s, a) => exit_Click(s, a);
            ContextMenu sysMenu = new ContextMenu() { PlacementTarget = bnt_sys };
            sysMenu.Items.Add(aboutItem);
            sysMenu.Items.Add(exitItem);
            sysMenu.IsOpen = true;
        }

        /// <summary>
        /// 窗口设置右下角加载方法
        /// </summary>
        public void SetWindowStartupLocation(Window window, int rightMargin = 2, int bottomMargin = 2)
        {
            // Example: a 1920x1040 work area and a 300x600 window with the default margins give
            // Left 1618 and Top 438. Only the work area's width and height are used, so the
            // position is measured from the screen origin.
            Rect rect = SystemParameters.WorkArea;//获取工作区大小 
            double screenWidth = rect.Width;
            double screenHeight = SystemParameters.WorkArea.Height;
            window.Left = screenWidth - window.Width - rightMargin;//竖边距离为2
            window.Top = screenHeight - window.Height - bottomMargin;//底部距离为2
        }

        void m_ForLoginTimer_Tick(object sender, EventArgs e)
        {
        }

        //访问tray
        private void NotifyIcon()
        {
            // The tray icon is stored in AppStaticData so the unread-message code can swap its
            // icon; its tooltip is "RealName(UserIdentity)", and Windows Forms rejects tooltip
            // text of 64 characters or more.
            AppStaticData.NotifyIcon = new System.Windows.Forms.NotifyIcon();
            AppStaticData.NotifyIcon.Text = string.Format("{0}({1})", AppStaticData.CurrentUserInfo.RealName, AppStaticData.CurrentUserInfo.UserIdentity);
            AppStaticData.NotifyIcon.Icon = App.m_appLogo;//设置图标
            AppStaticData.NotifyIcon.Visible = true;
            AppStaticData.NotifyIcon.MouseClick += new System.Windows.Forms.MouseEventHandler(notifyIcon_MouseClick);
            AppStaticData.NotifyIcon.ContextMenuStrip = new System.Windows.Forms.ContextMenuStrip();
            System.Windows.Forms.ToolStripMenuItem exit = new System.Windows.Forms.ToolStripMenuItem("退出", null, exit_Click);
            // The right-click menu has a single exit item.
            AppStaticData.NotifyIcon.ContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { exit });//气泡菜单右键按钮
        }

        /// <summary>
        /// Shuts the application down at once, without the close prompt or the save that
        /// bnt_Close_Click performs.
        /// </summary>
        private void exit_Click(object sender, EventArgs e)
        {
            //强制退出
            Application.Current.Shutdown();
        }
        /// <summary>
        /// 鼠标左右键事件设置
        /// </summary>
        private void notifyIcon_MouseClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // While the flicker timer runs, any click, left or right, opens a chat window for the
            // sender of the first queued unread message if that friend is found and has no window
            // yet; the main window is not restored.
            if (AppStaticData.NotifyIconFlicker_Timer.Enabled == true)
            {
                if (AppStaticData.UnreadMessageList.Count > 0)
                {
                    lock (AppStaticData.GroupFriendList)
                    {
                        //打开第一个聊天窗口
                        foreach (CarteGroup groupitem in AppStaticData.GroupFriendList)
                        {
                            AccountInfoModel aim = groupitem.FriedList.FirstOrDefault(m => m.UserIdentity == AppStaticData.UnreadMessageList[0].Value.SendUserIdentity);
                            if (aim != null && aim.ChatWindow == null)
                            {
                                //单击打开聊天窗口
                                ChatToolWindow window = new ChatToolWindow();
                                window.DataContext = aim;
                                aim.ChatWindow = window;
                                window.Show();
                                break;
                            }
                        }
                    }
                }
            }
            else
            {
                // Otherwise a left click undoes edge docking or restores the window. For example,
                // Width 300 with Left -297 gives Left 0; docked right on a 1920-wide area at Left
                // 1917, it gives 1620, flush with the edge.
                if (e.Button == System.Windows.Forms.MouseButtons.Left)//左键点击显示窗口
                {
                    //任务栏大小
                    Rect rect = SystemParameters.WorkArea;//获取工作区大小 
                    double screenWidth = rect.Width;
                    double screenHeight = SystemParameters.WorkArea.Height;
                    if (this.Left < 0)//此时隐藏左边
                    {
                        this.Left = this.Left + this.Width - 3;//显示出3宽度
                        return;
                    }
                    else if (this.Top < 0)//此时隐藏上边
                    {
                        this.Top = this.Top + this.Height - 3;
                        return;
                    }
                    else if (this.Left + 3 >= screenWidth)//当隐藏右边时
                    {
                        this.Left = this.Left - this.Width + 3;//隐藏右边
                        return;
                    }
                    else if (this.WindowState == WindowState.Minimized)
                    {
                        this.WindowState = WindowState.Normal;
                    }
                    else if (this.Visibility != Visibility.Visible)
                    {
                        // A window hidden by minimize or close-to-tray is made visible again and
                        // activated.
                        this.Visibility = Visibility.Visible;
                        this.Activate();
                    }
                }
            }
        }

        #endregion

        #region 主窗口头部

        //主窗口头部Border点击显示关于窗口
        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking the header border opens the About window with this window as owner.
            AboutWindow.Show(this);
        }

        #endregion
    }
}
