/*
 * Shows a card by setting the account object as DataContext after the components load, so the XAML
 * bindings read from it.
 */
using System.Windows.Controls;

namespace Solredex.CC.CarteManageUserControl
{
    /// <summary>
    /// 显示一个帐号的名片
    /// </summary>
    public partial class CarteManageControl : UserControl
    {
        public CarteManageControl(object account)
        {
            InitializeComponent();
            DataContext = account;
        }
    }
}
