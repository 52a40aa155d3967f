using System.Runtime.Serialization;

namespace PF.Model
{
    /// <summary>
    /// サブコンテンツ情報DB(t_sub_content_info)の情報をまとめたクラスです。
    /// </summary>
    [DataContract]
    public class SubContentInfoForDB
    {
        /// <summary>
        /// サブコンテンツIDです。
        /// </summary>
        [DataMember(Name = "sub_content_id")]
        public string SubContentId { get; set; }

        /// <summary>
        /// 学年です。
        /// </summary>
        [DataMember(Name = "grade")]
        public string Grade { get; set; }

        /// <summary>
        /// 共通インストール種別です。
        /// </summary>
        [DataMember(Name = "common_install_type")]
        public int CommonInstallType { get; set; }

        /// <summary>
        /// ZIPファイル名です。
        /// </summary>
        [DataMember(Name = "zip_file_name")]
        public string ZipFileName { get; set; }
    }
}
