using System.Xml.Serialization;

namespace PF.Model
{
    /// <summary>
    /// コンテンツ情報ファイル(contents.xml)の情報をまとめたクラスです。
    /// </summary>
    [XmlRoot("contents")]
    public class ContentInfo
    {
        /// <summary>
        /// コンテンツIDです。
        /// </summary>
        [XmlElement("contentId")]
        public string ContentId { get; set; }

        /// <summary>
        /// 学年です。
        /// </summary>
        [XmlElement("grade")]
        public string Grade { get; set; }

        /// <summary>
        /// 作成年度です。
        /// </summary>
        [XmlElement("nendo")]
        public string Nendo { get; set; }

        /// <summary>
        /// 開始ページです。
        /// </summary>
        [XmlElement("startPage")]
        public string StartPage { get; set; }

        /// <summary>
        /// 標準リソースかどうかです。
        /// </summary>
        [XmlElement("isStandardRom")]
        public string IsStandardRom { get; set; }

        /// <summary>
        /// 使用可能度です。
        /// </summary>
        [XmlElement("rank")]
        public int? rank { get; set; }

        /// <summary>
        /// コンテンツフォルダのパスです。
        /// </summary>
        [XmlElement("folderPath")]
        public string FolderPath { get; set; }
    }
}
