/*
 * One t_version row as GetVersionInfoFromDB reads it and InsertVersionUpInfo20 writes it; the
 * DataMember names match the column names, so Json.NET can fill it from the query's JSON.
 */
using System;
using System.Runtime.Serialization;

namespace PF.Model
{
    /// <summary>
    /// バージョンテーブル情報のデータをまとめたクラスです。
    /// </summary>
    [DataContract]
    public class VersionInfo
    {
        /// <summary>
        /// InsertVersionUpInfo20 writes it as given, and GetVersionInfoFromDB sorts by it.
        /// </summary>
        [DataMember(Name = "id")]
        public int Id { get; set; }

        /// <summary>
        /// 学習指導画面からアクセスした時に表示されるボタンのID です。学達からコンテンツを受け取るときもこのIDでパッケージを識別します。
        /// </summary>
        [DataMember(Name = "content_id")]
        public String ContentId { get; set; }

        /// <summary>
        /// InsertVersionUpInfo20 stores a null or empty value as SQL NULL, and a NULL read back
        /// arrives as an empty string.
        /// </summary>
        [DataMember(Name = "sub_content_id")]
        public String SubContentId { get; set; }

        /// <summary>
        /// 学年です。
        /// </summary>
        [DataMember(Name = "grade")]
        public String Grade { get; set; }

        /// <summary>
        /// 種別です。
        /// </summary>
        [DataMember(Name = "type")]
        public int Type { get; set; }

        /// <summary>
        /// バージョンです。
        /// </summary>
        [DataMember(Name = "version")]
        public String Version { get; set; }

        /// <summary>
        /// 前回バージョンアップしたバージョンです。
        /// </summary>
        [DataMember(Name = "prev_update_version")]
        public String PrevUpdateVersion { get; set; }

        /// <summary>
        /// 更新通知ファイル種別です。
        /// </summary>
        [DataMember(Name = "notification_type")]
        public int NotificationType { get; set; }

        /// <summary>
        /// 配置年度です。
        /// </summary>
        [DataMember(Name = "nendo")]
        public int Nendo { get; set; }
    }
}
