/*
 * Thin wrappers over HKEY_CURRENT_USER: each call opens a key by its path, does one read or write
 * and releases the key handle.
 */
using Microsoft.Win32;

namespace Solredex.CC.RegistryHelper
{
    /// <summary>
    /// 当前用户注册表（HKCU）的读写
    /// </summary>
    public class RegistryProvider
    {
        public bool IsRegeditExit(string path)
        {
            using (RegistryKey l_key = Registry.CurrentUser.OpenSubKey(path))
            {
                return l_key != null;
            }
        }

        //清除注册表项下的所有值
        public void ClearRegistryItem(string path)
        {
            // Expects the key to exist; only its values are removed, and its subkeys stay.
            using (RegistryKey l_key = Registry.CurrentUser.OpenSubKey(path, true))
            {
                foreach (string l_name in l_key.GetValueNames())
                {
                    l_key.DeleteValue(l_name);
                }
            }
        }

        public void CreateRegEditItem(string path, string name)
        {
            // CreateSubKey also creates any missing parent keys or opens the existing key; Close
            // releases the handle at once.
            Registry.CurrentUser.CreateSubKey(path + "\\" + name).Close();
        }

        //读取值，不存在时返回null
        public string GetRegValue(string path, string name)
        {
            using (RegistryKey l_key = Registry.CurrentUser.OpenSubKey(path))
            {
                // A value stored as a non-string type, such as a DWORD, also comes back as null.
                return l_key == null ? null : l_key.GetValue(name) as string;
            }
        }

        public void SetRegValue(string path, string name, string value)
        {
            // CreateSubKey creates a missing key first; a string value is stored as REG_SZ.
            using (RegistryKey l_key = Registry.CurrentUser.CreateSubKey(path))
            {
                l_key.SetValue(name, value);
            }
        }

        public void DeleteRegistryValue(string path, string name)
        {
            using (RegistryKey l_key = Registry.CurrentUser.OpenSubKey(path, true))
            {
                if (l_key != null)
                {
                    // With throwOnMissingValue set to false, deleting a value that is not there
                    // does nothing.
                    l_key.DeleteValue(name, false);
                }
            }
        }
    }
}
