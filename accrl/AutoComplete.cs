/*
 * Wraps a TextBox and a ListBox shown in a Popup placed above the box. Each text edit raises
 * PatternChanged so the handler can supply a DataSource or set CancelBinding, and the result
 * becomes the list's ItemsSource; the popup opens only when that source has items. Picking an item
 * forwards SelectionChanged, writes the item's Key into the box and closes the popup. The
 * m_selecting flag stops that write from starting a new lookup.
 */
using System;
using System.Collections;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Solredex.CC.AutoCompleteContorl
{
    /// <summary>
    /// 自动完成输入框：文字改变时由PatternChanged提供数据源，下拉列表显示各项的Key
    /// </summary>
    public class AutoComplete : UserControl
    {
        public class AutoCompleteArgs : EventArgs
        {
            public AutoCompleteArgs(string pattern)
            {
                Pattern = pattern;
            }

            public string Pattern { get; private set; }
            public bool CancelBinding { get; set; }
            public IEnumerable DataSource { get; set; }
        }

        public delegate void AutoCompleteHandler(object sender, AutoCompleteArgs args);

        public event AutoCompleteHandler PatternChanged;
        public event SelectionChangedEventHandler SelectionChanged;

        private readonly TextBox m_textBox = new TextBox();
        private readonly ListBox m_listBox = new ListBox { DisplayMemberPath = "Key" };
        private readonly Popup m_popup = new Popup { StaysOpen = false };
        /// <summary>
        /// True only while the selection handler writes the chosen Key into the text box, so
        /// m_textBox_TextChanged skips the lookup for that change.
        /// </summary>
        private bool m_selecting;

        public AutoComplete()
        {
            m_popup.Child = m_listBox;
            m_popup.PlacementTarget = m_textBox;
            m_popup.Placement = PlacementMode.Top;
            Grid l_grid = new Grid();
            l_grid.Children.Add(m_textBox);
            l_grid.Children.Add(m_popup);
            Content = l_grid;
            m_textBox.TextChanged += m_textBox_TextChanged;
            m_listBox.SelectionChanged += m_listBox_SelectionChanged;
        }

        public string Text
        {
            get { return m_textBox.Text; }
            set { m_textBox.Text = value; }
        }

        public object SelectedItem
        {
            get { return m_listBox.SelectedItem; }
        }

        void m_textBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // With no subscriber the list and popup are left exactly as they were.
            if (m_selecting || PatternChanged == null)
            {
                return;
            }
            AutoCompleteArgs l_args = new AutoCompleteArgs(Text);
            PatternChanged(this, l_args);
            // CancelBinding clears the list even when DataSource was set; a null DataSource clears
            // it too.
            m_listBox.ItemsSource = l_args.CancelBinding ? null : l_args.DataSource;
            // HasItems is false for a null or empty source, so the popup closes instead of showing
            // an empty list.
            m_popup.IsOpen = m_listBox.HasItems;
        }

        //选中一项，文字显示为该项的Key
        void m_listBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A cleared selection has no Key to show, so it is neither forwarded nor copied into
            // the text.
            if (m_listBox.SelectedItem == null)
            {
                return;
            }
            if (SelectionChanged != null)
            {
                SelectionChanged(this, e);
            }
            m_selecting = true;
            // Reads a public property named Key by reflection, so every item in DataSource needs
            // one; the list shows the same member through DisplayMemberPath.
            Text = m_listBox.SelectedItem.GetType().GetProperty("Key").GetValue(m_listBox.SelectedItem, null).ToString();
            m_selecting = false;
            m_popup.IsOpen = false;
        }
    }
}
