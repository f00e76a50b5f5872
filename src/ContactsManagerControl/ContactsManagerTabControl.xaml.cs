/*
 * Hosts the relationship panel and passes CitiesSelectCarte through to it, so callers can reveal a
 * friend without reaching the inner control.
 */
using System.Windows.Controls;

namespace Solredex.CC.ContactsManagerControl
{
    /// <summary>
    /// 人脉管理
    /// </summary>
    public partial class ContactsManagerTabControl : UserControl
    {
        public ContactsManagerTabControl()
        {
            InitializeComponent();
        }

        //展开好友所在的组并选中该好友
        public void CitiesSelectCarte(string identity)
        {
            m_relationshipPanelControl.CitiesSelectCarte(identity);
        }
    }
}
