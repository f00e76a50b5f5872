/*
 * Pairs a status byte with its display text; ToString returns that text, so bound lists show the
 * name.
 */
namespace Solredex.CC.LoginModel
{
    /// <summary>
    /// 登录状态及显示名
    /// </summary>
    public class LoginStatus
    {
        public byte Loginstatus { get; set; }
        public string StatusName { get; set; }

        public override string ToString()
        {
            return StatusName;
        }
    }
}
