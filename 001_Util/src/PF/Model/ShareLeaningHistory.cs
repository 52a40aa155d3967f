using System.Runtime.Serialization;

namespace PF.Model
{
    /// <summary>
    /// 学習履歴共有(m_share_leaning_history)の情報をまとめたクラスです。
    /// </summary>
    [DataContract]
    public class ShareLeaningHistory
    {
        /// <summary>
        /// 共有先コンテンツIDです。
        /// </summary>
        [DataMember(Name = "share_content_id")]
        public string ShareContnetId { get; set; }

        /// <summary>
        /// 共有先学年です。
        /// </summary>
        [DataMember(Name = "share_content_grade")]
        public int? ShareContnetGrade { get; set; }
    }
}
