using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace PF.Model
{
    /// <summary>
    /// 学習履歴
    /// </summary>
    /// <remarks>
    /// 学習履歴のフィールド
    /// </remarks>
    [DataContract]
    public class LearningHistory : EntityBase
    {
        #region プロパティ

        /// <summary>
        /// 通番
        /// </summary>
        [DataMember(Name = "seq")]
        public string Seq { get; set; }

        /// <summary>
        /// キー通番
        /// </summary>
        [DataMember(Name = "key_seq")]
        public int KeySeq { get; set; }

        /// <summary>
        /// コンテンツID
        /// </summary>
        [DataMember(Name = "content_id")]
        public string ContentId { get; set; }

        /// <summary>
        /// 学年
        /// </summary>
        [DataMember(Name = "grade")]
        public int Grade { get; set; }

        /// <summary>
        /// 組
        /// </summary>
        [DataMember(Name = "class")]
        public int Class { get; set; }

        /// <summary>
        /// 番号
        /// </summary>
        [DataMember(Name = "number")]
        public int Number { get; set; }

        /// <summary>
        /// 学習日
        /// </summary>
        [DataMember(Name = "study_date")]
        public string StudyDate { get; set; }

        /// <summary>
        /// 表示開始日時
        /// </summary>
        [DataMember(Name = "start_datetime")]
        public string StartDateTime { get; set; }

        /// <summary>
        /// 回答日時
        /// </summary>
        [DataMember(Name = "answer_datetime")]
        public string AnswerDateTime { get; set; }

        /// <summary>
        /// 回答時間
        /// </summary>
        [DataMember(Name = "period")]
        public string Period { get; set; }

        /// <summary>
        /// データ種別
        /// </summary>
        [DataMember(Name = "data_type")]
        public string DataType { get; set; }

        /// <summary>
        /// 解答データ
        /// </summary>
        [DataMember(Name = "data")]
        public string Data { get; set; }

        /// <summary>
        /// 履歴フラグ
        /// </summary>
        [DataMember(Name = "history_flg")]
        public int HistoryFlg { get; set; }

        /// <summary>
        /// 添付ファイル情報
        /// </summary>
        [DataMember(Name = "file_info")]
        public string FileInfo { get; set; }

        /// <summary>
        /// 同期フラグ
        /// </summary>
        [DataMember(Name = "sync_flg")]
        public int SyncFlg { get; set; }

        /// <summary>
        /// 削除フラグ
        /// </summary>
        [DataMember(Name = "del_flg")]
        public int DelFlg { get; set; }

        /// <summary>
        /// 年度
        /// </summary>
        [DataMember(Name = "nendo")]
        public int Nendo { get; set; }

        #endregion プロパティ
    }
}
