/*
 * Models for accounts, contact groups, stored cards, pending sends, reminders and tasks.
 * NotifyModel gives subclasses a SetValue helper that assigns a backing field and raises
 * PropertyChanged, so only properties routed through it refresh bound views. The other properties
 * are plain auto-properties. AccountInfoModel and CarteGroup are serializable, with the event and
 * the chat-window reference left out so a serialized copy holds only data.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Net;

namespace Solredex.CC.MainModel
{
    /// <summary>
    /// 界面绑定的模型基类，属性变化时通知界面
    /// </summary>
    [Serializable]
    public class NotifyModel : INotifyPropertyChanged
    {
        /// <summary>
        /// The field: target puts NonSerialized on the compiler-generated event field; without it
        /// serialization would also try to include every subscriber.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void SetValue<T>(ref T field, T value, string propertyName)
        {
            // Notifies on every assignment, even when the new value equals the old one.
            field = value;
            // Copying the delegate first means a handler removed on another thread between the
            // check and the call can't leave a null to invoke.
            PropertyChangedEventHandler l_handler = PropertyChanged;
            if (l_handler != null) l_handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// 帐号及名片信息
    /// </summary>
    [Serializable]
    public class AccountInfoModel : NotifyModel
    {
        private string m_realName, m_nickName, m_position, m_companyName;
        private int m_activeState;
        private bool m_avatarFlicker;
        private byte[] m_avatorImage, m_logoImage, m_cardImage;
        /// <summary>
        /// After deserialization ChatWindow is null, because this field is skipped.
        /// </summary>
        [NonSerialized]
        private object m_chatWindow;

        public long? AccountID { get; set; }
        public string UserIdentity { get; set; }
        /// <summary>
        /// Kept as raw bytes so it can go into the BLOB column and into LoginRequest unchanged.
        /// </summary>
        public byte[] Password { get; set; }   //密码的MD5值
        public int Isrp { get; set; }          //是否记住密码
        public string Token { get; set; }
        public long? GroupID { get; set; }
        public IPEndPoint IpAddress { get; set; }
        public int? Creator { get; set; }
        public object ChatWindow { get { return m_chatWindow; } set { m_chatWindow = value; } }
        public int ActiveState { get { return m_activeState; } set { SetValue(ref m_activeState, value, "ActiveState"); } }
        public bool AvatarFlicker { get { return m_avatarFlicker; } set { SetValue(ref m_avatarFlicker, value, "AvatarFlicker"); } }
        /// <summary>
        /// Only assigning a new array notifies; changing bytes inside the current array does not.
        /// </summary>
        public byte[] AvatorImage { get { return m_avatorImage; } set { SetValue(ref m_avatorImage, value, "AvatorImage"); } }
        public byte[] LogoImage { get { return m_logoImage; } set { SetValue(ref m_logoImage, value, "LogoImage"); } }
        public byte[] CardImage { get { return m_cardImage; } set { SetValue(ref m_cardImage, value, "CardImage"); } }
        public string RealName { get { return m_realName; } set { SetValue(ref m_realName, value, "RealName"); } }
        public string NickName { get { return m_nickName; } set { SetValue(ref m_nickName, value, "NickName"); } }
        public string Position { get { return m_position; } set { SetValue(ref m_position, value, "Position"); } }
        public string CompanyName { get { return m_companyName; } set { SetValue(ref m_companyName, value, "CompanyName"); } }
        /// <summary>
        /// These properties have no change notification, so a bound view won't refresh when they
        /// are set.
        /// </summary>
        public string Sex { get; set; }
        public string Mobile { get; set; }
        public string IM { get; set; }
        public string OperatingRange { get; set; }
        public string CompanyAddress { get; set; }
        public string CompanyArea { get; set; }
        public string CompanyCity { get; set; }
        public string CompanyCountry { get; set; }
        public string CompanyEmail { get; set; }
        public string CompanyFax { get; set; }
        public string CompanyHomepage { get; set; }
        public string CompanyTelephone { get; set; }
        public string PersonAddress { get; set; }
        public string PersonArea { get; set; }
        public string PersonCity { get; set; }
        public string PersonCountry { get; set; }
        public string PersonEmail { get; set; }
        public string PersonHomepage { get; set; }
        public string PersonTelephone { get; set; }
    }

    /// <summary>
    /// 人脉分组及组内好友
    /// </summary>
    [Serializable]
    public class CarteGroup : NotifyModel
    {
        private string m_groupName;

        public long? GroupID { get; set; }
        public string GroupName { get { return m_groupName; } set { SetValue(ref m_groupName, value, "GroupName"); } }
        /// <summary>
        /// Created per instance so Add works on a new group; ObservableCollection reports its own
        /// adds and removes, so friend lists update views even though the property itself doesn't
        /// notify.
        /// </summary>
        public ObservableCollection<AccountInfoModel> FriedList { get; set; } = new ObservableCollection<AccountInfoModel>();
    }

    //本地保存的名片信息
    public class CarteInfoModel
    {
        public int CarteID { get; set; }
        public byte[] Carte { get; set; }
    }

    //等待回复的发送包，SendCount为发送次数
    public class SendInfoModel
    {
        public uint ID { get; set; }
        public byte[] Sendbuffer { get; set; }
        public int Size { get; set; }
        public IPEndPoint SendIp { get; set; }
        public int SendCount { get; set; }
    }

    public class FriedCarte
    {
        public long AccountID { get; set; }
        public long? GroupID { get; set; }
        public string UserAccount { get; set; }
    }

    /// <summary>
    /// 提醒：Type 1 每天，2 指定日期，3 每周（Week按位：周一1，周二2，周三4 ... 周日64）；IsOpen 0 为开启
    /// </summary>
    public class RemindModel
    {
        public int ID { get; set; }
        public string Title { get; set; }
        public int Type { get; set; }
        /// <summary>
        /// A bit mask used only when Type is 3: Monday plus Wednesday is 1 + 4 = 5, and every day
        /// is 127.
        /// </summary>
        public int Week { get; set; }
        public DateTime RemindTime { get; set; }
        public string Remarks { get; set; }
        public string SoundFileUrl { get; set; }
        public DateTime CreateTime { get; set; }
        /// <summary>
        /// Inverted flag: 0 means enabled, so a NULL column read as 0 also counts as enabled.
        /// </summary>
        public int IsOpen { get; set; }
    }

    //个人任务
    public class IndividualTaskModel
    {
        public int ID { get; set; }
        public string Title { get; set; }
        public DateTime IndividualTaskTime { get; set; }
        public string Remarks { get; set; }
    }

    //下载文件完成后对应的帐号
    public class AccountInfoAndFile
    {
        public AccountInfoModel AccountInfoModel { get; set; }
        public string DowanlFileName { get; set; }
    }
}
