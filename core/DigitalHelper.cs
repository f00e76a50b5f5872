/*
 * Small static helpers. One converts a value to a string and treats null or DBNull as a default,
 * one reads a file's bytes and returns an empty array on any failure, and one copies same-named
 * public properties from one object to another by reflection.
 */
using System;
using System.IO;
using System.Reflection;

namespace Solredex.CC.DigitalHelper
{
    public static class DigitalConvert
    {
        //对象转字符串，为空时返回默认值
        public static string ToString(object value, string defaultValue)
        {
            // DBNull.Value is a single shared instance, so the reference comparison catches
            // database nulls.
            return value == null || value == DBNull.Value ? defaultValue : value.ToString();
        }
    }

    public static class ImageConvert
    {
        //读取图片文件的字节，读不到时返回空数组
        public static byte[] BindImageByte(string path)
        {
            try
            {
                return File.ReadAllBytes(path);
            }
            catch (Exception)
            {
                // Any read error, including a missing file or a null path, ends here, so callers
                // can't tell an empty file from a failed read.
                return new byte[0];
            }
        }
    }

    public static class Generic
    {
        //把同名属性的值从from复制到to，返回to
        public static object copyObject2Vo(object from, object to)
        {
            if (from == null) return to;
            foreach (PropertyInfo l_source in from.GetType().GetProperties())
            {
                // Properties are matched by name only; a target that lacks the name or can't be
                // written is skipped.
                PropertyInfo l_target = to.GetType().GetProperty(l_source.Name);
                if (l_target == null || !l_target.CanWrite || !l_source.CanRead) continue;
                object l_value = l_source.GetValue(from, null);
                Type l_type = Nullable.GetUnderlyingType(l_target.PropertyType) ?? l_target.PropertyType;
                if (l_value == null || l_type.IsInstanceOfType(l_value))
                {
                    l_target.SetValue(to, l_value, null);
                }
                else if (l_value is IConvertible && typeof(IConvertible).IsAssignableFrom(l_type))
                {
                    // Example: an int 5 copied into a long? target has underlying type long, so
                    // ChangeType stores 5L; a value that fits neither branch, such as a byte[]
                    // into a string, is skipped.
                    l_target.SetValue(to, Convert.ChangeType(l_value, l_type), null);
                }
            }
            return to;
        }
    }
}
