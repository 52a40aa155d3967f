namespace PF.Model
{
    /// <summary>
    /// 画像ファイルの情報をまとめたクラスです。
    /// </summary>
    public class ImageFileInfo
    {
        /// <summary>
        /// ファイルパスです。
        /// </summary>
        public string FilePath { get; set; }

        /// <summary>
        /// 読み込み中かどうかです。
        /// </summary>
        public bool isLoading { get; set; }
    }
}
