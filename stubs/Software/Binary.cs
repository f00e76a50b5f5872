// Replacement of the outside library Software.Runtime.Serialization (not to be had): BinaryFormatter round trip.
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Software.Runtime.Serialization
{
    public static class Binary
    {
        public static byte[] Serialize(object obj)
        {
            using (MemoryStream l_ms = new MemoryStream())
            {
                new BinaryFormatter().Serialize(l_ms, obj);
                return l_ms.ToArray();
            }
        }

        public static object Deserialize(byte[] data)
        {
            using (MemoryStream l_ms = new MemoryStream(data))
            {
                return new BinaryFormatter().Deserialize(l_ms);
            }
        }
    }
}
