/*
 * Draws the relationship tree from AppStaticData.GroupFriendList and rebuilds it on the dispatcher
 * whenever that list changes, keeping TreeViewItemList in the same order as the tree. Renaming or
 * deleting a group only sends a request through AddSendList. The local data changes later, when
 * GroupEdit or GroupDelete applies the server's confirmation, and removing a group then triggers a
 * rebuild. Double-clicking a friend opens one chat window per friend, and hovering shows the
 * shared card window.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Solredex.CC.AppStaticHelper;
using Solredex.CC.ChatWindow;
using Solredex.CC.MainModel;
using Solredex.CC.PromptAppWindow;
using Solredex.CC.Protocols;
using Solredex.CC.WindowHelper;
using Version = Solredex.CC.Protocols.Version;

namespace Solredex.CC.ContactsManagerControl
{
    /// <summary>
    /// 人脉关系树：每组一个节点（Tag为组编号），组下为好友
    /// </summary>
    public partial class RelationshipPanelControl : UserControl
    {
        public RelationshipPanelControl()
        {
            InitializeComponent();
            // BeginInvoke queues the rebuild on the control's dispatcher thread, whichever thread
            // raises the change.
            AppStaticData.GroupFriendList.CollectionChanged += (s, e) => Dispatcher.BeginInvoke(new Action(BindGroups));
            BindGroups();
        }

        private void BindGroups()
        {
            tv_Relationship.Items.Clear();
            // Both are cleared and refilled together, so CitiesSelectCarte searches exactly the
            // nodes on screen.
            AppStaticData.TreeViewItemList.Clear();
            lock (AppStaticData.GroupFriendList)
            {
                foreach (CarteGroup l_group in AppStaticData.GroupFriendList)
                {
                    TreeViewItem l_item = new TreeViewItem
                    {
                        Tag = l_group.GroupID,
                        Header = l_group.GroupName,
                        ItemsSource = l_group.FriedList,
                        ItemTemplate = (DataTemplate)FindResource("FriendTemplate")
                    };
                    // Only positive IDs get the rename and delete menu, so the stranger group
                    // (-1), an ID of 0 and a null ID get none.
                    if (l_group.GroupID > 0)
                    {
                        l_item.ContextMenu = GroupMenu(l_group);
                    }
                    tv_Relationship.Items.Add(l_item);
                    AppStaticData.TreeViewItemList.Add(l_item);
                    // Removing the handler before adding it keeps one subscription per list across
                    // rebuilds; removing a handler that was never attached does nothing.
                    l_group.FriedList.CollectionChanged -= FriedList_CollectionChanged;
                    l_group.FriedList.CollectionChanged += FriedList_CollectionChanged;
                    TreeViewInfoHelper.RefreshShowGroupName(l_group);
                }
            }
        }

        void FriedList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The group is found by list reference, because the event carries only the changed
            // collection.
            CarteGroup l_group = AppStaticData.GroupFriendList.FirstOrDefault(g => g.FriedList == sender);
            if (l_group != null)
            {
                TreeViewInfoHelper.RefreshShowGroupName(l_group);
            }
        }

        #region 组的修改和删除

        private ContextMenu GroupMenu(CarteGroup group)
        {
            MenuItem l_rename = new MenuItem { Header = "重命名" };
            l_rename.Click += (s, e) =>
            {
                string l_name = InputText(Window.GetWindow(this), "重命名分组", group.GroupName);
                // InputText returns an empty string when the text was blank or only spaces, and
                // null when cancelled, in which case nothing happens.
                if (l_name == string.Empty)
                {
                    WarningWindow.Show(Window.GetWindow(this), "组名不能为空！");
                }
                else if (l_name != null)
                {
                    // The local name is left as it is here and changes only when GroupEdit
                    // receives the confirmation.
                    SendGroupData(Flags.DataUpload, group.GroupID.Value, l_name);
                }
            };
            MenuItem l_delete = new MenuItem { Header = "删除分组" };
            l_delete.Click += (s, e) =>
            {
                if (MessageBox.Show("删除分组后，组内的联系人移到“我的关系”。确定删除“" + group.GroupName + "”吗？", "删除分组", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    SendGroupData(Flags.DataDelete, group.GroupID.Value, group.GroupName);
                }
            };
            ContextMenu l_menu = new ContextMenu();
            l_menu.Items.Add(l_rename);
            l_menu.Items.Add(l_delete);
            return l_menu;
        }

        //输入文字的小窗口，以主窗口为Owner（主窗口置顶），取消时返回null
        private static string InputText(Window owner, string title, string text)
        {
            // MaxLength 8 counts UTF-16 units, so a name fills at most the 16 bytes of the name
            // field in SendGroupData.
            TextBox l_box = new TextBox { Text = text, MaxLength = 8, Margin = new Thickness(10) };
            Button l_ok = new Button { Content = "确定", IsDefault = true, Width = 75, Margin = new Thickness(10, 0, 10, 10), HorizontalAlignment = HorizontalAlignment.Right };
            StackPanel l_panel = new StackPanel();
            l_panel.Children.Add(l_box);
            l_panel.Children.Add(l_ok);
            Window l_window = new Window { Owner = owner, Title = title, Content = l_panel, Width = 220, SizeToContent = SizeToContent.Height, ResizeMode = ResizeMode.NoResize, WindowStartupLocation = WindowStartupLocation.CenterScreen };
            l_ok.Click += (s, e) => l_window.DialogResult = true;
            // Closing the window without OK gives ShowDialog a false result, so the method returns
            // null.
            return l_window.ShowDialog() == true ? l_box.Text.Trim() : null;
        }

        //发送组记录（24字节：Int64组编号，16字节UTF-16组名），服务器的回复由MainWindow.Reve交给GroupEdit/GroupDelete
        private static void SendGroupData(Flags flag, long groupId, string groupName)
        {
            byte[] l_record = new byte[24];
            // BitConverter writes the ID in the machine's byte order, which is little-endian on
            // x86 and x64.
            BitConverter.GetBytes(groupId).CopyTo(l_record, 0);
            byte[] l_name = Encoding.Unicode.GetBytes(groupName);
            // Longer names are cut at 16 bytes and shorter ones are zero-padded. Example: "Family"
            // is 6 characters, or 12 bytes, filling bytes 8 to 19 and leaving bytes 20 to 23 zero.
            Array.Copy(l_name, 0, l_record, 8, Math.Min(16, l_name.Length));

            uint l_seqID = AppStaticData.Sequence;
            GroupDataRequest l_request = new GroupDataRequest(Version.V_0001, l_seqID, flag);
            l_request.SessionKey = (uint)AppStaticData.CurrentUserInfo.AccountID;
            l_request.UserIdentity = Encoding.ASCII.GetBytes(AppStaticData.CurrentUserInfo.UserIdentity);
            l_request.GroupData = l_record;
            byte[] l_buffer = new byte[2048];
            int l_count = l_request.Serialize(l_buffer, 0);
            // Going through AddSendList puts the request under RepSend's resend and expiry rules,
            // with the same sequence number as the packet.
            AppStaticData.AddSendList(new SendInfoModel { ID = l_seqID, Sendbuffer = l_buffer, Size = l_count, SendIp = AppStaticData.ServerIp });
        }

        //服务器确认修改组名
        public void GroupEdit(CarteGroup model)
        {
            // Nothing changes when the group is no longer in the list.
            CarteGroup l_group = AppStaticData.GroupFriendList.FirstOrDefault(g => g.GroupID == model.GroupID);
            if (l_group != null)
            {
                l_group.GroupName = model.GroupName;
                TreeViewInfoHelper.RefreshShowGroupName(l_group);
            }
        }

        //服务器确认删除组，组内好友移到我的关系
        public void GroupDelete(CarteGroup model)
        {
            lock (AppStaticData.GroupFriendList)
            {
                CarteGroup l_group = AppStaticData.GroupFriendList.FirstOrDefault(g => g.GroupID == model.GroupID);
                if (l_group == null)
                {
                    return;
                }
                // Each friend's GroupID is cleared and the friend is added to the first group in
                // GroupFriendList, the "my relationship" group named in the delete prompt.
                foreach (AccountInfoModel l_friend in l_group.FriedList)
                {
                    l_friend.GroupID = null;
                    AppStaticData.GroupFriendList[0].FriedList.Add(l_friend);
                }
                // Removing the group raises CollectionChanged, which queues the tree rebuild.
                AppStaticData.GroupFriendList.Remove(l_group);
            }
        }

        #endregion

        #region 好友

        //双击好友打开聊天窗口
        void tv_Relationship_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Group nodes are TreeViewItem objects, so the cast gives null for them and only
            // friend rows open a chat.
            AccountInfoModel l_friend = tv_Relationship.SelectedItem as AccountInfoModel;
            if (l_friend == null)
            {
                return;
            }
            // A friend keeps at most one chat window, and ChatToolWindow clears this reference
            // when it closes.
            if (l_friend.ChatWindow != null)
            {
                ((Window)l_friend.ChatWindow).Activate();
                return;
            }
            ChatToolWindow l_window = new ChatToolWindow();
            l_window.DataContext = l_friend;
            l_friend.ChatWindow = l_window;
            l_window.Show();
        }

        //鼠标指向好友时在主窗体旁显示名片
        void Friend_MouseEnter(object sender, MouseEventArgs e)
        {
            Window l_card = Application.Current.Properties["CardLayerWindow"] as Window;
            Window l_main = Window.GetWindow(this);
            l_card.DataContext = ((FrameworkElement)sender).DataContext;
            // Puts the card to the left of the main window when it fits there, otherwise to its
            // right. Example: a main window at Left 100 with a card 300 wide puts the card at 100
            // plus the main window's width.
            l_card.Left = l_main.Left > l_card.Width ? l_main.Left - l_card.Width : l_main.Left + l_main.Width;
            // Lines up the card's top with the pointer's height within the main window.
            l_card.Top = l_main.Top + e.GetPosition(l_main).Y;
            l_card.Show();
        }

        void Friend_MouseLeave(object sender, MouseEventArgs e)
        {
            (Application.Current.Properties["CardLayerWindow"] as Window).Hide();
        }

        //展开好友所在的组，选中并显示该好友
        public void CitiesSelectCarte(string identity)
        {
            // At Loaded priority, pending Normal-priority work such as queued BindGroups rebuilds,
            // as well as rendering, runs before the search.
            Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() =>
            {
                foreach (TreeViewItem l_groupItem in AppStaticData.TreeViewItemList)
                {
                    AccountInfoModel l_friend = ((IEnumerable<AccountInfoModel>)l_groupItem.ItemsSource).FirstOrDefault(f => f.UserIdentity == identity);
                    if (l_friend != null)
                    {
                        l_groupItem.IsExpanded = true;
                        // UpdateLayout makes the expanded node create its child containers so
                        // ContainerFromItem can find the friend. If it still returns null, nothing
                        // is selected.
                        l_groupItem.UpdateLayout();
                        TreeViewItem l_item = l_groupItem.ItemContainerGenerator.ContainerFromItem(l_friend) as TreeViewItem;
                        if (l_item != null)
                        {
                            l_item.IsSelected = true;
                            l_item.BringIntoView();
                        }
                        // The search stops at the first group that contains the identity.
                        return;
                    }
                }
            }));
        }

        #endregion
    }
}
