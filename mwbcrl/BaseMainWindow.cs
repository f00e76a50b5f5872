/*
 * Makes borderless, always-on-top windows draggable and, when IsAutoHide is set, docks them at
 * screen edges. The MouseLeave handler moves the window off-screen and the MouseEnter handler
 * brings it back. Both handlers read and write only the window's own Top and Left. Both test the
 * top edge first, then the left edge, then the right edge, so a window touching two edges hides
 * and returns by the top.
 */
using System.Windows;
using System.Windows.Input;

namespace Solredex.CC.MainWindowContorl
{
    /// <summary>
    /// 主窗体基类：无边框，可拖动；IsAutoHide时停靠在屏幕左、上、右边缘后自动隐藏，只留出3像素
    /// </summary>
    public class BaseMainWindow : Window
    {
        public bool IsAutoHide { get; set; }

        public BaseMainWindow()
        {
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            Topmost = true;
            MouseLeftButtonDown += BaseMainWindow_MouseLeftButtonDown;
            MouseEnter += BaseMainWindow_MouseEnter;
            MouseLeave += BaseMainWindow_MouseLeave;
        }

        void BaseMainWindow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (Mouse.LeftButton == MouseButtonState.Pressed)
            {
                // DragMove throws unless the left button is down, so this check covers a button
                // already released when the event arrives.
                DragMove();
            }
        }

        //鼠标移出，停靠在边缘时隐藏
        void BaseMainWindow_MouseLeave(object sender, MouseEventArgs e)
        {
            double l_screenWidth = SystemParameters.WorkArea.Width;
            // Skipping while the button is held keeps a window that is being dragged from jumping
            // away.
            if (!IsAutoHide || Mouse.LeftButton == MouseButtonState.Pressed)
            {
                return;
            }
            if (Top <= 0)
            {
                // Example: a Height of 600 gives a Top of -597.
                Top = -Height + 3;
            }
            else if (Left <= 0)
            {
                Left = -Width + 3;
            }
            else if (Left + Width >= l_screenWidth)
            {
                // With a work area 1920 wide, Left becomes 1917.
                Left = l_screenWidth - 3;
            }
        }

        //鼠标移入，显示隐藏的窗体
        void BaseMainWindow_MouseEnter(object sender, MouseEventArgs e)
        {
            double l_screenWidth = SystemParameters.WorkArea.Width;
            // This handler runs even when IsAutoHide is false. With a work area 1920 wide and
            // Width 300, a hidden Left of 1917 becomes 1620.
            if (Top < 0)
            {
                Top = 0;
            }
            else if (Left < 0)
            {
                Left = 0;
            }
            else if (Left + 3 >= l_screenWidth)
            {
                Left = l_screenWidth - Width;
            }
        }
    }
}
