/*
 * Builds a reusable expression picker with one tab per group, each holding a button for every
 * expression in that group. A click inserts the expression's code into the message box passed to
 * the most recent ShowExpression call. The window hides instead of closing, both after an insert
 * and whenever it loses focus, so the same instance can be shown again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Solredex.CC.ChatModel;

namespace Solredex.CC.ChatExpressionWindow
{
    /// <summary>
    /// 表情选择：按分组显示exp.dll中的表情，选中后把表情代码插入消息框
    /// </summary>
    public partial class ChatExpression : Window
    {
        private TextBox m_messageBox;

        public ChatExpression(List<ExpressionGroupModel> groups, List<ExpressionModel> expressions)
        {
            InitializeComponent();
            foreach (ExpressionGroupModel l_group in groups)
            {
                WrapPanel l_panel = new WrapPanel();
                foreach (ExpressionModel l_expression in expressions.Where(m => m.GroupID == l_group.GroupID))
                {
                    Button l_button = new Button { Content = l_expression.Name, ToolTip = l_expression.Code, Margin = new Thickness(2) };
                    // Each iteration has its own loop variable, so each button inserts the code of
                    // its own expression.
                    l_button.Click += (s, e) => InsertExpression(l_expression.Code);
                    l_panel.Children.Add(l_button);
                }
                tab_Groups.Items.Add(new TabItem { Header = l_group.GroupName, Content = l_panel });
            }
            Deactivated += (s, e) => Hide();
        }

        //在聊天窗口的消息框下方显示
        public void ShowExpression(TextBox messageBox)
        {
            m_messageBox = messageBox;
            Window l_chat = Window.GetWindow(messageBox);
            Left = l_chat.Left;
            // Aligns the bottom edges. Example: a chat window at Top 100 with ActualHeight 500,
            // and a picker 200 high, gives a Top of 400.
            Top = l_chat.Top + l_chat.ActualHeight - Height;
            Show();
            Activate();
        }

        private void InsertExpression(string code)
        {
            int l_index = m_messageBox.CaretIndex;
            m_messageBox.Text = m_messageBox.Text.Insert(l_index, code);
            // Example: text "ab" with the caret at 1 and code "[x]" gives "a[x]b", with the caret
            // at 4, right after the code.
            m_messageBox.CaretIndex = l_index + code.Length;
            Hide();
            m_messageBox.Focus();
        }
    }
}
