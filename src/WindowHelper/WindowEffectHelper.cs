/*
 * Two UI helpers. WindowFlicker flashes the taskbar button of an inactive window through the Win32
 * FlashWindowEx call. RefreshShowGroupName rewrites the headers of a group's tree items with its
 * online and total counts on the UI thread.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using Solredex.CC.AppStaticHelper;
using Solredex.CC.MainModel;
using Solredex.CC.Protocols;

namespace Solredex.CC.WindowHelper
{
    public static class WindowEffectHelper
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct FLASHWINFO
        {
            public uint cbSize;
            public IntPtr hwnd;
            public uint dwFlags;
            public uint uCount;
            public uint dwTimeout;
        }

        [DllImport("user32.dll")]
        private static extern bool FlashWindowEx(ref FLASHWINFO pwfi);

        //任务栏按钮闪烁，直到窗口被激活
        public static void WindowFlicker(Window window)
        {
            if (window.IsActive)
            {
                return;
            }
            // dwTimeout is left at 0, which makes Windows use the default cursor blink rate.
            FLASHWINFO l_info = new FLASHWINFO { hwnd = new WindowInteropHelper(window).Handle, dwFlags = 3 | 12 }; //FLASHW_ALL | FLASHW_TIMERNOFG
            // Win32 needs cbSize to hold the size of the struct, so it is filled in once the
            // struct exists.
            l_info.cbSize = (uint)Marshal.SizeOf(l_info);
            FlashWindowEx(ref l_info);
        }
    }

    public static class TreeViewInfoHelper
    {
        //刷新组节点的显示：组名[在线人数/总人数]，可在网络线程中调用
        public static void RefreshShowGroupName(CarteGroup group)
        {
            // BeginInvoke queues the work and returns, so the counts are taken when the UI thread
            // runs it, not when this method is called.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                // Item Tags must hold a boxed long or null; a null Tag matches the group whose
                // GroupID is null.
                foreach (var l_item in AppStaticData.TreeViewItemList.Where(t => (long?)t.Tag == group.GroupID))
                {
                    // Hidden friends count as offline: 5 friends with 2 online and 1 hidden give
                    // "Name [2/5]".
                    int l_online = group.FriedList.Count(f => f.ActiveState != ActiveStates.OffLine && f.ActiveState != ActiveStates.Hidden);
                    l_item.Header = string.Format("{0} [{1}/{2}]", group.GroupName, l_online, group.FriedList.Count);
                }
            }));
        }
    }
}
