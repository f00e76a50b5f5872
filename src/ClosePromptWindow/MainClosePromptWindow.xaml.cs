/*
 * Asks whether closing the main window should exit the program or hide it to the tray. OK stores
 * the choice in isCloseMainWindow and sets DialogResult, which closes a dialog opened with
 * ShowDialog.
 */
using System.Windows;

namespace Solredex.CC.ClosePromptWindow
{
    /// <summary>
    /// 关闭主窗体的提示：退出程序或隐藏到托盘
    /// </summary>
    public partial class MainClosePromptWindow : Window
    {
        //true 退出程序，false 隐藏到托盘
        public bool isCloseMainWindow;

        public MainClosePromptWindow()
        {
            InitializeComponent();
        }

        private void bnt_OK_Click(object sender, RoutedEventArgs e)
        {
            isCloseMainWindow = rbtn_Exit.IsChecked == true;
            DialogResult = true;
        }
    }
}
