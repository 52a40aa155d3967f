using System.Runtime.Serialization;

namespace TorneTec.Model
{
    /// <summary>
    /// カメラ情報一時保管の復元情報(Restoration.json)
    /// </summary>
    [DataContract]
    public class RestorationInfo
    {
        /// <summary>
        /// 時期タグ
        /// </summary>
        [DataMember]
        public string PeriodTag { get; set; }

        /// <summary>
        /// カテゴリ名
        /// </summary>
        [DataMember]
        public string Category { get; set; }

        /// <summary>
        /// 自由タグ
        /// </summary>
        [DataMember]
        public string FreeTag { get; set; }

        /// <summary>
        /// お気に入りフラグ
        /// </summary>
        [DataMember]
        public bool FavoriteFlag { get; set; }
    }
}
