namespace PF.Model
{
    /// <summary>
    /// ダウンロード対象の情報をまとめたクラスです。
    /// </summary>
    public class DownloadInfo
    {
        /// <summary>
        /// コンテンツIDです。
        /// </summary>
        public string ContentId { get; set; }

        /// <summary>
        /// 学年です。
        /// </summary>
        public string Grade { get; set; }

        /// <summary>
        /// サブコンテンツIDです。
        /// </summary>
        public string SubContentId { get; set; }

        /// <summary>
        /// 展開先のパスです。
        /// </summary>
        public string DestPath { get; set; }

        /// <summary>
        /// ダウンロードするZIPのパスです。
        /// </summary>
        public string DownloadZipPath { get; set; }

        /// <summary>
        /// サブコンテンツかどうかです。
        /// </summary>
        public bool IsSubContent { get; set; }

        /// <summary>
        /// バージョンアップかどうかです。
        /// </summary>
        public bool IsVersionUp { get; set; }
    }
}
