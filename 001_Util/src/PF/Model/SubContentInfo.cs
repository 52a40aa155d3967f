using System.Runtime.Serialization;

namespace PF.Model
{
    /// <summary>
    /// インストール済みサブコンテンツの情報をまとめたクラスです。
    /// </summary>
    [DataContract]
    public class SubContentInfo
    {
        /// <summary>
        /// サブコンテンツIDです。
        /// </summary>
        [DataMember(Name = "sub_content_id")]
        public string SubContentId { get; set; }
    }
}
