/*
 * Creates and deletes reminders stored in remin.db through RemindDAL. The add handler checks title
 * and time, folds the weekday check boxes into a bit mask, keeps only the date or weekday part
 * that the chosen type uses, and saves the reminder switched on. The list is reloaded from the DAL
 * after each change.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using Solredex.CC.MainModel;
using Solredex.CC.MainService;
using Solredex.CC.PromptAppWindow;

namespace Solredex.CC.RemindUserControl
{
    /// <summary>
    /// 提醒功能：Type 1 每天，2 指定日期，3 每周（Week按位：周一1 ... 周日64），IsOpen 0 为开启
    /// </summary>
    public partial class RemindControl : UserControl
    {
        /// <summary>
        /// The field is created with the control, so the DataBasePath application property must be
        /// set first.
        /// </summary>
        private readonly RemindDAL m_remindDAL = new RemindDAL(Application.Current.Properties["DataBasePath"] + @"\remin.db");

        public RemindControl()
        {
            InitializeComponent();
            dp_Date.SelectedDate = DateTime.Today;
            BindRemind();
        }

        private void BindRemind()
        {
            lbox_Remind.ItemsSource = m_remindDAL.GetListArray(string.Empty);
        }

        private void bnt_Add_Click(object sender, RoutedEventArgs e)
        {
            TimeSpan l_time;
            if (txt_Title.Text.Trim().Length == 0)
            {
                WarningWindow.Show(Window.GetWindow(this), "请输入提醒的标题！");
                return;
            }
            if (!TimeSpan.TryParseExact(txt_Time.Text.Trim(), @"h\:mm", null, out l_time))
            {
                WarningWindow.Show(Window.GetWindow(this), "时间的格式为 HH:mm！");
                return;
            }
            int l_week = 0;
            // Each child of wp_Week must be a CheckBox, and child i sets bit i, so the boxes must
            // run from Monday to Sunday to match the stored mask; Monday and Wednesday checked
            // give 1 | 4 = 5.
            for (int i = 0; i < wp_Week.Children.Count; i++)
            {
                if (((CheckBox)wp_Week.Children[i]).IsChecked == true)
                {
                    l_week |= 1 << i;
                }
            }
            //每周才存星期，指定日期才存日期；其余的日期为DateTime.MinValue的日期，查询的日期条件不会命中
            int l_type = cbox_Type.SelectedIndex + 1;
            // Type is the combo index plus one, so the items must be ordered daily, date, weekly;
            // with nothing selected, index -1 gives type 0. A daily reminder at 8:30 stores the
            // day of DateTime.MinValue plus 08:30, with Week 0.
            m_remindDAL.Add(new RemindModel
            {
                Title = txt_Title.Text.Trim(),
                Type = l_type,
                Week = l_type == 3 ? l_week : 0,
                RemindTime = (l_type == 2 ? (dp_Date.SelectedDate ?? DateTime.Today).Date : DateTime.MinValue.Date) + l_time,
                Remarks = txt_Remarks.Text.Trim(),
                SoundFileUrl = txt_Sound.Text.Trim(),
                IsOpen = 0
            });
            // Type, weekday boxes, time and sound file are left as they are for the next reminder.
            txt_Title.Text = txt_Remarks.Text = string.Empty;
            BindRemind();
        }

        private void bnt_Delete_Click(object sender, RoutedEventArgs e)
        {
            RemindModel l_remind = lbox_Remind.SelectedItem as RemindModel;
            if (l_remind != null)
            {
                m_remindDAL.Delete(l_remind.ID);
                BindRemind();
            }
        }

        private void bnt_Sound_Click(object sender, RoutedEventArgs e)
        {
            // The chosen full path becomes the reminder's SoundFileUrl, which RemindWindow later
            // opens as a Uri.
            OpenFileDialog l_dialog = new OpenFileDialog { Filter = "声音文件 (*.wav;*.mp3;*.wma)|*.wav;*.mp3;*.wma" };
            if (l_dialog.ShowDialog() == true)
            {
                txt_Sound.Text = l_dialog.FileName;
            }
        }
    }
}
