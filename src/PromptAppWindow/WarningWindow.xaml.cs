/*
 * Modal message box: the static Show builds a window, sets its text and blocks in ShowDialog until
 * the OK button closes it.
 */
using System.Windows;

namespace Solredex.CC.PromptAppWindow
{
    /// <summary>
    /// 提示窗口
    /// </summary>
    public partial class WarningWindow : Window
    {
        public WarningWindow()
        {
            InitializeComponent();
        }

        public void SetWarningText(string text)
        {
            txtb_Warning.Text = text;
        }

        private void bnt_OK_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        //弹出提示窗口
        public static void Show(Window owner, string text)
        {
            WarningWindow l_window = new WarningWindow();
            l_window.SetWarningText(text);
            // WPF throws when the owner has never been shown, so a null or hidden owner just
            // leaves the box without an owner.
            if (owner != null && owner.IsVisible)
            {
                l_window.Owner = owner;
            }
            l_window.ShowDialog();
        }
    }
}
