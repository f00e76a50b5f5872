/*
 * Collects login details. On load it makes sure the local UserRecord.db exists and fills the
 * account box from it. Choosing a remembered account puts a placeholder in the password box
 * instead of the password. The login button refuses an account already recorded in the registry as
 * logged in on this machine. It then takes either the stored password hash or an MD5 hash of the
 * typed text, stores the result in AppStaticData.CurrentUserInfo and closes the dialog with a true
 * result.
 */
using System.Collections.Specialized;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Solredex.CC.AppStaticHelper;
using Solredex.CC.LoginService;
using Solredex.CC.MainModel;
using Solredex.CC.PromptAppWindow;
using Solredex.CC.Protocols;
using Solredex.CC.RegistryHelper;

namespace Solredex.CC.LoginWindow
{
    /// <summary>
    /// 登录窗口：帐号（含本机保存的帐号），密码，记住密码，隐身登录
    /// </summary>
    public partial class LoginWindow : Window
    {
        //记住密码时密码框中显示的占位文字
        private const string SavedPasswordMark = "\u0001\u0001\u0001\u0001\u0001\u0001";

        /// <summary>
        /// Must be set by the caller before the window loads; only its ApplicationDocumentPath
        /// entry is read here.
        /// </summary>
        public HybridDictionary config;

        public LoginWindow()
        {
            InitializeComponent();
            Loaded += LoginWindow_Loaded;
        }

        //加载本机保存的帐号，数据库不存在时创建
        void LoginWindow_Loaded(object sender, RoutedEventArgs e)
        {
            string l_folder = config["ApplicationDocumentPath"] + "\\Mycc Files\\All";
            if (!Directory.Exists(l_folder))
            {
                Directory.CreateDirectory(l_folder);
            }
            // The table is created only together with a new file; an existing file is opened as it
            // is.
            if (!File.Exists(l_folder + "\\UserRecord.db"))
            {
                CreateSqliteDataTable l_tool = new CreateSqliteDataTable(l_folder + "\\UserRecord.db");
                l_tool.CreateTable(LoginRecordDAL.CreateTableSql);
            }
            cbox_Account.ItemsSource = new LoginRecordDAL(l_folder + "\\UserRecord.db").GetListArray(string.Empty);
            cbox_Account.SelectedIndex = cbox_Account.HasItems ? 0 : -1;
        }

        void cbox_Account_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            AccountInfoModel l_account = cbox_Account.SelectedItem as AccountInfoModel;
            if (l_account != null)
            {
                // Counts as remembered only when Isrp is 1 and a non-empty password is stored; for
                // example, Isrp 1 with an empty password gives an empty box and an unticked
                // Remember box.
                bool l_saved = l_account.Isrp == 1 && l_account.Password != null && l_account.Password.Length > 0;
                pbox_Password.Password = l_saved ? SavedPasswordMark : string.Empty;
                chk_Remember.IsChecked = l_saved;
                chk_Hidden.IsChecked = l_account.ActiveState == ActiveStates.Hidden;
            }
        }

        private void bnt_Login_Click(object sender, RoutedEventArgs e)
        {
            string l_identity = cbox_Account.Text.Trim();
            if (l_identity.Length == 0 || pbox_Password.Password.Length == 0)
            {
                WarningWindow.Show(this, "请输入帐号和密码！");
                return;
            }
            //同一帐号已在本机登录
            if (new RegistryProvider().GetRegValue("SOFTWARE\\Mycc\\Record", l_identity) != null)
            {
                WarningWindow.Show(this, "该帐号已在本机登录！");
                return;
            }
            AccountInfoModel l_saved = cbox_Account.SelectedItem as AccountInfoModel;
            // The stored hash is reused only when the selected account, the typed account and the
            // untouched placeholder all match; otherwise the typed text is hashed with MD5 over
            // its UTF-8 bytes, giving 16 bytes.
            byte[] l_password = l_saved != null && l_saved.UserIdentity == l_identity && pbox_Password.Password == SavedPasswordMark
                ? l_saved.Password
                : MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(pbox_Password.Password));
            // Only these four members are set; the rest of the user info keeps its defaults.
            AppStaticData.CurrentUserInfo = new AccountInfoModel
            {
                UserIdentity = l_identity,
                Password = l_password,
                Isrp = chk_Remember.IsChecked == true ? 1 : 0,
                ActiveState = chk_Hidden.IsChecked == true ? ActiveStates.Hidden : ActiveStates.OnLine
            };
            // Setting DialogResult closes the window and makes ShowDialog return true; it is valid
            // only on a window opened with ShowDialog.
            DialogResult = true;
        }
    }
}
