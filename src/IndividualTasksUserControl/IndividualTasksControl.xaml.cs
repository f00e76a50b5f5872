/*
 * Keeps a personal task list in individualtask.db through IndividualTaskDAL. Title and time are
 * checked before a task is stored, and the list box is reloaded from the DAL after each add or
 * delete.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Solredex.CC.MainModel;
using Solredex.CC.MainService;
using Solredex.CC.PromptAppWindow;

namespace Solredex.CC.IndividualTasksUserControl
{
    /// <summary>
    /// 个人任务：列出、添加、删除（individualtask.db）
    /// </summary>
    public partial class IndividualTasksControl : UserControl
    {
        /// <summary>
        /// The field is built as the control is constructed, so the DataBasePath application
        /// property must already be set by then.
        /// </summary>
        private readonly IndividualTaskDAL m_taskDAL = new IndividualTaskDAL(Application.Current.Properties["DataBasePath"] + @"\individualtask.db");

        public IndividualTasksControl()
        {
            InitializeComponent();
            dp_Date.SelectedDate = DateTime.Today;
            BindTask();
        }

        private void BindTask()
        {
            lbox_Task.ItemsSource = m_taskDAL.GetListArray(string.Empty);
        }

        private void bnt_Add_Click(object sender, RoutedEventArgs e)
        {
            TimeSpan l_time;
            if (txt_Title.Text.Trim().Length == 0)
            {
                WarningWindow.Show(Window.GetWindow(this), "请输入任务！");
                return;
            }
            // Accepts one- or two-digit hours and exactly two-digit minutes: "9:05" and "21:30"
            // parse, while "9:5" is rejected.
            if (!TimeSpan.TryParseExact(txt_Time.Text.Trim(), @"h\:mm", null, out l_time))
            {
                WarningWindow.Show(Window.GetWindow(this), "时间的格式为 HH:mm！");
                return;
            }
            // The task time is the chosen day at midnight plus the parsed time, so that day with
            // "9:05" becomes 09:05 on it; with no selected date, today is used.
            m_taskDAL.Add(new IndividualTaskModel
            {
                Title = txt_Title.Text.Trim(),
                IndividualTaskTime = (dp_Date.SelectedDate ?? DateTime.Today).Date + l_time,
                Remarks = txt_Remarks.Text.Trim()
            });
            // Date and time are left as they are, so the next task can reuse them.
            txt_Title.Text = txt_Remarks.Text = string.Empty;
            BindTask();
        }

        private void bnt_Delete_Click(object sender, RoutedEventArgs e)
        {
            IndividualTaskModel l_task = lbox_Task.SelectedItem as IndividualTaskModel;
            if (l_task != null)
            {
                m_taskDAL.Delete(l_task.ID);
                BindTask();
            }
        }
    }
}
