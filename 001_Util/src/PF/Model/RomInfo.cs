namespace PF.Model
{
    /// <summary>
    /// ROMからのインストール対象の情報をまとめたクラスです。
    /// </summary>
    public class RomInfo
    {
        /// <summary>
        /// コンテンツIDです。
        /// </summary>
        public string ContentId { get; set; }

        /// <summary>
        /// ディスクIDです。
        /// </summary>
        public string DiscId { get; set; }

        /// <summary>
        /// 学年です。
        /// </summary>
        public string Grade { get; set; }

        /// <summary>
        /// サブコンテンツIDです。
        /// </summary>
        public string SubContentId { get; set; }

        /// <summary>
        /// サブコンテンツかどうかです。
        /// </summary>
        public bool IsSubContent { get; set; }
    }
}
