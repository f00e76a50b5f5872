/*
 * A window shown while login runs; its XAML is all it has.
 */
using System.Windows;

namespace Solredex.CC.LoginWindow
{
    /// <summary>
    /// 登录等待窗口，登录完成后由App设置DialogResult
    /// </summary>
    public partial class WaitWindow : Window
    {
        public WaitWindow()
        {
            InitializeComponent();
        }
    }
}
