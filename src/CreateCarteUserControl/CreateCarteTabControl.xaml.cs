/*
 * Turns form input, or the rows of a CSV contact file, into new cards. Both click handlers build a
 * service-side AccountInfoModel and pass it to CreateCarte. CreateCarte asks the account web
 * service to create the card, fetches it back and appends it to the first group of the shared
 * AppStaticData.GroupFriendList under a lock. A single card reports its outcome in a modal
 * warning; an import reports a count of created and failed cards in txtb_ImportResult.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using Solredex.CC.AppStaticHelper;
using Solredex.CC.DigitalHelper;
using Solredex.CC.MainModel;
using Solredex.CC.PromptAppWindow;
using WebServices = Solredex.CC.AppStaticHelper.WebServices;

namespace Solredex.CC.CreateCarteUserControl
{
    /// <summary>
    /// 创建名片：单个添加，或导入通讯录每行创建一张；新名片放入我的关系
    /// </summary>
    public partial class CreateCarteTabControl : UserControl
    {
        public CreateCarteTabControl()
        {
            InitializeComponent();
        }

        private void bnt_Create_Click(object sender, RoutedEventArgs e)
        {
            // Only the name is required; the other fields are sent as trimmed text, which may be
            // empty strings rather than null.
            if (txt_RealName.Text.Trim().Length == 0)
            {
                WarningWindow.Show(Window.GetWindow(this), "请输入姓名！");
                return;
            }
            bool l_created = CreateCarte(new WebServices.AccountInfoModel
            {
                RealName = txt_RealName.Text.Trim(),
                Position = txt_Position.Text.Trim(),
                CompanyName = txt_CompanyName.Text.Trim(),
                Mobile = txt_Mobile.Text.Trim(),
                CompanyTelephone = txt_CompanyTelephone.Text.Trim(),
                CompanyEmail = txt_CompanyEmail.Text.Trim(),
                CompanyAddress = txt_CompanyAddress.Text.Trim()
            });
            WarningWindow.Show(Window.GetWindow(this), l_created ? "名片已创建，放在“我的关系”中。" : "创建名片失败！");
        }

        //导入通讯录：姓名,手机,公司,职位；Excel存的CSV是ANSI代码页，有BOM的UTF-8文件仍能识别
        private void bnt_Import_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog l_dialog = new OpenFileDialog { Filter = "通讯录 (*.csv)|*.csv|所有文件 (*.*)|*.*" };
            if (l_dialog.ShowDialog() != true)
            {
                return;
            }
            int l_created = 0, l_failed = 0;
            foreach (string l_line in File.ReadAllLines(l_dialog.FileName, System.Text.Encoding.Default))
            {
                // Columns are taken by position after splitting on commas; for example "Li
                // Lei,13900000000,Acme" gives three fields, so Mobile and CompanyName are set and
                // Position stays null.
                string[] l_fields = l_line.Split(',');
                // A blank line or a row with an empty name column is skipped and counted neither
                // as created nor as failed.
                if (l_fields[0].Trim().Length == 0)
                {
                    continue;
                }
                bool l_ok = CreateCarte(new WebServices.AccountInfoModel
                {
                    RealName = l_fields[0].Trim(),
                    Mobile = l_fields.Length > 1 ? l_fields[1].Trim() : null,
                    CompanyName = l_fields.Length > 2 ? l_fields[2].Trim() : null,
                    Position = l_fields.Length > 3 ? l_fields[3].Trim() : null
                });
                if (l_ok) l_created++; else l_failed++;
            }
            txtb_ImportResult.Text = string.Format("已创建 {0} 张名片，失败 {1} 张。", l_created, l_failed);
        }

        //通过Web服务创建名片，创建者为当前用户，成功后加入我的关系
        private bool CreateCarte(WebServices.AccountInfoModel card)
        {
            AccountInfoModel l_me = AppStaticData.CurrentUserInfo;
            // Requires a logged-in CurrentUserInfo whose AccountID has a value; this read sits
            // outside the try, so its failure is not turned into a false result.
            card.Creator = (int)l_me.AccountID.Value;
            try
            {
                WebServices.AccountService l_ws = new WebServices.AccountService();
                long l_accountId = l_ws.CreateCarte(l_me.AccountID.Value, l_me.Token, card);
                // The service answers 0 when it did not create the card; any exception from the
                // calls below is also reported as false.
                if (l_accountId == 0)
                {
                    return false;
                }
                // Fetches the new card by its returned ID and converts it into the app's own
                // AccountInfoModel for the contact list.
                AccountInfoModel l_model = (AccountInfoModel)Generic.copyObject2Vo(l_ws.GetAccountInfoByID(l_me.AccountID.Value, l_me.Token, l_accountId), new AccountInfoModel());
                // A null GroupID is how the My Relations group is held locally; SearchControl
                // sends such a group to the service as group 0.
                l_model.GroupID = null;
                l_model.AvatorImage = AppStaticData.DefaultAvatorImage;
                l_model.CardImage = AppStaticData.DefaultCardImage;
                l_model.LogoImage = AppStaticData.DefaultLogoImage;
                // This is the same shared list that SearchControl locks when it adds a contact;
                // the card goes into the list's first group.
                lock (AppStaticData.GroupFriendList)
                {
                    AppStaticData.GroupFriendList[0].FriedList.Add(l_model);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
