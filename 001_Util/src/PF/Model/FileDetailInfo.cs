namespace PF.Model
{
    /// <summary>
    /// 学習履歴の添付ファイルの情報をまとめたクラスです。
    /// </summary>
    public class FileDetailInfo
    {
        /// <summary>
        /// ファイルパスです。
        /// </summary>
        public string FilePath { get; set; }

        /// <summary>
        /// ファイルサイズです。
        /// </summary>
        public long FileSize { get; set; }

        /// <summary>
        /// 削除済みかどうかです。
        /// </summary>
        public bool IsDelete { get; set; }

        /// <summary>
        /// 更新日時です。
        /// </summary>
        public string UpdateDateTime { get; set; }
    }
}
