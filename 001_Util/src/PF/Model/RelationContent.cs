using System.Runtime.Serialization;

namespace PF.Model
{
    /// <summary>
    /// コンテンツ関連(m_rel_content)の情報をまとめたクラスです。
    /// </summary>
    [DataContract]
    public class RelationContent
    {
        /// <summary>
        /// コンテンツIDです。
        /// </summary>
        [DataMember(Name = "content_id")]
        public string ContentId { get; set; }

        /// <summary>
        /// 学年です。
        /// </summary>
        [DataMember(Name = "grade")]
        public int? Grade { get; set; }
    }
}
