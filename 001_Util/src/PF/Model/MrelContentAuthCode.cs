using System.Runtime.Serialization;

namespace PF.Model
{
    /// <summary>
    /// コンテンツ認証コード関連(m_rel_content_authcode)の情報をまとめたクラスです。
    /// </summary>
    [DataContract]
    public class MrelContentAuthCode
    {
        /// <summary>
        /// 認証コードです。
        /// </summary>
        [DataMember(Name = "authentication_code")]
        public string AuthenticationCode { get; set; }
    }
}
