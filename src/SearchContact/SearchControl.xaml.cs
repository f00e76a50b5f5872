/*
 * Looks up one account by its exact identity through the account web service, shows it as a card
 * and adds it to a chosen group. The found contact is held in m_found between the search and add
 * clicks. The service records the friendship first, and only when that succeeds is the contact
 * added to the shared group list.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Solredex.CC.AppStaticHelper;
using Solredex.CC.CarteManageUserControl;
using Solredex.CC.DigitalHelper;
using Solredex.CC.MainModel;
using Solredex.CC.PromptAppWindow;
using WebServices = Solredex.CC.AppStaticHelper.WebServices;

namespace Solredex.CC.SearchContact
{
    /// <summary>
    /// 按帐号精确搜索联系人，并添加到选择的组
    /// </summary>
    public partial class SearchControl : UserControl
    {
        /// <summary>
        /// Set only by a successful search and cleared by a new search or a finished add; the add
        /// button does nothing while it is null.
        /// </summary>
        private AccountInfoModel m_found;

        public SearchControl()
        {
            InitializeComponent();
            // The list is taken once, at construction: groups with a null GroupID, which is My
            // Relations, or a positive one. Groups with an ID of 0 or below are left out.
            cbox_Group.ItemsSource = AppStaticData.GroupFriendList.Where(g => g.GroupID == null || g.GroupID > 0).ToList();
            cbox_Group.SelectedIndex = 0;
        }

        private void bnt_Search_Click(object sender, RoutedEventArgs e)
        {
            string l_identity = txt_Identity.Text.Trim();
            // The previous result is cleared first, so a failed search leaves nothing that can be
            // added.
            m_found = null;
            cc_Result.Content = null;
            sp_Add.IsEnabled = false;
            if (l_identity.Length == 0)
            {
                WarningWindow.Show(Window.GetWindow(this), "请输入要搜索的帐号！");
                return;
            }
            AccountInfoModel l_me = AppStaticData.CurrentUserInfo;
            WebServices.AccountInfoModel l_info = null;
            try
            {
                // A failing call is swallowed and treated the same as no match.
                l_info = new WebServices.AccountService().GetAccountInfoByIdetity(l_me.AccountID.Value, l_me.Token, l_identity);
            }
            catch (Exception)
            { }
            if (l_info == null)
            {
                WarningWindow.Show(Window.GetWindow(this), "没有找到帐号为“" + l_identity + "”的联系人！");
                return;
            }
            m_found = (AccountInfoModel)Generic.copyObject2Vo(l_info, new AccountInfoModel());
            m_found.AvatorImage = AppStaticData.DefaultAvatorImage;
            m_found.CardImage = AppStaticData.DefaultCardImage;
            m_found.LogoImage = AppStaticData.DefaultLogoImage;
            cc_Result.Content = new CarteManageControl(m_found);
            sp_Add.IsEnabled = true;
        }

        //添加到选择的组，我的关系的组编号为0
        private void bnt_Add_Click(object sender, RoutedEventArgs e)
        {
            CarteGroup l_group = cbox_Group.SelectedItem as CarteGroup;
            if (m_found == null || l_group == null)
            {
                return;
            }
            AccountInfoModel l_me = AppStaticData.CurrentUserInfo;
            int l_result = -1;
            try
            {
                // My Relations has a null GroupID locally and is sent as 0.
                l_result = new WebServices.AccountService().AddFriendCard(l_me.AccountID.Value, l_me.Token, l_group.GroupID ?? 0, m_found.AccountID.Value);
            }
            catch (Exception)
            { }
            // Only 0 counts as success; -1 remains when the call threw.
            if (l_result != 0)
            {
                WarningWindow.Show(Window.GetWindow(this), "添加联系人失败，对方可能已是您的联系人！");
                return;
            }
            // The local copy gets the group's ID, null for My Relations; the lock is the same one
            // that CreateCarteTabControl takes on this list.
            m_found.GroupID = l_group.GroupID;
            lock (AppStaticData.GroupFriendList)
            {
                l_group.FriedList.Add(m_found);
            }
            WarningWindow.Show(Window.GetWindow(this), "已把“" + m_found.RealName + "”添加到“" + l_group.GroupName + "”！");
            // Clearing the found contact blocks a second add of the same account until a new
            // search.
            m_found = null;
            sp_Add.IsEnabled = false;
        }
    }
}
