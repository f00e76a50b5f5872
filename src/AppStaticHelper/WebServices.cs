/*
 * Calls the account SOAP service synchronously. Each method passes its arguments in order to
 * SoapHttpClientProtocol.Invoke under an operation name and casts element 0 of the returned array,
 * which holds the return value. AccountInfoModel is the record exchanged with the service, and
 * XmlSerializer maps its public properties to elements by name in the XmlType namespace. Server
 * faults come out of Invoke as SoapException and transport failures as WebException.
 */
using System.Configuration;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace Solredex.CC.AppStaticHelper.WebServices
{
    /// <summary>
    /// 帐号Web服务（SOAP 1.1），地址在App.config的AccountServiceUrl
    /// </summary>
    [WebServiceBinding(Name = "AccountServiceSoap", Namespace = "http://tempuri.org/")]
    public class AccountService : SoapHttpClientProtocol
    {
        public AccountService()
        {
            // The Url is read from configuration on every construction, and each Invoke posts to
            // it.
            Url = ConfigurationManager.AppSettings["AccountServiceUrl"];
        }

        [SoapDocumentMethod("http://tempuri.org/GetAccountInfoByID")]
        public AccountInfoModel GetAccountInfoByID(long accountId, string token, long friendId)
        {
            return (AccountInfoModel)Invoke("GetAccountInfoByID", new object[] { accountId, token, friendId })[0];
        }

        [SoapDocumentMethod("http://tempuri.org/GetAccountInfoByIdetity")]
        public AccountInfoModel GetAccountInfoByIdetity(long accountId, string token, string identity)
        {
            // The operation name is sent exactly as written here, so it must match the name the
            // service exposes.
            return (AccountInfoModel)Invoke("GetAccountInfoByIdetity", new object[] { accountId, token, identity })[0];
        }

        //添加好友名片，成功返回0
        [SoapDocumentMethod("http://tempuri.org/AddFriendCard")]
        public int AddFriendCard(long accountId, string token, long groupId, long friendId)
        {
            // The unboxing cast requires the service to return an int; any other type raises
            // InvalidCastException.
            return (int)Invoke("AddFriendCard", new object[] { accountId, token, groupId, friendId })[0];
        }

        //创建名片，返回新名片的AccountID，失败返回0
        [SoapDocumentMethod("http://tempuri.org/CreateCarte")]
        public long CreateCarte(long accountId, string token, AccountInfoModel card)
        {
            // The card is passed as a single parameter, which XmlSerializer writes out as a nested
            // element.
            return (long)Invoke("CreateCarte", new object[] { accountId, token, card })[0];
        }
    }

    /// <summary>
    /// Elements missing from a response leave properties at their defaults: null for the strings
    /// and Creator, 0 for AccountID and ActiveState.
    /// </summary>
    [XmlType(Namespace = "http://tempuri.org/")]
    public class AccountInfoModel
    {
        public long AccountID { get; set; }
        public string UserIdentity { get; set; }
        public int? Creator { get; set; }
        public int ActiveState { get; set; }
        public string RealName { get; set; }
        public string NickName { get; set; }
        public string Sex { get; set; }
        public string Position { get; set; }
        public string Mobile { get; set; }
        public string IM { get; set; }
        public string OperatingRange { get; set; }
        public string CompanyName { get; set; }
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
        public string AvatorPath { get; set; }
        public string CardPath { get; set; }
        public string LogoPath { get; set; }
    }
}
