/*
 * Loads embedded resources from this assembly by manifest name. The two icons are created once,
 * when the class is first used. Blank re-reads its stream and returns a new byte array on every
 * access, so each caller gets its own copy.
 */
using System.Drawing;
using System.IO;

namespace Solredex.CC.AppResource.Properties
{
    /// <summary>
    /// 程序内嵌的图标和图片（空白占位图）
    /// </summary>
    public static class Resources
    {
        public static readonly Icon Logo = new Icon(Open("Logo.ico"));
        public static readonly Icon FlickerTransparent = new Icon(Open("FlickerTransparent.ico"));

        public static byte[] Blank
        {
            get
            {
                MemoryStream l_ms = new MemoryStream();
                Open("blank.png").CopyTo(l_ms);
                return l_ms.ToArray();
            }
        }

        private static Stream Open(string name)
        {
            return typeof(Resources).Assembly.GetManifestResourceStream(name);
        }
    }
}
