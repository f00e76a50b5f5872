/*
 * Runs one conversation with the friend held in DataContext. When the window loads, it shows that
 * friend's unread messages and clears them from the shared list. Text, shakes and file offers go
 * as IMRequest packets straight to the friend's endpoint. ShowMessage, WindowShake,
 * ReceiverFileInfo and ConfirmReceiverFileInfo handle incoming packets. A file moves in three
 * steps: the sender offers a name and size (57), the receiver opens a TCP listener and replies to
 * the offering endpoint with its port (64), then the sender connects and streams the file.
 * m_sendFilePath and m_fileOffer carry each side's state between those steps.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Animation;
using Microsoft.Win32;
using Solredex.CC.AppStaticHelper;
using Solredex.CC.ChatModel;
using Solredex.CC.MainModel;
using Solredex.CC.PromptAppWindow;
using Solredex.CC.Protocol;
using Version = Solredex.CC.Protocols.Version;

namespace Solredex.CC.ChatWindow
{
    /// <summary>
    /// 聊天窗口，DataContext为好友；消息直接发到好友的UDP服务，文字为UTF-8
    /// FragmentID：56 抖动，57 发送文件请求，64 同意接收文件，其它为文字
    /// </summary>
    public partial class ChatToolWindow : Window
    {
        private string m_sendFilePath;          //等待对方接收的文件
        private FileTransferModel m_fileOffer;  //对方发来的文件请求
        private IPEndPoint m_fileOfferEp;

        public ChatToolWindow()
        {
            InitializeComponent();
            Loaded += ChatToolWindow_Loaded;
            // Clearing the friend's ChatWindow lets the next double-click in the relationship tree
            // open a new window instead of activating this closed one.
            Closed += (s, e) => Friend.ChatWindow = null;
        }

        private AccountInfoModel Friend
        {
            get { return (AccountInfoModel)DataContext; }
        }

        //显示该好友的未读消息，停止闪烁
        void ChatToolWindow_Loaded(object sender, RoutedEventArgs e)
        {
            Title = string.Format("与 {0}({1}) 聊天", Friend.RealName, Friend.UserIdentity);
            // Iterating over a ToList copy allows entries to be removed from the shared list
            // inside the loop.
            foreach (var l_unread in AppStaticData.UnreadMessageList.Where(m => m.Key == Friend.UserIdentity).ToList())
            {
                ShowMessage = l_unread.Value;
                AppStaticData.UnreadMessageList.Remove(l_unread);
            }
            Friend.AvatarFlicker = false;
            // The tray icon stops flashing only when no unread message from any friend remains.
            if (AppStaticData.UnreadMessageList.Count == 0)
            {
                AppStaticData.NotifyIconFlicker_Timer.Stop();
                AppStaticData.NotifyIcon.Icon = Solredex.CC.AppResource.Properties.Resources.Logo;
            }
        }

        //显示收到的消息
        public IMRequest ShowMessage
        {
            // A null Message is shown as empty text instead of making GetString throw.
            set { AppendHistory(Friend.RealName, value.SendDateTime, Encoding.UTF8.GetString(value.Message ?? new byte[0])); }
        }

        private void AppendHistory(string name, DateTime time, string text)
        {
            txt_History.AppendText(string.Format("{0}  {1:yyyy-MM-dd HH:mm:ss}\n{2}\n\n", name, time, text));
            txt_History.ScrollToEnd();
        }

        //发送给好友，好友不在线时提示
        private bool Send(ushort fragmentId, byte[] message, IPEndPoint target)
        {
            // A null endpoint is treated as the friend being offline: the user is warned and
            // nothing is sent.
            if (target == null)
            {
                WarningWindow.Show(this, "对方不在线，不能发送！");
                return false;
            }
            IMRequest l_request = new IMRequest(Version.V_0001, AppStaticData.Sequence, 0);
            l_request.SendUserIdentity = AppStaticData.CurrentUserInfo.UserIdentity;
            l_request.SendDateTime = DateTime.Now;
            l_request.FragmentID = fragmentId;
            l_request.Message = message;
            byte[] l_buffer = new byte[2048];
            int l_count = l_request.Serialize(l_buffer, 0);
            // These packets bypass SendList, so unlike server requests they are never resent. True
            // only means the packet was handed to the UDP service, not that it arrived.
            AppStaticData.NetWorkServer.Send(l_buffer, l_count, target);
            return true;
        }

        private void bnt_Send_Click(object sender, RoutedEventArgs e)
        {
            // Text made only of whitespace is refused, but accepted text is sent and shown
            // untrimmed.
            if (txt_Message.Text.Trim().Length == 0)
            {
                WarningWindow.Show(this, "不能发送空消息！");
                return;
            }
            if (Send(0, Encoding.UTF8.GetBytes(txt_Message.Text), Friend.IpAddress))
            {
                AppendHistory(AppStaticData.CurrentUserInfo.RealName, DateTime.Now, txt_Message.Text);
                txt_Message.Clear();
            }
        }

        private void bnt_Expression_Click(object sender, RoutedEventArgs e)
        {
            AppStaticData.m_ChatExpression.ShowExpression(txt_Message);
        }

        #region 抖动

        private void bnt_Shake_Click(object sender, RoutedEventArgs e)
        {
            if (Send(56, null, Friend.IpAddress))
            {
                AppendHistory(AppStaticData.CurrentUserInfo.RealName, DateTime.Now, "您发送了一个窗口抖动。");
            }
        }

        public void WindowShake(IMRequest request)
        {
            AppendHistory(Friend.RealName, request.SendDateTime, "发送了一个窗口抖动。");
            Activate();
            // Each cycle moves 10 pixels right and back in 100 ms and repeats 6 times, 600 ms in
            // all. FillBehavior.Stop then returns Left to its starting value.
            DoubleAnimation l_shake = new DoubleAnimation(Left, Left + 10, TimeSpan.FromMilliseconds(50)) { AutoReverse = true, RepeatBehavior = new RepeatBehavior(6), FillBehavior = FillBehavior.Stop };
            BeginAnimation(LeftProperty, l_shake);
        }

        #endregion

        #region 文件传送

        //发送文件请求
        private void bnt_File_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog l_dialog = new OpenFileDialog();
            if (l_dialog.ShowDialog() != true)
            {
                return;
            }
            FileTransferModel l_model = new FileTransferModel { FileName = Path.GetFileName(l_dialog.FileName), FileSize = new FileInfo(l_dialog.FileName).Length };
            // The path is kept only if the offer went out. A later offer replaces it, so only the
            // latest file can be confirmed.
            if (Send(57, P2PHelper.GetBinaryFormatData(l_model), Friend.IpAddress))
            {
                m_sendFilePath = l_dialog.FileName;
                AppendHistory(AppStaticData.CurrentUserInfo.RealName, DateTime.Now, "发送文件“" + l_model.FileName + "”，等待对方接收……");
            }
        }

        //收到文件请求
        public void ReceiverFileInfo(FileTransferModel model, IPEndPoint ep)
        {
            m_fileOffer = model;
            m_fileOfferEp = ep;
            // Rounds up to whole KB: 1 byte shows as 1 KB, 1024 bytes as 1 KB, 1025 bytes as 2 KB.
            txtb_FileOffer.Text = string.Format("文件：{0}（{1} KB）", model.FileName, (model.FileSize + 1023) / 1024);
            sp_FileOffer.Visibility = Visibility.Visible;
            AppendHistory(Friend.RealName, DateTime.Now, "向您发送文件“" + model.FileName + "”。");
        }

        //接收文件：选择保存位置，监听TCP端口，把端口回复给对方，接收写入文件
        private void bnt_Accept_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog l_dialog = new SaveFileDialog { FileName = m_fileOffer.FileName };
            if (l_dialog.ShowDialog() != true)
            {
                return;
            }
            sp_FileOffer.Visibility = Visibility.Collapsed;
            // Port 0 lets the OS pick a free port. It is read back after Start and sent to the
            // offering friend in the 64 reply.
            TcpListener l_listener = new TcpListener(IPAddress.Any, 0);
            l_listener.Start();
            m_fileOffer.Port = ((IPEndPoint)l_listener.LocalEndpoint).Port;
            Send(64, P2PHelper.GetBinaryFormatData(m_fileOffer), m_fileOfferEp);
            string l_path = l_dialog.FileName;
            Task.Run(() =>
            {
                string l_result = "文件接收完成：" + l_path;
                try
                {
                    using (TcpClient l_client = l_listener.AcceptTcpClient())
                    using (FileStream l_file = File.Create(l_path))
                    {
                        // Accepts a single connection and copies data until the sender closes it,
                        // which marks the end of the file.
                        l_client.GetStream().CopyTo(l_file);
                    }
                }
                catch (Exception ex)
                {
                    l_result = "文件接收失败：" + ex.Message;
                }
                l_listener.Stop();
                // The history box belongs to the UI thread, so the result is posted to the
                // dispatcher from the worker thread.
                Dispatcher.BeginInvoke(new Action(() => AppendHistory("系统消息", DateTime.Now, l_result)));
            });
        }

        private void bnt_Refuse_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is sent to the friend; the refusal is only shown here.
            sp_FileOffer.Visibility = Visibility.Collapsed;
            AppendHistory("系统消息", DateTime.Now, "您拒绝接收文件“" + m_fileOffer.FileName + "”。");
        }

        //对方同意接收：连接对方的端口发送文件
        public void ConfirmReceiverFileInfo(FileTransferModel model, IPEndPoint ep)
        {
            string l_path = m_sendFilePath;
            if (l_path == null)
            {
                return;
            }
            // Clearing the path first means a repeated 64 reply finds null and starts no second
            // transfer.
            m_sendFilePath = null;
            Task.Run(() =>
            {
                string l_result = "文件发送完成：" + model.FileName;
                try
                {
                    using (TcpClient l_client = new TcpClient())
                    {
                        // Connects to the address the reply came from, on the port the receiver
                        // put into the model.
                        l_client.Connect(ep.Address, model.Port);
                        using (FileStream l_file = File.OpenRead(l_path))
                        {
                            // Disposing the file stream and the client after the copy closes the
                            // connection, which ends the receiver's CopyTo.
                            l_file.CopyTo(l_client.GetStream());
                        }
                    }
                }
                catch (Exception ex)
                {
                    l_result = "文件发送失败：" + ex.Message;
                }
                Dispatcher.BeginInvoke(new Action(() => AppendHistory("系统消息", DateTime.Now, l_result)));
            });
        }

        #endregion
    }
}
