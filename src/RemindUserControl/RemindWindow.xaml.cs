/*
 * Pops up a due reminder: the model becomes the data context for the XAML bindings, its sound file
 * starts playing at once if there is one, and the player is closed along with the window.
 */
using System;
using System.Windows;
using System.Windows.Media;
using Solredex.CC.MainModel;

namespace Solredex.CC.RemindUserControl
{
    /// <summary>
    /// 到时的提醒：显示标题、时间和备注，有声音文件时播放
    /// </summary>
    public partial class RemindWindow : Window
    {
        private readonly MediaPlayer m_player = new MediaPlayer();

        public RemindWindow(RemindModel remind)
        {
            InitializeComponent();
            DataContext = remind;
            if (!string.IsNullOrEmpty(remind.SoundFileUrl))
            {
                // The Uri constructor needs an absolute path or URI; a relative path throws.
                m_player.Open(new Uri(remind.SoundFileUrl));
                m_player.Play();
            }
            Closed += (s, e) => m_player.Close();
        }

        private void bnt_Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
