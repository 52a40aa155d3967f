using System.Runtime.Serialization;

namespace PF.Model
{
    /// <summary>
    /// テーブル共通の項目をまとめた基底クラスです。
    /// </summary>
    [DataContract]
    public class EntityBase
    {
        /// <summary>
        /// 作成日時です。
        /// </summary>
        [DataMember(Name = "create_datetime")]
        public string CreateDatetime { get; set; }

        /// <summary>
        /// 更新日時です。
        /// </summary>
        [DataMember(Name = "update_datetime")]
        public string UpdateDatetime { get; set; }
    }
}
