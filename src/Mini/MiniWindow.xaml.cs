/*
 * Shows the page named by the MiniPage app setting in an embedded browser and raises
 * delegateCloseMini after the window closes, if there is a subscriber.
 */
using System;
using System.Configuration;
using System.Windows;

namespace Solredex.CC.Mini
{
    /// <summary>
    /// 迷你版：显示配置的页面，关闭时通知主窗体
    /// </summary>
    public partial class MiniWindow : Window
    {
        public delegate void CloseMini();

        public event CloseMini delegateCloseMini;

        public MiniWindow()
        {
            InitializeComponent();
            // A missing MiniPage setting gives null, and the Uri constructor then throws.
            web_Mini.Navigate(new Uri(ConfigurationManager.AppSettings["MiniPage"]));
            Closed += (s, e) =>
            {
                if (delegateCloseMini != null)
                {
                    delegateCloseMini();
                }
            };
        }
    }
}
