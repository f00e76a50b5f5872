/*
 * Hosts the floating card, whose XAML binds to whichever friend is placed in DataContext.
 */
using System.Windows;

namespace Solredex.CC.ContactsManagerControl
{
    /// <summary>
    /// 鼠标指向好友时显示的名片浮层，DataContext为好友
    /// </summary>
    public partial class CardLayerWindow : Window
    {
        public CardLayerWindow()
        {
            InitializeComponent();
        }
    }
}
